/*
 * Finds the burner classes of this assembly by reflection, lists those that report themselves
 * available and refills the drive list each time the chosen burner changes. OK stays disabled
 * until a drive is selected. On OK the choices go into a BurnInfo with a new ProgressDialog and
 * are handed to the selected burner's StartBurningProcess; the button's DialogResult then closes
 * this dialog.
 */
#region

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using VirtualPhotoOrganizer.Burning;
using VirtualPhotoOrganizer.Photo;
using VirtualPhotoOrganizer.Util;

#endregion

namespace VirtualPhotoOrganizer.Dialogs
{
	/// <summary>
	///     Burns an album to disc: the user picks one of the available burners and one of its
	///     drives, names the disc and chooses what else goes on it. OK starts the burn, which goes
	///     on in the background with its own progress window.
	/// </summary>
	internal class BurnDialog : Form
	{
		private Album Album;
		private Button bCancel;
		private Button bOK;
		private CheckBox cbAutorun;
		private CheckBox cbRootAlbum;
		private CheckBox cbViewer;
		private ComboBox cmbBurners;
		private ComboBox cmbDrives;
		private Container components;
		private Label lbBurner;
		private Label lbDiscName;
		private Label lbDrive;
		private TextBox tbDiscName;

		public BurnDialog(Album album)
		{
			InitializeComponent();
			LoadStrings();
			Album = album;
			// The disc name defaults to the album's name; the text box holds at most 32
			// characters.
			tbDiscName.Text = album.AlbumName;
			ListBurners();
		}

		/// <summary>
		///     Lists each class of the program marked [IsBurnInterface] whose IsAvailable is true,
		///     shown by its ToString().
		/// </summary>
		private void ListBurners()
		{
			// Only this assembly is scanned, so a burner must be compiled into the program to be
			// listed.
			foreach (Type t in typeof(BurnDialog).Assembly.GetTypes())
			{
				if (t.IsDefined(typeof(IsBurnInterface), false))
				{
					// CreateInstance needs a public parameterless constructor, and the cast throws
					// for a marked type that does not implement IBurn.
					IBurn burner = (IBurn) Activator.CreateInstance(t);
					if (burner.IsAvailable)
						cmbBurners.Items.Add(burner);
				}
			}
			// Setting the index raises SelectedIndexChanged, which fills the drive list and
			// enables OK; with no burners OK stays disabled as set up in InitializeComponent.
			if (cmbBurners.Items.Count > 0)
				cmbBurners.SelectedIndex = 0;
		}

		private void bOK_Click(object sender, EventArgs e)
		{
			BurnInfo bi = new BurnInfo();
			bi.RootAlbum = Album;
			bi.DiscName = tbDiscName.Text;
			// Drive is the index into the list GetDrives returned, not a drive name.
			bi.Drive = cmbDrives.SelectedIndex;
			bi.IncludeVpoViewer = cbViewer.Checked;
			// The autorun file starts the viewer, so it is only made when the viewer goes along.
			bi.CreateAutorun = cbViewer.Checked && cbAutorun.Checked;
			bi.CreateCdRootAlbum = cbRootAlbum.Checked;
			bi.UpdateInterface = new ProgressDialog();
			((IBurn) cmbBurners.SelectedItem).StartBurningProcess(bi);
		}

		private void cbViewer_CheckedChanged(object sender, EventArgs e)
		{
			// Unchecking the viewer disables the autorun box but keeps its check, which bOK_Click
			// then ignores.
			cbAutorun.Enabled = cbViewer.Checked;
		}

