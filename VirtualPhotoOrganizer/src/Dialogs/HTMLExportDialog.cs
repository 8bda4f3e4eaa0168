/*
 * Collects the export settings and hands them to an HTMLExporter along with a new ProgressDialog
 * and ExportDone as its finish callback. The radio buttons drive UpdateMode, so only the inputs
 * the chosen picture mode reads are enabled, while the two text boxes decide whether OK can be
 * pressed. The colours are read from the swatch labels when OK is clicked. bOK_Click must create
 * dialogThread before the export starts, because ExportDone later posts the closing message
 * through it and then disposes it.
 */
#region

using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using VirtualPhotoOrganizer.Photo;
using VirtualPhotoOrganizer.Util;

#endregion

namespace VirtualPhotoOrganizer.Dialogs
{
	/// <summary>
	///     Asks where and how to export an album as HTML pages, then starts the export; the
	///     pictures are copied, recompressed at a JPEG quality or resized to fit width x height.
	/// </summary>
	internal class HTMLExportDialog : Form
	{
		/// <summary>
		/// Album whose Photos list is exported.
		/// </summary>
		private Album Album;
		private Button bBgColor;
		private Button bBrowse;
		private Button bCancel;
		private Button bOK;
		private Button bTextColor;
		private ComboBox cbInterp;
		private CheckBox cbDesc;
		/// <summary>
		/// Created in bOK_Click on the UI thread and disposed by the delegate that ExportDone
		/// posts.
		/// </summary>
		private Control dialogThread;
		private Container components;
		private GroupBox gbPictures;
		private Label lbBgColor;
		private Label lbDest;
		private Label lbHeight;
		private Label lbIndex;
		private Label lbInterp;
		private Label lbQuality;
		private Label lbTextColor;
		private Label lbWidth;
		private string LsBrowse;
		private string LsDone;
		private string LsUserAbort;
		private NumericUpDown nudHeight;
		private NumericUpDown nudQuality;
		private NumericUpDown nudWidth;
		private RadioButton rbCopy;
		private RadioButton rbRecompress;
		private RadioButton rbResize;
		private TextBox tbDest;
		private TextBox tbIndex;

		/// <summary>
		/// LoadStrings must run after InitializeComponent, because it overwrites the designer's
		/// English texts. UpdateMode then disables quality, size and interpolation, because rbCopy
		/// starts checked.
		/// </summary>
		public HTMLExportDialog(Album album)
		{
			InitializeComponent();
			LoadStrings();
			Album = album;
			cbInterp.Items.AddRange(new object[]
				{
					InterpolationMode.NearestNeighbor, InterpolationMode.Bilinear, InterpolationMode.Bicubic,
					InterpolationMode.HighQualityBilinear, InterpolationMode.HighQualityBicubic
				});
			// With the DropDownList style the user can only switch between items, so an item stays
			// selected and the cast in bOK_Click has a value.
			cbInterp.SelectedItem = InterpolationMode.HighQualityBicubic;
			UpdateMode();
		}

		/// <summary>
		/// Setting tbDest.Text raises tb_TextChanged, which re-checks OK. Cancelling leaves any
		/// typed path alone.
		/// </summary>
		private void bBrowse_Click(object sender, EventArgs e)
		{
			using (FolderBrowserDialog fd = new FolderBrowserDialog())
			{
				fd.Description = LsBrowse;
				fd.SelectedPath = tbDest.Text;
				if (fd.ShowDialog(this) == DialogResult.OK)
					tbDest.Text = fd.SelectedPath;
			}
		}

		/// <summary>
		///     The colour is kept as the swatch label's BackColor.
		/// </summary>
		private void bColor_Click(object sender, EventArgs e)
		{
			// Both colour buttons share this handler, and the sender picks the swatch.
			Label swatch = sender == bBgColor ? lbBgColor : lbTextColor;
			using (ColorDialog cd = new ColorDialog())
			{
				cd.Color = swatch.BackColor;
				if (cd.ShowDialog(this) == DialogResult.OK)
					swatch.BackColor = cd.Color;
			}
		}

