/*
 * The main window that ties the album tree pane to a thumbnail list of the open album's photos.
 * InitializeComponent builds the controls and menus and wires the handlers; LoadStrings must run
 * after it, because it overwrites the texts set there. CurrAlbum is the state the handlers share:
 * the pane's events set or clear it, and ShowPhotos rebuilds the list from it. The Photo menu
 * commands use the list's selected index as an index into CurrAlbum.Photos, while most Album menu
 * commands act on the pane's selected album. The last opened album path is kept in settings,
 * reopened on load and saved on close.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using VirtualPhotoOrganizer.Controls;
using VirtualPhotoOrganizer.Photo;
using VirtualPhotoOrganizer.Util;

namespace VirtualPhotoOrganizer
{
    /// <summary>
    /// The main window: the album tree on the left and the open album's photos on the right.
    /// </summary>
    internal class MainForm : Form
    {
        #region Privates:
        private AlbumsPane albumsPane;
        /// <summary>
        /// The album whose photos the list shows; null until one is opened and again after that
        /// album is deleted.
        /// </summary>
        private Album CurrAlbum;
        /// <summary>
        /// Holds only the thumbnails that exist on disk, so an image's index can differ from its
        /// photo's position in the album.
        /// </summary>
        private ImageList ilThumbs;
        /// <summary>
        /// Items are added in album order, so an item's index is also the index of its photo in
        /// CurrAlbum.Photos.
        /// </summary>
        private ListView lvPhotos;
        private MainMenu mainMenu;
        private MenuItem miFile;
        private MenuItem miOpen;
        private MenuItem miExit;
        private MenuItem miAlbum;
        private MenuItem miAddAlbum;
        private MenuItem miFromFiles;
        private MenuItem miFromFolder;
        private MenuItem miDelete;
        private MenuItem miRename;
        private MenuItem miSearch;
        private MenuItem miExport;
        private MenuItem miBurn;
        private MenuItem miPhoto;
        private MenuItem miInfo;
        private MenuItem miSlideShow;
        private MenuItem miRotLeft;
        private MenuItem miRotRight;
        private MenuItem miEdit;
        private Splitter splitter;
        #endregion

        #region Constructors:
        public MainForm()
        {
            InitializeComponent();
            LoadStrings();
            albumsPane.UpdateToolTipState(true);
        }
        #endregion

        #region Methods:
        /// <summary>
        /// The list is added to Controls before the splitter and the pane, so the pane docks left
        /// first and the list fills the space that remains. Double-clicking the list runs the same
        /// handler as the Image info menu item.
        /// </summary>
        private void InitializeComponent()
        {
            this.albumsPane = new VirtualPhotoOrganizer.Controls.AlbumsPane();
            this.ilThumbs = new System.Windows.Forms.ImageList();
            this.lvPhotos = new System.Windows.Forms.ListView();
            this.mainMenu = new System.Windows.Forms.MainMenu();
            this.miFile = new System.Windows.Forms.MenuItem();
            this.miOpen = new System.Windows.Forms.MenuItem();
            this.miExit = new System.Windows.Forms.MenuItem();
            this.miAlbum = new System.Windows.Forms.MenuItem();
            this.miAddAlbum = new System.Windows.Forms.MenuItem();
            this.miFromFiles = new System.Windows.Forms.MenuItem();
            this.miFromFolder = new System.Windows.Forms.MenuItem();
            this.miDelete = new System.Windows.Forms.MenuItem();
            this.miRename = new System.Windows.Forms.MenuItem();
            this.miSearch = new System.Windows.Forms.MenuItem();
            this.miExport = new System.Windows.Forms.MenuItem();
            this.miBurn = new System.Windows.Forms.MenuItem();
            this.miPhoto = new System.Windows.Forms.MenuItem();
            this.miInfo = new System.Windows.Forms.MenuItem();
            this.miSlideShow = new System.Windows.Forms.MenuItem();
            this.miRotLeft = new System.Windows.Forms.MenuItem();
            this.miRotRight = new System.Windows.Forms.MenuItem();
            this.miEdit = new System.Windows.Forms.MenuItem();
            this.splitter = new System.Windows.Forms.Splitter();
            this.SuspendLayout();
            // 
            // mainMenu
            // 
            this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miFile,
            this.miAlbum,
            this.miPhoto});
            this.miFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miOpen,
            this.miExit});
            this.miFile.Text = "&File";
            this.miOpen.Shortcut = System.Windows.Forms.Shortcut.CtrlO;
            this.miOpen.Text = "Open album...";
            this.miOpen.Click += new System.EventHandler(this.miOpen_Click);
            this.miExit.Text = "Exit";
            this.miExit.Click += new System.EventHandler(this.miExit_Click);
            this.miAlbum.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miAddAlbum,
            this.miFromFiles,
            this.miFromFolder,
            this.miDelete,
            this.miRename,
            this.miSearch,
            this.miExport,
            this.miBurn});
            this.miAlbum.Text = "&Album";
            this.miAddAlbum.Text = "Add Album";
            this.miAddAlbum.Click += new System.EventHandler(this.miAddAlbum_Click);
            this.miFromFiles.Text = "Add photos from files";
            this.miFromFiles.Click += new System.EventHandler(this.miFromFiles_Click);
            this.miFromFolder.Text = "Add photos from folder";
            this.miFromFolder.Click += new System.EventHandler(this.miFromFolder_Click);
            this.miDelete.Text = "Delete";
            this.miDelete.Click += new System.EventHandler(this.miDelete_Click);
            this.miRename.Text = "Rename";
            this.miRename.Click += new System.EventHandler(this.miRename_Click);
            this.miSearch.Shortcut = System.Windows.Forms.Shortcut.CtrlF;
            this.miSearch.Text = "Search";
            this.miSearch.Click += new System.EventHandler(this.miSearch_Click);
            this.miExport.Text = "Export as HTML";
            this.miExport.Click += new System.EventHandler(this.miExport_Click);
            this.miBurn.Text = "Burn to CD";
            this.miBurn.Click += new System.EventHandler(this.miBurn_Click);
            this.miPhoto.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miInfo,
            this.miSlideShow,
            this.miRotLeft,
            this.miRotRight,
            this.miEdit});
            this.miPhoto.Text = "&Photo";
            this.miInfo.Text = "Image info";
            this.miInfo.Click += new System.EventHandler(this.miInfo_Click);
            this.miSlideShow.Shortcut = System.Windows.Forms.Shortcut.F5;
            this.miSlideShow.Text = "Slideshow";
            this.miSlideShow.Click += new System.EventHandler(this.miSlideShow_Click);
            this.miRotLeft.Text = "Rotate left";
            this.miRotLeft.Click += new System.EventHandler(this.miRotLeft_Click);
            this.miRotRight.Text = "Rotate right";
            this.miRotRight.Click += new System.EventHandler(this.miRotRight_Click);
            this.miEdit.Text = "Edit";
            this.miEdit.Click += new System.EventHandler(this.miEdit_Click);
            // 
            // albumsPane
            // 
            this.albumsPane.Dock = System.Windows.Forms.DockStyle.Left;
            this.albumsPane.Name = "albumsPane";
            this.albumsPane.Size = new System.Drawing.Size(220, 500);
            this.albumsPane.AddedPhotos += new VirtualPhotoOrganizer.Controls.AlbumsPane.AddPhotos(this.albumsPane_AddedPhotos);
            this.albumsPane.AlbumDeleted += new VirtualPhotoOrganizer.Controls.AlbumsPane.AlbumDelete(this.albumsPane_AlbumDeleted);
            this.albumsPane.AlbumNameChanged += new VirtualPhotoOrganizer.Controls.AlbumsPane.AlbumNameChange(this.albumsPane_AlbumNameChanged);
            this.albumsPane.OpenAlbum += new VirtualPhotoOrganizer.Controls.AlbumsPane.AlbumOpen(this.albumsPane_OpenAlbum);
            this.albumsPane.PhotosDropped += new VirtualPhotoOrganizer.Controls.AlbumsPane.DropPhotos(this.albumsPane_PhotosDropped);
            this.albumsPane.PhotosEnter += new VirtualPhotoOrganizer.Controls.AlbumsPane.EnterPhotos(this.albumsPane_PhotosEnter);
            // 
            // splitter
            // 
            this.splitter.Location = new System.Drawing.Point(220, 0);
            this.splitter.Name = "splitter";
            // 
            // ilThumbs
            // 
            this.ilThumbs.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.ilThumbs.ImageSize = new System.Drawing.Size(150, 113);
            // 
            // lvPhotos
            // 
            this.lvPhotos.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvPhotos.HideSelection = false;
            this.lvPhotos.LargeImageList = this.ilThumbs;
            this.lvPhotos.Name = "lvPhotos";
            this.lvPhotos.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.lvPhotos_ItemDrag);
            this.lvPhotos.DoubleClick += new System.EventHandler(this.miInfo_Click);
            // 
            // MainForm
            // 
            this.ClientSize = new System.Drawing.Size(800, 500);
            this.Controls.Add(this.lvPhotos);
            this.Controls.Add(this.splitter);
            this.Controls.Add(this.albumsPane);
            this.Menu = this.mainMenu;
            this.Name = "MainForm";
            this.Text = "Photo Organizer";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm_FormClosed);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Sets the title and the text of every menu item from the resource strings, which replaces
        /// the texts and the ampersand marks given in InitializeComponent.
        /// </summary>
        private void LoadStrings()
        {
            this.Text = VpoResourceManager.GetString("MainTitle");
            this.miFile.Text = VpoResourceManager.GetString("MFile");
            this.miOpen.Text = VpoResourceManager.GetString("OpenAlbum");
            this.miExit.Text = VpoResourceManager.GetString("Exit");
            this.miAlbum.Text = VpoResourceManager.GetString("MAlbum");
            this.miAddAlbum.Text = VpoResourceManager.GetString("AddAlbum");
            this.miFromFiles.Text = VpoResourceManager.GetString("PhotosFromFiles");
            this.miFromFolder.Text = VpoResourceManager.GetString("PFromFol");
            this.miDelete.Text = VpoResourceManager.GetString("Delete");
            this.miRename.Text = VpoResourceManager.GetString("Rename");
            this.miPhoto.Text = VpoResourceManager.GetString("MPhoto");
            this.miInfo.Text = VpoResourceManager.GetString("PiDlgTitle");
            this.miSlideShow.Text = VpoResourceManager.GetString("SlideShow");
            this.miRotLeft.Text = VpoResourceManager.GetString("RotateLeft");
            this.miRotRight.Text = VpoResourceManager.GetString("RotateRight");
            this.miSearch.Text = VpoResourceManager.GetString("Search");
            this.miExport.Text = VpoResourceManager.GetString("ExportHTML");
            this.miBurn.Text = VpoResourceManager.GetString("BurnCD");
            this.miEdit.Text = VpoResourceManager.GetString("EditPhoto");
        }

        /// <summary>
        /// Fills the list with the open album's photos, each with its thumbnail and title.
        /// </summary>
        private void ShowPhotos()
        {
            this.lvPhotos.BeginUpdate();
            this.lvPhotos.Items.Clear();
            // Images are cleared along with the items, so image indices start again from 0 on each
            // rebuild.
            this.ilThumbs.Images.Clear();
            if (this.CurrAlbum != null)
            {
                foreach (Photo.Photo photo in this.CurrAlbum.Photos)
                {
                    // -1 leaves the item without an image when the thumbnail file is missing,
                    // including when the thumbnail path is empty.
                    int imageIndex = -1;
                    if (File.Exists(photo.Thumbnail))
                    {
                        // Read through a copy, so the thumbnail file stays free to be made again.
                        this.ilThumbs.Images.Add(Image.FromStream(new MemoryStream(File.ReadAllBytes(photo.Thumbnail))));
                        // The index of the image just added: if the first photo has no thumbnail
                        // and the second has one, the second item gets image 0.
                        imageIndex = this.ilThumbs.Images.Count - 1;
                    }
                    this.lvPhotos.Items.Add(photo.Title, imageIndex);
                }
            }
            this.lvPhotos.EndUpdate();
        }

        private int SelectedIndex
        {
            // Only the first selected item counts, so a command given with several photos selected
            // uses the first one; -1 means nothing is selected.
            get { return this.lvPhotos.SelectedIndices.Count > 0 ? this.lvPhotos.SelectedIndices[0] : -1; }
        }

        private void albumsPane_AddedPhotos(Album a)
        {
            // The list is rebuilt only when the changed album is the one being shown.
            if (a == this.CurrAlbum)
            {
                this.ShowPhotos();
            }
        }

        private void albumsPane_AlbumDeleted(Album a)
        {
            if (a == this.CurrAlbum)
            {
                // Clearing CurrAlbum makes ShowPhotos empty the list, so no photo command can
                // index into the deleted album.
                this.CurrAlbum = null;
                this.ShowPhotos();
            }
        }

        private void albumsPane_AlbumNameChanged(Album a)
        {
            if (a == this.CurrAlbum)
            {
                this.Text = VpoResourceManager.GetString("MainTitle") + " - " + a.AlbumName;
            }
        }

        private void albumsPane_OpenAlbum(Album a)
        {
            this.CurrAlbum = a;
            this.Text = VpoResourceManager.GetString("MainTitle") + " - " + a.AlbumName;
            // Kept in settings, written by the Save call when the form closes and read by
            // MainForm_Load on the next start.
            Properties.Settings.Default.LastAlbum = a.AlbumPath;
            this.ShowPhotos();
        }

        private void albumsPane_PhotosDropped(Album a)
        {
            // A drop is handled like any other addition: the list refreshes only if the target is
            // the open album.
            this.albumsPane_AddedPhotos(a);
        }

        /// <summary>
        /// Photos dragged from the list onto the album tree are put on the clipboard that the drop
        /// copies from.
        /// </summary>
        private void albumsPane_PhotosEnter()
        {
            // A new collection each time, so the clipboard holds only this drag's photos, in the
            // order of the selected indices.
            VPOClipboard.Photos = new PhotoCollection();
            foreach (int i in this.lvPhotos.SelectedIndices)
            {
                // CurrAlbum is non-null here in practice, since the list only has items after
                // ShowPhotos has filled it from an open album.
                VPOClipboard.Photos.Add(this.CurrAlbum.Photos[i]);
            }
        }

        private void lvPhotos_ItemDrag(object sender, ItemDragEventArgs e)
        {
            this.lvPhotos.DoDragDrop(this.lvPhotos.SelectedItems, DragDropEffects.Copy);
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            string last = Properties.Settings.Default.LastAlbum;
            // An empty setting or a file that no longer exists is skipped, and the window opens
            // with no album.
            if (last != "" && File.Exists(last))
            {
                this.albumsPane.OpenAlbumFromFile(Album.FromFile(last));
            }
            if (Properties.Settings.Default.FirstRun)
            {
                // The flag is cleared and saved at once, not on close, so the first-run album
                // prompt is not shown again.
                Properties.Settings.Default.FirstRun = false;
                Properties.Settings.Default.Save();
                this.albumsPane.AddAlbum();
            }
        }

        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            Properties.Settings.Default.Save();
        }

        private void miAddAlbum_Click(object sender, EventArgs e)
        {
            this.albumsPane.AddAlbum();
        }

        private void miBurn_Click(object sender, EventArgs e)
        {
            // Burn and export act on the album selected in the tree, which need not be the one
            // whose photos are shown.
            if (this.albumsPane.SelectedAlbum != null)
            {
                new Dialogs.BurnDialog(this.albumsPane.SelectedAlbum).ShowDialog();
            }
        }

        private void miDelete_Click(object sender, EventArgs e)
        {
            this.albumsPane.DeleteAlbum();
        }

        private void miEdit_Click(object sender, EventArgs e)
        {
            int index = this.SelectedIndex;
            // The editor opens only when a photo is selected, and the list is rebuilt only when
            // the editor returns OK.
            if (index >= 0 && new PhotoEditor(this.CurrAlbum.Photos[index]).ShowDialog() == DialogResult.OK)
            {
                this.ShowPhotos();
            }
        }

        private void miExit_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void miExport_Click(object sender, EventArgs e)
        {
            if (this.albumsPane.SelectedAlbum != null)
            {
                new Dialogs.HTMLExportDialog(this.albumsPane.SelectedAlbum).ShowDialog();
            }
        }

        private void miFromFiles_Click(object sender, EventArgs e)
        {
            if (this.albumsPane.SelectedAlbum != null)
            {
                this.albumsPane.AddPhotosFromFiles();
            }
        }

        private void miFromFolder_Click(object sender, EventArgs e)
        {
            if (this.albumsPane.SelectedAlbum != null)
            {
                this.albumsPane.AddPhotosFromFolder();
            }
        }

        private void miInfo_Click(object sender, EventArgs e)
        {
            if (this.SelectedIndex >= 0)
            {
                new Dialogs.ImageInfoDialog(this.CurrAlbum, this.SelectedIndex).ShowDialog();
            }
        }

        private void miOpen_Click(object sender, EventArgs e)
        {
            OpenFileDialog od = new OpenFileDialog();
            od.Filter = "*.epga|*.epga";
            if (od.ShowDialog() == DialogResult.OK)
            {
                // Album.FromFile loads the chosen file and, through it, every sub-album file
                // before the pane receives the album.
                this.albumsPane.OpenAlbumFromFile(Album.FromFile(od.FileName));
            }
        }

        private void miRename_Click(object sender, EventArgs e)
        {
            if (this.albumsPane.SelectedAlbum != null)
            {
                this.albumsPane.RenameAlbum();
            }
        }

        private void miRotLeft_Click(object sender, EventArgs e)
        {
            // Rotate270FlipNone turns the image 90 degrees counter-clockwise, which is a left
            // turn.
            this.RotateSelected(RotateFlipType.Rotate270FlipNone);
        }

        private void miRotRight_Click(object sender, EventArgs e)
        {
            this.RotateSelected(RotateFlipType.Rotate90FlipNone);
        }

        /// <summary>
        /// Rotates the selected photo's file, then makes its thumbnail again.
        /// </summary>
        private void RotateSelected(RotateFlipType flipType)
        {
            int index = this.SelectedIndex;
            if (index >= 0)
            {
                Photo.Photo photo = this.CurrAlbum.Photos[index];
                Resizer resizer = new Resizer();
                resizer.Rotate(photo.Path, flipType, 95);
                // The thumbnail is made again from the rotated file, so the list shows the new
                // orientation.
                resizer.CreateThumbnail(photo.Path, photo.Thumbnail);
                this.ShowPhotos();
                // ShowPhotos clears the selection, so the same index is selected again; the album
                // order does not change, so it is the same photo.
                this.lvPhotos.Items[index].Selected = true;
            }
        }

        private void miSearch_Click(object sender, EventArgs e)
        {
            // Show rather than ShowDialog, so the main window stays usable while the search window
            // is open.
            new Dialogs.SearchDialog(this.albumsPane).Show();
        }

        private void miSlideShow_Click(object sender, EventArgs e)
        {
            if (this.CurrAlbum != null && this.CurrAlbum.Photos.Count > 0)
            {
                // Starts at the selected photo, or at the first one when nothing is selected,
                // because Math.Max turns -1 into 0.
                new SlideShow(this.CurrAlbum.Photos, Math.Max(this.SelectedIndex, 0)).Show();
            }
        }
        #endregion
    }
}
