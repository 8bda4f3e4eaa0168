/*
 * Dialog asking what to do with a photo that already exists. Each button closes it with its own
 * DialogResult: Yes for overwrite, No for skip, Retry for rename. The checkbox raises
 * CheckedUseThis with its new state on every change. The caption shows the photo path, and the
 * designer texts are replaced by localized strings.
 */
#region

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using VirtualPhotoOrganizer.Util;

#endregion

namespace VirtualPhotoOrganizer.Dialogs
{
	internal class PhotoExistsDialog : Form
	{
		private Button bOverwrite;
		private Button bRename;
		private Button bSkip;
		private CheckBox cbUseThis;
		private Container components;
		private Label lbMain;

		public PhotoExistsDialog()
		{
			InitializeComponent();
			LoadStrings();
		}

		public event UseThisChecked CheckedUseThis;

		/// <summary>
		///     Set the path to the photo which already exists (for display in dialog)
		/// </summary>
		public string PhotoPath
		{
			set { base.Text = value; }
		}

		private void cbUseThis_CheckedChanged(object sender, EventArgs e)
		{
			// The event is raised without a null check, so a handler must be attached before the
			// box can be toggled.
			CheckedUseThis(cbUseThis.Checked);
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
			bOverwrite = new Button();
			bRename = new Button();
			bSkip = new Button();
			cbUseThis = new CheckBox();
			lbMain = new Label();
			SuspendLayout();
			bOverwrite.DialogResult = DialogResult.Yes;
			bOverwrite.FlatStyle = FlatStyle.System;
			bOverwrite.Location = new Point(88, 80);
			bOverwrite.Name = "bOverwrite";
			bOverwrite.Size = new Size(88, 23);
			bOverwrite.TabIndex = 0;
			bOverwrite.Text = "&Overwrite";
			bRename.DialogResult = DialogResult.Retry;
			bRename.FlatStyle = FlatStyle.System;
			bRename.Location = new Point(296, 80);
			bRename.Name = "bRename";
			bRename.Size = new Size(88, 23);
			bRename.TabIndex = 1;
			bRename.Text = "&Rename";
			bSkip.DialogResult = DialogResult.No;
			bSkip.FlatStyle = FlatStyle.System;
			bSkip.Location = new Point(192, 80);
			bSkip.Name = "bSkip";
			bSkip.Size = new Size(88, 23);
			bSkip.TabIndex = 2;
			bSkip.Text = "&Skip";
			cbUseThis.FlatStyle = FlatStyle.System;
			cbUseThis.Location = new Point(24, 112);
			cbUseThis.Name = "cbUseThis";
			cbUseThis.Size = new Size(424, 24);
			cbUseThis.TabIndex = 3;
			cbUseThis.Text = "Use this action for the entire operation";
			cbUseThis.CheckedChanged += cbUseThis_CheckedChanged;
			lbMain.Location = new Point(16, 16);
			lbMain.Name = "lbMain";
			lbMain.Size = new Size(432, 56);
			lbMain.TabIndex = 4;
			lbMain.Text =
				"The above photo already exists in the album. - Do you wish to overwrite the existing file, skip this photo, or rename it so that it can be added to the album?";
			AutoScaleBaseSize = new Size(5, 13);
			ClientSize = new Size(464, 142);
			ControlBox = false;
			Controls.Add(lbMain);
			Controls.Add(cbUseThis);
			Controls.Add(bSkip);
			Controls.Add(bRename);
			Controls.Add(bOverwrite);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "PhotoExistsDialog";
			Text = "PhotoExistsDialog";
			Load += PhotoExistsDialog_Load;
			ResumeLayout(false);
		}

		/// <summary>
		/// Must run after InitializeComponent, whose designer texts it overwrites.
		/// </summary>
		private void LoadStrings()
		{
			lbMain.Text = VpoResourceManager.GetString("Main");
			bOverwrite.Text = VpoResourceManager.GetString("mOverwr");
			bSkip.Text = VpoResourceManager.GetString("Skip");
			bRename.Text = VpoResourceManager.GetString("mRename");
			cbUseThis.Text = VpoResourceManager.GetString("UseThis");
		}

		private void PhotoExistsDialog_Load(object sender, EventArgs e)
		{
			WinAPI.MessageBeep(0x30);
		}

		#region Nested type: UseThisChecked

		public delegate void UseThisChecked(bool isChecked);

		#endregion
	}
}
