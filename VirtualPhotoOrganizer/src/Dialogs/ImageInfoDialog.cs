/*
 * Shows the details of one photo from an album in a fixed-size form with two columns of labels:
 * captions on the left and values on the right. The constructor lays out the controls, wraps the
 * album and photo index in a PhotoInfo, swaps the captions for localized strings, and then fills
 * in the values. The OK button only closes the form.
 */
using System;
using System.Text;
using System.ComponentModel;
using System.Windows.Forms;
using VirtualPhotoOrganizer.Photo;
using VirtualPhotoOrganizer.Util;

namespace VirtualPhotoOrganizer.Dialogs
{
    class ImageInfoDialog : Form
    {
        private Button bOK;

        /**
         * Contains the component-list for the dialog
         */
        private Container components;

        private Label lbHeight;
        private Label lbHRes;
        private Label lbLHeight;
        private Label lbLHRes;
        private Label lbLName;
        private Label lbLPath;
        private Label lbLSize;
        private Label lbLTaken;
        private Label lbLThumb;
        private Label lbLTitle;
        private Label lbLType;
        private Label lbLVRes;
        private Label lbLWidth;
        private Label lbName;
        private Label lbPath;
        private Label lbSize;
        private Label lbTaken;
        private Label lbThumb;
        private Label lbTitle;
        private Label lbType;
        private Label lbVRes;
        private Label lbWidth;

        /// <summary>
        /// Localized prefix for the window caption. It is set in LoadLanguageStrings and read in
        /// ReadPhotoData.
        /// </summary>
        private String LsPhotoInfo;

        /// <summary>
        /// Localized unit word that is appended to the width and height values.
        /// </summary>
        private String LsPixels;

        /// <summary>
        /// Contains a reference to the photo-info being viewed in this window.
        /// </summary>
        private PhotoInfo PInfo;

        /// <summary>
        /// The order matters. InitializeComponent must create the labels before anything writes to
        /// them, and the language strings must load before ReadPhotoData uses LsPhotoInfo and
        /// LsPixels.
        /// </summary>
        public ImageInfoDialog(Album a, int photoIndex)
        {
            this.InitializeComponent();
            this.PInfo = new PhotoInfo(a, photoIndex);

            this.LoadLanguageStrings();
            this.ReadPhotoData();
        }

        #region Executing methods

