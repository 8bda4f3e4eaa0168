using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using VirtualPhotoOrganizer.Photo;
using System.Threading;
using VirtualPhotoOrganizer.Util;

namespace VirtualPhotoOrganizer {
    ///<summary>
    /// Slideshow window
    ///</summary>
    internal class SlideShow : Form {
        private System.Windows.Forms.Button bLeft;
        private System.Windows.Forms.Button bPause;
        private System.Windows.Forms.Button bPlay;
        private System.Windows.Forms.Button bRight;
        private System.Windows.Forms.Button bStop;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ImageList ilButtons;
        private System.Windows.Forms.Panel panelButtons;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Timer timer;

        //Brush for background
        Brush BlackBrush = new SolidBrush(Color.Black);

        //bitmap buffer for proper graphics handling
        Bitmap buffer;
        //current photo index
        int CurrIndex;
        //graphics context for drawing to the form
        Graphics grHwnd;
        //graphics context for drawing into the buffer
        Graphics grBuffer;

        //currently displayed photo
        Image photo;
        //set while Leave has stopped the running slideshow, so Enter starts it again
        bool stoppedOnLeave;
        //collection of photos to display in slideshow
        PhotoCollection Photos;

        ///<summary>
        /// Initialize the slideshow
        ///</summary>
        public SlideShow(PhotoCollection photos, int index) {
            //initialize the GUI component
            InitializeComponent();
            //set the photo collection
            this.Photos = photos;
            //set the starting index
            this.CurrIndex = index;

            //GET THE SLIDESHOW INTERVAL........
            Settings s = XmlHandler.VpoSettings;
            //set the slideshow interval
            timer.Interval = s.SlideShowInterval * 1000;
        }
        ///<summary>
        /// Analyze key data input
        ///</summary>
        private void AnalyzeKeys(KeyEventArgs e) {
            // Every button's KeyDown handler forwards here too, so these keys work whichever
            // control has focus.
            switch (e.KeyCode) {
                // Space only switches the timer on or off; the photo shown does not change until
                // the next tick.
                case Keys.Space://toggle play/pause
                    if (timer.Enabled) {
                        timer.Enabled = false;
                    }
                    else {
                        timer.Enabled = true;
                    }
                    break;
                case Keys.Left://show previous photo
                    this.PreviousPhoto();
                    break;
                case Keys.Up://show previous photo
                    this.PreviousPhoto();
                    break;
                case Keys.Right://show next photo
                    this.NextPhoto();
                    break;
                case Keys.Down://show next photo
                    this.NextPhoto();
                    break;
                case Keys.Escape://close form
                    this.Close();
                    break;
            }
        }

        #region control events
        private void bLeft_Click(object sender, EventArgs e) {
            this.PreviousPhoto();
        }

        private void bLeft_KeyDown(object sender, KeyEventArgs e) {
            this.AnalyzeKeys(e);
        }

        private void bPause_Click(object sender, EventArgs e) {
            //stop the timer
            timer.Enabled = false;
        }

        private void bPause_KeyDown(object sender, KeyEventArgs e) {
            this.AnalyzeKeys(e);
        }

        private void bPlay_Click(object sender, EventArgs e) {
            timer.Enabled = true;
        }

        private void bPlay_KeyDown(object sender, KeyEventArgs e) {
            this.AnalyzeKeys(e);
        }

        private void bRight_Click(object sender, EventArgs e) {
            this.NextPhoto();
        }

        private void bRight_KeyDown(object sender, KeyEventArgs e) {
            this.AnalyzeKeys(e);
        }

        private void bStop_Click(object sender, EventArgs e) {
            Close();
        }

        private void bStop_KeyDown(object sender, KeyEventArgs e) {
            this.AnalyzeKeys(e);
        }
        #endregion
        #region form events

        /// <summary>
        /// Shows the cursor again, since a hover may have hidden it. The graphics contexts are
        /// disposed before the bitmap they draw into; they exist only once a photo was drawn.
        /// </summary>
        private void SlideShow_Closed(object sender, EventArgs e) {
            Cursor.Show();

            BlackBrush.Dispose();
            if (grHwnd != null) {
                grHwnd.Dispose();
                grBuffer.Dispose();
                buffer.Dispose();
            }

            if (photo != null) {
                photo.Dispose();
            }
        }

