using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace Gdi32 {
    /// <summary>
    /// Owns a 24- or 32-bit DIB section. Rows are stored bottom-up, so the top row of the image is
    /// the last row in memory, where pBits points.
    /// </summary>
    public sealed class HBITMAP : HGDIOBJ, IDisposable {
        private IntPtr bits; //to actual pixel data
        private unsafe byte* pBits; // pointer to the last scanline
        private int width, height, bytesPerPixel, rowStride;
        private System.Drawing.Imaging.PixelFormat pixelFormat;

        public unsafe HBITMAP(Bitmap src) {
            width = src.Width;
            height = src.Height;

            pixelFormat = src.PixelFormat == System.Drawing.Imaging.PixelFormat.Format24bppRgb ? System.Drawing.Imaging.PixelFormat.Format24bppRgb : System.Drawing.Imaging.PixelFormat.Format32bppArgb;
            pixelFormat = System.Drawing.Imaging.PixelFormat.Format32bppArgb;
            System.Drawing.Imaging.BitmapData data = src.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, pixelFormat);

            // AllocateDIB sets rowStride and bytesPerPixel, which the copy below relies on.
            AllocateDIB();

            //we must copy the bitmap with mirroring it vertically, GDI+ bitmaps store the image top-down, the DIB is bottom-up
            CopyMemoryReversed((byte*)bits.ToPointer(), (byte*)data.Scan0.ToPointer(), (uint)(this.rowStride * this.height));
            src.UnlockBits(data);
        }
        public unsafe HBITMAP(HBITMAP src) {
            width = src.Width;
            height = src.Height;
            pixelFormat = src.PixelFormat;
            AllocateDIB();
            // Both DIBs share size and layout, so the bytes are copied as they are, with no flip.
            NativeFunctions.RtlMoveMemory(bits.ToPointer(), src.bits.ToPointer(), (uint)(rowStride * height));
        }
        /// <summary>
        /// Writes dest rows in order while reading src rows from the end. Each row is read forward
        /// and both sides skip its padding, then src steps back two rows: the one just read and the
        /// one above it. Both sides have rows of rowStride bytes; length must equal height * rowStride.
        /// </summary>
        private unsafe void CopyMemoryReversed(byte* dest, byte* src, uint length) {
            src += length;
            for (int y = 0; y < height; y++) {
                src -= rowStride;
                for (int x = 0; x < width; x++) {
                    for (int i = 0; i < bytesPerPixel; i++) {
                        dest[i] = src[i];
                    }
                    dest += bytesPerPixel;
                    src += bytesPerPixel;
                }
                dest += rowStride - width * bytesPerPixel;
                src += rowStride - width * bytesPerPixel;
                src -= rowStride;
            }
        }
        public HBITMAP(int width, int height, System.Drawing.Imaging.PixelFormat pf) {
            pixelFormat = pf;
            this.width = width;
            this.height = height;
            AllocateDIB();
        }

        /* this function allocates memory in unmanaged part of the memory
         * a DIB section is bitmap whose internal representation is accesible to application
         * a pointer to the DIB bit values is stored in the 'ppvBits' parameter
         * this also sets pBits, which points to the last scanline of the bitmap
         * 
         * we use pointers stored in pBits to iterate through bitmap data
         */
        private unsafe void AllocateDIB() {
            //header describes a DIB, not only a bitmap
            NativeFunctions.BITMAPINFOHEADER bmi = new NativeFunctions.BITMAPINFOHEADER();

            bmi.biSize = Marshal.SizeOf(bmi);
            bmi.biWidth = width;
            // A positive height makes the DIB bottom-up.
            bmi.biHeight = height;
            bmi.biPlanes = 1; //set to 1 as of MSDN (bitmap has only 1 color plane)

            //choose our pixel format
            switch (pixelFormat) {
                case PixelFormat.Format24bppRgb:
                    bmi.biBitCount = 24;
                    bytesPerPixel = 3;
                    break;

                // Any format other than 24bpp gets a 32-bit layout, though pixelFormat keeps the
                // value passed in.
                default:
                case PixelFormat.Format32bppArgb:
                    bmi.biBitCount = 32;
                    bytesPerPixel = 4;
                    break;
            }

            bmi.biCompression = 0; //BI_RGB

            bmi.biSizeImage = 0; //for DIBs, this can be set to 0
            bmi.biXPelsPerMeter = 0; //can be 0
            bmi.biYPelsPerMeter = 0; //can be 0
            bmi.biClrImportant = 0; //all colors are important!	(otherwise we could set this as of MSDN)
            bmi.biClrImportant = 0; //all color are important

            // Rows are padded to a multiple of 4 bytes: width 10 at 32bpp gives 40 bytes per row,
            // width 3 at 24bpp gives 12.
            rowStride = (width * bytesPerPixel + 3) / 4 * 4;

            //create the DIB section
            Handle = NativeFunctions.CreateDIBSection(IntPtr.Zero, ref bmi, 0, out bits, IntPtr.Zero, 0); //0 = DIB_RGB_COLORS
            // get pointer to the last scanline of the bitmap
            pBits = (byte*)(bits.ToPointer()) + (rowStride * (height - 1));
        }

        ~HBITMAP() {
            Dispose(false);
        }

        private void Dispose(bool disposing) {
            if (Handle != IntPtr.Zero) {
                base.Dispose();
            }
            if (disposing) {
                GC.SuppressFinalize(this);
            }
        }
        /* This function returns a Gdi+ bitmap. It copies the bits from current DIB
         * to a Gdi+ bitmap that has the same dimensions and pixel format. 
         */

        public unsafe System.Drawing.Bitmap GetGdiPlusBitmap() {
            System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(width, height, this.pixelFormat);

            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, this.pixelFormat);
            //again, copy the bitmap while reversing it
            CopyMemoryReversed((byte*)data.Scan0.ToPointer(), (byte*)bits.ToPointer(), (uint)(this.rowStride * this.height));
            bitmap.UnlockBits(data);

            return bitmap;
        }

        /// <summary>
        /// Rows 0, 1 and 2 hold the weights of input red, green and blue, and column j feeds output
        /// channel j. Row 4 is an offset scaled by 255. Row 3 and alpha are never read. cm needs at
        /// least five rows of three entries. Formats other than 24bpp RGB and 32bpp ARGB leave the
        /// pixels unchanged.
        /// </summary>
        public void ApplyColorMatrix(float[][] cm) {
            switch (pixelFormat) {
                case PixelFormat.Format24bppRgb:
                    ApplyColorMatrix24Bit(cm);
                    break;
                case PixelFormat.Format32bppArgb:
                    ApplyColorMatrix32Bit(cm);
                    break;
            }
        }

        private unsafe void ApplyColorMatrix24Bit(float[][] cm) {
            float[] x = cm[0];
            float[] y = cm[1];
            float[] z = cm[2];
            float[] w = cm[4];
            bool bCheckRBounds = false, bCheckGBounds = false, bCheckBBounds = false;
            // Clamping is decided once per channel, not per pixel. A channel is clamped to 0..255
            // only when its offset is non-zero, one of its weights is negative or its weights add
            // up to more than one. Example: an offset of 0.1 adds 25.5, so red 240 becomes 265.5
            // and is clamped to 255.
            if (w[0] != 0 || x[0] < 0 || y[0] < 0 || z[0] < 0 || x[0] + y[0] + z[0] > 1) {
                bCheckRBounds = true;
            }
            if (w[1] != 0 || x[1] < 0 || y[1] < 0 || z[1] < 0 || x[1] + y[1] + z[1] > 1) {
                bCheckGBounds = true;
            }
            if (w[2] != 0 || x[2] < 0 || y[2] < 0 || z[2] < 0 || x[2] + y[2] + z[2] > 1) {
                bCheckBBounds = true;
            }

            for (int yy = 0; yy < height; yy++) {
                for (int xx = 0; xx < width; xx++) {
                    RGBColor* p = (RGBColor*)GetPixel(xx, yy);

                    float r0 = p->r, g0 = p->g, b0 = p->b;

                    float r = r0 * x[0] + g0 * y[0] + b0 * z[0] + 255 * w[0];
                    float g = g0 * y[1] + r0 * x[1] + b0 * z[1] + 255 * w[1];
                    float b = b0 * z[2] + r0 * x[2] + g0 * y[2] + 255 * w[2];

                    if (bCheckRBounds) {
                        if (r > 255)
                            r = 255;
                        else if (r < 0)
                            r = 0;
                    }
                    if (bCheckGBounds) {
                        if (g > 255)
                            g = 255;
                        else if (g < 0)
                            g = 0;
                    }
                    if (bCheckBBounds) {
                        if (b > 255)
                            b = 255;
                        else if (b < 0)
                            b = 0;
                    }

                    // Math.Round sends halves to the nearest even value, so 2.5 becomes 2.
                    p->r = (byte)Math.Round(r);
                    p->g = (byte)Math.Round(g);
                    p->b = (byte)Math.Round(b);
                }
            }
        }

        private unsafe void ApplyColorMatrix32Bit(float[][] cm) {
            float[] x = cm[0];
            float[] y = cm[1];
            float[] z = cm[2];
            float[] w = cm[4];
            bool bCheckRBounds = false, bCheckGBounds = false, bCheckBBounds = false;
            // Same per-channel clamping rule as the 24-bit path.
            if (w[0] != 0 || x[0] < 0 || y[0] < 0 || z[0] < 0 || x[0] + y[0] + z[0] > 1) {
                bCheckRBounds = true;
            }
            if (w[1] != 0 || x[1] < 0 || y[1] < 0 || z[1] < 0 || x[1] + y[1] + z[1] > 1) {
                bCheckGBounds = true;
            }
            if (w[2] != 0 || x[2] < 0 || y[2] < 0 || z[2] < 0 || x[2] + y[2] + z[2] > 1) {
                bCheckBBounds = true;
            }

            for (int yy = 0; yy < height; yy++) {
                for (int xx = 0; xx < width; xx++) {
                    BGRAColor* p = (BGRAColor*)GetPixel(xx, yy);

                    float r0 = p->r, g0 = p->g, b0 = p->b;

                    float r = r0 * x[0] + g0 * y[0] + b0 * z[0] + 255 * w[0];
                    float g = g0 * y[1] + r0 * x[1] + b0 * z[1] + 255 * w[1];
                    float b = b0 * z[2] + r0 * x[2] + g0 * y[2] + 255 * w[2];

                    if (bCheckRBounds) {
                        if (r > 255)
                            r = 255;
                        else if (r < 0)
                            r = 0;
                    }
                    if (bCheckGBounds) {
                        if (g > 255)
                            g = 255;
                        else if (g < 0)
                            g = 0;
                    }
                    if (bCheckBBounds) {
                        if (b > 255)
                            b = 255;
                        else if (b < 0)
                            b = 0;
                    }

                    // Only the colour bytes are written; alpha keeps its value.
                    p->b = (byte)Math.Round(b);
                    p->g = (byte)Math.Round(g);
                    p->r = (byte)Math.Round(r);
                }
            }
        }

        //returns a pointer to requested pixel - can be used to iterate through the bits.
        public unsafe byte* GetPixel(int x, int y) {
            // y counts from the top of the image, so it is subtracted from the last row in memory.
            // Example: width 10, height 5, 32bpp gives pBits = bits + 160, and GetPixel(2, 1) =
            // bits + 128.
            return pBits - (y * rowStride) + (x * bytesPerPixel);
        }

        public int Width {
            get { return width; }
        }

        public int Height {
            get { return height; }
        }

        public System.Drawing.Imaging.PixelFormat PixelFormat {
            get { return pixelFormat; }
        }

        public override void Dispose() {
            Dispose(true);
        }
    }
}
//namespace Gdi32
