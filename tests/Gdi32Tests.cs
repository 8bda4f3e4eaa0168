/*
 * Exercises the Gdi32 wrappers. HBITMAP is covered for conversion to and from GDI+ Bitmaps, colour
 * matrices and row layout. HDC is covered for BitBlt, StretchBlt and disposal order, and
 * AntiRedEye for red-eye removal. The Set and Get helpers read and write pixels through the
 * pointer GetPixel returns, so every check works on the bitmap's own memory. Filled builds a
 * one-colour bitmap for the tests that start from a uniform image. Most tests place bitmaps in
 * using blocks, and the blit tests dispose their DCs before the bitmaps.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using Gdi32;
using Xunit;


namespace Tests {
    /// <summary>
    /// Gdi32's DIB sections, memory DCs and pixel work, run on the native stand-in.
    /// </summary>
    public class Gdi32Tests {
        private static unsafe void Set(HBITMAP bmp, int x, int y, int r, int g, int b) {
            // The pointer from GetPixel is read as RGBColor for both 24-bit and 32-bit bitmaps.
            // The 3- and 4-byte pixel tests both go through it.
            RGBColor* p = (RGBColor*)bmp.GetPixel(x, y);
            p->r = (byte)r;
            p->g = (byte)g;
            p->b = (byte)b;
        }

        private static unsafe Color Get(HBITMAP bmp, int x, int y) {
            RGBColor* p = (RGBColor*)bmp.GetPixel(x, y);
            // The three-argument FromArgb makes the colour opaque, so comparisons ignore whatever
            // alpha byte a 32-bit pixel holds.
            return Color.FromArgb(p->r, p->g, p->b);
        }

        private static HBITMAP Filled(int width, int height, PixelFormat pf, Color c) {
            // The caller owns and disposes the returned bitmap.
            HBITMAP bmp = new HBITMAP(width, height, pf);
            for (int y = 0; y < height; y++) {
                for (int x = 0; x < width; x++) {
                    Set(bmp, x, y, c.R, c.G, c.B);
                }
            }
            return bmp;
        }

        #region HBITMAP

        [Fact]
        public void GdiPlusBitmapMakesTheRoundTripUnchanged() {
            Bitmap src = new Bitmap(3, 2, PixelFormat.Format32bppArgb);
            for (int x = 0; x < 3; x++) {
                src.SetPixel(x, 0, Color.FromArgb(255, 200, 10 * x, 0));
                src.SetPixel(x, 1, Color.FromArgb(255, 0, 10 * x, 200));
            }

            using (HBITMAP bmp = new HBITMAP(src)) {
                // (200, 0, 0) is the top-left source pixel, which shows the pixels were copied in
                // with red, green and blue in place.
                Assert.Equal(Color.FromArgb(200, 0, 0), Get(bmp, 0, 0));
                Bitmap back = bmp.GetGdiPlusBitmap();
                for (int y = 0; y < 2; y++) {
                    for (int x = 0; x < 3; x++) {
                        // ToArgb includes alpha, so the full 255 must survive the trip as well.
                        Assert.Equal(src.GetPixel(x, y).ToArgb(), back.GetPixel(x, y).ToArgb());
                    }
                }
            }
        }

        [Fact]
        public unsafe void ColorMatrixClampsBothWaysAndKeepsAlpha() {
            using (HBITMAP bmp = new HBITMAP(1, 1, PixelFormat.Format32bppArgb)) {
                BGRAColor* p = (BGRAColor*)bmp.GetPixel(0, 0);
                // Alpha 128 is expected back unchanged although the matrix's fourth row is all
                // zero.
                p->r = 240; p->g = 100; p->b = 10; p->a = 128;
                // Red gains 0.1 * 255 and goes past 255; green loses all of red and goes below 0.
                bmp.ApplyColorMatrix(new[] {
                    new[] { 1f, -1f, 0 }, new[] { 0, 1f, 0 }, new[] { 0, 0, 1f },
                    new[] { 0f, 0, 0 }, new[] { 0.1f, 0, 0 } });

                Assert.Equal(new byte[] { 255, 0, 10, 128 }, new[] { p->r, p->g, p->b, p->a });
            }
        }

        [Theory]
        [InlineData(PixelFormat.Format32bppArgb)]
        [InlineData(PixelFormat.Format24bppRgb)]
        public void ColorMatrixClampsWeightsAboveOneWithNoOffset(PixelFormat pf) {
            using (HBITMAP bmp = Filled(1, 1, pf, Color.FromArgb(200, 100, 10))) {
                // Red doubles to 400; green takes red and itself, 300.
                bmp.ApplyColorMatrix(new[] {
                    new[] { 2f, 1f, 0 }, new[] { 0, 1f, 0 }, new[] { 0, 0, 1f },
                    new[] { 0f, 0, 0 }, new[] { 0f, 0, 0 } });

                // Both formats clamp alike: 400 and 300 end at 255, and blue keeps 10.
                Assert.Equal(Color.FromArgb(255, 255, 10), Get(bmp, 0, 0));
            }
        }

        [Fact]
        public void A24BitBitmapOfOddWidthHasRowsPaddedAsGdiReadsThem() {
            // Three 24-bit pixels take 9 bytes per row. GDI reads DIB rows in 4-byte steps, so
            // each row is padded to 12. If GetPixel ignored the padding, row 1 would arrive
            // shifted by 3 bytes.
            using (HBITMAP src = new HBITMAP(3, 2, PixelFormat.Format24bppRgb))
            using (HBITMAP dst = new HBITMAP(3, 2, PixelFormat.Format32bppArgb)) {
                for (int y = 0; y < 2; y++) {
                    for (int x = 0; x < 3; x++) {
                        Set(src, x, y, 100 * y, 50 * x, 7);
                    }
                }
                HDC hdcSrc = HDC.FromBitmap(src), hdcDst = HDC.FromBitmap(dst);

                // Copying through GDI reads the source with its padded stride. Matching dst pixels
                // show Set wrote where GDI expects them.
                hdcDst.BitBlt(hdcSrc, new Rectangle(0, 0, 3, 2), 0, 0);

                Bitmap back = src.GetGdiPlusBitmap();
                for (int y = 0; y < 2; y++) {
                    for (int x = 0; x < 3; x++) {
                        Assert.Equal(Color.FromArgb(100 * y, 50 * x, 7), Get(dst, x, y));
                        Assert.Equal(Color.FromArgb(100 * y, 50 * x, 7).ToArgb(), back.GetPixel(x, y).ToArgb());
                    }
                }
                // The DCs are disposed inside the using block, before the bitmaps they hold are
                // disposed at its end.
                hdcSrc.Dispose();
                hdcDst.Dispose();
            }
        }

        #endregion

        #region HDC

        [Fact]
        public void BitBltCopiesExactlyTheArea() {
            using (HBITMAP src = new HBITMAP(4, 3, PixelFormat.Format32bppArgb))
            using (HBITMAP dst = new HBITMAP(4, 3, PixelFormat.Format32bppArgb)) {
                for (int y = 0; y < 3; y++) {
                    for (int x = 0; x < 4; x++) {
                        Set(src, x, y, 50, 10 * x, 10 * y);
                    }
                }
                HDC hdcSrc = HDC.FromBitmap(src), hdcDst = HDC.FromBitmap(dst);

                // The 2-by-2 area at (1, 1) in dst takes the pixels starting at (2, 0) in src. For
                // example dst (1, 1) gets src (2, 0), and dst (2, 2) gets src (3, 1).
                hdcDst.BitBlt(hdcSrc, new Rectangle(1, 1, 2, 2), 2, 0);

                for (int y = 0; y < 3; y++) {
                    for (int x = 0; x < 4; x++) {
                        // y goes no higher than 2 in a 3-row bitmap, so y >= 1 already bounds the
                        // area. Pixels outside it keep a new bitmap's black.
                        bool inside = x >= 1 && x <= 2 && y >= 1;
                        Assert.Equal(inside ? Get(src, x + 1, y - 1) : Color.FromArgb(0, 0, 0), Get(dst, x, y));
                    }
                }
                hdcSrc.Dispose();
                hdcDst.Dispose();
            }
        }

        [Fact]
        public void StretchBltScalesIntoA24BitBitmap() {
            using (HBITMAP src = new HBITMAP(2, 2, PixelFormat.Format32bppArgb))
            using (HBITMAP dst = new HBITMAP(4, 4, PixelFormat.Format24bppRgb)) {
                Set(src, 0, 0, 255, 0, 0);
                Set(src, 1, 0, 0, 255, 0);
                Set(src, 0, 1, 0, 0, 255);
                Set(src, 1, 1, 255, 255, 255);
                HDC hdcSrc = HDC.FromBitmap(src), hdcDst = HDC.FromBitmap(dst);

                // Each source pixel fills a 2-by-2 block. dst (3, 1) maps to src (1, 0), the green
                // pixel, through the integer halving below.
                hdcDst.StretchBlt(hdcSrc, new Rectangle(0, 0, 4, 4), new Rectangle(0, 0, 2, 2));

                for (int y = 0; y < 4; y++) {
                    for (int x = 0; x < 4; x++) {
                        Assert.Equal(Get(src, x / 2, y / 2), Get(dst, x, y));
                    }
                }
                hdcSrc.Dispose();
                hdcDst.Dispose();
            }
        }

        [Fact]
        public void DisposingTheDCAfterItsBitmapWorksAndFreesTheBitmap() {
            HBITMAP bmp = new HBITMAP(2, 2, PixelFormat.Format32bppArgb);
            HDC hdc = HDC.FromBitmap(bmp);
            IntPtr handle = bmp.Handle;

            // The bitmap is disposed while the DC still holds it, the reverse of the usual order.
            bmp.Dispose();
            hdc.Dispose();

            Assert.True(bmp.Disposed && hdc.Disposed);
            // A disposed DC reports a zero handle.
            Assert.Equal(IntPtr.Zero, hdc.Handle);
            // The DC had let go of the bitmap before it was deleted, so it is gone already.
            Assert.False(NativeFunctions.DeleteObject(handle));
        }

        #endregion

        #region AntiRedEye

        [Theory]
        [InlineData(PixelFormat.Format32bppArgb)]
        [InlineData(PixelFormat.Format24bppRgb)]
        public void RedEyeTurnsTheRedInsideTheAreaDark(PixelFormat pf) {
            // An 8-by-4 bitmap of strong red (200, 30, 40). The area (2, 1, 3, 2) covers x 2 to 4
            // and y 1 to 2.
            using (HBITMAP bmp = Filled(8, 4, pf, Color.FromArgb(200, 30, 40))) {
                Set(bmp, 3, 2, 200, 150, 120); // skin: red, but not red enough

                new AntiRedEye().RemoveRedEyeEffect(bmp, new Rectangle(2, 1, 3, 2), 50, 0);

                for (int y = 0; y < 4; y++) {
                    for (int x = 0; x < 8; x++) {
                        // The skin pixel at (3, 2) lies inside the area but must keep its colour.
                        // The expected grey 35 lies midway between the red pixels' green 30 and
                        // blue 40.
                        bool inside = x >= 2 && x < 5 && y >= 1 && y < 3 && !(x == 3 && y == 2);
                        Color expected = inside ? Color.FromArgb(35, 35, 35)
                            : x == 3 && y == 2 ? Color.FromArgb(200, 150, 120) : Color.FromArgb(200, 30, 40);
                        Assert.Equal(expected, Get(bmp, x, y));
                    }
                }
            }
        }

        [Fact]
        public void StoredAreaIsClippedAndKeepsItsSettings() {
            using (HBITMAP bmp = Filled(4, 4, PixelFormat.Format32bppArgb, Color.FromArgb(150, 100, 20))) {
                AntiRedEye.AntiRedEyeArea area = new AntiRedEye.AntiRedEyeArea(new Rectangle(0, 0, 1, 1), 100, 50);
                // Clipped to the 4-by-4 bitmap, the area (2, -5, 10, 7) covers x 2 to 3 and y 0 to
                // 1. The next asserts sample one pixel inside and one just outside on each side.
                area.SelArea = new Rectangle(2, -5, 10, 7);

                // At tolerance 100 red only has to top green and blue; half of their colour stays.
                area.RemoveRedEyeEffect(bmp, new AntiRedEye());

                // (3, 1) is inside the clipped area and changed. (1, 1) lies to its left and (3,
                // 2) just below it, and both stay unchanged.
                Assert.Equal(Color.FromArgb(60, 80, 40), Get(bmp, 3, 1));
                Assert.Equal(Color.FromArgb(150, 100, 20), Get(bmp, 1, 1));
                Assert.Equal(Color.FromArgb(150, 100, 20), Get(bmp, 3, 2));
            }
        }

        #endregion
    }
}
