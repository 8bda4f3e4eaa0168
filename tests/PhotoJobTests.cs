/*
 * Builds albums of generated JPEG photos, with thumbnails made by Resizer, saves them, and checks
 * three jobs of the main window: ImageInfoDialog's labels, SlideShow's navigation, timer and
 * missing-file handling, and MainForm's rotate command. Private fields of the forms are read by
 * reflection through Field.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using VirtualPhotoOrganizer;
using VirtualPhotoOrganizer.Controls;
using VirtualPhotoOrganizer.Dialogs;
using VirtualPhotoOrganizer.Photo;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The photo jobs of the main window: image info, slideshow and rotation.
    /// </summary>
    public class PhotoJobTests
    {
        private static Album AlbumOf(params Size[] sizes)
        {
            // Each album gets its own new temp folder, with the thumbnails in a Thumbnails
            // subfolder.
            string dir = Ui.TempDir();
            Album a = new Album("Trips", Path.Combine(dir, "Trips.epga"));
            for (int i = 0; i < sizes.Length; i++)
            {
                string path = Ui.WritePhoto(Path.Combine(dir, "p" + i + ".jpg"), sizes[i].Width, sizes[i].Height, Color.Olive);
                string thumb = Path.Combine(dir, "Thumbnails", "th_p" + i + ".png");
                Directory.CreateDirectory(Path.GetDirectoryName(thumb));
                new Resizer().CreateThumbnail(path, thumb);
                a.Photos.Add(new VirtualPhotoOrganizer.Photo.Photo(path, thumb, "Photo " + i, "", new DateTime(2021, 5, 6)));
            }
            // The album file is written before it is returned, so the window that opens it can
            // read it.
            a.SaveAlbum();
            return a;
        }

        private static object Field(object o, string name)
        {
            return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        [Fact]
        public void ImageInfo_ShowsWhatTheFileHolds()
        {
            Album a = AlbumOf(new Size(40, 30));
            // The JFIF header says 150 dots per inch.
            byte[] jpeg = File.ReadAllBytes(a.Photos[0].Path);
            // In a file that starts with a JFIF APP0 segment, byte 13 is the density unit, 1
            // meaning dots per inch, and bytes 15 and 17 are the low bytes of the big-endian X and
            // Y densities.
            jpeg[13] = 1;
            jpeg[15] = jpeg[17] = 150;
            File.WriteAllBytes(a.Photos[0].Path, jpeg);
            long size = new FileInfo(a.Photos[0].Path).Length;

            ImageInfoDialog d = new ImageInfoDialog(a, 0);

            Assert.Equal("Photo Info Photo 0", d.Text);
            // Below 1024 bytes the size shows in bytes, otherwise in KB rounded to two places, so
            // 1536 bytes shows as "1.5 KB".
            Assert.Equal(size < 1024 ? size + " B" : Math.Round(size / 1024f, 2) + " KB", Ui.Find<Label>(d, "lbSize").Text);
            Assert.Equal("JPEG-Compliant (JPG)", Ui.Find<Label>(d, "lbType").Text);
            Assert.Equal("40 pixels", Ui.Find<Label>(d, "lbWidth").Text);
            Assert.Equal("30 pixels", Ui.Find<Label>(d, "lbHeight").Text);
            Assert.Equal("150DPI", Ui.Find<Label>(d, "lbHRes").Text);
        }

        [Fact]
        public void SlideShow_WrapsAtBothEnds_WithTheIntervalOfTheSettingsFile()
        {
            string settings = Path.Combine(Application.StartupPath, "VpoSettings.xml");
            string original = File.ReadAllText(settings);
            // The settings file is swapped only while the slideshow is built, and the finally
            // block puts the old one back even if construction throws.
            File.WriteAllText(settings, "<VpoSettings><SlideShowInterval>7</SlideShowInterval></VpoSettings>");
            Album a = AlbumOf(new Size(30, 20), new Size(20, 30), new Size(25, 25));
            SlideShow show;
            try
            {
                show = new SlideShow(a.Photos, 0);
            }
            finally
            {
                File.WriteAllText(settings, original);
            }
            show.Show();
            Application.DoEvents();

            // The 7 seconds from the file appear as 7000 milliseconds.
            Assert.Equal(7000, ((Timer)Field(show, "timer")).Interval);
            ((Button)Field(show, "bLeft")).PerformClick();
            // Going left from the first photo wraps to the last, index 2; going right from there
            // wraps back to 0.
            Assert.Equal(2, Field(show, "CurrIndex"));
            ((Button)Field(show, "bRight")).PerformClick();
            Assert.Equal(0, Field(show, "CurrIndex"));
            // The buffer is drawn 1:1 into the client area; a larger one would be squashed into it.
            Assert.Equal(show.ClientSize, ((Bitmap)Field(show, "buffer")).Size);
            show.Close();

            // A photo whose file is gone is reported, and the window still closes.
            File.Delete(a.Photos[0].Path);
            bool reported = false;
            // The report comes in a message box, which is closed as soon as it shows so that Show
            // can return.
            Ui.Answer("MessageBoxForm", f =>
            {
                reported = true;
                f.Close();
            });
            show = new SlideShow(a.Photos, 0);
            show.Show();
            Assert.True(reported);
            show.Close();
        }

        [Fact]
        public void Rotate_TurnsThePhotoAndMakesItsThumbnailAgain()
        {
            Properties.Settings.Default.FirstRun = false;
            MainForm form = new MainForm();
            form.Show();
            Album a = AlbumOf(new Size(40, 20));
            Ui.Find<AlbumsPane>(form, "albumsPane").OpenAlbumFromFile(a);
            Ui.Find<ListView>(form, "lvPhotos").Items[0].Selected = true;

            ((MenuItem)Field(form, "miRotRight")).PerformClick();

            using (Bitmap photo = new Bitmap(a.Photos[0].Path))
            {
                // Rotating right turns the 40x20 photo upright to 20x40.
                Assert.Equal(new Size(20, 40), photo.Size);
            }
            using (Bitmap thumb = new Bitmap(a.Photos[0].Thumbnail))
            {
                // Upright now, so the thumbnail's left edge is the transparent margin.
                Assert.Equal(0, thumb.GetPixel(0, 56).A);
                Assert.Equal(255, thumb.GetPixel(75, 56).A);
            }
            form.Close();
        }
    }
}
