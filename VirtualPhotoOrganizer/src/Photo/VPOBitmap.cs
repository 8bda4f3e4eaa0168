/*
 * Holds one photo being edited, both for the on-screen preview and for saving. The full picture
 * lives in a GDI bitmap selected into its own device context, with red-eye fixes burned in and
 * possibly resized; a second bitmap sized to PhotoBounds holds the preview. Edit methods and
 * setters only record settings such as color effects, crop, zoom or red-eye areas and set
 * RedrawImage, and reading ImageHDC rebuilds the preview when that flag is set. Crop and zoom
 * rectangles use the current full bitmap's pixels, while stored red-eye areas use the file's
 * pixels so they can be replayed after reloading from disk.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using VirtualPhotoOrganizer.Util;

namespace VirtualPhotoOrganizer.Photo
{
    class VPOBitmap
    {
        private bool _AntiRedEyePreview;
        private bool _Cropping;
        /// <summary>
        /// Preview bitmap sized to PhotoBounds, created or replaced in DrawImage; hdcWorkingImage
        /// has it selected.
        /// </summary>
        private Gdi32.HBITMAP _Image;
        /// <summary>
        /// Size of the picture as cropped and resized, reported by Width and Height; its origin
        /// stays at 0,0.
        /// </summary>
        private System.Drawing.Rectangle _ImageRect;
        /// <summary>
        /// Crop selection drawn on the preview while Cropping is on, in preview pixels.
        /// </summary>
        private System.Drawing.Rectangle _ImgCropRect;
        private System.Drawing.Rectangle _PhotoBounds;
        /// <summary>
        /// Part of OrigImage that is stretched onto the whole preview, held in OrigImage pixel
        /// coordinates.
        /// </summary>
        private System.Drawing.Rectangle _ZoomRect;
        /// <summary>
        /// Red-eye fixes already burned into OrigImage, kept in the file's own pixel coordinates so
        /// LoadOriginalImage can replay them on a freshly loaded picture.
        /// </summary>
        private List<Gdi32.AntiRedEye.AntiRedEyeArea> AntiRedEyeAreas;
        private int Brightness;
        /// <summary>
        /// Gray at alpha 100 of 255, used to dim everything outside the crop selection.
        /// </summary>
        private System.Drawing.SolidBrush BrSelectionFrame;
        private int Contrast;
        /// <summary>
        /// Crop area in the pixels of the current OrigImage; it starts as the whole image.
        /// </summary>
        private System.Drawing.Rectangle CropRect;
        /// <summary>
        /// Red-eye area shown only on the preview and not yet applied; null when no preview runs.
        /// </summary>
        private Gdi32.AntiRedEye.AntiRedEyeArea CurrAREPreview;
        private int Gamma;
        private bool Grayscale;
        private Gdi32.HDC hdcOrigImage;
        private Gdi32.HDC hdcWorkingImage;
        private bool invert;
        /// <summary>
        /// Working copy of the full picture, loaded from Path, with red-eye fixes burned in and
        /// scaled after Resize.
        /// </summary>
        private Gdi32.HBITMAP OrigImage;
        /// <summary>
        /// Size of the picture as first loaded from disk; ScaleW and ScaleH divide these by the
        /// resized size.
        /// </summary>
        private int OrigImageHeight;
        private int OrigImageWidth;
        private string Path;
        /// <summary>
        /// Set when PhotoBounds changes, so that DrawImage allocates a preview bitmap of the new
        /// size.
        /// </summary>
        private bool previewSizeChanged;
        private Gdi32.AntiRedEye RedEyeRemover;
        /// <summary>
        /// Dirty flag read by ImageHDC; each change that affects the preview sets it.
        /// </summary>
        private bool RedrawImage;
        /// <summary>
        /// True once OrigImage no longer has the file's size, which makes Reset and Resize reload
        /// from disk.
        /// </summary>
        private bool Resized;
        private Resizer Resizer;
        private int Saturation;
        /// <summary>
        /// File size divided by current OrigImage size, per axis, and 1.0 until Resize; a 4000-wide
        /// file resized to 2000 gives 2.0.
        /// </summary>
        private double ScaleH;
        private double ScaleW;
        private bool Sepia;

        /// <summary>
        /// The file is read during construction. AntiRedEyeAreas must exist before
        /// LoadOriginalImage, which loops over it, and OrigImage must be loaded before ResetValues,
        /// which takes its size.
        /// </summary>
        public VPOBitmap(string path)
        {
            this.Path = path;
            this.RedEyeRemover = new Gdi32.AntiRedEye();
            this.AntiRedEyeAreas = new List<Gdi32.AntiRedEye.AntiRedEyeArea>();
            this.LoadOriginalImage();
            this.OrigImageWidth = this.OrigImage.Width;
            this.OrigImageHeight = this.OrigImage.Height;
            this.Resizer = new Resizer();
            this.BrSelectionFrame = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(100, 128, 128, 128));
            this.RedrawImage = true;
            this.ResetValues();
        }

        /// <summary>
        /// Zero means no change, and ApplyChanges then skips this matrix; the other Adjust methods
        /// work the same way, taking effect on the next redraw.
        /// </summary>
        public void AdjustBrightness(int percent)
        {
            this.Brightness = percent;
            this.RedrawImage = true;
        }

        public void AdjustContrast(int percent)
        {
            this.Contrast = percent;
            this.RedrawImage = true;
        }

        public void AdjustGamma(int percent)
        {
            this.Gamma = percent;
            this.RedrawImage = true;
        }

        public void AdjustSaturation(int percent)
        {
            this.Saturation = percent;
            this.RedrawImage = true;
        }

        /// <summary>
        /// Moves a zoom rectangle given relative to the cropped picture into OrigImage coordinates,
        /// and shrinks it by however much the crop is smaller than the current picture. Example:
        /// picture 1000 wide, zoom X 0 width 1000, crop from X 100 width 600 gives zoom X 100,
        /// width 1000 − 400 = 600.
        /// </summary>
        private void AdjustZoomRect()
        {
            this._ZoomRect.X += this.CropRect.Left;
            this._ZoomRect.Y += this.CropRect.Top;
            this._ZoomRect.Width -= this._ImageRect.Width - this.CropRect.Width;
            this._ZoomRect.Height -= this._ImageRect.Height - this.CropRect.Height;
        }

        /// <summary>
        /// Folds the enabled effects into one color matrix in a fixed order (grayscale, sepia,
        /// contrast, brightness, saturation, gamma) and applies it in a single pass. Inversion is a
        /// separate second pass after that. With nothing enabled the image is left as it is.
        /// </summary>
        private void ApplyChanges(Gdi32.HBITMAP image)
        {
            // Stays null until the first enabled effect, so no matrix pass runs when every effect
            // is off.
            float[][] colorMatrix = null;
            if (this.Grayscale)
            {
                colorMatrix = PhotoPropChanger.GetGrayscaleMatrix();
            }
            if (this.Sepia)
            {
                colorMatrix = PhotoPropChanger.CombineMatrices(colorMatrix, PhotoPropChanger.GetSepiaMatrix());
            }
            if (this.Contrast != 0)
            {
                colorMatrix = PhotoPropChanger.CombineMatrices(colorMatrix, PhotoPropChanger.GetContrastMatrix(this.Contrast));
            }
            if (this.Brightness != 0)
            {
                colorMatrix = PhotoPropChanger.CombineMatrices(colorMatrix, PhotoPropChanger.GetBrightnessMatrix(this.Brightness));
            }
            if (this.Saturation != 0)
            {
                colorMatrix = PhotoPropChanger.CombineMatrices(colorMatrix, PhotoPropChanger.GetSaturationMatrix(this.Saturation));
            }
            if (this.Gamma != 0)
            {
                colorMatrix = PhotoPropChanger.CombineMatrices(colorMatrix, PhotoPropChanger.GetGammaMatrix(this.Gamma));
            }
            if (colorMatrix != null)
            {
                image.ApplyColorMatrix(colorMatrix);
            }
            if (this.invert)
            {
                image.ApplyColorMatrix(PhotoPropChanger.GetInvertMatrix());
            }
        }

        /// <summary>
        /// Moves the area of a running preview; PreviewAntiRedEyeEffect must have created
        /// CurrAREPreview first, since it is dereferenced here.
        /// </summary>
        public void ChangeAntiRedEyePreview(System.Drawing.Rectangle newArea)
        {
            this.CurrAREPreview.SelArea = newArea;
            this._AntiRedEyePreview = true;
            this.RedrawImage = true;
        }

        /// <summary>
        /// Toggles, so a second call turns grayscale off again.
        /// </summary>
        public void ConvertToGrayscale()
        {
            if (!this.Grayscale)
            {
                this.Grayscale = true;
            }
            else
            {
                this.Grayscale = false;
            }
            this.RedrawImage = true;
        }

        /// <summary>
        /// Toggles sepia, which is combined with grayscale when both are on rather than replacing
        /// it.
        /// </summary>
        public void ConvertToSepia()
        {
            if (!this.Sepia)
            {
                this.Sepia = true;
            }
            else
            {
                this.Sepia = false;
            }
            this.RedrawImage = true;
        }

        /// <summary>
        /// cropArea is relative to the picture as already cropped, so its offset adds to the
        /// existing CropRect origin: a first crop at X 100 and then one at X 50 give CropRect.X
        /// 150. AdjustZoomRect runs before _ImageRect takes the new size, because it uses the old
        /// width to shrink the zoom.
        /// </summary>
        public void Crop(System.Drawing.Rectangle cropArea)
        {
            this.CropRect.X += cropArea.Left;
            this.CropRect.Y += cropArea.Top;
            this.CropRect.Width = cropArea.Width;
            this.CropRect.Height = cropArea.Height;
            this.AdjustZoomRect();
            this._ImageRect.Width = this.CropRect.Width;
            this._ImageRect.Height = this.CropRect.Height;
            this.RedrawImage = true;
            this._Cropping = false;
        }

        /// <summary>
        /// Releases the GDI bitmaps, their device contexts and the brush; the object must not be
        /// used afterwards.
        /// </summary>
        public void Dispose()
        {
            this._Image.Dispose();
            this.OrigImage.Dispose();
            this.hdcWorkingImage.Dispose();
            this.hdcOrigImage.Dispose();
            this.BrSelectionFrame.Dispose();
        }

        /// <summary>
        /// Rebuilds the preview. It stretches the zoomed part of the picture into the preview
        /// bitmap and applies the color effects, then draws the crop overlay and the red-eye
        /// preview on top.
        /// </summary>
        private void DrawImage()
        {
            if (this.previewSizeChanged)
            {
                if (this._Image != null)
                {
                    this._Image.Dispose();
                }
                this._Image = new Gdi32.HBITMAP(this._PhotoBounds.Width, this._PhotoBounds.Height, this.OrigImage.PixelFormat);
                if (this.hdcWorkingImage != null)
                {
                    this.hdcWorkingImage.SelectBitmap(this._Image);
                }
                else
                {
                    this.hdcWorkingImage = Gdi32.HDC.FromBitmap(this._Image);
                }
            }
            // Color effects run on whichever bitmap has fewer pixels. An 800x600 preview (480,000)
            // against a 3000x2000 original (6,000,000) is stretched first and filtered afterwards;
            // a preview larger than the original filters a copy of the original and then stretches
            // it.
            if ((this._PhotoBounds.Width * this._PhotoBounds.Height) <= (this.OrigImage.Width * this.OrigImage.Height))
            {
                this.GetCurrentImage(this.hdcOrigImage, this.hdcWorkingImage, this._Image);
                this.ApplyChanges(this._Image);
            }
            else
            {
                // The effects go onto a copy, so they never get burned into OrigImage.
                Gdi32.HBITMAP image = new Gdi32.HBITMAP(this.OrigImage);
                this.ApplyChanges(image);
                Gdi32.HDC hdc = Gdi32.HDC.FromBitmap(image);
                this.GetCurrentImage(hdc, this.hdcWorkingImage, this._Image);
                hdc.Dispose();
                image.Dispose();
            }
            if (this._Cropping)
            {
                // Drawn after the color effects, so the overlay itself is not recolored.
                System.Drawing.Graphics graphics = System.Drawing.Graphics.FromHdc(this.hdcWorkingImage.Handle);
                System.Windows.Forms.ControlPaint.DrawFocusRectangle(graphics, this._ImgCropRect, System.Drawing.Color.White, System.Drawing.Color.Black);
                // The region is the whole preview minus the selection, so only the area outside
                // the crop gets the translucent gray.
                System.Drawing.Region region = new System.Drawing.Region(new System.Drawing.Rectangle(0, 0, this._PhotoBounds.Width, this._PhotoBounds.Height));
                region.Exclude(this._ImgCropRect);
                graphics.FillRegion(this.BrSelectionFrame, region);
                region.Dispose();
                graphics.Dispose();
            }
            if (this._AntiRedEyePreview)
            {
                // Applied to the preview bitmap only; OrigImage changes only in
                // RemoveRedEyeEffect.
                this.CurrAREPreview.RemoveRedEyeEffect(this._Image, this.RedEyeRemover);
            }
            this.RedrawImage = false;
        }

        public void EndAntiRedEyePreview()
        {
            this.EndAntiRedEyePreview(false);
        }

        /// <summary>
        /// endCropping also hides the crop selection overlay.
        /// </summary>
        public void EndAntiRedEyePreview(bool endCropping)
        {
            this.CurrAREPreview = null;
            this._AntiRedEyePreview = false;
            if (endCropping)
            {
                this._Cropping = false;
            }
            this.RedrawImage = true;
        }

        /// <summary>
        /// Stretches the _ZoomRect part of the source over the whole destination bitmap, so zooming
        /// works by choosing a smaller source rectangle.
        /// </summary>
        private void GetCurrentImage(Gdi32.HDC hdcSrcImage, Gdi32.HDC hdcDestImage, Gdi32.HBITMAP destImage)
        {
            System.Drawing.Rectangle dstRect = new System.Drawing.Rectangle(0, 0, destImage.Width, destImage.Height);
            hdcDestImage.StretchBlt(hdcSrcImage, dstRect, this._ZoomRect);
        }

        /// <summary>
        /// Builds the picture to save from OrigImage cut to CropRect, with color effects applied.
        /// The crop overlay and the red-eye preview are left out, since they exist only on the
        /// preview. The caller owns the returned Bitmap.
        /// </summary>
        public System.Drawing.Bitmap GetImageForSaving()
        {
            Gdi32.HBITMAP image = this.Resizer.Crop(this.hdcOrigImage, this.CropRect, this.OrigImage.PixelFormat);
            this.ApplyChanges(image);
            System.Drawing.Bitmap bitmap = image.GetGdiPlusBitmap();
            image.Dispose();
            return bitmap;
        }

        public void InvertImage()
        {
            if (!this.invert)
            {
                this.invert = true;
            }
            else
            {
                this.invert = false;
            }
            this.RedrawImage = true;
        }

        private System.Drawing.Bitmap LoadOrigImageFromDisk()
        {
            return (System.Drawing.Bitmap)System.Drawing.Bitmap.FromFile(this.Path);
        }

        /// <summary>
        /// Replaces OrigImage with a copy from disk and reuses the device context when one exists.
        /// Stored red-eye areas are then applied again; they are in file coordinates, which match
        /// the picture just loaded.
        /// </summary>
        private void LoadOriginalImage()
        {
            if (this.OrigImage != null)
            {
                this.OrigImage.Dispose();
            }
            System.Drawing.Bitmap bitmap = this.LoadOrigImageFromDisk();
            this.OrigImage = new Gdi32.HBITMAP(bitmap);
            if (this.hdcOrigImage == null)
            {
                this.hdcOrigImage = Gdi32.HDC.FromBitmap(this.OrigImage);
            }
            else
            {
                this.hdcOrigImage.SelectBitmap(this.OrigImage);
            }
            bitmap.Dispose();
            foreach (Gdi32.AntiRedEye.AntiRedEyeArea area in this.AntiRedEyeAreas)
            {
                area.RemoveRedEyeEffect(this.OrigImage, this.RedEyeRemover);
            }
        }

        /// <summary>
        /// Starts a red-eye preview; OrigImage stays unchanged until RemoveRedEyeEffect.
        /// </summary>
        public void PreviewAntiRedEyeEffect(System.Drawing.Rectangle selArea, int tolerance, int saturation)
        {
            this.CurrAREPreview = new Gdi32.AntiRedEye.AntiRedEyeArea(selArea, tolerance, saturation);
            this._AntiRedEyePreview = true;
            this.RedrawImage = true;
        }

        /// <summary>
        /// selArea comes relative to the cropped picture, and adding CropRect's origin gives
        /// OrigImage coordinates for the permanent fix. The area is then multiplied by ScaleW and
        /// ScaleH into file coordinates before it is stored. After a half-size resize (scale 2.0),
        /// a fix at X 40 is stored as X 80.
        /// </summary>
        public void RemoveRedEyeEffect(System.Drawing.Rectangle selArea, int tolerance, int saturation)
        {
            selArea.X += this.CropRect.X;
            selArea.Y += this.CropRect.Y;
            this.RedEyeRemover.RemoveRedEyeEffect(this.OrigImage, selArea, tolerance, saturation);
            selArea.X = (int)Math.Round(((float)selArea.X) * this.ScaleW);
            selArea.Y = (int)Math.Round(((float)selArea.Y) * this.ScaleH);
            selArea.Width = (int)Math.Round(((float)selArea.Width) * this.ScaleW);
            selArea.Height = (int)Math.Round(((float)selArea.Height) * this.ScaleH);
            this.AntiRedEyeAreas.Add(new Gdi32.AntiRedEye.AntiRedEyeArea(selArea, tolerance, saturation));
            this.RedrawImage = true;
            // Ends the preview and hides the crop overlay as well.
            this.EndAntiRedEyePreview(true);
        }

        /// <summary>
        /// Reloads from disk only when OrigImage differs from the file, through resizing or red-eye
        /// fixes; otherwise the picture in memory is still the original. The list is emptied first,
        /// so the fixes are not replayed by LoadOriginalImage.
        /// </summary>
        public void Reset()
        {
            if (this.Resized || (this.AntiRedEyeAreas.Count > 0))
            {
                this.AntiRedEyeAreas = new List<Gdi32.AntiRedEye.AntiRedEyeArea>();
                this.LoadOriginalImage();
            }
            this.ResetValues();
            this.RedrawImage = true;
        }

        /// <summary>
        /// Turns all effects off and sets the crop to the whole current OrigImage, so OrigImage
        /// must be loaded first; _ZoomRect and PhotoBounds are not touched here.
        /// </summary>
        private void ResetValues()
        {
            this.ScaleW = 1.0;
            this.ScaleH = 1.0;
            this.Brightness = 0;
            this.Contrast = 0;
            this.Saturation = 0;
            this.Gamma = 0;
            this.Grayscale = false;
            this.Sepia = false;
            this.invert = false;
            this._Cropping = false;
            this.Resized = false;
            this.RedrawImage = true;
            this._AntiRedEyePreview = false;
            this._ImageRect = new System.Drawing.Rectangle(0, 0, this.OrigImage.Width, this.OrigImage.Height);
            this.CropRect = new System.Drawing.Rectangle(0, 0, this.OrigImage.Width, this.OrigImage.Height);
        }

        /// <summary>
        /// width and height are the wanted size of the cropped picture; the whole original is
        /// scaled by the same factor, so the crop keeps its content.
        /// </summary>
        public void Resize(int width, int height, System.Drawing.Drawing2D.InterpolationMode interpolationMode)
        {
            this._ImageRect.Width = width;
            this._ImageRect.Height = height;
            // From here on, width and height mean the size of the whole picture. Example: a
            // 4000-wide file with no earlier resize, crop 2000 wide, target 1000: 2000/1000 × 1.0
            // = 2, so the full picture becomes 4000/2 = 2000 wide.
            width = (int)Math.Round(((double)this.OrigImageWidth) / ((((double)this.CropRect.Width) / ((double)width)) * this.ScaleW));
            height = (int)Math.Round(((double)this.OrigImageHeight) / ((((double)this.CropRect.Height) / ((double)height)) * this.ScaleH));
            // Crop and zoom are first scaled back into file coordinates with the old scale,
            // because the bitmap they refer to is about to be replaced.
            this.ResizeCropRect(this.ScaleW, this.ScaleH, false);
            this.ResizeZoomRect(this.ScaleW, this.ScaleH, false);
            System.Drawing.Bitmap image;
            // After an earlier resize the original is reloaded from disk with its red-eye fixes, so
            // repeated resizes always start from the full-quality file and not from an already
            // scaled copy.
            if (this.Resized)
            {
                this.LoadOriginalImage();
                image = this.OrigImage.GetGdiPlusBitmap();
            }
            else
            {
                image = this.OrigImage.GetGdiPlusBitmap();
            }
            System.Drawing.Bitmap resizedBitmap = this.Resizer.Resize(image, width, height, interpolationMode);
            image.Dispose();
            this.OrigImage.Dispose();
            this.OrigImage = new Gdi32.HBITMAP(resizedBitmap);
            // The existing device context takes the new bitmap, since later blits and crops read
            // from hdcOrigImage.
            this.hdcOrigImage.SelectBitmap(this.OrigImage);
            resizedBitmap.Dispose();
            // New scale per axis; in the example above, 4000/2000 = 2.0.
            this.ScaleW = ((double)this.OrigImageWidth) / ((double)width);
            this.ScaleH = ((double)this.OrigImageHeight) / ((double)height);
            // Crop and zoom move into the new picture's coordinates. Bounds checking trims any
            // overshoot: a crop of 2000 × 0.5 = 1000 fits the 1000-wide target, and anything wider
            // is capped to it.
            this.ResizeCropRect((1.0 / this.ScaleW), (1.0 / this.ScaleH), true);
            this.ResizeZoomRect((1.0 / this.ScaleW), (1.0 / this.ScaleH), true);
            this.RedrawImage = true;
            this.Resized = true;
        }

        /// <summary>
        /// Multiplies every side of CropRect by the scale; with boundsChecking the size, but not
        /// the origin, is capped at _ImageRect.
        /// </summary>
        private void ResizeCropRect(double scaleW, double scaleH, bool boundsChecking)
        {
            this.CropRect.X = (int)Math.Round(((float)this.CropRect.X) * scaleW);
            this.CropRect.Y = (int)Math.Round(((float)this.CropRect.Y) * scaleH);
            this.CropRect.Width = (int)Math.Round(((float)this.CropRect.Width) * scaleW);
            this.CropRect.Height = (int)Math.Round(((float)this.CropRect.Height) * scaleH);
            if (boundsChecking)
            {
                if (this.CropRect.Width > this._ImageRect.Width)
                {
                    this.CropRect.Width = this._ImageRect.Width;
                }
                if (this.CropRect.Height > this._ImageRect.Height)
                {
                    this.CropRect.Height = this._ImageRect.Height;
                }
            }
        }

        /// <summary>
        /// Scales _ZoomRect the same way, capping its size at the crop size.
        /// </summary>
        private void ResizeZoomRect(double scaleW, double scaleH, bool boundsChecking)
        {
            this._ZoomRect.X = (int)Math.Round(((float)this._ZoomRect.X) * scaleW);
            this._ZoomRect.Y = (int)Math.Round(((float)this._ZoomRect.Y) * scaleH);
            this._ZoomRect.Width = (int)Math.Round(((float)this._ZoomRect.Width) * scaleW);
            this._ZoomRect.Height = (int)Math.Round(((float)this._ZoomRect.Height) * scaleH);
            if (boundsChecking)
            {
                if (this._ZoomRect.Width > this.CropRect.Width)
                {
                    this._ZoomRect.Width = this.CropRect.Width;
                }
                if (this._ZoomRect.Height > this.CropRect.Height)
                {
                    this._ZoomRect.Height = this.CropRect.Height;
                }
            }
        }

        public bool AntiRedEyePreview
        {
            get
            {
                return this._AntiRedEyePreview;
            }
            set
            {
                this._AntiRedEyePreview = value;
                this.RedrawImage = true;
            }
        }

        public bool Cropping
        {
            get
            {
                return this._Cropping;
            }
            set
            {
                this._Cropping = value;
                this.RedrawImage = true;
            }
        }

        /// <summary>
        /// Height of the picture as cropped and resized, not of the preview.
        /// </summary>
        public int Height
        {
            get
            {
                return this._ImageRect.Height;
            }
        }

        /// <summary>
        /// The preview is rebuilt only when something changed since the last redraw, and the
        /// returned context then holds the current preview.
        /// </summary>
        public Gdi32.HDC ImageHDC
        {
            get
            {
                if (this.RedrawImage)
                {
                    this.DrawImage();
                }
                return this.hdcWorkingImage;
            }
        }

        public System.Drawing.Rectangle ImageRect
        {
            get
            {
                return this._ImageRect;
            }
        }

        /// <summary>
        /// Setting a selection also turns the crop overlay on.
        /// </summary>
        public System.Drawing.Rectangle ImgCropRect
        {
            get
            {
                return this._ImgCropRect;
            }
            set
            {
                this._ImgCropRect = value;
                this._Cropping = true;
                this.RedrawImage = true;
            }
        }

        /// <summary>
        /// Only a real change marks the preview for a new bitmap, so assigning the same bounds
        /// again costs nothing.
        /// </summary>
        public System.Drawing.Rectangle PhotoBounds
        {
            get
            {
                return this._PhotoBounds;
            }
            set
            {
                if (value != this._PhotoBounds)
                {
                    this._PhotoBounds = value;
                    this.RedrawImage = true;
                    this.previewSizeChanged = true;
                }
            }
        }

        public int Width
        {
            get
            {
                return this._ImageRect.Width;
            }
        }

        /// <summary>
        /// The setter adds the crop offset to new values through AdjustZoomRect, while the getter
        /// returns the stored, already offset rectangle; an equal value is ignored.
        /// </summary>
        public System.Drawing.Rectangle ZoomRect
        {
            get
            {
                return this._ZoomRect;
            }
            set
            {
                if (value != this._ZoomRect)
                {
                    this._ZoomRect = value;
                    this.AdjustZoomRect();
                    this.RedrawImage = true;
                }
            }
        }
    }
}
