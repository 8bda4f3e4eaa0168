/*
 * Exercises album burning at two levels: through BurnDialog, and through CdRecord called directly
 * with a BurnInfo. The external cdrecord is steered by environment variables:
 * CDRECORD_STANDIN_IMAGE names the file the disc image goes to, and CDRECORD_STANDIN_FAIL makes
 * the write fail. The finished image is then checked with isoinfo. Progress stands in for the
 * progress window: it records when the burn reports it has finished and lets a test trigger the
 * cancel. Tree runs the disc layout step alone and collects its files, so paths on the disc can be
 * checked without writing anything. CdRecordProgress is fed a fixed output text to check how
 * percentages and messages are parsed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using VirtualPhotoOrganizer.Burning;
using VirtualPhotoOrganizer.Dialogs;
using VirtualPhotoOrganizer.Photo;
using VirtualPhotoOrganizer.Util;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Burning an album (BurnDialog, CdRecord) with the stand-ins of stubs/burn: cdrecord.exe and
    /// mkisofs.exe beside the program (Application.StartupPath), cmd.exe under the working folder.
    /// The stand-in cdrecord writes the image to $CDRECORD_STANDIN_IMAGE.
    /// </summary>
    public class BurnTests
    {
        private class Progress : IProgressUpdate
        {
            public event CancelProcessDelegate CancelProcess;
            /// <summary>
            /// Cancel raises CancelProcess directly, so it only works once the burner has
            /// subscribed to that event.
            /// </summary>
            public void Cancel() { CancelProcess(); }
            public ManualResetEvent Finished = new ManualResetEvent(false);
            public IAsyncResult BeginInvokeMaxUpdate(int max, string message) { return null; }
            /// <summary>
            /// The finish is the only call recorded. Tests wait on Finished to know the burn has
            /// wound down.
            /// </summary>
            public IAsyncResult BeginInvokeProcessFinished() { Finished.Set(); return null; }
            public IAsyncResult BeginInvokeProgressUpdate(int pos) { return null; }
            public void ShowProgressDialog() { }
        }

        /// <summary>Collects the files of the tree that CreateDirectoryStructure hands on.</summary>
        private class Tree : AlbumBurnFileHandler
        {
            public List<VpoFile> Files = new List<VpoFile>();
            /// <summary>
            /// CreateDirectoryStructure runs in the constructor and hands the layout back through
            /// AddFilesToCompilation, so Files is complete as soon as the object exists.
            /// </summary>
            public Tree(BurnInfo bi) { CreateDirectoryStructure(bi); }
            protected override void AddFilesToCompilation(VpoDirectory dir)
            {
                Files.AddRange(dir.Files);
                // Recursion flattens the whole folder tree into Files, parent folders' files
                // first.
                foreach (VpoDirectory d in dir.SubDirectories) AddFilesToCompilation(d);
            }
        }

        /// <summary>Holiday (a.jpg with a thumbnail, b.jpg) with the sub-album Beach (c.jpg), in a new folder.</summary>
        private static Album Holiday(out string dir)
        {
            dir = Ui.TempDir();
            Directory.CreateDirectory(Path.Combine(dir, "Thumbnails"));
            // Only a.jpg gets a thumbnail file. b and c point at thumbnails that do not exist, so
            // the layout test checks that only existing thumbnails are placed on the disc.
            File.WriteAllText(Path.Combine(dir, "Thumbnails", "th_a.png"), "th");
            Album album = new Album("Holiday", Path.Combine(dir, "Holiday.epga"));
            // Beach.epga sits in the same folder as Holiday.epga. Its place on the disc under
            // Holiday/Beach comes from the album tree, not from the folders on the hard disk.
            Album sub = new Album("Beach", Path.Combine(dir, "Beach.epga"));
            foreach (string name in new[] { "a", "b", "c" })
            {
                // The photo files hold just their letter, which is enough for copying and listing.
                File.WriteAllText(Path.Combine(dir, name + ".jpg"), name);
                (name == "c" ? sub : album).Photos.Add(new VirtualPhotoOrganizer.Photo.Photo(Path.Combine(dir, name + ".jpg"),
                    Path.Combine(dir, "Thumbnails", "th_" + name + ".png"), name, "", DateTime.Now));
            }
            album.Albums.Add(sub);
            return album;
        }

        /// <summary>Closes the message box a burn ends with and returns its caption and text.</summary>
        private static string CloseMessageBox()
        {
            string caption = null;
            Ui.Answer("MessageBoxForm", f =>
            {
                // Yields "caption: text". The text comes from MessageBoxForm's non-public
                // msgbox_text field. An empty caption leaves a bare ": " at the start.
                caption = f.Text + ": " + f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
                f.Close();
            });
            Ui.WaitUntil(() => caption != null);
            return caption;
        }

        private static string Run(string file, string args)
        {
            Process p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true });
            // Standard output is read to the end before WaitForExit, so a full pipe cannot block
            // the child while the caller waits on it.
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return output;
        }

        [Fact]
        public void BurningAnAlbumThroughTheDialogWritesItsPhotosUnderTheAlbumsFolders()
        {
            string dir;
            Album album = Holiday(out dir);
            string image = Path.Combine(dir, "disc.iso");
            // Set on this process so the burn programs started from it inherit the variable.
            Environment.SetEnvironmentVariable("CDRECORD_STANDIN_IMAGE", image);

            using (BurnDialog dialog = new BurnDialog(album))
            {
                dialog.Show();
                // With no selection made, the dialog's defaults must be the cdrecord burner and
                // the one drive it reports.
                Assert.Equal("cdrecord", dialog.Controls["cmbBurners"].Text);
                Assert.Equal("VIRTUAL CD-RW STAND-IN", dialog.Controls["cmbDrives"].Text.Trim());
                dialog.Controls["tbDiscName"].Text = "Our Holiday";
                ((Button)dialog.Controls["bOK"]).PerformClick();
                Assert.Equal(": " + VpoResourceManager.GetString("Success"), CloseMessageBox());
            }

            // The isoinfo -J -f option lists every Joliet path. Sorting ordinally makes the
            // comparison independent of listing order.
            string[] listing = Run("isoinfo", "-J -f -i " + image).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            // Without options only the photos go on the disc, with the sub-album as a folder
            // inside its parent's. No .epga file and no thumbnail appears.
            Assert.Equal(new[] { "/Holiday", "/Holiday/Beach", "/Holiday/Beach/c.jpg", "/Holiday/a.jpg", "/Holiday/b.jpg" },
                listing.OrderBy(l => l, StringComparer.Ordinal));
            // The name typed into tbDiscName becomes the volume id.
            Assert.Contains("Volume id: Our Holiday", Run("isoinfo", "-d -i " + image));
        }

        /// <summary>Holiday to burn with progress, to disc.iso in its folder; image is that path.</summary>
        private static BurnInfo HolidayBurn(Progress progress, out string image)
        {
            string dir;
            BurnInfo bi = new BurnInfo();
            bi.RootAlbum = Holiday(out dir);
            bi.UpdateInterface = progress;
            image = Path.Combine(dir, "disc.iso");
            Environment.SetEnvironmentVariable("CDRECORD_STANDIN_IMAGE", image);
            return bi;
        }

        [Fact]
        public void AFailedWriteEndsInBurnFailed()
        {
            string image;
            Progress progress = new Progress();
            BurnInfo bi = HolidayBurn(progress, out image);
            // Set only for this test and cleared in finally, so burns in other tests in the same
            // process are unaffected.
            Environment.SetEnvironmentVariable("CDRECORD_STANDIN_FAIL", "1");
            try
            {
                CdRecord burner = new CdRecord();
                Assert.True(burner.IsAvailable);
                burner.StartBurningProcess(bi);
                // The message starts with the BurnFailed text and ": ", followed by the failure's
                // detail.
                Assert.StartsWith(VpoResourceManager.GetString("BurnFailed") + ": ", CloseMessageBox());
                Assert.True(progress.Finished.WaitOne(10000));
            }
            finally
            {
                Environment.SetEnvironmentVariable("CDRECORD_STANDIN_FAIL", null);
            }
            // A failed write leaves no image file behind.
            Assert.False(File.Exists(image));
        }

        [Fact]
        public void ACancelDuringTheWriteEndsInTheAbortMessage()
        {
            string image;
            Progress progress = new Progress();
            BurnInfo bi = HolidayBurn(progress, out image);
            // 8 MB, which the writer takes in at 5 MB/s while the image builder waits on the pipe.
            File.WriteAllBytes(bi.RootAlbum.Photos[1].Path, new byte[8 << 20]);

            CdRecord burner = new CdRecord();
            Assert.True(burner.IsAvailable);
            burner.StartBurningProcess(bi);
            // The cancel comes only once the image has started to receive bytes, so it lands
            // during the write.
            Ui.WaitUntil(() => File.Exists(image) && new FileInfo(image).Length > 0);
            progress.Cancel();

            Assert.Equal(": " + VpoResourceManager.GetString("UserAbort"), CloseMessageBox());
            Assert.True(progress.Finished.WaitOne(10000));
            // An image shorter than the 8 MB photo alone shows the write stopped before the photo
            // was fully written.
            Assert.True(new FileInfo(image).Length < 8 << 20);
        }

        [Fact]
        public void TheOptionsAddTheViewerAutorunAndAlbumFilesWithPathsOnTheDisc()
        {
            string dir;
            BurnInfo bi = new BurnInfo();
            bi.RootAlbum = Holiday(out dir);
            // A chained assignment turns on all three options.
            bi.IncludeVpoViewer = bi.CreateAutorun = bi.CreateCdRootAlbum = true;
            // Keyed by path on the disc. ToDictionary throws on a repeated key, so a path placed
            // twice fails the test here.
            Dictionary<string, string> files = new Tree(bi).Files.ToDictionary(f => f.PathOnCD, f => f.FullPathOnHD);

            // Only paths with a "/" lie under the album's folder. th_a.png appears because its
            // file exists; th_b.png and th_c.png do not.
            Assert.Equal(new[] { "Holiday/Beach/Beach.epga", "Holiday/Beach/c.jpg", "Holiday/Thumbnails/th_a.png", "Holiday/a.jpg", "Holiday/b.jpg" },
                files.Keys.Where(k => k.Contains("/")).OrderBy(k => k, StringComparer.Ordinal));
            // The viewer with what it needs to start from the disc, and none of the burn programs,
            // debug files or native stand-ins.
            Assert.Subset(new HashSet<string>(files.Keys), new HashSet<string> { "Holiday.epga", "autorun.inf", "VirtualPhotoOrganizer.exe",
                "VirtualPhotoOrganizer.exe.config", "Gdi32.dll", "Gdi32.dll.config", "System.Resources.Extensions.dll", "VpoSettings.xml" });
            Assert.DoesNotContain(files.Keys, k => k.EndsWith("cdrecord.exe") || k.EndsWith("mkisofs.exe") || k.EndsWith(".pdb") || k.EndsWith(".so"));
            // The viewer's files are taken from the program's own folder.
            Assert.Equal(Path.Combine(Application.StartupPath, "Gdi32.dll"), files["Gdi32.dll"]);
            Assert.Contains("open=VirtualPhotoOrganizer.exe", File.ReadAllText(files["autorun.inf"]));
            XmlDocument epga = new XmlDocument();
            epga.Load(files["Holiday.epga"]);
            // SelectSingleNode returns the first photo, a. Its path is relative to the disc root,
            // where Holiday.epga sits.
            Assert.Equal("Holiday/a.jpg", epga.SelectSingleNode("album/photos/photo/@path").Value);
            Assert.Equal("Holiday/Thumbnails/th_a.png", epga.SelectSingleNode("album/photos/photo/@thumbnail").Value);
            Assert.Equal("Holiday/Beach/Beach.epga", epga.SelectSingleNode("album/albums/album/@path").Value);
            // A sub-album's file lists its photos below its own folder.
            epga.Load(files["Holiday/Beach/Beach.epga"]);
            Assert.Equal("c.jpg", epga.SelectSingleNode("album/photos/photo/@path").Value);
        }

        [Fact]
        public void ProgressTakesMkisofsPercentagesAndKeepsTheText()
        {
            // The text mixes \n and \r line ends, and a percentage can trail a track line on the
            // same line. 25.40, 75.10 and 75.90 are all present, yet only 25 and 75 are expected.
            // So values are cut, not rounded (75.90 is not 76), and a repeated 75 is not reported
            // again.
            string output = "Starting to write CD/DVD at speed 4 in real TAO mode for single session.\n"
                + " 25.40% done, estimate finish Sun Dec 13 16:19:08 2026\n\rTrack 01:    1 MB written (fifo 100%) [buf  99%]   4.0x."
                + "\rTrack 01:    2 MB written (fifo 100%) [buf  98%]   4.0x. 75.10% done, estimate finish Sun Dec 13 16:19:09 2026\n"
                + " 75.90% done, estimate finish Sun Dec 13 16:19:09 2026\ncdrecord: Input/output error. write_g1: scsi sendcmd: no error\n";
            CdRecordProgress progress = new CdRecordProgress();
            List<int> percents = new List<int>();
            progress.ProgressUpdate += percents.Add;

            progress.HookIntoStream(new StreamReader(new MemoryStream(Encoding.ASCII.GetBytes(output))));

            Assert.Equal(new[] { 25, 75 }, percents);
            // Lines that carry no percentage are kept in Errors, including cdrecord's own error
            // message.
            Assert.Contains("Starting to write", progress.Errors);
            Assert.Contains("cdrecord: Input/output error.", progress.Errors);
        }
    }
}
