/*
 * Drives the album features end to end, from the album file format up through the main window.
 * Small tests save an album and read it back, add an album through AlbumsPane, and add photos
 * through PhotosAdder and AlbumCreator. Larger tests build a MainForm and act on its tree and
 * photo list: they open and delete albums and drag photos between albums. NewAlbum supplies saved
 * albums with real photo and thumbnail files. ShownMainForm supplies a form whose persisted
 * settings are reset first. Click replays mouse input through the controls' protected handlers by
 * reflection. Several tests depend on the root album, which persists between panes and forms.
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
using VirtualPhotoOrganizer.Util;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The album jobs as the main window joins them: albums, adding photos, opening, deleting and
    /// dragging photos between albums.
    /// </summary>
    public class AlbumTests
    {
        /// <summary>
        /// Builds an album whose .epga sits in dir, with photos i = 0..photos-1 named name+i. For
        /// NewAlbum(dir, "Trips", 2) that gives Trips0.jpg and Trips1.jpg, titled "Trips 0" and
        /// "Trips 1", with th_Trips0.png and th_Trips1.png under dir/Thumbnails. The open-album
        /// test expects exactly those titles in the list.
        /// </summary>
        private static Album NewAlbum(string dir, string name, int photos)
        {
            Album a = new Album(name, Path.Combine(dir, name + ".epga"));
            for (int i = 0; i < photos; i++)
            {
                string path = Ui.WritePhoto(Path.Combine(dir, name + i + ".jpg"), 40, 30, Color.Blue);
                string thumb = Path.Combine(dir, "Thumbnails", "th_" + name + i + ".png");
                // The Thumbnails folder is made before CreateThumbnail so the thumbnail has a
                // folder to be written into.
                Directory.CreateDirectory(Path.GetDirectoryName(thumb));
                new Resizer().CreateThumbnail(path, thumb);
                // A fixed time taken gives the same text on every run, so the round-trip test can
                // compare TimeTaken as a string.
                a.Photos.Add(new VirtualPhotoOrganizer.Photo.Photo(path, thumb, name + " " + i, "desc " + i, new DateTime(2020, 1, 2, 3, 4, 5)));
            }
            // Saved once, after all photos are in, so FromFile on AlbumPath sees every photo.
            a.SaveAlbum();
            return a;
        }

        /// <summary>
        /// Returns a shown MainForm. The caller closes it when done.
        /// </summary>
        private static MainForm ShownMainForm()
        {
            // Set before MainForm is constructed, so anything the form reads at start-up sees a
            // non-first run and an empty last album.
            Properties.Settings.Default.FirstRun = false;
            Properties.Settings.Default.LastAlbum = "";
            MainForm form = new MainForm();
            form.Show();
            // Lets the messages queued by Show be handled before the caller looks up or drives
            // controls on the form.
            Application.DoEvents();
            return form;
        }

        [Fact]
        public void AlbumFile_RoundTripsWithSubAlbums()
        {
            string dir = Ui.TempDir();
            Album a = NewAlbum(dir, "Trips", 2);
            // The sub-album lives in its own Sub folder and is saved there by NewAlbum.
            Album sub = NewAlbum(Path.Combine(dir, "Sub"), "Rome", 1);
            a.Albums.Add(sub);
            // Saved again after the sub-album is added. Otherwise the file on disk would still
            // list no albums.
            a.SaveAlbum();

            Album loaded = Album.FromFile(a.AlbumPath);

            Assert.Equal("Trips", loaded.AlbumName);
            // Each photo is folded into one string of all five fields, so a change to any field or
            // to the photo order fails the comparison.
            Assert.Equal(a.Photos.Select(p => p.Path + p.Thumbnail + p.Title + p.Description + p.TimeTaken),
                loaded.Photos.Select(p => p.Path + p.Thumbnail + p.Title + p.Description + p.TimeTaken));
            Assert.Equal("Rome", loaded.Albums.Single().AlbumName);
            Assert.Equal(sub.Photos[0].Path, loaded.Albums[0].Photos.Single().Path);

            // Relative paths, as on a burned disc, are read against the file's folder, not the
            // current one.
            Album disc = new Album("Disc", Path.Combine(dir, "Disc.epga"));
            // Trips0.jpg and Thumbnails/th_Trips0.png are the files NewAlbum made in dir for the
            // first Trips photo. Read against dir, they must equal a.Photos[0]'s full paths.
            disc.Photos.Add(new VirtualPhotoOrganizer.Photo.Photo("Trips0.jpg", Path.Combine("Thumbnails", "th_Trips0.png"), "", "", DateTime.Now));
            // Sub/Rome.epga is the sub-album saved earlier, so reading it must yield Rome's one
            // photo.
            disc.Albums.Add(new Album("Rome", Path.Combine("Sub", "Rome.epga")));
            disc.SaveAlbum();
            // If the current folder were dir, resolving against it would give the right paths by
            // chance and prove nothing.
            Assert.NotEqual(dir, Environment.CurrentDirectory);

            loaded = Album.FromFile(disc.AlbumPath);

            Assert.Equal(a.Photos[0].Path + a.Photos[0].Thumbnail, loaded.Photos[0].Path + loaded.Photos[0].Thumbnail);
            Assert.Equal(sub.Photos[0].Path, loaded.Albums[0].Photos.Single().Path);
        }

        [Fact]
        public void AddAlbum_ShowsInTreeAndIsThereAfterRestart()
        {
            // No line here creates the Trips folder, yet Trips.epga is expected inside it once the
            // album is added.
            string dir = Path.Combine(Ui.TempDir(), "Trips");
            AlbumsPane pane = new AlbumsPane();
            // The answer fills in the name and path boxes and presses OK, as a user completing the
            // add-album dialog would.
            Ui.Answer("AddAlbumDialog", f =>
            {
                Ui.Find<TextBox>(f, "tbName").Text = "Trips";
                Ui.Find<TextBox>(f, "tbPath").Text = dir;
                Ui.Find<Button>(f, "bOK").PerformClick();
            });

            pane.AddAlbum();

            Assert.Contains("Trips", Ui.Find<TreeView>(pane, "tvAlbums").Nodes.Cast<TreeNode>().Select(n => n.Text));
            Assert.True(File.Exists(Path.Combine(dir, "Trips.epga")));
            // A second, fresh AlbumsPane must list the album in its RootAlbum. That shows the
            // addition was stored, not only held by the first pane.
            Assert.Contains(Path.Combine(dir, "Trips.epga"), new AlbumsPane().RootAlbum.Albums.Select(a => a.AlbumPath));
        }

        [Fact]
        public void AddPhotos_FromFilesAndFolder_CopiesMakesThumbnailsAndDeletesOriginals()
        {
            string src = Ui.TempDir();
            // The two photos differ in shape (400 by 200 and 100 by 300) and type (.jpg and .png).
            string one = Ui.WritePhoto(Path.Combine(src, "one.jpg"), 400, 200, Color.Red);
            // two.png sits two folders below the folder that is passed in, so adding a folder must
            // reach nested folders too.
            string two = Ui.WritePhoto(Path.Combine(src, "Folder", "Deeper", "two.png"), 100, 300, Color.Green);
            Album album = NewAlbum(Ui.TempDir(), "Trips", 0);
            bool added = false;
            // Yes is the answer that goes with the closing check that both originals no longer
            // exist.
            Ui.Answer("MessageBoxForm", f => f.DialogResult = DialogResult.Yes);

            // Completion is signalled only through the callback, which sets added; the assertions
            // wait on that flag first.
            new PhotosAdder().AddPhotosFromFiles(album, a => added = true, new[] { one, Path.Combine(src, "Folder") });
            Ui.WaitUntil(() => added);

            // The file passed first comes first, and the photo found under the folder comes after
            // it.
            Assert.Equal(new[] { "one.jpg", "two.png" }, album.Photos.Select(p => Path.GetFileName(p.Path)));
            foreach (VirtualPhotoOrganizer.Photo.Photo p in album.Photos)
            {
                Assert.True(File.Exists(p.Path));
                using (Image th = Image.FromFile(p.Thumbnail))
                {
                    // Both thumbnails are 150 by 113, whatever the photo's shape.
                    Assert.Equal(new Size(150, 113), th.Size);
                }
            }
            Assert.False(File.Exists(one) || File.Exists(two));
            // Reloading from disk, not reading the in-memory album, checks that the added photos
            // were saved.
            Assert.Equal(2, Album.FromFile(album.AlbumPath).PhotosCount);
        }

        /// <summary>
        /// Two of three photos clash with files already in the album; with "use this" checked the
        /// first answer serves the whole batch, and a closed dialog (no button) skips. Only the
        /// originals of copied photos are deleted, and the photos already there keep their own
        /// thumbnails.
        /// </summary>
        [Theory]
        [InlineData("bRename", new[] { "a.jpg", "b.jpg", "a_1.jpg", "b_1.jpg", "c.jpg" }, new string[0])]
        [InlineData("bSkip", new[] { "a.jpg", "b.jpg", "c.jpg" }, new[] { "a.jpg", "b.jpg" })]
        [InlineData(null, new[] { "a.jpg", "b.jpg", "c.jpg" }, new[] { "a.jpg", "b.jpg" })]
        public void NameClash_AnswerDecidesNameAndWhichOriginalsAreDeleted(string button, string[] inAlbum, string[] originalsKept)
        {
            string src = Ui.TempDir();
            Album album = NewAlbum(Ui.TempDir(), "Trips", 0);
            string albumDir = Path.GetDirectoryName(album.AlbumPath);
            PhotoCollection photos = new PhotoCollection();
            foreach (string name in new[] { "a.jpg", "b.jpg" })
            {
                // The existing photos' thumbnails are named after the photo with a .png extension,
                // e.g. a.jpg gets Thumbnails/th_a.png.
                string thumb = Path.Combine(albumDir, "Thumbnails", "th_" + Path.ChangeExtension(name, ".png"));
                // The grey a.jpg and b.jpg are copied into the album folder. The loop below then
                // writes red files to the same source paths, so the incoming photos differ from
                // the ones already there.
                File.Copy(Ui.WritePhoto(Path.Combine(src, name), 20, 20, Color.Gray), Path.Combine(albumDir, name));
                Directory.CreateDirectory(Path.GetDirectoryName(thumb));
                new Resizer().CreateThumbnail(Path.Combine(albumDir, name), thumb);
                album.Photos.Add(new VirtualPhotoOrganizer.Photo.Photo(Path.Combine(albumDir, name), thumb, name, "", DateTime.Now));
            }
            // Snapshot of a.jpg's thumbnail before the add, compared at the end to prove the clash
            // handling left it untouched.
            byte[] thumbOfA = File.ReadAllBytes(album.Photos[0].Thumbnail);
            foreach (string name in new[] { "a.jpg", "b.jpg", "c.jpg" })
            {
                // The incoming photos carry no thumbnail. a.jpg and b.jpg clash by name with album
                // files; c.jpg does not.
                photos.Add(new VirtualPhotoOrganizer.Photo.Photo(Ui.WritePhoto(Path.Combine(src, name), 20, 20, Color.Red), "", name, "", DateTime.Now));
            }
            int asked = 0;
            Ui.Answer("PhotoExistsDialog", f =>
            {
                asked++;
                // The use-this box is ticked before answering, so the one answer covers the second
                // clash as well.
                Ui.Find<CheckBox>(f, "cbUseThis").Checked = true;
                if (button == null)
                {
                    // Closing the form leaves no button pressed. The skip case's data shows this
                    // is treated like Skip.
                    f.Close();
                }
                else
                {
                    Ui.Find<Button>(f, button).PerformClick();
                }
            });
            bool added = false;

            new AlbumCreator().AddPhotosToAlbum(album, photos, true, new ProgressDialog(), a => added = true);
            // The clash dialog runs its own loop on the worker, which disables this thread's windows
            // from there; Mono's windows are not safe across threads, so this one waits unpumped.
            Assert.True(System.Threading.SpinWait.SpinUntil(() => added, 30000));

            // Two clashes, one prompt: the checked box carried the first answer to b.jpg.
            Assert.Equal(1, asked);
            // With Rename the clashing copies become a_1.jpg and b_1.jpg and follow the existing
            // photos. With Skip only c.jpg is added.
            Assert.Equal(inAlbum, album.Photos.Select(p => Path.GetFileName(p.Path)));
            // Files left in the source folder are the originals that were not copied. They are
            // sorted by name so the comparison ignores directory order.
            Assert.Equal(originalsKept, Directory.GetFiles(src).Select(Path.GetFileName).OrderBy(n => n));
            // As many distinct thumbnails as photos means no renamed copy reused or overwrote an
            // existing photo's thumbnail.
            Assert.Equal(inAlbum.Length, album.Photos.Select(p => p.Thumbnail).Distinct().Count());
            Assert.Equal(thumbOfA, File.ReadAllBytes(album.Photos[0].Thumbnail));
        }

        [Fact]
        public void AddPhotos_ACopyThatFailsIsReportedAndItsOriginalKept()
        {
            string src = Ui.TempDir();
            Album album = NewAlbum(Ui.TempDir(), "Trips", 0);
            PhotoCollection photos = new PhotoCollection();
            foreach (string name in new[] { "locked.jpg", "free.jpg" })
            {
                // locked.jpg comes first in the batch, so the later photo is still added after the
                // first copy fails.
                photos.Add(new VirtualPhotoOrganizer.Photo.Photo(Ui.WritePhoto(Path.Combine(src, name), 20, 20, Color.Red), "", name, "", DateTime.Now));
            }
            bool reported = false, added = false;
            Ui.Answer("MessageBoxForm", f =>
            {
                reported = true;
                f.Close();
            });

            // Opened with FileShare.None and kept open until the add has finished, so every
            // attempt to read locked.jpg during the add fails.
            using (new FileStream(photos[0].Path, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                new AlbumCreator().AddPhotosToAlbum(album, photos, true, new ProgressDialog(), a => added = true);
                Assert.True(System.Threading.SpinWait.SpinUntil(() => added, 30000));
            }

            Assert.True(reported);
            // Only free.jpg made it into the album.
            Assert.Equal(new[] { "free.jpg" }, album.Photos.Select(p => Path.GetFileName(p.Path)));
            // Only locked.jpg remains in the source folder: its original was kept, while
            // free.jpg's original was deleted after copying.
            Assert.Equal(new[] { "locked.jpg" }, Directory.GetFiles(src).Select(Path.GetFileName));
        }

        /// <summary>
        /// Presses and releases a mouse button on a node, running between the two what the context
        /// menu chose, as Mono does.
        /// </summary>
        private static void Click(TreeView tree, MouseButtons button, TreeNode node, Action menu)
        {
            // The point lies 2 pixels inside the node's bounds, so a hit test on it lands on that
            // node. The same event arguments serve for both press and release.
            object[] e = { new MouseEventArgs(button, 1, node.Bounds.X + 2, node.Bounds.Y + 2, 0) };
            // OnMouseDown is protected, so it is called by reflection. This raises the control's
            // MouseDown handlers as real input would.
            typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tree, e);
            menu();
            // The pane's mouse-up shows the menu again, in a loop of Mono's that ends once the
            // menu's window is hidden.
            EventHandler close = null;
            close = delegate
            {
                // The menu's window is read from Menu's non-public Wnd field, because nothing
                // public exposes it.
                Control wnd = (Control)typeof(Menu).GetField("Wnd", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tree.ContextMenu);
                if (wnd != null)
                {
                    wnd.Hide();
                }
            };
            // The handler is attached only for the duration of OnMouseUp and removed right after,
            // so later idle periods in the test run are unaffected.
            Application.Idle += close;
            typeof(Control).GetMethod("OnMouseUp", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tree, e);
            Application.Idle -= close;
        }

        /// <summary>
        /// A click on the album that is already selected does not keep the next album opened from
        /// a file from being shown; Delete from the right-click menu of an album that had no focus
        /// leaves none selected, and a click then selects another; deleting the last album leaves
        /// none selected.
        /// </summary>
        [Fact]
        public void OpenAlbum_ListsPhotos_AndDeleteRemovesItsFiles()
        {
            // Deleting the stored root album makes the form start with an empty tree. The final
            // Assert.Empty on tree.Nodes relies on that.
            File.Delete(RootAlbum.GetRootAlbum().AlbumPath);
            MainForm form = ShownMainForm();
            AlbumsPane pane = Ui.Find<AlbumsPane>(form, "albumsPane");
            TreeView tree = Ui.Find<TreeView>(pane, "tvAlbums");
            Album album = NewAlbum(Ui.TempDir(), "Trips", 2);
            // Other is opened first and stays tree.Nodes[0]; the clicks further down rely on that
            // position.
            pane.OpenAlbumFromFile(NewAlbum(Ui.TempDir(), "Other", 1));
            Rectangle other = tree.SelectedNode.Bounds;
            // Only a mouse-down is sent, on the node that is already selected, before Trips is
            // opened.
            typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(tree, new object[] { new MouseEventArgs(MouseButtons.Left, 1, other.X + 2, other.Y + 2, 0) });

            pane.OpenAlbumFromFile(Album.FromFile(album.AlbumPath));

            ListView list = Ui.Find<ListView>(form, "lvPhotos");
            Assert.Equal(new[] { "Trips 0", "Trips 1" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));
            // One large image per photo: the list shows a thumbnail for each listed item.
            Assert.Equal(2, list.LargeImageList.Images.Count);

            Ui.Answer("MessageBoxForm", f => f.DialogResult = DialogResult.Yes);
            pane.DeleteAlbum();

            Assert.Empty(list.Items);
            // The album's whole folder is removed, not just its .epga file.
            Assert.False(Directory.Exists(Path.GetDirectoryName(album.AlbumPath)));
            Assert.DoesNotContain(album.AlbumPath, pane.RootAlbum.Albums.Select(a => a.AlbumPath));

            Album gone = NewAlbum(Ui.TempDir(), "Gone", 1);
            pane.OpenAlbumFromFile(gone);
            // Tree.Nodes is now Other then Gone. This left-click puts Other in focus, so the
            // right-click below hits an album that has none.
            Click(tree, MouseButtons.Left, tree.Nodes[0], () => { });
            Ui.Answer("MessageBoxForm", f => f.DialogResult = DialogResult.Yes);
            Click(tree, MouseButtons.Right, tree.Nodes[1], () => tree.ContextMenu.MenuItems.Cast<MenuItem>().Single(m => m.Text == "Delete").PerformClick());

            Assert.False(Directory.Exists(Path.GetDirectoryName(gone.AlbumPath)));
            Assert.Null(pane.SelectedAlbum);
            Click(tree, MouseButtons.Left, tree.Nodes[0], () => { });
            // With nothing selected after the delete, a left-click on the first node selects
            // Other.
            Assert.Equal("Other", pane.SelectedAlbum.AlbumName);

            Ui.Answer("MessageBoxForm", f => f.DialogResult = DialogResult.Yes);
            pane.DeleteAlbum();

            // Other was the last album left; deleting it empties the tree.
            Assert.Empty(tree.Nodes);
            Assert.Null(pane.SelectedAlbum);
            form.Close();
        }

        [Fact]
        public void DragPhotosOntoAnotherAlbum_CopiesThemThere()
        {
            MainForm form = ShownMainForm();
            AlbumsPane pane = Ui.Find<AlbumsPane>(form, "albumsPane");
            TreeView tree = Ui.Find<TreeView>(pane, "tvAlbums");
            Album target = NewAlbum(Ui.TempDir(), "Target", 1);
            // Target is opened first and Source second, so Source's photos are the ones shown in
            // lvPhotos.
            pane.OpenAlbumFromFile(target);
            Album source = NewAlbum(Ui.TempDir(), "Source", 2);
            pane.OpenAlbumFromFile(source);
            ListView list = Ui.Find<ListView>(form, "lvPhotos");
            // Item 1 is the photo titled "Source 1".
            list.Items[1].Selected = true;
            // The node is matched by reference to the target Album object held in its Tag.
            TreeNode node = tree.Nodes.Cast<TreeNode>().First(n => n.Tag == target);
            // Windows Forms DragEventArgs carry screen coordinates, so the node's point is
            // converted from tree to screen coordinates.
            Point p = tree.PointToScreen(new Point(node.Bounds.X + 2, node.Bounds.Y + 2));
            // The data holds the ListView's selected items, the same kind of data a drag started
            // from the photo list carries.
            DataObject data = new DataObject(list.SelectedItems);
            MethodInfo enter = typeof(AlbumsPane).GetMethod("tvAlbums_DragEnter", BindingFlags.NonPublic | BindingFlags.Instance);
            MethodInfo drop = typeof(AlbumsPane).GetMethod("tvAlbums_DragDrop", BindingFlags.NonPublic | BindingFlags.Instance);

            // The private drag handlers are called directly in real order, enter then drop, with
            // Copy both allowed and chosen.
            enter.Invoke(pane, new object[] { tree, new DragEventArgs(data, 0, p.X, p.Y, DragDropEffects.Copy, DragDropEffects.Copy) });
            drop.Invoke(pane, new object[] { tree, new DragEventArgs(data, 0, p.X, p.Y, DragDropEffects.Copy, DragDropEffects.Copy) });

            // The target is reloaded from disk, so the copy must have been saved. It is the last
            // photo because it was appended after the existing one.
            VirtualPhotoOrganizer.Photo.Photo copied = Album.FromFile(target.AlbumPath).Photos.Last();
            Assert.Equal("Source 1", copied.Title);
            // The photo file was copied into the target album's folder, not merely referenced from
            // the source.
            Assert.Equal(Path.GetDirectoryName(target.AlbumPath), Path.GetDirectoryName(copied.Path));
            Assert.True(File.Exists(copied.Path) && File.Exists(copied.Thumbnail));
            form.Close();
        }
    }
}
