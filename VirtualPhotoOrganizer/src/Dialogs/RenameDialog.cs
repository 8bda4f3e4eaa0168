#region

using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using VirtualPhotoOrganizer.Controls;
using VirtualPhotoOrganizer.Photo;
using VirtualPhotoOrganizer.Util;

#endregion

namespace VirtualPhotoOrganizer.Dialogs
{
	/// <summary>
	///     Renames an album's file and/or its folder on disk. The folder keeps its place, only its
	///     name changes; the album, its photos and the sub-albums inside the folder are pointed to
	///     the new place and saved, and so is the parent that lists the album.
	/// </summary>
	internal class RenameDialog : Form
	{
		private Album Alb;
		private Button bCancel;
		private Button bOK;
		private Container components;
		private Label lbExt;
		private Label lbFile;
		private Label lbFolder;
		private string LsExists;
		private string LsParentInside;
		private Album ParAlb;
		private FileNameTextBox tbFile;
		private FileNameTextBox tbFolder;

		public RenameDialog(Album album, Album parentAlbum)
		{
			InitializeComponent();
			Alb = album;
			ParAlb = parentAlbum;
			string dir = Path.GetDirectoryName(album.AlbumPath);
			LoadStrings(Path.GetDirectoryName(dir));
			tbFile.Text = Path.GetFileNameWithoutExtension(album.AlbumPath);
			lbExt.Text = Path.GetExtension(album.AlbumPath);
			tbFolder.Text = Path.GetFileName(dir);
		}

		private void bOK_Click(object sender, EventArgs e)
		{
			string oldDir = Path.GetDirectoryName(Alb.AlbumPath);
			string newDir = Path.Combine(Path.GetDirectoryName(oldDir), tbFolder.Text.Trim());
			string newName = tbFile.Text.Trim() + lbExt.Text;
			try
			{
				// The file is renamed first, inside the old folder, so a name clash stops before
				// anything was moved.
				if (newName != Path.GetFileName(Alb.AlbumPath))
				{
					string newFile = Path.Combine(oldDir, newName);
					if (File.Exists(newFile))
						throw new IOException(String.Format(LsExists, newFile));
					File.Move(Alb.AlbumPath, newFile);
					Alb.AlbumPath = newFile;
				}
				if (newDir != oldDir)
				{
					if (Directory.Exists(newDir) || File.Exists(newDir))
						throw new IOException(String.Format(LsExists, newDir));
					// Moving the folder would carry the parent's album file away from where its
					// own parent looks for it.
					if (IsInside(ParAlb.AlbumPath, oldDir))
						throw new IOException(LsParentInside);
					Directory.Move(oldDir, newDir);
					MovePaths(Alb, oldDir, newDir);
				}
				DialogResult = DialogResult.OK;
			}
			catch (Exception epc)
			{
				MessageBox.Show(epc.Message);
			}
			// Saved after a failure too, so that whatever was already moved is recorded.
			try
			{
				Alb.SaveAlbum();
				ParAlb.SaveAlbum();
			}
			catch (Exception epc)
			{
				MessageBox.Show(epc.Message);
				DialogResult = DialogResult.None;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			bCancel = new Button();
			bOK = new Button();
			lbExt = new Label();
			lbFile = new Label();
			lbFolder = new Label();
			tbFile = new FileNameTextBox(false);
			tbFolder = new FileNameTextBox(false);
			SuspendLayout();
			bCancel.DialogResult = DialogResult.Cancel;
			bCancel.FlatStyle = FlatStyle.System;
			bCancel.Location = new Point(296, 128);
			bCancel.Name = "bCancel";
			bCancel.Size = new Size(88, 23);
			bCancel.TabIndex = 6;
			bCancel.Text = "&Cancel";
			bOK.FlatStyle = FlatStyle.System;
			bOK.Location = new Point(200, 128);
			bOK.Name = "bOK";
			bOK.Size = new Size(88, 23);
			bOK.TabIndex = 5;
			bOK.Text = "&OK";
			bOK.Click += bOK_Click;
			lbFile.Location = new Point(16, 16);
			lbFile.Name = "lbFile";
			lbFile.Size = new Size(368, 16);
			lbFile.TabIndex = 0;
			lbFile.Text = "Name of the album file:";
			tbFile.Location = new Point(16, 33);
			tbFile.Name = "tbFile";
			tbFile.Size = new Size(312, 20);
			tbFile.TabIndex = 1;
			tbFile.TextChanged += tb_TextChanged;
			lbExt.Location = new Point(332, 36);
			lbExt.Name = "lbExt";
			lbExt.Size = new Size(52, 16);
			lbExt.TabIndex = 2;
			lbFolder.Location = new Point(16, 64);
			lbFolder.Name = "lbFolder";
			lbFolder.Size = new Size(368, 28);
			lbFolder.TabIndex = 3;
			lbFolder.Text = "Name of the album's folder:";
			tbFolder.Location = new Point(16, 93);
			tbFolder.Name = "tbFolder";
			tbFolder.Size = new Size(312, 20);
			tbFolder.TabIndex = 4;
			tbFolder.TextChanged += tb_TextChanged;
			AcceptButton = bOK;
			AutoScaleBaseSize = new Size(5, 13);
			CancelButton = bCancel;
			ClientSize = new Size(400, 166);
			Controls.Add(bCancel);
			Controls.Add(bOK);
			Controls.Add(tbFolder);
			Controls.Add(lbFolder);
			Controls.Add(lbExt);
			Controls.Add(tbFile);
			Controls.Add(lbFile);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "RenameDialog";
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Rename album file/folder";
			ResumeLayout(false);
			PerformLayout();
		}

		private static bool IsInside(string path, string dir)
		{
			return path.StartsWith(dir + Path.DirectorySeparatorChar);
		}

		private void LoadStrings(string location)
		{
			Text = VpoResourceManager.GetString("RenAlbFileFol");
			lbFile.Text = VpoResourceManager.GetString("RenFileL");
			lbFolder.Text = String.Format(VpoResourceManager.GetString("RenFolderL"), location);
			bOK.Text = VpoResourceManager.GetString("OK");
			bCancel.Text = VpoResourceManager.GetString("Cancel");
			LsExists = VpoResourceManager.GetString("RenExists");
			LsParentInside = VpoResourceManager.GetString("RenParentInside");
		}

		/// <summary>
		///     Points the album, its photos and thumbnails from oldDir to newDir where they lay in it;
		///     sub-albums whose file lay in it are changed the same way and saved.
		/// </summary>
		private static void MovePaths(Album a, string oldDir, string newDir)
		{
			a.AlbumPath = MovedPath(a.AlbumPath, oldDir, newDir);
			foreach (Photo.Photo p in a.Photos)
			{
				p.Path = MovedPath(p.Path, oldDir, newDir);
				p.Thumbnail = MovedPath(p.Thumbnail, oldDir, newDir);
			}
			foreach (Album sub in a.Albums)
			{
				if (IsInside(sub.AlbumPath, oldDir))
				{
					MovePaths(sub, oldDir, newDir);
					sub.SaveAlbum();
				}
			}
		}

		private static string MovedPath(string path, string oldDir, string newDir)
		{
			if (IsInside(path, oldDir))
				return newDir + path.Substring(oldDir.Length);
			return path;
		}

		private void tb_TextChanged(object sender, EventArgs e)
		{
			bOK.Enabled = tbFile.Text.Trim() != "" && tbFolder.Text.Trim() != "";
		}
	}
}