        private void bOK_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// Disposes the component container only on explicit disposal (disposing is true), not
        /// during finalization. The base Form then releases its own resources.
        /// </summary>
        protected override void Dispose(Boolean disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImageInfoDialog));
            this.lbLName = new System.Windows.Forms.Label();
            this.lbLPath = new System.Windows.Forms.Label();
            this.lbLTitle = new System.Windows.Forms.Label();
            this.lbLThumb = new System.Windows.Forms.Label();
            this.lbLTaken = new System.Windows.Forms.Label();
            this.lbLType = new System.Windows.Forms.Label();
            this.lbLSize = new System.Windows.Forms.Label();
            this.lbLWidth = new System.Windows.Forms.Label();
            this.lbLHeight = new System.Windows.Forms.Label();
            this.lbLHRes = new System.Windows.Forms.Label();
            this.lbLVRes = new System.Windows.Forms.Label();
            this.lbName = new System.Windows.Forms.Label();
            this.lbPath = new System.Windows.Forms.Label();
            this.lbTitle = new System.Windows.Forms.Label();
            this.lbThumb = new System.Windows.Forms.Label();
            this.lbTaken = new System.Windows.Forms.Label();
            this.lbType = new System.Windows.Forms.Label();
            this.lbSize = new System.Windows.Forms.Label();
            this.lbWidth = new System.Windows.Forms.Label();
            this.lbHeight = new System.Windows.Forms.Label();
            this.lbHRes = new System.Windows.Forms.Label();
            this.lbVRes = new System.Windows.Forms.Label();
            this.bOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lbLName
            // 
            this.lbLName.BackColor = System.Drawing.Color.Transparent;
            this.lbLName.ForeColor = System.Drawing.Color.White;
            this.lbLName.Location = new System.Drawing.Point(24, 32);
            this.lbLName.Name = "lbLName";
            this.lbLName.Size = new System.Drawing.Size(100, 16);
            this.lbLName.TabIndex = 0;
            this.lbLName.Text = "Name:";
            // 
            // lbLPath
            // 
            this.lbLPath.BackColor = System.Drawing.Color.Transparent;
            this.lbLPath.ForeColor = System.Drawing.Color.White;
            this.lbLPath.Location = new System.Drawing.Point(24, 72);
            this.lbLPath.Name = "lbLPath";
            this.lbLPath.Size = new System.Drawing.Size(100, 16);
            this.lbLPath.TabIndex = 1;
            this.lbLPath.Text = "Path";
            // 
            // lbLTitle
            // 
            this.lbLTitle.BackColor = System.Drawing.Color.Transparent;
            this.lbLTitle.ForeColor = System.Drawing.Color.White;
            this.lbLTitle.Location = new System.Drawing.Point(24, 152);
            this.lbLTitle.Name = "lbLTitle";
            this.lbLTitle.Size = new System.Drawing.Size(100, 16);
            this.lbLTitle.TabIndex = 2;
            this.lbLTitle.Text = "Title:";
            // 
            // lbLThumb
            // 
            this.lbLThumb.BackColor = System.Drawing.Color.Transparent;
            this.lbLThumb.ForeColor = System.Drawing.Color.White;
            this.lbLThumb.Location = new System.Drawing.Point(24, 184);
            this.lbLThumb.Name = "lbLThumb";
            this.lbLThumb.Size = new System.Drawing.Size(100, 16);
            this.lbLThumb.TabIndex = 3;
            this.lbLThumb.Text = "Thumbnail:";
            // 
            // lbLTaken
            // 
            this.lbLTaken.BackColor = System.Drawing.Color.Transparent;
            this.lbLTaken.ForeColor = System.Drawing.Color.White;
            this.lbLTaken.Location = new System.Drawing.Point(24, 240);
            this.lbLTaken.Name = "lbLTaken";
            this.lbLTaken.Size = new System.Drawing.Size(100, 32);
            this.lbLTaken.TabIndex = 4;
            this.lbLTaken.Text = "Time taken:";
            // 
            // lbLType
            // 
            this.lbLType.BackColor = System.Drawing.Color.Transparent;
            this.lbLType.ForeColor = System.Drawing.Color.White;
            this.lbLType.Location = new System.Drawing.Point(24, 272);
            this.lbLType.Name = "lbLType";
            this.lbLType.Size = new System.Drawing.Size(100, 16);
            this.lbLType.TabIndex = 5;
            this.lbLType.Text = "Image-Type:";
            // 
            // lbLSize
            // 
            this.lbLSize.BackColor = System.Drawing.Color.Transparent;
            this.lbLSize.ForeColor = System.Drawing.Color.White;
            this.lbLSize.Location = new System.Drawing.Point(24, 304);
            this.lbLSize.Name = "lbLSize";
            this.lbLSize.Size = new System.Drawing.Size(100, 16);
            this.lbLSize.TabIndex = 6;
            this.lbLSize.Text = "Size:";
            // 
            // lbLWidth
            // 
            this.lbLWidth.BackColor = System.Drawing.Color.Transparent;
            this.lbLWidth.ForeColor = System.Drawing.Color.White;
            this.lbLWidth.Location = new System.Drawing.Point(24, 336);
            this.lbLWidth.Name = "lbLWidth";
            this.lbLWidth.Size = new System.Drawing.Size(100, 16);
            this.lbLWidth.TabIndex = 7;
            this.lbLWidth.Text = "Width:";
            // 
            // lbLHeight
            // 
            this.lbLHeight.BackColor = System.Drawing.Color.Transparent;
            this.lbLHeight.ForeColor = System.Drawing.Color.White;
            this.lbLHeight.Location = new System.Drawing.Point(24, 368);
            this.lbLHeight.Name = "lbLHeight";
            this.lbLHeight.Size = new System.Drawing.Size(100, 16);
            this.lbLHeight.TabIndex = 8;
            this.lbLHeight.Text = "Height";
            // 
            // lbLHRes
            // 
            this.lbLHRes.BackColor = System.Drawing.Color.Transparent;
            this.lbLHRes.ForeColor = System.Drawing.Color.White;
            this.lbLHRes.Location = new System.Drawing.Point(24, 400);
            this.lbLHRes.Name = "lbLHRes";
            this.lbLHRes.Size = new System.Drawing.Size(100, 16);
            this.lbLHRes.TabIndex = 9;
            this.lbLHRes.Text = "Horiz. Resolution";
            // 
            // lbLVRes
            // 
            this.lbLVRes.BackColor = System.Drawing.Color.Transparent;
            this.lbLVRes.ForeColor = System.Drawing.Color.White;
            this.lbLVRes.Location = new System.Drawing.Point(24, 432);
            this.lbLVRes.Name = "lbLVRes";
            this.lbLVRes.Size = new System.Drawing.Size(100, 16);
            this.lbLVRes.TabIndex = 10;
            this.lbLVRes.Text = "Vert. Resolution";
            // 
            // lbName
            // 
            this.lbName.BackColor = System.Drawing.Color.Transparent;
            this.lbName.ForeColor = System.Drawing.Color.White;
            this.lbName.Location = new System.Drawing.Point(136, 32);
            this.lbName.Name = "lbName";
            this.lbName.Size = new System.Drawing.Size(272, 24);
            this.lbName.TabIndex = 11;
            this.lbName.Text = "lbName";
            // 
            // lbPath
            // 
            this.lbPath.BackColor = System.Drawing.Color.Transparent;
            this.lbPath.ForeColor = System.Drawing.Color.White;
            this.lbPath.Location = new System.Drawing.Point(136, 64);
            this.lbPath.Name = "lbPath";
            this.lbPath.Size = new System.Drawing.Size(272, 72);
            this.lbPath.TabIndex = 12;
            this.lbPath.Text = "lbPath";
            // 
            // lbTitle
            // 
            this.lbTitle.BackColor = System.Drawing.Color.Transparent;
            this.lbTitle.ForeColor = System.Drawing.Color.White;
            this.lbTitle.Location = new System.Drawing.Point(136, 152);
            this.lbTitle.Name = "lbTitle";
            this.lbTitle.Size = new System.Drawing.Size(272, 16);
            this.lbTitle.TabIndex = 13;
            this.lbTitle.Text = "lbTitle";
            // 
            // lbThumb
            // 
            this.lbThumb.BackColor = System.Drawing.Color.Transparent;
            this.lbThumb.ForeColor = System.Drawing.Color.White;
            this.lbThumb.Location = new System.Drawing.Point(136, 184);
            this.lbThumb.Name = "lbThumb";
            this.lbThumb.Size = new System.Drawing.Size(272, 48);
            this.lbThumb.TabIndex = 14;
            this.lbThumb.Text = "lbThumb";
            // 
            // lbTaken
            // 
            this.lbTaken.BackColor = System.Drawing.Color.Transparent;
            this.lbTaken.ForeColor = System.Drawing.Color.White;
            this.lbTaken.Location = new System.Drawing.Point(136, 240);
            this.lbTaken.Name = "lbTaken";
            this.lbTaken.Size = new System.Drawing.Size(272, 16);
            this.lbTaken.TabIndex = 15;
            this.lbTaken.Text = "lbThumb";
            // 
            // lbType
            // 
            this.lbType.BackColor = System.Drawing.Color.Transparent;
            this.lbType.ForeColor = System.Drawing.Color.White;
            this.lbType.Location = new System.Drawing.Point(136, 272);
            this.lbType.Name = "lbType";
            this.lbType.Size = new System.Drawing.Size(272, 16);
            this.lbType.TabIndex = 16;
            this.lbType.Text = "lbThumb";
            // 
            // lbSize
            // 
            this.lbSize.BackColor = System.Drawing.Color.Transparent;
            this.lbSize.ForeColor = System.Drawing.Color.White;
            this.lbSize.Location = new System.Drawing.Point(136, 304);
            this.lbSize.Name = "lbSize";
            this.lbSize.Size = new System.Drawing.Size(272, 16);
            this.lbSize.TabIndex = 17;
            this.lbSize.Text = "lbThumb";
            // 
            // lbWidth
            // 
            this.lbWidth.BackColor = System.Drawing.Color.Transparent;
            this.lbWidth.ForeColor = System.Drawing.Color.White;
            this.lbWidth.Location = new System.Drawing.Point(136, 336);
            this.lbWidth.Name = "lbWidth";
            this.lbWidth.Size = new System.Drawing.Size(272, 16);
            this.lbWidth.TabIndex = 18;
            this.lbWidth.Text = "lbThumb";
            // 
            // lbHeight
            // 
            this.lbHeight.BackColor = System.Drawing.Color.Transparent;
            this.lbHeight.ForeColor = System.Drawing.Color.White;
            this.lbHeight.Location = new System.Drawing.Point(136, 368);
            this.lbHeight.Name = "lbHeight";
            this.lbHeight.Size = new System.Drawing.Size(272, 16);
            this.lbHeight.TabIndex = 19;
            this.lbHeight.Text = "lbThumb";
            // 
            // lbHRes
            // 
            this.lbHRes.BackColor = System.Drawing.Color.Transparent;
            this.lbHRes.ForeColor = System.Drawing.Color.White;
            this.lbHRes.Location = new System.Drawing.Point(136, 400);
            this.lbHRes.Name = "lbHRes";
            this.lbHRes.Size = new System.Drawing.Size(272, 16);
            this.lbHRes.TabIndex = 20;
            this.lbHRes.Text = "lbThumb";
            // 
            // lbVRes
            // 
            this.lbVRes.BackColor = System.Drawing.Color.Transparent;
            this.lbVRes.ForeColor = System.Drawing.Color.White;
            this.lbVRes.Location = new System.Drawing.Point(136, 432);
            this.lbVRes.Name = "lbVRes";
            this.lbVRes.Size = new System.Drawing.Size(272, 16);
            this.lbVRes.TabIndex = 21;
            this.lbVRes.Text = "lbVRes";
            // 
            // bOK
            // 
            this.bOK.BackColor = System.Drawing.Color.Transparent;
            this.bOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.bOK.Location = new System.Drawing.Point(329, 465);
            this.bOK.Name = "bOK";
            this.bOK.Size = new System.Drawing.Size(75, 23);
            this.bOK.TabIndex = 0;
            this.bOK.Text = "OK";
            this.bOK.UseVisualStyleBackColor = false;
            this.bOK.Click += new System.EventHandler(this.bOK_Click);
            // 
            // ImageInfoDialog
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 15);
            this.BackColor = System.Drawing.Color.SteelBlue;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.ClientSize = new System.Drawing.Size(416, 497);
            this.Controls.Add(this.bOK);
            this.Controls.Add(this.lbVRes);
            this.Controls.Add(this.lbHRes);
            this.Controls.Add(this.lbHeight);
            this.Controls.Add(this.lbWidth);
            this.Controls.Add(this.lbSize);
            this.Controls.Add(this.lbType);
            this.Controls.Add(this.lbTaken);
            this.Controls.Add(this.lbThumb);
            this.Controls.Add(this.lbTitle);
            this.Controls.Add(this.lbPath);
            this.Controls.Add(this.lbName);
            this.Controls.Add(this.lbLVRes);
            this.Controls.Add(this.lbLHRes);
            this.Controls.Add(this.lbLHeight);
            this.Controls.Add(this.lbLWidth);
            this.Controls.Add(this.lbLSize);
            this.Controls.Add(this.lbLType);
            this.Controls.Add(this.lbLTaken);
            this.Controls.Add(this.lbLThumb);
            this.Controls.Add(this.lbLTitle);
            this.Controls.Add(this.lbLPath);
            this.Controls.Add(this.lbLName);
            this.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(432, 536);
            this.MinimizeBox = false;
            this.Name = "ImageInfoDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "ImageInfoDialog";
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Dynamic loading of language-strings
        /// </summary>
        private void LoadLanguageStrings()
        {
            this.LsPixels = VpoResourceManager.GetString("Pixels");
            this.LsPhotoInfo = VpoResourceManager.GetString("PiDlgTitle");

            this.lbLName.Text = VpoResourceManager.GetString("Name");
            // Only the title caption gets a colon appended here. Every other resource string is
            // used exactly as returned.
            this.lbLTitle.Text = VpoResourceManager.GetString("Title") + ':';
            this.lbLPath.Text = VpoResourceManager.GetString("Path");
            this.lbLThumb.Text = VpoResourceManager.GetString("Thumb");
            this.lbLSize.Text = VpoResourceManager.GetString("Size");
            this.lbLTaken.Text = VpoResourceManager.GetString("Taken");
            this.lbLType.Text = VpoResourceManager.GetString("Type");
            this.lbLWidth.Text = VpoResourceManager.GetString("Width");
            this.lbLHeight.Text = VpoResourceManager.GetString("Height");
            this.lbLHRes.Text = VpoResourceManager.GetString("HRes");
            this.lbLVRes.Text = VpoResourceManager.GetString("VRes");
        }

        private void ReadPhotoData()
        {
            // The caption is the localized prefix, a space, then the photo title. With an empty
            // title it ends in a trailing space.
            this.Text = this.LsPhotoInfo + " " + this.PInfo.PhotoTitle;

            this.lbName.Text = this.PInfo.PhotoName;
            this.lbPath.Text = this.PInfo.PhotoPath;
            this.lbTitle.Text = this.PInfo.PhotoTitle;
            this.lbThumb.Text = this.PInfo.Thumbnail;
            this.lbTaken.Text = this.PInfo.TimeTaken.ToString();
            this.lbSize.Text = this.PInfo.FileSizeStr;
            this.lbType.Text = this.PInfo.ImageType;
            // For example, a width of 1024 shows as "1024 " followed by the localized pixel word.
            this.lbWidth.Text = this.PInfo.ImageWidth.ToString() + " " + this.LsPixels;
            this.lbHeight.Text = this.PInfo.ImageHeight.ToString() + " " + this.LsPixels;
            // The DPI suffix is fixed text with no space before it, so a resolution of 72 shows as
            // "72DPI".
            this.lbHRes.Text = this.PInfo.HorizontalResolution.ToString() + "DPI";
            this.lbVRes.Text = this.PInfo.VerticalResolution.ToString() + "DPI";
        }

        #endregion
    }
}
