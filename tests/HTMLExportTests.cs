/*
 * Exports three generated photos with HTMLExporter into a fresh "out" folder and checks the
 * pictures, thumbnails and pages it writes. The constructor writes a landscape, a portrait and a
 * square photo beside that folder and collects them. Export starts the exporter in one of three
 * modes, then blocks on a ManualResetEvent until the done callback fires and returns that
 * callback's cancelled flag. A fake progress sink records the messages it is given and can raise
 * CancelProcess when the progress dialog would open. One test goes through HTMLExportDialog
 * instead, filling it in with Ui.Answer and finding the closing message box with a timer.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using VirtualPhotoOrganizer.Dialogs;
using VirtualPhotoOrganizer.Photo;
using VirtualPhotoOrganizer.Util;
using Xunit;

namespace Tests
{
    /// <summary>
    /// HTMLExporter's three modes and the pages it writes, run on its worker thread.
    /// </summary>
    public class HTMLExportTests
    {
        /// <summary>
        /// Stands in for the progress window, so the exporter runs without one and each max-update
        /// message can be checked afterwards.
        /// </summary>
        private class Progress : IProgressUpdate
        {
            /// <summary>
            /// When set, showing the dialog raises CancelProcess at once, which the cancel test
            /// uses to stop the export before any page is written.
            /// </summary>
            public bool CancelAtStart;
            public List<string> Messages = new List<string>();
            public event CancelProcessDelegate CancelProcess;
            /// <summary>
            /// Keeps each stage's message; the mode test expects three of them, none empty.
            /// </summary>
            public IAsyncResult BeginInvokeMaxUpdate(int max, string message) { Messages.Add(message); return null; }
            public IAsyncResult BeginInvokeProcessFinished() { return null; }
            public IAsyncResult BeginInvokeProgressUpdate(int pos) { return null; }
            public void ShowProgressDialog() { if (CancelAtStart) CancelProcess(); }
        }

        /// <summary>
        /// Each test gets a new instance, so every test exports into its own new temp folder.
        /// </summary>
        private readonly string Dest = Path.Combine(Ui.TempDir(), "out");
        private readonly PhotoCollection Photos = new PhotoCollection();
        private readonly Progress Prog = new Progress();

        public HTMLExportTests()
        {
            // a landscape, a portrait and a square photo; the first title needs encoding
            AddPhoto("a.jpg", 400, 200, "<Tom & Jerry>");
            AddPhoto("b.png", 150, 300, "Bee");
            AddPhoto("c.jpg", 300, 300, "Sea");
        }

        private void AddPhoto(string name, int width, int height, string title)
        {
            // The source files go into the parent of Dest, so they sit beside the output folder
            // rather than in it; Ui.WritePhoto encodes them as JPEG whatever the extension.
            string path = Ui.WritePhoto(Path.Combine(Path.GetDirectoryName(Dest), name), width, height, Color.SteelBlue);
            Photos.Add(new VirtualPhotoOrganizer.Photo.Photo(path, "", title, "About " + title, DateTime.Now));
        }

        /// <summary>
        /// Mode 0 copies, 1 recompresses, 2 resizes into 100x100; returns the done callback's flag.
        /// </summary>
        private bool Export(int mode)
        {
            bool cancelled = false;
            ManualResetEvent done = new ManualResetEvent(false);
            // The callback runs when the exporter finishes, passing whether it was cancelled;
            // setting the event releases the wait below.
            HTMLExporter exporter = new HTMLExporter(Photos, true, "en", Prog, c => { cancelled = c; done.Set(); });
            if (mode == 0)
                exporter.Export(Dest, "index.htm", Color.White, Color.Black);
            else if (mode == 1)
                exporter.Export(Dest, "index.htm", Color.White, Color.Black, 50);
            else
                exporter.Export(Dest, "index.htm", Color.White, Color.Black, 100, 100, 90, InterpolationMode.HighQualityBicubic);
            // Fails the test if the exporter has not called back within 60 seconds.
            Assert.True(done.WaitOne(60000));
            return cancelled;
        }

        private string Read(string name)
        {
            return File.ReadAllText(Path.Combine(Dest, name));
        }

        private Size SizeOf(string path)
        {
            // Disposing the image releases the file handle once the size has been read.
            using (Image img = Image.FromFile(Path.Combine(Dest, path)))
            {
                return img.Size;
            }
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        [InlineData(2)]
        public void EachModeWritesPicturesThumbnailsAndPages(int mode)
        {
            Assert.False(Export(mode));

            foreach (string name in new[] { "a.jpg", "b.png", "c.jpg" })
            {
                Assert.NotEqual(Size.Empty, SizeOf("Img/" + name));
                Size th = SizeOf("Thumbs/th_" + name);
                // 150 by 113 is the box every thumbnail must fit, whatever the mode.
                Assert.True(th.Width <= 150 && th.Height <= 113);
                // The index links each thumbnail to that photo's page, named after the file plus
                // ".htm".
                Assert.Contains("<a href=\"" + name + ".htm\"><img src=\"Thumbs/th_" + name + "\">", Read("index.htm"));
                Assert.Contains("<img src=\"Img/" + name + "\">", Read(name + ".htm"));
            }
            Assert.Equal(3, Prog.Messages.Count);
            Assert.DoesNotContain(Prog.Messages, m => string.IsNullOrEmpty(m));
        }

        [Fact]
        public void ResizedPicturesFitTheBoxWithTheirAspectKept()
        {
            Export(2);

            // 400x200 scaled by 100/400 = 0.25 gives 100x50; the portrait 150x300 scaled by
            // 100/300 gives 50x100; the square 300x300 fills the box.
            Assert.Equal(new Size(100, 50), SizeOf("Img/a.jpg"));
            Assert.Equal(new Size(50, 100), SizeOf("Img/b.png"));
            Assert.Equal(new Size(100, 100), SizeOf("Img/c.jpg"));
        }

        [Fact]
        public void PagesLinkToTheirNeighboursWithTextAndEncodeTitles()
        {
            Export(0);
            // The link texts come from the resources and are HTML-encoded here the same way they
            // would appear in the page.
            string prev = HttpUtility.HtmlEncode(VpoResourceManager.GetString("HTMLPrev"));
            string next = HttpUtility.HtmlEncode(VpoResourceManager.GetString("HTMLNext"));
            string back = HttpUtility.HtmlEncode(VpoResourceManager.GetString("HTMLThumbs"));

            string first = Read("a.jpg.htm"), middle = Read("b.png.htm"), last = Read("c.jpg.htm");
            Assert.Contains("<a href=\"a.jpg.htm\">" + prev + "</a>", middle);
            Assert.Contains("<a href=\"c.jpg.htm\">" + next + "</a>", middle);
            Assert.Contains("<a href=\"index.htm\">" + back + "</a>", middle);
            // The first page has no previous link and the last page has no next link.
            Assert.DoesNotContain(prev, first);
            Assert.DoesNotContain(next, last);

            // "<Tom & Jerry>" must appear encoded in the title, the description and the index
            // caption.
            Assert.Contains("<title>&lt;Tom &amp; Jerry&gt;</title>", first);
            Assert.Contains("About &lt;Tom &amp; Jerry&gt;", first);
            Assert.Contains("&lt;Tom &amp; Jerry&gt;</div>", Read("index.htm"));
        }

        /// <summary>
        /// Through the dialog, as the main window shows it: the done message comes on the dialog's
        /// thread, after the progress window has closed.
        /// </summary>
        [Fact]
        public void TheDialogReportsOnItsOwnThreadOnceTheProgressWindowIsGone()
        {
            // The dialog exports the photos of an album, so the test copies the collection into
            // one.
            Album album = new Album("Trips", Path.Combine(Ui.TempDir(), "Trips.epga"));
            foreach (VirtualPhotoOrganizer.Photo.Photo p in Photos)
                album.Photos.Add(p);
            bool reported = false, onDialogThread = false, progressOpen = true;
            // Progress dialogs left open by earlier tests are noted, so only one opened by this
            // export counts below.
            ProgressDialog[] before = Application.OpenForms.OfType<ProgressDialog>().ToArray();
            Ui.Answer("HTMLExportDialog", f =>
            {
                Ui.Find<TextBox>(f, "tbDest").Text = Dest;
                // Runs on the dialog's thread once it is shown and idle, which starts the export
                // into Dest.
                Ui.Find<Button>(f, "bOK").PerformClick();
            });
            // Mono raises no Idle inside a message box opened from DoEvents, so a timer finds it.
            System.Windows.Forms.Timer poll = new System.Windows.Forms.Timer();
            poll.Tick += delegate
            {
                // Looks for the visible message box that reports the end of the export.
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm" && f.Visible);
                if (box == null)
                    return;
                poll.Stop();
                // InvokeRequired is false only when the box was created on this thread, the one
                // that runs the dialog.
                onDialogThread = !box.InvokeRequired;
                progressOpen = Application.OpenForms.OfType<ProgressDialog>().Except(before).Any();
                reported = true;
                // The box is closed through its own message queue, after this tick has returned.
                box.BeginInvoke((MethodInvoker)box.Close);
            };
            poll.Start();
            // ShowDialog runs a modal loop in which the Answer handler and the timer fire; it
            // returns when the dialog closes.
            new HTMLExportDialog(album).ShowDialog();
            // Keeps pumping messages until the timer has seen the box, failing after 30 seconds.
            Ui.WaitUntil(() => reported);
            poll.Dispose();

            Assert.True(onDialogThread);
            Assert.False(progressOpen);
            Assert.True(File.Exists(Path.Combine(Dest, "index.htm")));
        }

        [Fact]
        public void CancelledExportWritesNoPagesAndReportsTheCancel()
        {
            Prog.CancelAtStart = true;

            // The done callback reports true, and no index page exists because the cancel came
            // before any writing.
            Assert.True(Export(0));
            Assert.False(File.Exists(Path.Combine(Dest, "index.htm")));
        }
    }
}