		private void cmbBurners_SelectedIndexChanged(object sender, EventArgs e)
		{
			cmbDrives.Items.Clear();
			cmbDrives.Items.AddRange(((IBurn) cmbBurners.SelectedItem).GetDrives());
			if (cmbDrives.Items.Count > 0)
				cmbDrives.SelectedIndex = 0;
			// A burner with no drives leaves SelectedIndex at -1, so OK is disabled and no burn
			// can start without a drive.
			bOK.Enabled = cmbDrives.SelectedIndex >= 0;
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
			cbAutorun = new CheckBox();
			cbRootAlbum = new CheckBox();
			cbViewer = new CheckBox();
			cmbBurners = new ComboBox();
			cmbDrives = new ComboBox();
			lbBurner = new Label();
			lbDiscName = new Label();
			lbDrive = new Label();
			tbDiscName = new TextBox();
			SuspendLayout();
			bCancel.DialogResult = DialogResult.Cancel;
			bCancel.FlatStyle = FlatStyle.System;
			bCancel.Location = new Point(296, 192);
			bCancel.Name = "bCancel";
			bCancel.Size = new Size(88, 23);
			bCancel.TabIndex = 10;
			bCancel.Text = "&Cancel";
			bOK.DialogResult = DialogResult.OK;
			bOK.Enabled = false;
			bOK.FlatStyle = FlatStyle.System;
			bOK.Location = new Point(200, 192);
			bOK.Name = "bOK";
			bOK.Size = new Size(88, 23);
			bOK.TabIndex = 9;
			bOK.Text = "&OK";
			bOK.Click += bOK_Click;
			cbAutorun.Enabled = false;
			cbAutorun.FlatStyle = FlatStyle.System;
			cbAutorun.Location = new Point(32, 128);
			cbAutorun.Name = "cbAutorun";
			cbAutorun.Size = new Size(352, 24);
			cbAutorun.TabIndex = 7;
			cbAutorun.Text = "Create an &autorun file that starts the viewer";
			cbRootAlbum.FlatStyle = FlatStyle.System;
			cbRootAlbum.Location = new Point(16, 152);
			cbRootAlbum.Name = "cbRootAlbum";
			cbRootAlbum.Size = new Size(368, 24);
			cbRootAlbum.TabIndex = 8;
			cbRootAlbum.Text = "Put the album's &file on the disc as its root album";
			cbViewer.FlatStyle = FlatStyle.System;
			cbViewer.Location = new Point(16, 104);
			cbViewer.Name = "cbViewer";
			cbViewer.Size = new Size(368, 24);
			cbViewer.TabIndex = 6;
			cbViewer.Text = "&Include the viewer on the disc";
			cbViewer.CheckedChanged += cbViewer_CheckedChanged;
			cmbBurners.DropDownStyle = ComboBoxStyle.DropDownList;
			cmbBurners.Location = new Point(112, 14);
			cmbBurners.Name = "cmbBurners";
			cmbBurners.Size = new Size(272, 21);
			cmbBurners.TabIndex = 1;
			cmbBurners.SelectedIndexChanged += cmbBurners_SelectedIndexChanged;
			cmbDrives.DropDownStyle = ComboBoxStyle.DropDownList;
			cmbDrives.Location = new Point(112, 44);
			cmbDrives.Name = "cmbDrives";
			cmbDrives.Size = new Size(272, 21);
			cmbDrives.TabIndex = 3;
			lbBurner.Location = new Point(16, 17);
			lbBurner.Name = "lbBurner";
			lbBurner.Size = new Size(96, 16);
			lbBurner.TabIndex = 0;
			lbBurner.Text = "&Burner:";
			lbDiscName.Location = new Point(16, 77);
			lbDiscName.Name = "lbDiscName";
			lbDiscName.Size = new Size(96, 16);
			lbDiscName.TabIndex = 4;
			lbDiscName.Text = "Disc &name:";
			lbDrive.Location = new Point(16, 47);
			lbDrive.Name = "lbDrive";
			lbDrive.Size = new Size(96, 16);
			lbDrive.TabIndex = 2;
			lbDrive.Text = "&Drive:";
			tbDiscName.Location = new Point(112, 74);
			tbDiscName.MaxLength = 32;
			tbDiscName.Name = "tbDiscName";
			tbDiscName.Size = new Size(272, 20);
			tbDiscName.TabIndex = 5;
			AcceptButton = bOK;
			AutoScaleBaseSize = new Size(5, 13);
			CancelButton = bCancel;
			ClientSize = new Size(400, 230);
			Controls.Add(bCancel);
			Controls.Add(bOK);
			Controls.Add(cbRootAlbum);
			Controls.Add(cbAutorun);
			Controls.Add(cbViewer);
			Controls.Add(tbDiscName);
			Controls.Add(lbDiscName);
			Controls.Add(cmbDrives);
			Controls.Add(lbDrive);
			Controls.Add(cmbBurners);
			Controls.Add(lbBurner);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "BurnDialog";
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Burn album to CD";
			ResumeLayout(false);
			PerformLayout();
		}

		private void LoadStrings()
		{
			Text = VpoResourceManager.GetString("BurnAlbum");
			lbBurner.Text = VpoResourceManager.GetString("BurnerL");
			lbDrive.Text = VpoResourceManager.GetString("DriveL");
			lbDiscName.Text = VpoResourceManager.GetString("DiscNameL");
			cbViewer.Text = VpoResourceManager.GetString("IncludeViewer");
			cbAutorun.Text = VpoResourceManager.GetString("CreateAutorun");
			cbRootAlbum.Text = VpoResourceManager.GetString("CdRootAlbum");
			bOK.Text = VpoResourceManager.GetString("OK");
			bCancel.Text = VpoResourceManager.GetString("Cancel");
		}
	}
}