        private void SlideShow_Enter(object sender, EventArgs e) {
            if (stoppedOnLeave) {
                stoppedOnLeave = false;
                timer.Start();
            }
        }

        private void SlideShow_KeyDown(object sender, KeyEventArgs e) {
            this.AnalyzeKeys(e);
        }

        private void SlideShow_Leave(object sender, EventArgs e) {
            Cursor.Show();
            if (timer.Enabled) {
                timer.Stop();
                stoppedOnLeave = true;
            }
        }

        private void SlideShow_MouseDown(object sender, MouseEventArgs e) {
            Cursor.Show();
            this.panelButtons.Show();
        }

        private void SlideShow_MouseHover(object sender, EventArgs e) {
            // Hovering hides the cursor and the button panel; a mouse click brings both back.
            Cursor.Hide();
            this.panelButtons.Hide();
        }

        //paint the form
        private void SlideShow_Paint(object sender, PaintEventArgs e) {
            if (buffer != null) {
                // Only the invalidated part of the buffer is copied. The buffer is null until the
                // first DrawPhoto, so earlier paints leave the black back colour.
                e.Graphics.DrawImage(buffer, e.ClipRectangle, e.ClipRectangle, GraphicsUnit.Pixel);
            }
        }

        #endregion

        #region timer events

        //show the next photo after the interval has past
        //temporarily stops the timer before changing the photo
        private void timer_Tick(object sender, EventArgs e) {
            // Stopping and restarting makes the next interval count from after the new photo has
            // been loaded and drawn, not from the previous tick.
            timer.Stop();
            this.NextPhoto();
            timer.Start();
        }
        #endregion

        #region slide manipulation functions

        //dispose and release the current photo and
        //load the photo at the current position
        private void LoadPhoto() {
            // CurrIndex must be a valid index into Photos; the starting index from the constructor
            // is used as given.
            Photo.Photo p = Photos[CurrIndex];

            //free up the memory the current photo occupies
            if (photo != null) {
                // Image.FromFile keeps the file open until the image is disposed, so the previous
                // photo is released before the next one is loaded.
                photo.Dispose();
            }
            //load the new photo
            try {
                photo = Image.FromFile(p.Path);
            }
            catch (Exception e) {
                // A photo that can not be loaded, e.g. its file was removed from disk, is reported
                // and not drawn.
                photo = null;
                MessageBox.Show(e.Message);
            }
        }

        //show next photo and loop around if reached the end
        private void NextPhoto() {
            //show next photo or 1st if at the end
            if (CurrIndex < Photos.Count - 1) {
                // Past the last photo it wraps to 0; with a single photo the same photo is
                // reloaded and redrawn.
                CurrIndex++;
            }
            else {
                CurrIndex = 0;
            }
            //load the current photo
            this.LoadPhoto();
            //display it in the form
            this.DrawPhoto();
        }
        //show the previous photo and loop around if reached at the beginning
        private void PreviousPhoto() {
            //if we are not at the beginning
            //the prev is current photo - 1
            if (CurrIndex != 0) {
                CurrIndex--;
            }
            else {//else show the last
                // Before the first photo it wraps to the last one.
                CurrIndex = (Photos.Count - 1);
            }
            //load the photo
            this.LoadPhoto();
            //draw it
            this.DrawPhoto();
        }
        #endregion

