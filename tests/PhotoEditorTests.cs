/*
 * Writes small PNG photos whose colours encode their positions into a temp folder, checks
 * VPOBitmap's edits pixel by pixel through GetImageForSaving, and then drives the PhotoEditor
 * window. xUnit makes a new instance for each test, so the constructor gives every test a fresh
 * folder and Dispose deletes it with all its files. Because At makes each colour depend on x and
 * y, a saved pixel shows which source pixel it came from after crops and resizes. The editor test
 * reaches the control's protected mouse handlers and the editor's private bitmap field by
 * reflection.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using VirtualPhotoOrganizer;
using VirtualPhotoOrganizer.Photo;
using VirtualPhotoOrganizer.Util;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Photo editing: VPOBitmap's edits as saved, and the editor window driving them.
    /// </summary>
    public class PhotoEditorTests : IDisposable
    {
        /// <summary>
        /// A GUID in the name keeps the folders of separate tests apart.
        /// </summary>
        private readonly string Dir = Path.Combine(Path.GetTempPath(), "vpo-editor-" + Guid.NewGuid().ToString("N"));

        public PhotoEditorTests()
        {
            Directory.CreateDirectory(this.Dir);
        }

        public void Dispose()
        {
            // Deletes recursively, taking the photo and any thumbnail written in the folder with
            // it.
            Directory.Delete(this.Dir, true);
        }

        // The test photo's pixel (x, y): red grows with x, green with y.
        private static Color At(int x, int y)
        {
            // For example, (0, 0) is (40, 30, 90) and (7, 5) is (47, 40, 90); the channels stay
            // below 255 for the sizes used here, the widest being x = 199, where red is 239.
            return Color.FromArgb(40 + x, 30 + 2 * y, 90);
        }

        private string WritePhoto(int width, int height, Func<int, int, Color> color)
        {
            string path = Path.Combine(this.Dir, "photo.png");
            // A 24-bit format without alpha, so the colours that are read back match the ones
            // written.
            using (Bitmap b = new Bitmap(width, height, PixelFormat.Format24bppRgb))
            {
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        b.SetPixel(x, y, color(x, y));
                    }
                }
                // PNG is lossless, so every pixel keeps exactly the colour At gave it.
                b.Save(path, ImageFormat.Png);
            }
            return path;
        }

        private static void AssertPixels(Bitmap image, int width, int height, Func<int, int, Color> expected)
        {
            Assert.Equal(new Size(width, height), image.Size);
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    // Compares whole ARGB values, so an exact match is required, alpha included.
                    Assert.Equal(expected(x, y).ToArgb(), image.GetPixel(x, y).ToArgb());
                }
            }
        }

        #region VPOBitmap

        [Fact]
        public void GrayscaleSavesGrayOfTheRightLevel()
        {
            VPOBitmap bitmap = new VPOBitmap(this.WritePhoto(8, 6, At));
            bitmap.ConvertToGrayscale();

            using (Bitmap saved = bitmap.GetImageForSaving())
            {
                for (int y = 0; y < 6; y++)
                {
                    for (int x = 0; x < 8; x++)
                    {
                        Color c = saved.GetPixel(x, y), o = At(x, y);
                        // Gray means all three channels are equal.
                        Assert.True(c.R == c.G && c.G == c.B);
                        // The weighted sum allows one level either way; for At(0, 0) = (40, 30,
                        // 90) it is 12.344 + 18.282 + 7.38 = 38.006, so red must lie in 37 to 39.
                        Assert.InRange((double)c.R, 0.3086 * o.R + 0.6094 * o.G + 0.082 * o.B - 1, 0.3086 * o.R + 0.6094 * o.G + 0.082 * o.B + 1);
                    }
                }
            }
        }

        [Fact]
        public void BrightnessBrightensAndClampsAtWhite()
        {
            VPOBitmap bitmap = new VPOBitmap(this.WritePhoto(200, 1, At));
            bitmap.AdjustBrightness(50);

            // +50 adds 0.3 * 255 = 76.5 to each channel; red passes 255 from x = 139 on.
            using (Bitmap saved = bitmap.GetImageForSaving())
            {
                for (int x = 0; x < 200; x++)
                {
                    Color c = saved.GetPixel(x, 0);
                    Assert.InRange(c.R, Math.Min(255, At(x, 0).R + 76), Math.Min(255, At(x, 0).R + 77));
                    // Blue is 90 in every pixel, and 90 + 76.5 = 166.5 allows 166 or 167.
                    Assert.InRange(c.B, 166, 167);
                }
                // The last pixel's red, 239 + 76.5, is clamped to 255.
                Assert.Equal(255, saved.GetPixel(199, 0).R);
            }
        }

        [Fact]
        public void InvertSavesTheComplementaryColours()
        {
            VPOBitmap bitmap = new VPOBitmap(this.WritePhoto(8, 6, At));
            bitmap.InvertImage();

            using (Bitmap saved = bitmap.GetImageForSaving())
            {
                // At(0, 0) = (40, 30, 90) must save as (215, 225, 165).
                AssertPixels(saved, 8, 6, (x, y) => Color.FromArgb(255 - At(x, y).R, 255 - At(x, y).G, 255 - At(x, y).B));
            }
        }

        [Fact]
        public void CropsAreRelativeToTheCurrentCropAndSaveThatPart()
        {
            VPOBitmap bitmap = new VPOBitmap(this.WritePhoto(8, 6, At));
            // Sets the shown area to the whole 8x6 image, so the first crop's shown area can be
            // predicted.
            bitmap.ZoomRect = new Rectangle(0, 0, 8, 6);
            bitmap.Crop(new Rectangle(2, 1, 5, 4));
            // The whole image was shown, so the whole crop is shown now.
            Assert.Equal(new Rectangle(2, 1, 5, 4), bitmap.ZoomRect);
            // Relative to the first crop, (1, 1) lands at (3, 2) of the photo, so the result is
            // its 3x2 block from there and saved pixel (0, 0) is At(3, 2).
            bitmap.Crop(new Rectangle(1, 1, 3, 2));

            Assert.Equal(new Size(3, 2), new Size(bitmap.Width, bitmap.Height));
            using (Bitmap saved = bitmap.GetImageForSaving())
            {
                AssertPixels(saved, 3, 2, (x, y) => At(x + 3, y + 2));
            }
        }

        [Fact]
        public void ResizeGivesTheCroppedPartTheNewSize()
        {
            VPOBitmap bitmap = new VPOBitmap(this.WritePhoto(8, 6, At));
            // 8x6 to 16x3 changes the aspect, so the saved size must follow both numbers exactly.
            bitmap.Resize(16, 3, InterpolationMode.NearestNeighbor);
            using (Bitmap saved = bitmap.GetImageForSaving())
            {
                Assert.Equal(new Size(16, 3), saved.Size);
            }

            // The size is for the crop: the left half, resized to 2 x 3, halves the whole image.
            bitmap.Reset();
            bitmap.Crop(new Rectangle(0, 0, 4, 6));
            bitmap.Resize(2, 3, InterpolationMode.NearestNeighbor);
            using (Bitmap saved = bitmap.GetImageForSaving())
            {
                Assert.Equal(new Size(2, 3), saved.Size);
            }
        }

        [Fact]
        public void RedEyeRemovalDarkensTheRedInTheAreaOnly()
        {
            // Every pixel is the same red-dominated colour, so only the area's pixels can change.
            VPOBitmap bitmap = new VPOBitmap(this.WritePhoto(8, 6, (x, y) => Color.FromArgb(200, 30, 40)));
            // Keeps the 6x4 block from (1, 1) to (6, 4) of the photo.
            bitmap.Crop(new Rectangle(1, 1, 6, 4));

            // The area is relative to the crop: saved pixels (1..2, 0..1).
            bitmap.RemoveRedEyeEffect(new Rectangle(1, 0, 2, 2), 50, 0);

            using (Bitmap saved = bitmap.GetImageForSaving())
            {
                // Inside the area all three channels become 35, which is the mean of green 30 and
                // blue 40; the rest keeps (200, 30, 40).
                AssertPixels(saved, 6, 4, (x, y) => x >= 1 && x <= 2 && y <= 1 ? Color.FromArgb(35, 35, 35) : Color.FromArgb(200, 30, 40));
            }

            // The second resize starts again from the file, and the fix is made on it again.
            bitmap.Resize(6, 4, InterpolationMode.NearestNeighbor);
            bitmap.Resize(12, 8, InterpolationMode.NearestNeighbor);
            // At double scale with nearest neighbour, saved (3, 1) comes from crop pixel (1, 0),
            // inside the area, and (9, 6) from (4, 3), outside it.
            using (Bitmap saved = bitmap.GetImageForSaving())
            {
                Assert.Equal(new Size(12, 8), saved.Size);
                Assert.Equal(Color.FromArgb(35, 35, 35).ToArgb(), saved.GetPixel(3, 1).ToArgb());
                Assert.Equal(Color.FromArgb(200, 30, 40).ToArgb(), saved.GetPixel(9, 6).ToArgb());
            }
        }

        [Fact]
        public void ResetBringsBackTheOriginal()
        {
            VPOBitmap bitmap = new VPOBitmap(this.WritePhoto(8, 6, At));
            bitmap.ConvertToSepia();
            bitmap.InvertImage();
            bitmap.AdjustContrast(40);
            bitmap.AdjustGamma(-30);
            bitmap.AdjustSaturation(60);
            bitmap.Crop(new Rectangle(1, 1, 4, 4));
            bitmap.RemoveRedEyeEffect(new Rectangle(0, 0, 4, 4), 100, 0);
            bitmap.Resize(2, 2, InterpolationMode.Bilinear);

            // Every earlier edit, the crop and resize included, is dropped, and the full 8x6
            // original comes back pixel for pixel.
            bitmap.Reset();

            using (Bitmap saved = bitmap.GetImageForSaving())
            {
                AssertPixels(saved, 8, 6, At);
            }
        }

        #endregion

        #region PhotoEditor

        [Fact]
        public void EditorCropsTheDraggedRectangleOfTheZoomedPreviewAndSaves()
        {
            string thumbnail = Path.Combine(this.Dir, "th_photo.png");
            // The photo is written as PNG and a thumbnail path is given, so the save below has
            // both a file and a thumbnail to replace.
            Photo photo = new Photo(this.WritePhoto(200, 100, At), thumbnail, "t", "", DateTime.Now);
            PhotoEditor editor = new PhotoEditor(photo);
            editor.Show();
            // Buttons are found by their localized text, as their names are not used here.
            Func<string, Button> button = key => editor.Controls.OfType<Button>().First(b => b.Text == VpoResourceManager.GetString(key));
            Control preview = editor.Controls["pnlPreview"];
            // OnMouseDown and its siblings are protected on Control, so the test invokes them by
            // reflection to feed the preview a drag.
            Func<string, MethodInfo> on = name => typeof(Control).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance);

            // Zoomed in, the preview shows (50, 25, 100, 50); the drag covers image pixels (55, 30)
            // to (65, 35) of it, rounded into them.
            button("ZoomIn").PerformClick();
            // PhotoBounds is the rectangle where the preview draws the shown part of the photo;
            // mouse positions are scaled from it.
            Rectangle bounds = ((VPOBitmap)typeof(PhotoEditor).GetField("EditBitmap", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(editor)).PhotoBounds;
            on("OnMouseDown").Invoke(preview, new object[] { new MouseEventArgs(MouseButtons.Left, 1,
                bounds.X + (int)Math.Ceiling(5 * bounds.Width / 100.0), bounds.Y + (int)Math.Ceiling(5 * bounds.Height / 50.0), 0) });
            // The end is rounded down to the point for offsets 15 and 10, which is image (65, 35),
            // so the crop is 65 - 55 by 35 - 30, 10x5.
            MouseEventArgs end = new MouseEventArgs(MouseButtons.Left, 0, bounds.X + 15 * bounds.Width / 100, bounds.Y + 10 * bounds.Height / 50, 0);
            on("OnMouseMove").Invoke(preview, new object[] { end });
            on("OnMouseUp").Invoke(preview, new object[] { end });
            button("Crop").PerformClick();
            button("Save").PerformClick();

            Assert.Equal(DialogResult.OK, editor.DialogResult);
            using (Image saved = Image.FromFile(photo.Path), thumb = Image.FromFile(thumbnail))
            {
                // The file keeps its .png name but is saved as JPEG.
                Assert.Equal(ImageFormat.Jpeg.Guid, saved.RawFormat.Guid);
                Assert.Equal(new Size(10, 5), saved.Size);
                Color c = ((Bitmap)saved).GetPixel(0, 0);
                // JPEG is lossy, so the first pixel only has to be within 6 levels of the source
                // pixel At(55, 30).
                Assert.InRange(c.R, At(55, 30).R - 6, At(55, 30).R + 6);
                Assert.InRange(c.G, At(55, 30).G - 6, At(55, 30).G + 6);
                // The thumbnail is rewritten at 150x113.
                Assert.Equal(new Size(150, 113), thumb.Size);
            }
            // The editor was opened with Show rather than ShowDialog, so it is disposed by hand.
            editor.Dispose();
        }

        #endregion
    }
}
