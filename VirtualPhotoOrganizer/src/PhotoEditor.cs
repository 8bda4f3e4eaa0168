/*
 * Edits one photo through a VPOBitmap that the form owns. Sliders and check boxes pass each change
 * straight to that bitmap and repaint the preview panel. SetView decides where the preview sits in
 * the panel (PhotoBounds) and which part of the image it shows (View, also handed to the bitmap as
 * ZoomRect). Mouse drags build Selection in preview pixels, and ToImage turns it into image pixels
 * for cropping and red-eye removal. Crop, resize and reset change the image size, so each ends
 * with ShowWholeImage, which refits the preview and refills the size boxes. Saving writes a JPEG
 * over the photo's file, and closing the form disposes the bitmap.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using VirtualPhotoOrganizer.Photo;
using VirtualPhotoOrganizer.Util;

namespace VirtualPhotoOrganizer
{
    /// <summary>
    /// Edits one photo through VPOBitmap and saves the result over the photo's file. Shown modally;
    /// returns DialogResult.OK when it saved.
    /// </summary>
    internal class PhotoEditor : Form
    {
        #region Privates:
        private Button bCancel;
        private Button bCrop;
        private Button bRedEye;
        private Button bReset;
        private Button bResize;
        private Button bSave;
        private Button bZoomIn;
        private Button bZoomOut;
        private CheckBox cbGrayscale;
        private CheckBox cbInvert;
        private CheckBox cbRedEye;
        private CheckBox cbSepia;
        private ComboBox cbInterpolation;
        private Label lbBrightness;
        private Label lbContrast;
        private Label lbEyeSaturation;
        private Label lbGamma;
        private Label lbHeight;
        private Label lbHint;
        private Label lbSaturation;
        private Label lbTolerance;
        private Label lbWidth;
        private NumericUpDown nudEyeSaturation;
        private NumericUpDown nudHeight;
        private NumericUpDown nudTolerance;
        private NumericUpDown nudWidth;
        private PreviewPanel pnlPreview;
        private TrackBar tbBrightness;
        private TrackBar tbContrast;
        private TrackBar tbGamma;
        private TrackBar tbSaturation;

        /// <summary>
        /// Owned by this form and disposed in PhotoEditor_FormClosed; every edit, the preview and
        /// the saved image come from it.
        /// </summary>
        private VPOBitmap EditBitmap;
        private Photo.Photo EditedPhoto;
        // The rectangle dragged on the preview, in preview pixels; empty when there is none.
        private Rectangle Selection;
        /// <summary>
        /// The corner where the current drag began, in preview pixels, already clamped by
        /// ToPreview.
        /// </summary>
        private Point SelectionStart;
        /// <summary>
        /// True from MouseDown to MouseUp; MouseMove changes the selection only while it is set.
        /// </summary>
        private bool Selecting;
        // The part of the image shown, relative to the current crop (what ZoomRect was set to).
        private Rectangle View;
        #endregion

        #region Constructors:
        public PhotoEditor(Photo.Photo photo)
        {
            this.EditedPhoto = photo;
            this.EditBitmap = new VPOBitmap(photo.Path);
            InitializeComponent();
            // LoadStrings replaces the designer's texts, so the title is appended after it; in the
            // other order the resource string would overwrite the photo title.
            LoadStrings();
            this.Text += " - " + photo.Title;
        }
        #endregion

        #region Methods:
        /// <summary>
        /// The tolerance and eye-colour boxes get their starting values before their ValueChanged
        /// handlers are attached, so building the form starts no red-eye preview.
        /// </summary>
        private void InitializeComponent()
        {
            this.bCancel = new System.Windows.Forms.Button();
            this.bCrop = new System.Windows.Forms.Button();
            this.bRedEye = new System.Windows.Forms.Button();
            this.bReset = new System.Windows.Forms.Button();
            this.bResize = new System.Windows.Forms.Button();
            this.bSave = new System.Windows.Forms.Button();
            this.bZoomIn = new System.Windows.Forms.Button();
            this.bZoomOut = new System.Windows.Forms.Button();
            this.cbGrayscale = new System.Windows.Forms.CheckBox();
            this.cbInvert = new System.Windows.Forms.CheckBox();
            this.cbRedEye = new System.Windows.Forms.CheckBox();
            this.cbSepia = new System.Windows.Forms.CheckBox();
            this.cbInterpolation = new System.Windows.Forms.ComboBox();
            this.lbBrightness = new System.Windows.Forms.Label();
            this.lbContrast = new System.Windows.Forms.Label();
            this.lbEyeSaturation = new System.Windows.Forms.Label();
            this.lbGamma = new System.Windows.Forms.Label();
            this.lbHeight = new System.Windows.Forms.Label();
            this.lbHint = new System.Windows.Forms.Label();
            this.lbSaturation = new System.Windows.Forms.Label();
            this.lbTolerance = new System.Windows.Forms.Label();
            this.lbWidth = new System.Windows.Forms.Label();
            this.nudEyeSaturation = new System.Windows.Forms.NumericUpDown();
            this.nudHeight = new System.Windows.Forms.NumericUpDown();
            this.nudTolerance = new System.Windows.Forms.NumericUpDown();
            this.nudWidth = new System.Windows.Forms.NumericUpDown();
            this.pnlPreview = new VirtualPhotoOrganizer.PhotoEditor.PreviewPanel();
            this.tbBrightness = new System.Windows.Forms.TrackBar();
            this.tbContrast = new System.Windows.Forms.TrackBar();
            this.tbGamma = new System.Windows.Forms.TrackBar();
            this.tbSaturation = new System.Windows.Forms.TrackBar();
            this.SuspendLayout();
            // 
            // pnlPreview
            // 
            this.pnlPreview.BackColor = System.Drawing.Color.DimGray;
            this.pnlPreview.Location = new System.Drawing.Point(8, 8);
            this.pnlPreview.Name = "pnlPreview";
            this.pnlPreview.Size = new System.Drawing.Size(600, 552);
            this.pnlPreview.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlPreview_Paint);
            this.pnlPreview.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pnlPreview_MouseDown);
            this.pnlPreview.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pnlPreview_MouseMove);
            this.pnlPreview.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pnlPreview_MouseUp);
            // 
            // colour sliders
            // 
            this.lbBrightness.Location = new System.Drawing.Point(620, 8);
            this.lbBrightness.Size = new System.Drawing.Size(252, 16);
            this.lbBrightness.Text = "Brightness:";
            this.tbBrightness.Location = new System.Drawing.Point(620, 24);
            this.tbBrightness.Size = new System.Drawing.Size(252, 45);
            this.tbBrightness.Minimum = -100;
            this.tbBrightness.Maximum = 100;
            this.tbBrightness.TickFrequency = 20;
            this.tbBrightness.LargeChange = 10;
            this.tbBrightness.ValueChanged += new System.EventHandler(this.tbBrightness_ValueChanged);
            this.lbContrast.Location = new System.Drawing.Point(620, 68);
            this.lbContrast.Size = new System.Drawing.Size(252, 16);
            this.lbContrast.Text = "Contrast:";
            this.tbContrast.Location = new System.Drawing.Point(620, 84);
            this.tbContrast.Size = new System.Drawing.Size(252, 45);
            this.tbContrast.Minimum = -100;
            this.tbContrast.Maximum = 100;
            this.tbContrast.TickFrequency = 20;
            this.tbContrast.LargeChange = 10;
            this.tbContrast.ValueChanged += new System.EventHandler(this.tbContrast_ValueChanged);
            this.lbGamma.Location = new System.Drawing.Point(620, 128);
            this.lbGamma.Size = new System.Drawing.Size(252, 16);
            this.lbGamma.Text = "Gamma:";
            this.tbGamma.Location = new System.Drawing.Point(620, 144);
            this.tbGamma.Size = new System.Drawing.Size(252, 45);
            this.tbGamma.Minimum = -100;
            this.tbGamma.Maximum = 100;
            this.tbGamma.TickFrequency = 20;
            this.tbGamma.LargeChange = 10;
            this.tbGamma.ValueChanged += new System.EventHandler(this.tbGamma_ValueChanged);
            this.lbSaturation.Location = new System.Drawing.Point(620, 188);
            this.lbSaturation.Size = new System.Drawing.Size(252, 16);
            this.lbSaturation.Text = "Saturation:";
            this.tbSaturation.Location = new System.Drawing.Point(620, 204);
            this.tbSaturation.Size = new System.Drawing.Size(252, 45);
            this.tbSaturation.Minimum = -100;
            this.tbSaturation.Maximum = 100;
            this.tbSaturation.TickFrequency = 20;
            this.tbSaturation.LargeChange = 10;
            this.tbSaturation.ValueChanged += new System.EventHandler(this.tbSaturation_ValueChanged);
            // 
            // colour switches
            // 
            this.cbGrayscale.Location = new System.Drawing.Point(620, 252);
            this.cbGrayscale.Size = new System.Drawing.Size(84, 24);
            this.cbGrayscale.Text = "Grayscale";
            this.cbGrayscale.CheckedChanged += new System.EventHandler(this.cbGrayscale_CheckedChanged);
            this.cbSepia.Location = new System.Drawing.Point(704, 252);
            this.cbSepia.Size = new System.Drawing.Size(84, 24);
            this.cbSepia.Text = "Sepia";
            this.cbSepia.CheckedChanged += new System.EventHandler(this.cbSepia_CheckedChanged);
            this.cbInvert.Location = new System.Drawing.Point(788, 252);
            this.cbInvert.Size = new System.Drawing.Size(84, 24);
            this.cbInvert.Text = "Invert";
            this.cbInvert.CheckedChanged += new System.EventHandler(this.cbInvert_CheckedChanged);
            // 
            // zoom
            // 
            this.bZoomIn.Location = new System.Drawing.Point(620, 282);
            this.bZoomIn.Size = new System.Drawing.Size(122, 23);
            this.bZoomIn.Text = "Zoom in";
            this.bZoomIn.Click += new System.EventHandler(this.bZoomIn_Click);
            this.bZoomOut.Location = new System.Drawing.Point(750, 282);
            this.bZoomOut.Size = new System.Drawing.Size(122, 23);
            this.bZoomOut.Text = "Zoom out";
            this.bZoomOut.Click += new System.EventHandler(this.bZoomOut_Click);
            // 
            // resize
            // 
            this.lbWidth.Location = new System.Drawing.Point(620, 317);
            this.lbWidth.Size = new System.Drawing.Size(52, 16);
            this.lbWidth.Text = "Width:";
            this.nudWidth.Location = new System.Drawing.Point(672, 314);
            this.nudWidth.Size = new System.Drawing.Size(70, 20);
            this.nudWidth.Minimum = 1;
            this.nudWidth.Maximum = 100000;
            this.lbHeight.Location = new System.Drawing.Point(750, 317);
            this.lbHeight.Size = new System.Drawing.Size(52, 16);
            this.lbHeight.Text = "Height:";
            this.nudHeight.Location = new System.Drawing.Point(802, 314);
            this.nudHeight.Size = new System.Drawing.Size(70, 20);
            this.nudHeight.Minimum = 1;
            this.nudHeight.Maximum = 100000;
            this.cbInterpolation.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbInterpolation.Items.AddRange(new object[] {
            System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor,
            System.Drawing.Drawing2D.InterpolationMode.Bilinear,
            System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic});
            this.cbInterpolation.Location = new System.Drawing.Point(620, 340);
            this.cbInterpolation.Size = new System.Drawing.Size(160, 21);
            this.cbInterpolation.SelectedIndex = 2;
            this.bResize.Location = new System.Drawing.Point(788, 339);
            this.bResize.Size = new System.Drawing.Size(84, 23);
            this.bResize.Text = "Resize";
            this.bResize.Click += new System.EventHandler(this.bResize_Click);
            // 
            // selection: crop and red-eye
            // 
            this.lbHint.Location = new System.Drawing.Point(620, 374);
            this.lbHint.Size = new System.Drawing.Size(252, 30);
            this.lbHint.Text = "Drag a rectangle on the photo, then:";
            this.bCrop.Location = new System.Drawing.Point(620, 406);
            this.bCrop.Size = new System.Drawing.Size(122, 23);
            this.bCrop.Text = "Crop";
            this.bCrop.Click += new System.EventHandler(this.bCrop_Click);
            this.bRedEye.Location = new System.Drawing.Point(750, 406);
            this.bRedEye.Size = new System.Drawing.Size(122, 23);
            this.bRedEye.Text = "Remove red-eye";
            this.bRedEye.Click += new System.EventHandler(this.bRedEye_Click);
            this.cbRedEye.Location = new System.Drawing.Point(620, 436);
            this.cbRedEye.Size = new System.Drawing.Size(252, 24);
            this.cbRedEye.Text = "Preview red-eye removal";
            this.cbRedEye.CheckedChanged += new System.EventHandler(this.RedEyeSettings_Changed);
            this.lbTolerance.Location = new System.Drawing.Point(620, 467);
            this.lbTolerance.Size = new System.Drawing.Size(130, 16);
            this.lbTolerance.Text = "Red-eye tolerance:";
            this.nudTolerance.Location = new System.Drawing.Point(802, 464);
            this.nudTolerance.Size = new System.Drawing.Size(70, 20);
            this.nudTolerance.Value = 50;
            this.nudTolerance.ValueChanged += new System.EventHandler(this.RedEyeSettings_Changed);
            this.lbEyeSaturation.Location = new System.Drawing.Point(620, 493);
            this.lbEyeSaturation.Size = new System.Drawing.Size(180, 16);
            this.lbEyeSaturation.Text = "Eye colour kept (%):";
            this.nudEyeSaturation.Location = new System.Drawing.Point(802, 490);
            this.nudEyeSaturation.Size = new System.Drawing.Size(70, 20);
            this.nudEyeSaturation.Value = 20;
            this.nudEyeSaturation.ValueChanged += new System.EventHandler(this.RedEyeSettings_Changed);
            // 
            // bReset, bSave, bCancel
            // 
            this.bReset.Location = new System.Drawing.Point(620, 537);
            this.bReset.Size = new System.Drawing.Size(80, 23);
            this.bReset.Text = "Reset";
            this.bReset.Click += new System.EventHandler(this.bReset_Click);
            this.bSave.Location = new System.Drawing.Point(706, 537);
            this.bSave.Size = new System.Drawing.Size(80, 23);
            this.bSave.Text = "&Save";
            this.bSave.Click += new System.EventHandler(this.bSave_Click);
            this.bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.bCancel.Location = new System.Drawing.Point(792, 537);
            this.bCancel.Size = new System.Drawing.Size(80, 23);
            this.bCancel.Text = "&Cancel";
            // 
            // PhotoEditor
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.bCancel;
            this.ClientSize = new System.Drawing.Size(880, 568);
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.pnlPreview,
            this.lbBrightness, this.tbBrightness, this.lbContrast, this.tbContrast,
            this.lbGamma, this.tbGamma, this.lbSaturation, this.tbSaturation,
            this.cbGrayscale, this.cbSepia, this.cbInvert, this.bZoomIn, this.bZoomOut,
            this.lbWidth, this.nudWidth, this.lbHeight, this.nudHeight, this.cbInterpolation, this.bResize,
            this.lbHint, this.bCrop, this.bRedEye, this.cbRedEye,
            this.lbTolerance, this.nudTolerance, this.lbEyeSaturation, this.nudEyeSaturation,
            this.bReset, this.bSave, this.bCancel});
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PhotoEditor";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Edit photo";
            this.Load += new System.EventHandler(this.PhotoEditor_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.PhotoEditor_FormClosed);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Each visible text is taken from VpoResourceManager by key, replacing the English text
        /// set in InitializeComponent.
        /// </summary>
        private void LoadStrings()
        {
            this.Text = VpoResourceManager.GetString("EditPhoto");
            this.lbBrightness.Text = VpoResourceManager.GetString("Brightness");
            this.lbContrast.Text = VpoResourceManager.GetString("Contrast");
            this.lbGamma.Text = VpoResourceManager.GetString("Gamma");
            this.lbSaturation.Text = VpoResourceManager.GetString("Saturation");
            this.cbGrayscale.Text = VpoResourceManager.GetString("Grayscale");
            this.cbSepia.Text = VpoResourceManager.GetString("Sepia");
            this.cbInvert.Text = VpoResourceManager.GetString("Invert");
            this.bZoomIn.Text = VpoResourceManager.GetString("ZoomIn");
            this.bZoomOut.Text = VpoResourceManager.GetString("ZoomOut");
            this.lbWidth.Text = VpoResourceManager.GetString("Width");
            this.lbHeight.Text = VpoResourceManager.GetString("Height");
            this.bResize.Text = VpoResourceManager.GetString("ResizeBtn");
            this.lbHint.Text = VpoResourceManager.GetString("EditSelHint");
            this.bCrop.Text = VpoResourceManager.GetString("Crop");
            this.bRedEye.Text = VpoResourceManager.GetString("RemoveRedEye");
            this.cbRedEye.Text = VpoResourceManager.GetString("PreviewRedEye");
            this.lbTolerance.Text = VpoResourceManager.GetString("RedEyeTolerance");
            this.lbEyeSaturation.Text = VpoResourceManager.GetString("RedEyeSaturation");
            this.bReset.Text = VpoResourceManager.GetString("Reset");
            this.bSave.Text = VpoResourceManager.GetString("Save");
            this.bCancel.Text = VpoResourceManager.GetString("Cancel");
        }

        /// <summary>
        /// Shows the part of the image given relative to the crop. The preview takes the largest
        /// size of that part's shape that fits the preview area, centred in it; the selection is
        /// dropped.
        /// </summary>
        private void SetView(Rectangle view)
        {
            this.View = view;
            Size area = this.pnlPreview.ClientSize;
            // Example: a 600x552 area and a 1200x800 view give min(0.5, 0.69) = 0.5, so the
            // preview is 600x400, placed at (0, 76).
            double scale = Math.Min((double)area.Width / view.Width, (double)area.Height / view.Height);
            // At least one pixel each way, so ToImage and ToPreview never divide by or clamp to a
            // zero size.
            int width = Math.Max(1, (int)(view.Width * scale));
            int height = Math.Max(1, (int)(view.Height * scale));
            this.EditBitmap.PhotoBounds = new Rectangle((area.Width - width) / 2, (area.Height - height) / 2, width, height);
            this.EditBitmap.ZoomRect = view;
            // The old selection was measured in the old preview scale and no longer matches; with
            // it empty, PreviewRedEye ends any red-eye preview and repaints.
            this.Selection = Rectangle.Empty;
            this.PreviewRedEye(false);
        }

        /// <summary>
        /// After a crop, resize or reset: the whole (new) image, and its size in the resize boxes.
        /// </summary>
        private void ShowWholeImage()
        {
            // NumericUpDown throws if a value lies outside its range, and these boxes allow 1 to
            // 100000.
            this.nudWidth.Value = this.EditBitmap.Width;
            this.nudHeight.Value = this.EditBitmap.Height;
            this.SetView(new Rectangle(0, 0, this.EditBitmap.Width, this.EditBitmap.Height));
        }

        /// <summary>
        /// Converts a rectangle in preview pixels into image pixels relative to the crop, as Crop
        /// and RemoveRedEyeEffect take them; the result covers every image pixel the rectangle
        /// touches.
        /// </summary>
        private Rectangle ToImage(Rectangle r)
        {
            Rectangle bounds = this.EditBitmap.PhotoBounds;
            // Left and top round down and right and bottom round up. Example: View width 1000 and
            // preview width 600, with r.Left 3 and r.Right 8, give left 3000/600 = 5 and right
            // (8000 + 599)/600 = 14, where an exact conversion would be 13.33.
            return Rectangle.FromLTRB(
                this.View.X + r.Left * this.View.Width / bounds.Width,
                this.View.Y + r.Top * this.View.Height / bounds.Height,
                this.View.X + (r.Right * this.View.Width + bounds.Width - 1) / bounds.Width,
                this.View.Y + (r.Bottom * this.View.Height + bounds.Height - 1) / bounds.Height);
        }

        /// <summary>
        /// Shows the red-eye fix inside the selection while the preview box is ticked. A selection
        /// that only moved keeps the current preview and its settings.
        /// </summary>
        private void PreviewRedEye(bool settingsChanged)
        {
            // The preview works on Selection in preview pixels; it does not go through ToImage as
            // the committed fix does.
            if (this.cbRedEye.Checked && !this.Selection.IsEmpty)
            {
                // A fresh preview is built when tolerance, eye colour or the box changed, or when
                // none is running; a selection that was only dragged only moves the running one.
                if (settingsChanged || !this.EditBitmap.AntiRedEyePreview)
                {
                    this.EditBitmap.PreviewAntiRedEyeEffect(this.Selection, (int)this.nudTolerance.Value, (int)this.nudEyeSaturation.Value);
                }
                else
                {
                    this.EditBitmap.ChangeAntiRedEyePreview(this.Selection);
                }
            }
            else if (this.EditBitmap.AntiRedEyePreview)
            {
                this.EditBitmap.EndAntiRedEyePreview();
            }
            this.pnlPreview.Invalidate();
        }

        /// <summary>
        /// Converts a point on the preview control into preview pixels, kept inside the preview.
        /// </summary>
        private Point ToPreview(Point p)
        {
            Rectangle bounds = this.EditBitmap.PhotoBounds;
            // Example: with PhotoBounds (0, 76, 600, 400), a click at (5, 30) gives (5, 0). The
            // upper clamp includes Width and Height, so a drag to the far edge reaches the last
            // pixel column.
            return new Point(Math.Max(0, Math.Min(p.X - bounds.X, bounds.Width)), Math.Max(0, Math.Min(p.Y - bounds.Y, bounds.Height)));
        }

        private void pnlPreview_MouseDown(object sender, MouseEventArgs e)
        {
            // Any press starts a new drag and drops the previous selection, together with its
            // red-eye preview.
            this.Selecting = true;
            this.SelectionStart = this.ToPreview(e.Location);
            this.Selection = Rectangle.Empty;
            this.PreviewRedEye(false);
        }

        private void pnlPreview_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.Selecting)
            {
                Point p = this.ToPreview(e.Location);
                // Min and Max let the drag go in any direction from the start point.
                this.Selection = Rectangle.FromLTRB(Math.Min(p.X, this.SelectionStart.X), Math.Min(p.Y, this.SelectionStart.Y),
                    Math.Max(p.X, this.SelectionStart.X), Math.Max(p.Y, this.SelectionStart.Y));
                // Rectangle.IsEmpty is true only when all four values are zero, so a flat
                // rectangle is turned into Empty here; that way the IsEmpty checks in Crop,
                // red-eye and Paint also reject it.
                if (this.Selection.Width == 0 || this.Selection.Height == 0)
                {
                    this.Selection = Rectangle.Empty;
                }
                this.PreviewRedEye(false);
            }
        }

        private void pnlPreview_MouseUp(object sender, MouseEventArgs e)
        {
            // The selection stays after release so that Crop or red-eye can use it.
            this.Selecting = false;
        }

        /// <summary>
        /// Blits the preview onto the control through a window DC, fills the margins around it
        /// and draws the selection over it.
        /// </summary>
        private void pnlPreview_Paint(object sender, PaintEventArgs e)
        {
            // The preview image is copied directly onto the panel's window at PhotoBounds, outside
            // e.Graphics; the panel paints no background, so the margins are filled below.
            Gdi32.HDC hdc = Gdi32.HDC.FromHWnd(this.pnlPreview.Handle);
            hdc.BitBlt(this.EditBitmap.ImageHDC, this.EditBitmap.PhotoBounds, 0, 0);
            hdc.Dispose();
            Region margins = new Region(this.pnlPreview.ClientRectangle);
            // Leaving the photo out of the filled region keeps the fill from covering the blit.
            margins.Exclude(this.EditBitmap.PhotoBounds);
            SolidBrush brush = new SolidBrush(this.pnlPreview.BackColor);
            e.Graphics.FillRegion(brush, margins);
            brush.Dispose();
            margins.Dispose();
            if (!this.Selection.IsEmpty)
            {
                Rectangle r = this.Selection;
                // The selection is stored relative to the preview, so it is moved by PhotoBounds'
                // corner into panel coordinates before drawing.
                r.Offset(this.EditBitmap.PhotoBounds.Location);
                ControlPaint.DrawFocusRectangle(e.Graphics, r, Color.White, Color.Black);
            }
        }

        private void tbBrightness_ValueChanged(object sender, EventArgs e)
        {
            // The slider's current value, -100 to 100, is passed on every change; the same goes
            // for contrast, gamma and saturation below.
            this.EditBitmap.AdjustBrightness(this.tbBrightness.Value);
            this.pnlPreview.Invalidate();
        }

        private void tbContrast_ValueChanged(object sender, EventArgs e)
        {
            this.EditBitmap.AdjustContrast(this.tbContrast.Value);
            this.pnlPreview.Invalidate();
        }

        private void tbGamma_ValueChanged(object sender, EventArgs e)
        {
            this.EditBitmap.AdjustGamma(this.tbGamma.Value);
            this.pnlPreview.Invalidate();
        }

        private void tbSaturation_ValueChanged(object sender, EventArgs e)
        {
            this.EditBitmap.AdjustSaturation(this.tbSaturation.Value);
            this.pnlPreview.Invalidate();
        }

        // The three switches toggle in VPOBitmap, so each change of a box is one toggle.
        private void cbGrayscale_CheckedChanged(object sender, EventArgs e)
        {
            this.EditBitmap.ConvertToGrayscale();
            this.pnlPreview.Invalidate();
        }

        private void cbSepia_CheckedChanged(object sender, EventArgs e)
        {
            this.EditBitmap.ConvertToSepia();
            this.pnlPreview.Invalidate();
        }

        private void cbInvert_CheckedChanged(object sender, EventArgs e)
        {
            this.EditBitmap.InvertImage();
            this.pnlPreview.Invalidate();
        }

        private void bZoomIn_Click(object sender, EventArgs e)
        {
            // Halves the view around its centre. Example: (0, 0, 1200, 800) becomes (300, 200,
            // 600, 400). At one pixel, Max keeps the size at 1 instead of 0.
            this.SetView(new Rectangle(this.View.X + this.View.Width / 4, this.View.Y + this.View.Height / 4,
                Math.Max(1, this.View.Width / 2), Math.Max(1, this.View.Height / 2)));
        }

        /// <summary>
        /// Doubles the shown part around its centre, kept inside the image.
        /// </summary>
        private void bZoomOut_Click(object sender, EventArgs e)
        {
            int width = Math.Min(this.View.Width * 2, this.EditBitmap.Width);
            int height = Math.Min(this.View.Height * 2, this.EditBitmap.Height);
            // Example on a 1200x800 image: the view (900, 600, 300, 200) widens to 600, and x =
            // min(900 - 150, 1200 - 600) = 600, so the view stays inside the right edge.
            int x = Math.Max(0, Math.Min(this.View.X - (width - this.View.Width) / 2, this.EditBitmap.Width - width));
            int y = Math.Max(0, Math.Min(this.View.Y - (height - this.View.Height) / 2, this.EditBitmap.Height - height));
            this.SetView(new Rectangle(x, y, width, height));
        }

        private void bResize_Click(object sender, EventArgs e)
        {
            // The combo box holds InterpolationMode values, so SelectedItem unboxes directly;
            // index 2 is selected from the start, so an item is always selected.
            this.EditBitmap.Resize((int)this.nudWidth.Value, (int)this.nudHeight.Value, (InterpolationMode)this.cbInterpolation.SelectedItem);
            this.ShowWholeImage();
        }

        private void bCrop_Click(object sender, EventArgs e)
        {
            if (!this.Selection.IsEmpty)
            {
                // The crop is given relative to the current crop, which is the frame View is
                // measured in; the new image is then shown whole.
                this.EditBitmap.Crop(this.ToImage(this.Selection));
                this.ShowWholeImage();
            }
        }

        private void bRedEye_Click(object sender, EventArgs e)
        {
            if (!this.Selection.IsEmpty)
            {
                this.EditBitmap.RemoveRedEyeEffect(this.ToImage(this.Selection), (int)this.nudTolerance.Value, (int)this.nudEyeSaturation.Value);
                // The selection is dropped so the next fix needs a new drag.
                this.Selection = Rectangle.Empty;
                this.pnlPreview.Invalidate();
            }
        }

        private void RedEyeSettings_Changed(object sender, EventArgs e)
        {
            // Passing true makes PreviewRedEye rebuild the preview with the new tolerance and
            // eye-colour values.
            this.PreviewRedEye(true);
        }

        /// <summary>
        /// The controls go back first: unticking a box toggles its effect off, which Reset then
        /// leaves off.
        /// </summary>
        private void bReset_Click(object sender, EventArgs e)
        {
            // Resetting the sliders to 0 raises their ValueChanged handlers, but only for sliders
            // that were not already at 0.
            this.tbBrightness.Value = 0;
            this.tbContrast.Value = 0;
            this.tbGamma.Value = 0;
            this.tbSaturation.Value = 0;
            this.cbGrayscale.Checked = false;
            this.cbSepia.Checked = false;
            this.cbInvert.Checked = false;
            this.EditBitmap.Reset();
            this.ShowWholeImage();
        }

        /// <summary>
        /// Writes the edited image over the photo's file and makes its thumbnail again.
        /// </summary>
        private void bSave_Click(object sender, EventArgs e)
        {
            // The bitmap returned for saving is disposed here once it has been written.
            Bitmap image = this.EditBitmap.GetImageForSaving();
            new JpegSaver().SaveJpeg(this.EditedPhoto.Path, image, 95);
            image.Dispose();
            // The thumbnail is rebuilt from the file just written, so it shows the edits.
            new Resizer().CreateThumbnail(this.EditedPhoto.Path, this.EditedPhoto.Thumbnail);
            // Setting DialogResult on a modal form closes it, which runs PhotoEditor_FormClosed.
            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// The preview is fitted once the window is laid out: loading scales the controls to the
        /// font.
        /// </summary>
        private void PhotoEditor_Load(object sender, EventArgs e)
        {
            this.ShowWholeImage();
        }

        private void PhotoEditor_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Cancel, Save and the window's close box all pass through here, so the bitmap is
            // released on every way out.
            this.EditBitmap.Dispose();
        }
        #endregion

        #region Nested type: PreviewPanel

        /// <summary>
        /// The preview area paints no background of its own: the blit does not go through the
        /// control's Graphics, so under Mono a background painted in the same paint reaches the
        /// window after the blit and covers it.
        /// </summary>
        private class PreviewPanel : Panel
        {
            public PreviewPanel()
            {
                this.SetStyle(ControlStyles.Opaque, true);
            }
        }

        #endregion
    }
}