        //draw the photo in the form
        //preserving aspect ratio
        private void DrawPhoto() {
            Rectangle drawRect;

            //make sure we have a photo loaded
            if (photo != null) {

                {//initialize display area to the whole form
                    Size clientSize = ClientRectangle.Size;
                    drawRect = new Rectangle(0, 0, clientSize.Width, clientSize.Height);
                }

                //prepare the buffer
                if (grHwnd == null) {
                    // The contexts and the buffer are created once, on the first draw, and the
                    // buffer takes the client area's size at that moment.
                    grHwnd = Graphics.FromHwnd(Handle);
                    buffer = new Bitmap(ClientRectangle.Width, ClientRectangle.Height);
                    grBuffer = Graphics.FromImage(buffer);
                }

                //clear the buffer
                grBuffer.FillRectangle(BlackBrush, drawRect);

                //preserve the image aspect ratio
                if (photo.Height > ClientRectangle.Height
                || photo.Width > ClientRectangle.Width) {
                    // Example: a 4000x2000 photo (ratio 0.5) in a 1600x900 client area (ratio
                    // 0.5625) fills the width. Height is 2000*1600/4000 = 800, and it is offset
                    // down by (900-800)/2 = 50.
                    double imageRatio = (double) photo.Height / (double)photo.Width;

                    //adjust the height
                    if (imageRatio < (double)ClientRectangle.Height / (double)ClientRectangle.Width) {
                        drawRect.Width = ClientRectangle.Width;
                        // Multiplying before dividing keeps integer precision; dividing first
                        // would truncate the ratio.
                        drawRect.Height = (photo.Height * ClientRectangle.Width / photo.Width);

                        drawRect.Offset(0, (ClientRectangle.Height - drawRect.Height) / 2);
                    }
                    else {
                        drawRect.Height = ClientRectangle.Height;
                        drawRect.Width = (photo.Width * ClientRectangle.Height / photo.Height);

                        drawRect.Offset((ClientRectangle.Width - drawRect.Width) / 2, 0);
                    }
                }
                else {
                    // Photos that fit are drawn at their native size and centred, never enlarged.
                    drawRect.Width = photo.Width;
                    drawRect.Height = photo.Height;

                    drawRect.Offset((ClientRectangle.Width - drawRect.Width) / 2, (ClientRectangle.Height - drawRect.Height) / 2);
                }

                //draw the image we loaded
                grBuffer.DrawImage(photo, drawRect, 0, 0, photo.Width, photo.Height, GraphicsUnit.Pixel);

                //draw to the actual form context
                grHwnd.DrawImage(buffer, this.ClientRectangle);
            }
        }

        //when the windows opens, load and display the current photo
        //and start the slideshow
        protected override void OnShown(EventArgs e) {
            // By OnShown the window handle exists for Graphics.FromHwnd and the maximized client
            // size is known, so the first photo is sized correctly.
            base.OnShown(e);

            this.LoadPhoto();
            this.DrawPhoto();

            // The timer starts only after the first photo is on screen.
            timer.Enabled = true;
        }

        //clean up and dispose of resources
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void SlideShow_Load(object sender, EventArgs e) {

        }

