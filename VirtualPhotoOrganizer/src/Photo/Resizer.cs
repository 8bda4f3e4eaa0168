/*
 * Scales, crops and rotates photos with GDI+ and a GDI wrapper, writing the results as PNG or JPEG
 * files. GetThumbnail and the file-based Resize both work out a size that fits the image inside a
 * box without changing its shape, then draw or save the scaled image. JPEG output goes through one
 * JpegSaver held in a static field and shared by every Resizer. Thumbnails fit inside 150 by 113
 * pixels: CreateThumbnail centers the fitted image on a transparent canvas of exactly that size,
 * while CreateThumbnailWoBorders saves the fitted image alone.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

using Gdi32;

namespace VirtualPhotoOrganizer.Photo
{
    internal class Resizer
    {
        #region Private Constants

        private const int CTH_HEIGHT = 113;
        private const int CTH_WIDTH = 150;
        private const int THUMBQ = 100;

        #endregion

        #region Private Variables

        private static JpegSaver jpgSaver;

        #endregion

        #region Public Methods

        public void CreateThumbnail(string srcPath, string destPath)
        {
            Image image = GetThumbnail(srcPath);
            Bitmap bitmap = new Bitmap(CTH_WIDTH, CTH_HEIGHT, PixelFormat.Format32bppArgb);
            Graphics g = Graphics.FromImage(bitmap);

            // Integer division centers the thumbnail, so a 150x100 thumbnail is drawn at (0, 6),
            // because (113 - 100) / 2 = 6.
            Rectangle rect = new Rectangle(
                (CTH_WIDTH - image.Width) / 2, (CTH_HEIGHT - image.Height) / 2,
                image.Width, image.Height);
            g.DrawImage(image, rect);

            try
            {
                // The output is PNG whatever extension destPath has. The finally block releases
                // the graphics, the canvas and the thumbnail even if the save throws.
                bitmap.Save(destPath, ImageFormat.Png);
            }
            finally
            {
                g.Dispose();
                bitmap.Dispose();
                image.Dispose();
            }
        }

        public void CreateThumbnailWoBorders(string srcPath, string destPath)
        {
            Image image = GetThumbnail(srcPath);
            // The thumbnail is saved as JPEG at fixed quality 100, with no border around it.
            JpgSaver.SaveJpeg(destPath, image, THUMBQ);
            image.Dispose();
        }

        public HBITMAP Crop(HDC hdcSrc, Rectangle cropArea, PixelFormat pf)
        {
            // Copies cropArea from the source device context into a new bitmap of the same size.
            // The memory device context is released here, but the caller owns the returned bitmap.
            HBITMAP hbmp = new HBITMAP(cropArea.Width, cropArea.Height, pf);
            HDC hdcMem = HDC.FromBitmap(hbmp);

            Rectangle dstRect = new Rectangle(0, 0, cropArea.Width, cropArea.Height);
            hdcMem.BitBlt(hdcSrc, dstRect, cropArea.Left, cropArea.Top);
            hdcMem.Dispose();

            return hbmp;
        }

        public Bitmap Resize(Image image, int width, int height, InterpolationMode interpolationMode)
        {
            Bitmap bitmap = new Bitmap(width, height);
            Graphics graphics = Graphics.FromImage(bitmap);
            graphics.InterpolationMode = interpolationMode;

            Rectangle rectDestination = new Rectangle(0, 0, width, height);
            // Stretches the whole source image onto the target size without keeping its aspect
            // ratio. The file-based overload passes in an aspect-fit size first.
            graphics.DrawImage(image, rectDestination, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel);
            graphics.Dispose();

            return bitmap;
        }

        public void Resize(string srcPath, string destPath, int width, int height, int quality, InterpolationMode interpolationMode)
        {
            int imageWidth, imageHeight;

            Image image = Image.FromFile(srcPath);
            double ar = (double) image.Height / (double) image.Width;

            // The wider shape fills the box width, otherwise the height. For a 4000x3000 image in
            // an 800x800 box, 0.75 < 1, so the result is 800x600 (3000 * 800 / 4000).
            if (ar < (double) height / (double) width)
            {
                imageWidth = width;
                imageHeight = image.Height * width / image.Width;
            }
            else
            {
                imageHeight = height;
                imageWidth = image.Width * height / image.Height;
            }

            Image rimage = Resize(image, imageWidth, imageHeight, interpolationMode);
            try
            {
                JpgSaver.SaveJpeg(destPath, rimage, quality);
            }
            finally
            {
                rimage.Dispose();
                image.Dispose();
            }
        }

        /// <summary>
        /// Rotates the given bitmap in place and returns that same instance.
        /// </summary>
        public Bitmap Rotate(Bitmap image, RotateFlipType flipType)
        {
            image.RotateFlip(flipType);
            return image;
        }

        public void Rotate(string path, RotateFlipType flipType, int quality)
        {
            Image temp = Image.FromFile(path);
            // The loaded image is copied into a new Bitmap and then disposed, which releases the
            // hold Image.FromFile keeps on the file so the same path can be overwritten.
            Bitmap image = new Bitmap(temp);
            temp.Dispose();
            image.RotateFlip(flipType);
            JpgSaver.SaveJpeg(path, image, quality);
            image.Dispose();
        }

        #endregion

        #region Private Methods
        
        private Image GetThumbnail(string path)
        {
            // Lets figure out what image size to load

            int thumbWidth = 0;
            int thumbHeight = 0;
            Image image = Image.FromFile(path);

            double ar = (double)image.Height / (double)image.Width;
            // For a 640x480 image, 0.75 < 113/150 (about 0.753), so the thumbnail becomes 150x112
            // (480 * 150 / 640).
            if (ar < (double)CTH_HEIGHT / (double)CTH_WIDTH)
            {
                thumbWidth = CTH_WIDTH;
                thumbHeight = image.Height * CTH_WIDTH / image.Width;
            }
            else
            {
                thumbHeight = CTH_HEIGHT;
                thumbWidth = image.Width * CTH_HEIGHT / image.Height;
            }

            Image thumb = image.GetThumbnailImage(thumbWidth, thumbHeight, null, IntPtr.Zero);
            image.Dispose();

            return thumb;
        }

        #endregion

        #region Private Properties

        private JpegSaver JpgSaver
        {
            get
            {
                // The saver is created on first access and then reused.
                if (jpgSaver == null)
                    jpgSaver = new JpegSaver();
                return jpgSaver;
            }
        }

        #endregion
    }
}