		private void bOK_Click(object sender, EventArgs e)
		{
			// This dialog's handle is gone once the export ends, so a control of its own, made on
			// this thread, takes the done message there.
			dialogThread = new Control();
			dialogThread.CreateControl();
			// bOK has DialogResult OK, so the form closes after this handler returns.
			HTMLExporter exporter = new HTMLExporter(Album.Photos, cbDesc.Checked, "en", new ProgressDialog(),
				ExportDone);
			// Trimmed just as tb_TextChanged trims, so a whitespace-only entry never reaches the
			// exporter.
			string dest = tbDest.Text.Trim();
			string index = tbIndex.Text.Trim();
			// Picks the Export overload. Copy passes only colours, recompress adds quality
			// (default 85), and resize adds width, height, quality and interpolation (defaults
			// 800, 600, 85, HighQualityBicubic).
			if (rbCopy.Checked)
				exporter.Export(dest, index, lbBgColor.BackColor, lbTextColor.BackColor);
			else if (rbRecompress.Checked)
				exporter.Export(dest, index, lbBgColor.BackColor, lbTextColor.BackColor, (int)nudQuality.Value);
			else
				exporter.Export(dest, index, lbBgColor.BackColor, lbTextColor.BackColor, (int)nudWidth.Value,
					(int)nudHeight.Value, (int)nudQuality.Value, (InterpolationMode)cbInterp.SelectedItem);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		///     Called on the exporter's thread after it has posted the progress window's close; the
		///     message is posted to this dialog's thread behind that close, so the progress window is
		///     gone before the message box disables the other windows. The argument is the cancel
		///     flag.
		/// </summary>
		private void ExportDone(bool cancelled)
		{
			// BeginInvoke needs the handle made by CreateControl in bOK_Click. The control is
			// disposed only after MessageBox.Show returns.
			dialogThread.BeginInvoke((MethodInvoker)delegate
				{
					MessageBox.Show(cancelled ? LsUserAbort : LsDone);
					dialogThread.Dispose();
				});
		}

		/// <summary>
		/// Quality has only a minimum of 1, so the NumericUpDown default maximum of 100 applies.
		/// Width and height range from 1 to 10000. OK starts disabled until both text boxes hold
		/// text.
		/// </summary>
		private void InitializeComponent()
		{
			bBgColor = new Button();
			bBrowse = new Button();
			bCancel = new Button();
			bOK = new Button();
			bTextColor = new Button();
			cbDesc = new CheckBox();
			cbInterp = new ComboBox();
			gbPictures = new GroupBox();
			lbBgColor = new Label();
			lbDest = new Label();
			lbHeight = new Label();
			lbIndex = new Label();
			lbInterp = new Label();
			lbQuality = new Label();
			lbTextColor = new Label();
			lbWidth = new Label();
			nudHeight = new NumericUpDown();
			nudQuality = new NumericUpDown();
			nudWidth = new NumericUpDown();
			rbCopy = new RadioButton();
			rbRecompress = new RadioButton();
			rbResize = new RadioButton();
			tbDest = new TextBox();
			tbIndex = new TextBox();
			gbPictures.SuspendLayout();
			((ISupportInitialize)nudHeight).BeginInit();
			((ISupportInitialize)nudQuality).BeginInit();
			((ISupportInitialize)nudWidth).BeginInit();
			SuspendLayout();
			lbDest.Location = new Point(16, 16);
			lbDest.Name = "lbDest";
			lbDest.Size = new Size(368, 16);
			lbDest.TabIndex = 0;
			lbDest.Text = "Destination folder:";
			tbDest.Location = new Point(16, 33);
			tbDest.Name = "tbDest";
			tbDest.Size = new Size(328, 20);
			tbDest.TabIndex = 1;
			tbDest.TextChanged += tb_TextChanged;
			bBrowse.FlatStyle = FlatStyle.System;
			bBrowse.Location = new Point(352, 31);
			bBrowse.Name = "bBrowse";
			bBrowse.Size = new Size(32, 23);
			bBrowse.TabIndex = 2;
			bBrowse.Text = "...";
			bBrowse.Click += bBrowse_Click;
			lbIndex.Location = new Point(16, 64);
			lbIndex.Name = "lbIndex";
			lbIndex.Size = new Size(368, 16);
			lbIndex.TabIndex = 3;
			lbIndex.Text = "Index page:";
			tbIndex.Location = new Point(16, 81);
			tbIndex.Name = "tbIndex";
			tbIndex.Size = new Size(368, 20);
			tbIndex.TabIndex = 4;
			tbIndex.Text = "index.htm";
			tbIndex.TextChanged += tb_TextChanged;
			bBgColor.FlatStyle = FlatStyle.System;
			bBgColor.Location = new Point(16, 112);
			bBgColor.Name = "bBgColor";
			bBgColor.Size = new Size(120, 23);
			bBgColor.TabIndex = 5;
			bBgColor.Text = "&Background colour...";
			bBgColor.Click += bColor_Click;
			lbBgColor.BackColor = Color.White;
			lbBgColor.BorderStyle = BorderStyle.FixedSingle;
			lbBgColor.Location = new Point(144, 112);
			lbBgColor.Name = "lbBgColor";
			lbBgColor.Size = new Size(40, 23);
			lbBgColor.TabIndex = 6;
			bTextColor.FlatStyle = FlatStyle.System;
			bTextColor.Location = new Point(216, 112);
			bTextColor.Name = "bTextColor";
			bTextColor.Size = new Size(120, 23);
			bTextColor.TabIndex = 7;
			bTextColor.Text = "&Text colour...";
			bTextColor.Click += bColor_Click;
			lbTextColor.BackColor = Color.Black;
			lbTextColor.BorderStyle = BorderStyle.FixedSingle;
			lbTextColor.Location = new Point(344, 112);
			lbTextColor.Name = "lbTextColor";
			lbTextColor.Size = new Size(40, 23);
			lbTextColor.TabIndex = 8;
			cbDesc.Checked = true;
			cbDesc.CheckState = CheckState.Checked;
			cbDesc.FlatStyle = FlatStyle.System;
			cbDesc.Location = new Point(16, 144);
			cbDesc.Name = "cbDesc";
			cbDesc.Size = new Size(368, 24);
			cbDesc.TabIndex = 9;
			cbDesc.Text = "Export &descriptions";
			gbPictures.Controls.Add(rbCopy);
			gbPictures.Controls.Add(rbRecompress);
			gbPictures.Controls.Add(rbResize);
			gbPictures.Controls.Add(lbWidth);
			gbPictures.Controls.Add(nudWidth);
			gbPictures.Controls.Add(lbHeight);
			gbPictures.Controls.Add(nudHeight);
			gbPictures.Controls.Add(lbQuality);
			gbPictures.Controls.Add(nudQuality);
			gbPictures.Controls.Add(lbInterp);
			gbPictures.Controls.Add(cbInterp);
			gbPictures.FlatStyle = FlatStyle.System;
			gbPictures.Location = new Point(16, 176);
			gbPictures.Name = "gbPictures";
			gbPictures.Size = new Size(368, 176);
			gbPictures.TabIndex = 10;
			gbPictures.TabStop = false;
			gbPictures.Text = "Pictures";
			rbCopy.Checked = true;
			rbCopy.FlatStyle = FlatStyle.System;
			rbCopy.Location = new Point(16, 20);
			rbCopy.Name = "rbCopy";
			rbCopy.Size = new Size(336, 20);
			rbCopy.TabIndex = 0;
			rbCopy.TabStop = true;
			rbCopy.Text = "Copy the pictures unchanged";
			rbCopy.CheckedChanged += rb_CheckedChanged;
			rbRecompress.FlatStyle = FlatStyle.System;
			rbRecompress.Location = new Point(16, 42);
			rbRecompress.Name = "rbRecompress";
			rbRecompress.Size = new Size(336, 20);
			rbRecompress.TabIndex = 1;
			rbRecompress.Text = "Recompress them as JPEG";
			rbRecompress.CheckedChanged += rb_CheckedChanged;
			rbResize.FlatStyle = FlatStyle.System;
			rbResize.Location = new Point(16, 64);
			rbResize.Name = "rbResize";
			rbResize.Size = new Size(336, 20);
			rbResize.TabIndex = 2;
			rbResize.Text = "Resize them to fit";
			rbResize.CheckedChanged += rb_CheckedChanged;
			lbWidth.Location = new Point(32, 92);
			lbWidth.Name = "lbWidth";
			lbWidth.Size = new Size(96, 16);
			lbWidth.TabIndex = 3;
			lbWidth.Text = "Width:";
			nudWidth.Location = new Point(128, 90);
			nudWidth.Maximum = new decimal(new int[] {10000, 0, 0, 0});
			nudWidth.Minimum = new decimal(new int[] {1, 0, 0, 0});
			nudWidth.Name = "nudWidth";
			nudWidth.Size = new Size(72, 20);
			nudWidth.TabIndex = 4;
			nudWidth.Value = new decimal(new int[] {800, 0, 0, 0});
			lbHeight.Location = new Point(32, 116);
			lbHeight.Name = "lbHeight";
			lbHeight.Size = new Size(96, 16);
			lbHeight.TabIndex = 5;
			lbHeight.Text = "Height:";
			nudHeight.Location = new Point(128, 114);
			nudHeight.Maximum = new decimal(new int[] {10000, 0, 0, 0});
			nudHeight.Minimum = new decimal(new int[] {1, 0, 0, 0});
			nudHeight.Name = "nudHeight";
			nudHeight.Size = new Size(72, 20);
			nudHeight.TabIndex = 6;
			nudHeight.Value = new decimal(new int[] {600, 0, 0, 0});
			lbInterp.Location = new Point(32, 140);
			lbInterp.Name = "lbInterp";
			lbInterp.Size = new Size(96, 16);
			lbInterp.TabIndex = 7;
			lbInterp.Text = "Interpolation:";
			cbInterp.DropDownStyle = ComboBoxStyle.DropDownList;
			cbInterp.Location = new Point(128, 138);
			cbInterp.Name = "cbInterp";
			cbInterp.Size = new Size(224, 21);
			cbInterp.TabIndex = 8;
			lbQuality.Location = new Point(216, 92);
			lbQuality.Name = "lbQuality";
			lbQuality.Size = new Size(80, 16);
			lbQuality.TabIndex = 9;
			lbQuality.Text = "JPEG quality:";
			nudQuality.Location = new Point(296, 90);
			nudQuality.Minimum = new decimal(new int[] {1, 0, 0, 0});
			nudQuality.Name = "nudQuality";
			nudQuality.Size = new Size(56, 20);
			nudQuality.TabIndex = 10;
			nudQuality.Value = new decimal(new int[] {85, 0, 0, 0});
			bOK.DialogResult = DialogResult.OK;
			bOK.Enabled = false;
			bOK.FlatStyle = FlatStyle.System;
			bOK.Location = new Point(200, 368);
			bOK.Name = "bOK";
			bOK.Size = new Size(88, 23);
			bOK.TabIndex = 11;
			bOK.Text = "&OK";
			bOK.Click += bOK_Click;
			bCancel.DialogResult = DialogResult.Cancel;
			bCancel.FlatStyle = FlatStyle.System;
			bCancel.Location = new Point(296, 368);
			bCancel.Name = "bCancel";
			bCancel.Size = new Size(88, 23);
			bCancel.TabIndex = 12;
			bCancel.Text = "&Cancel";
			AcceptButton = bOK;
			AutoScaleBaseSize = new Size(5, 13);
			CancelButton = bCancel;
			ClientSize = new Size(400, 406);
			Controls.Add(bCancel);
			Controls.Add(bOK);
			Controls.Add(gbPictures);
			Controls.Add(cbDesc);
			Controls.Add(lbTextColor);
			Controls.Add(bTextColor);
			Controls.Add(lbBgColor);
			Controls.Add(bBgColor);
			Controls.Add(tbIndex);
			Controls.Add(lbIndex);
			Controls.Add(bBrowse);
			Controls.Add(tbDest);
			Controls.Add(lbDest);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "HTMLExportDialog";
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Export as HTML";
			gbPictures.ResumeLayout(false);
			((ISupportInitialize)nudHeight).EndInit();
			((ISupportInitialize)nudQuality).EndInit();
			((ISupportInitialize)nudWidth).EndInit();
			ResumeLayout(false);
			PerformLayout();
		}

		/// <summary>
		/// LsBrowse, LsDone and LsUserAbort are kept for the folder browser and the final message
		/// box.
		/// </summary>
		private void LoadStrings()
		{
			Text = VpoResourceManager.GetString("HTMLExpTitle");
			lbDest.Text = VpoResourceManager.GetString("HTMLDestL");
			lbIndex.Text = VpoResourceManager.GetString("HTMLIndexL");
			bBgColor.Text = VpoResourceManager.GetString("HTMLBgColor");
			bTextColor.Text = VpoResourceManager.GetString("HTMLTextColor");
			cbDesc.Text = VpoResourceManager.GetString("HTMLExpDesc");
			gbPictures.Text = VpoResourceManager.GetString("HTMLPictures");
			rbCopy.Text = VpoResourceManager.GetString("HTMLCopy");
			rbRecompress.Text = VpoResourceManager.GetString("HTMLRecompress");
			rbResize.Text = VpoResourceManager.GetString("HTMLResize");
			lbWidth.Text = VpoResourceManager.GetString("Width");
			lbHeight.Text = VpoResourceManager.GetString("Height");
			lbQuality.Text = VpoResourceManager.GetString("HTMLQualityL");
			lbInterp.Text = VpoResourceManager.GetString("HTMLInterpL");
			bOK.Text = VpoResourceManager.GetString("OK");
			bCancel.Text = VpoResourceManager.GetString("Cancel");
			LsBrowse = VpoResourceManager.GetString("HTMLDestBrowse");
			LsDone = VpoResourceManager.GetString("HTMLDone");
			LsUserAbort = VpoResourceManager.GetString("UserAbort");
		}

		/// <summary>
		/// Raised for both the button being unchecked and the one being checked. UpdateMode reads
		/// the current state, so handling it twice gives the same result.
		/// </summary>
		private void rb_CheckedChanged(object sender, EventArgs e)
		{
			UpdateMode();
		}

		private void tb_TextChanged(object sender, EventArgs e)
		{
			// Example: a destination of spaces plus "index.htm" leaves OK disabled.
			bOK.Enabled = tbDest.Text.Trim() != "" && tbIndex.Text.Trim() != "";
		}

		/// <summary>
		///     The quality is used by both recompressing and resizing; the size and interpolation
		///     only by resizing.
		/// </summary>
		private void UpdateMode()
		{
			// Example: with rbRecompress checked, quality is enabled while width, height and
			// interpolation are disabled.
			lbQuality.Enabled = nudQuality.Enabled = !rbCopy.Checked;
			lbWidth.Enabled = nudWidth.Enabled = rbResize.Checked;
			lbHeight.Enabled = nudHeight.Enabled = rbResize.Checked;
			lbInterp.Enabled = cbInterp.Enabled = rbResize.Checked;
		}
	}
}