        #region Windows Form Designer generated code
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SlideShow));
            this.timer = new System.Windows.Forms.Timer(this.components);
            this.ilButtons = new System.Windows.Forms.ImageList(this.components);
            this.panelButtons = new System.Windows.Forms.Panel();
            this.bRight = new System.Windows.Forms.Button();
            this.bStop = new System.Windows.Forms.Button();
            this.bPlay = new System.Windows.Forms.Button();
            this.bPause = new System.Windows.Forms.Button();
            this.bLeft = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.panelButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // timer
            // 
            this.timer.Interval = 1000;
            this.timer.Tick += new System.EventHandler(this.timer_Tick);
            // 
            // ilButtons
            // 
            this.ilButtons.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            this.ilButtons.ImageSize = new System.Drawing.Size(15, 15);
            this.ilButtons.TransparentColor = System.Drawing.Color.White;
            // 
            // panelButtons
            // 
            this.panelButtons.BackColor = System.Drawing.Color.SteelBlue;
            this.panelButtons.Controls.Add(this.label1);
            this.panelButtons.Controls.Add(this.bRight);
            this.panelButtons.Controls.Add(this.bStop);
            this.panelButtons.Controls.Add(this.bPlay);
            this.panelButtons.Controls.Add(this.bPause);
            this.panelButtons.Controls.Add(this.bLeft);
            this.panelButtons.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelButtons.Location = new System.Drawing.Point(0, 0);
            this.panelButtons.Name = "panelButtons";
            this.panelButtons.Size = new System.Drawing.Size(446, 32);
            this.panelButtons.TabIndex = 0;
            // 
            // bRight
            // 
            this.bRight.BackColor = System.Drawing.Color.Transparent;
            this.bRight.FlatAppearance.BorderSize = 0;
            this.bRight.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bRight.Image = Properties.Resources._1275241076_resultset_next;
            this.bRight.Location = new System.Drawing.Point(136, 5);
            this.bRight.Name = "bRight";
            this.bRight.Size = new System.Drawing.Size(24, 21);
            this.bRight.TabIndex = 4;
            this.bRight.TabStop = false;
            this.bRight.UseVisualStyleBackColor = false;
            this.bRight.Click += new System.EventHandler(this.bRight_Click);
            this.bRight.KeyDown += new System.Windows.Forms.KeyEventHandler(this.bRight_KeyDown);
            // 
            // bStop
            // 
            this.bStop.BackColor = System.Drawing.Color.Transparent;
            this.bStop.FlatAppearance.BorderSize = 0;
            this.bStop.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bStop.Image = Properties.Resources._1275241127_control_stop;
            this.bStop.Location = new System.Drawing.Point(104, 5);
            this.bStop.Name = "bStop";
            this.bStop.Size = new System.Drawing.Size(24, 21);
            this.bStop.TabIndex = 3;
            this.bStop.TabStop = false;
            this.bStop.UseVisualStyleBackColor = false;
            this.bStop.Click += new System.EventHandler(this.bStop_Click);
            this.bStop.KeyDown += new System.Windows.Forms.KeyEventHandler(this.bStop_KeyDown);
            // 
            // bPlay
            // 
            this.bPlay.BackColor = System.Drawing.Color.Transparent;
            this.bPlay.FlatAppearance.BorderSize = 0;
            this.bPlay.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bPlay.Image = Properties.Resources._1275240965_control_play;
            this.bPlay.Location = new System.Drawing.Point(72, 5);
            this.bPlay.Name = "bPlay";
            this.bPlay.Size = new System.Drawing.Size(24, 21);
            this.bPlay.TabIndex = 2;
            this.bPlay.TabStop = false;
            this.bPlay.UseVisualStyleBackColor = false;
            this.bPlay.Click += new System.EventHandler(this.bPlay_Click);
            this.bPlay.KeyDown += new System.Windows.Forms.KeyEventHandler(this.bPlay_KeyDown);
            // 
            // bPause
            // 
            this.bPause.BackColor = System.Drawing.Color.Transparent;
            this.bPause.FlatAppearance.BorderSize = 0;
            this.bPause.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bPause.Image = Properties.Resources._1275240955_control_pause;
            this.bPause.Location = new System.Drawing.Point(40, 5);
            this.bPause.Name = "bPause";
            this.bPause.Size = new System.Drawing.Size(24, 21);
            this.bPause.TabIndex = 1;
            this.bPause.TabStop = false;
            this.bPause.UseVisualStyleBackColor = false;
            this.bPause.Click += new System.EventHandler(this.bPause_Click);
            this.bPause.KeyDown += new System.Windows.Forms.KeyEventHandler(this.bPause_KeyDown);
            // 
            // bLeft
            // 
            this.bLeft.BackColor = System.Drawing.Color.Transparent;
            this.bLeft.FlatAppearance.BorderSize = 0;
            this.bLeft.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bLeft.Image = Properties.Resources._1275241060_resultset_previous;
            this.bLeft.Location = new System.Drawing.Point(8, 5);
            this.bLeft.Name = "bLeft";
            this.bLeft.Size = new System.Drawing.Size(24, 21);
            this.bLeft.TabIndex = 0;
            this.bLeft.TabStop = false;
            this.bLeft.UseVisualStyleBackColor = false;
            this.bLeft.Click += new System.EventHandler(this.bLeft_Click);
            this.bLeft.KeyDown += new System.Windows.Forms.KeyEventHandler(this.bLeft_KeyDown);
            // 
            // label1
            // 
            this.label1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.ForeColor = System.Drawing.Color.White;
            this.label1.Location = new System.Drawing.Point(355, 5);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(79, 21);
            this.label1.TabIndex = 5;
            this.label1.Text = "slideshow";
            // 
            // SlideShow
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.Color.Black;
            this.ClientSize = new System.Drawing.Size(446, 339);
            this.Controls.Add(this.panelButtons);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "SlideShow";
            this.Text = "Element Photo Gallery Slideshow";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Closed += new System.EventHandler(this.SlideShow_Closed);
            this.Load += new System.EventHandler(this.SlideShow_Load);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.SlideShow_Paint);
            this.Enter += new System.EventHandler(this.SlideShow_Enter);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.SlideShow_KeyDown);
            this.Leave += new System.EventHandler(this.SlideShow_Leave);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.SlideShow_MouseDown);
            this.MouseHover += new System.EventHandler(this.SlideShow_MouseHover);
            this.panelButtons.ResumeLayout(false);
            this.panelButtons.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion

    }
}
