/*
 * Shows read-only facts about one album, read once in the constructor, so the labels do not follow
 * later changes to the album. The Close button is both AcceptButton and CancelButton, so Enter and
 * Escape close the window as well.
 */
#region

using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using VirtualPhotoOrganizer.Photo;
using VirtualPhotoOrganizer.Util;

#endregion

namespace VirtualPhotoOrganizer.Dialogs
{
	/// <summary>
	///     Non-modal window with the details of an album: name, album file, folder, number of
	///     photos and of sub-albums.
	/// </summary>
	internal class AlbumProp : Form
	{
		private Button bClose;
		private Container components;
		private Label lbFile;
		private Label lbFolder;
		private Label lbLFile;
		private Label lbLFolder;
		private Label lbLName;
		private Label lbLPhotos;
		private Label lbLSubAlbums;
		private Label lbName;
		private Label lbPhotos;
		private Label lbSubAlbums;

		public AlbumProp(Album a)
		{
			InitializeComponent();
			LoadStrings(a.AlbumName);
			lbName.Text = a.AlbumName;
			// File name and folder are both split from AlbumPath: a path of "D:\Albums\Trips"
			// shows "Trips" as file and "D:\Albums" as folder.
			lbFile.Text = Path.GetFileName(a.AlbumPath);
			lbFolder.Text = Path.GetDirectoryName(a.AlbumPath);
			lbPhotos.Text = a.PhotosCount.ToString();
			// Counts only the direct sub-albums, not the ones below them.
			lbSubAlbums.Text = a.Albums.Count.ToString();
		}

		private void bClose_Click(object sender, EventArgs e)
		{
			Close();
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
			bClose = new Button();
			lbFile = new Label();
			lbFolder = new Label();
			lbLFile = new Label();
			lbLFolder = new Label();
			lbLName = new Label();
			lbLPhotos = new Label();
			lbLSubAlbums = new Label();
			lbName = new Label();
			lbPhotos = new Label();
			lbSubAlbums = new Label();
			SuspendLayout();
			bClose.FlatStyle = FlatStyle.System;
			bClose.Location = new Point(312, 176);
			bClose.Name = "bClose";
			bClose.Size = new Size(88, 23);
			bClose.TabIndex = 0;
			bClose.Text = "&Close";
			bClose.Click += bClose_Click;
			lbLName.Location = new Point(16, 16);
			lbLName.Name = "lbLName";
			lbLName.Size = new Size(112, 16);
			lbLName.Text = "Name:";
			lbName.Location = new Point(128, 16);
			lbName.Name = "lbName";
			lbName.Size = new Size(272, 16);
			lbLFile.Location = new Point(16, 44);
			lbLFile.Name = "lbLFile";
			lbLFile.Size = new Size(112, 16);
			lbLFile.Text = "Album file:";
			lbFile.Location = new Point(128, 44);
			lbFile.Name = "lbFile";
			lbFile.Size = new Size(272, 16);
			lbLFolder.Location = new Point(16, 72);
			lbLFolder.Name = "lbLFolder";
			lbLFolder.Size = new Size(112, 16);
			lbLFolder.Text = "Album folder:";
			lbFolder.Location = new Point(128, 72);
			lbFolder.Name = "lbFolder";
			lbFolder.Size = new Size(272, 32);
			lbLPhotos.Location = new Point(16, 112);
			lbLPhotos.Name = "lbLPhotos";
			lbLPhotos.Size = new Size(112, 16);
			lbLPhotos.Text = "Photos:";
			lbPhotos.Location = new Point(128, 112);
			lbPhotos.Name = "lbPhotos";
			lbPhotos.Size = new Size(272, 16);
			lbLSubAlbums.Location = new Point(16, 140);
			lbLSubAlbums.Name = "lbLSubAlbums";
			lbLSubAlbums.Size = new Size(112, 16);
			lbLSubAlbums.Text = "Sub-albums:";
			lbSubAlbums.Location = new Point(128, 140);
			lbSubAlbums.Name = "lbSubAlbums";
			lbSubAlbums.Size = new Size(272, 16);
			AcceptButton = bClose;
			AutoScaleBaseSize = new Size(5, 13);
			CancelButton = bClose;
			ClientSize = new Size(416, 214);
			Controls.Add(lbSubAlbums);
			Controls.Add(lbLSubAlbums);
			Controls.Add(lbPhotos);
			Controls.Add(lbLPhotos);
			Controls.Add(lbFolder);
			Controls.Add(lbLFolder);
			Controls.Add(lbFile);
			Controls.Add(lbLFile);
			Controls.Add(lbName);
			Controls.Add(lbLName);
			Controls.Add(bClose);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "AlbumProp";
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterScreen;
			Text = "AlbumProp";
			ResumeLayout(false);
		}

		private void LoadStrings(string albumName)
		{
			// The localized title is a format string that takes the album name as its first
			// argument.
			Text = String.Format(VpoResourceManager.GetString("AlbumPropTitle"), albumName);
			lbLName.Text = VpoResourceManager.GetString("Name");
			lbLFile.Text = VpoResourceManager.GetString("AlbumFileL");
			lbLFolder.Text = VpoResourceManager.GetString("AlbumFolderL");
			lbLPhotos.Text = VpoResourceManager.GetString("PhotoCountL");
			lbLSubAlbums.Text = VpoResourceManager.GetString("SubAlbumCountL");
			bClose.Text = VpoResourceManager.GetString("Close");
		}
	}
}
