/*
 * Collects a name and a folder for a new album. The folder box is filled with Path.Combine of a
 * base folder and the trimmed name until a key press in that box sets PathEdited; browsing
 * replaces the base and clears the flag. OK is enabled only while both trimmed fields are
 * non-empty, and the caller reads AlbumName and AlbumPath once the dialog closes with OK.
 */
#region

using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using VirtualPhotoOrganizer.Controls;
using VirtualPhotoOrganizer.Util;

#endregion

namespace VirtualPhotoOrganizer.Dialogs
{
	/// <summary>
	///     Asks for the name of a new album and the folder that will hold its file and photos. The
	///     folder follows the name (e.g. "My Pictures/Trips") until the user types a folder or
	///     browses for the place to create it in.
	/// </summary>
	internal class AddAlbumDialog : Form
	{
		private Button bBrowse;
		private Button bCancel;
		private Button bOK;
		private string BaseFolder;
		private Container components;
		private Label lbName;
		private Label lbPath;
		private string LsBrowse;
		private bool PathEdited;
		private FileNameTextBox tbName;
		private TextBox tbPath;

		public AddAlbumDialog()
		{
			InitializeComponent();
			LoadStrings();
			BaseFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
			// GetFolderPath returns an empty string when the special folder is not defined, so the
			// user profile stands in.
			if (BaseFolder == "")
				BaseFolder = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
			// Fills the folder box before the dialog shows; the TextChanged handler then runs
			// UpdateOK, which leaves OK disabled because the name is still empty.
			UpdatePath();
		}

		/// <summary>
		///     The name the user entered
		/// </summary>
		public string AlbumName
		{
			// Trimming makes a name of only spaces count as empty in UpdateOK.
			get { return tbName.Text.Trim(); }
		}

		/// <summary>
		///     The folder of the album (it may not exist yet)
		/// </summary>
		public string AlbumPath
		{
			get { return tbPath.Text.Trim(); }
		}

		private void bBrowse_Click(object sender, EventArgs e)
		{
			using (FolderBrowserDialog fd = new FolderBrowserDialog())
			{
				fd.Description = LsBrowse;
				fd.SelectedPath = BaseFolder;
				if (fd.ShowDialog(this) == DialogResult.OK)
				{
					BaseFolder = fd.SelectedPath;
					// Clearing the flag lets the name drive the folder again, now below the new
					// base.
					PathEdited = false;
					UpdatePath();
				}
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
			bBrowse = new Button();
			bCancel = new Button();
			bOK = new Button();
			lbName = new Label();
			lbPath = new Label();
			tbName = new FileNameTextBox(false);
			tbPath = new TextBox();
			SuspendLayout();
			bBrowse.FlatStyle = FlatStyle.System;
			bBrowse.Location = new Point(352, 79);
			bBrowse.Name = "bBrowse";
			bBrowse.Size = new Size(32, 23);
			bBrowse.TabIndex = 4;
			bBrowse.Text = "...";
			bBrowse.Click += bBrowse_Click;
			bCancel.DialogResult = DialogResult.Cancel;
			bCancel.FlatStyle = FlatStyle.System;
			bCancel.Location = new Point(296, 120);
			bCancel.Name = "bCancel";
			bCancel.Size = new Size(88, 23);
			bCancel.TabIndex = 6;
			bCancel.Text = "&Cancel";
			bOK.DialogResult = DialogResult.OK;
			bOK.Enabled = false;
			bOK.FlatStyle = FlatStyle.System;
			bOK.Location = new Point(200, 120);
			bOK.Name = "bOK";
			bOK.Size = new Size(88, 23);
			bOK.TabIndex = 5;
			bOK.Text = "&OK";
			lbName.Location = new Point(16, 16);
			lbName.Name = "lbName";
			lbName.Size = new Size(368, 16);
			lbName.TabIndex = 0;
			lbName.Text = "Album name:";
			lbPath.Location = new Point(16, 64);
			lbPath.Name = "lbPath";
			lbPath.Size = new Size(368, 16);
			lbPath.TabIndex = 2;
			lbPath.Text = "Album folder:";
			tbName.Location = new Point(16, 33);
			tbName.Name = "tbName";
			tbName.Size = new Size(368, 20);
			tbName.TabIndex = 1;
			tbName.TextChanged += tbName_TextChanged;
			tbPath.Location = new Point(16, 81);
			tbPath.Name = "tbPath";
			tbPath.Size = new Size(328, 20);
			tbPath.TabIndex = 3;
			tbPath.KeyPress += tbPath_KeyPress;
			tbPath.TextChanged += tbPath_TextChanged;
			AcceptButton = bOK;
			AutoScaleBaseSize = new Size(5, 13);
			CancelButton = bCancel;
			ClientSize = new Size(400, 158);
			Controls.Add(bCancel);
			Controls.Add(bOK);
			Controls.Add(bBrowse);
			Controls.Add(tbPath);
			Controls.Add(lbPath);
			Controls.Add(tbName);
			Controls.Add(lbName);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "AddAlbumDialog";
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Add album";
			ResumeLayout(false);
			PerformLayout();
		}

		private void LoadStrings()
		{
			Text = VpoResourceManager.GetString("AddAlbum");
			lbName.Text = VpoResourceManager.GetString("AlbumNameL");
			lbPath.Text = VpoResourceManager.GetString("AlbumFolderL");
			bOK.Text = VpoResourceManager.GetString("OK");
			bCancel.Text = VpoResourceManager.GetString("Cancel");
			LsBrowse = VpoResourceManager.GetString("AlbumFolderBrowse");
		}

		private void tbName_TextChanged(object sender, EventArgs e)
		{
			// Setting the folder box's text also raises its TextChanged, which calls UpdateOK; the
			// direct call covers the case where the folder was edited and does not change.
			if (!PathEdited)
				UpdatePath();
			UpdateOK();
		}

		private void tbPath_KeyPress(object sender, KeyPressEventArgs e)
		{
			// From now on the folder is the user's and no longer follows the name.
			PathEdited = true;
		}

		private void tbPath_TextChanged(object sender, EventArgs e)
		{
			UpdateOK();
		}

		private void UpdateOK()
		{
			bOK.Enabled = AlbumName != "" && AlbumPath != "";
		}

		private void UpdatePath()
		{
			// Example: base "D:\Photos" and name "Trips" give "D:\Photos\Trips"; an empty name
			// gives the base itself.
			tbPath.Text = Path.Combine(BaseFolder, AlbumName);
		}
	}
}
