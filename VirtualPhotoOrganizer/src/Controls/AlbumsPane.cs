/*
 * A user control that shows photo albums as a tree and writes every change in that tree back to
 * the albums on disk. Each tree node's Tag holds its Album, and the order of a node's children is
 * copied into that album's Albums list and saved. The order of the top-level nodes is saved the
 * same way into the root album. The selected album is kept in SelAlbum, which the mouse, keyboard
 * and AfterSelect handlers keep in step using two one-shot flags. Events report to the hosting
 * form when albums are opened, renamed or deleted and when photos are added or dropped.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using VirtualPhotoOrganizer.Controls;
using VirtualPhotoOrganizer.Dialogs;
using VirtualPhotoOrganizer.Photo;
using VirtualPhotoOrganizer.Util;

namespace VirtualPhotoOrganizer.Controls
{
    internal class AlbumsPane : UserControl
    {
        #region Events:
        public delegate void AddPhotos(Album a);
        public delegate void AlbumDelete(Album a);
        public delegate void AlbumNameChange(Album a);
        public delegate void AlbumOpen(Album a);
        public delegate void DropPhotos(Album a);
        public delegate void EnterPhotos();

        /// <summary>
        /// Raised through BeginInvoke in PhotosAdded, so handlers run later on the thread that owns
        /// this control rather than inside the PhotosAdder callback.
        /// </summary>
        public event AddPhotos AddedPhotos;
        public event AlbumDelete AlbumDeleted;
        public event AlbumNameChange AlbumNameChanged;
        public event AlbumOpen OpenAlbum;
        public event DropPhotos PhotosDropped;
        public event EnterPhotos PhotosEnter;
        #endregion

        #region Privates:
        private ColumnHeader chAlbumN;
        private ColumnHeader chPhotos;
        private IContainer components;
        private ContextMenu contMenu;
        /// <summary>
        /// Last pointer position. It is converted to client and then back to screen coordinates,
        /// and the two conversions cancel out, so GetNodeAt receives the event's own client
        /// coordinates.
        /// </summary>
        private Point CurrMPos = new Point(0, 0);
        /// <summary>
        /// Node whose tooltip text was set last, so the text is only rebuilt when the pointer
        /// reaches a different node.
        /// </summary>
        private TreeNode currNode;
        /// <summary>
        /// One-shot flag: while true, the next AfterSelect leaves SelAlbum alone and clears the
        /// flag.
        /// </summary>
        private bool DontUpdateSelAlbum;
        /// <summary>
        /// True from BeforeLabelEdit until AfterLabelEdit. While it is set, miDel_Click ignores the
        /// Del shortcut, so pressing Del during a rename does not delete the album.
        /// </summary>
        private bool Editing;
        /// <summary>
        /// One-shot flag set by DeleteAlbum and by non-Ctrl key presses. It makes the next
        /// AfterSelect take SelAlbum from the new node even for expand or collapse actions.
        /// </summary>
        private bool ForceSelAlbumUpdate;
        private ImageList ilButtons;
        private string LsConfirmDel;
        private string LsPhotos;
        private string LsWarning;
        private MenuItem menuItem1;
        private MenuItem menuItem4;
        private MenuItem menuItem5;
        private MenuItem menuItem6;
        private MenuItem miAddAlbum;
        private MenuItem miAddPhotos;
        private MenuItem miColAll;
        private MenuItem miDel;
        private MenuItem miDown;
        private MenuItem miExpAll;
        private MenuItem miFiles;
        private MenuItem miFolder;
        private MenuItem miProp;
        private MenuItem miRen;
        private MenuItem miRenFile;
        private MenuItem miUp;
        /// <summary>
        /// Created on first use and reused for every PhotosAdder, so all additions report back
        /// through PhotosAdded.
        /// </summary>
        private PhotosAdder.PhotosAddedDelegate paDel;
        private PaneTitle paneTitle;
        /// <summary>
        /// The root album; its Albums list is kept in the same order as the tree's top-level nodes.
        /// </summary>
        private RootAlbum RAlbum;
        /// <summary>
        /// Album of the selected node, or null when nothing is selected. Delete, Move and the
        /// context menu items check it.
        /// </summary>
        private Album SelAlbum;
        /// <summary>
        /// Label captured by BeforeLabelEdit; AfterLabelEdit cancels a rename whose new label
        /// equals it.
        /// </summary>
        private String TitleBuffer;
        private ImageList imageList1;
        private AlbumTreeView tvAlbums;
        #endregion

        #region Constructors:
        public AlbumsPane()
        {
            // Must run before ReloadRootAlbum, because tvAlbums is created here.
            InitializeComponent();
            ReloadRootAlbum();
        }
        #endregion

        #region Methods:
        /// <summary>
        /// Creates an album file from the dialog's folder and name. The new album becomes a child
        /// of the selected album, or a top-level album when none is selected, and both the new
        /// album and its parent are saved.
        /// </summary>
        public void AddAlbum()
        {
            AddAlbumDialog dialog = new AddAlbumDialog();
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                String path = dialog.AlbumPath;
                String name = dialog.AlbumName;
                // The album folder is created before the try block, so an exception from
                // CreateDirectory is not caught here.
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                try
                {
                    // For example, folder "C:\Albums" and name "Trip" give the album file
                    // "C:\Albums\Trip.epga".
                    Album album = new Album(name, path + Path.DirectorySeparatorChar + name + ".epga");
                    album.SaveAlbum();
                    TreeNode node = new TreeNode(album.AlbumName);
                    node.Tag = album;
                    if (SelAlbum != null)
                    {
                        // SelAlbum only decides between the two branches; the parent album itself
                        // is read from the selected node's Tag.
                        Album par = (Album)tvAlbums.SelectedNode.Tag;
                        par.Albums.Add(album);
                        par.SaveAlbum();
                        tvAlbums.SelectedNode.Nodes.Add(node);
                        node.EnsureVisible();
                    }
                    else
                    {

                        RAlbum.Albums.Add(album);
                        RAlbum.SaveAlbum();
                        tvAlbums.Nodes.Add(node);
                    }
                    // Selecting the new node raises AfterSelect, which makes the new album
                    // SelAlbum.
                    tvAlbums.SelectedNode = node;
                }
                catch (Exception epc)
                {
                    MessageBox.Show(epc.Message);
                }
            }
        }
        /// <summary>
        /// Adds photos to SelAlbum; when PhotosAdder reports back, PhotosAdded forwards the album
        /// through AddedPhotos.
        /// </summary>
        public void AddPhotosFromFiles()
        {
            PhotosAdder pa = new PhotosAdder();
            if (paDel == null)
            {
                paDel = new PhotosAdder.PhotosAddedDelegate(PhotosAdded);
            }
            pa.AddPhotosFromFiles(SelAlbum, paDel);
        }
        public void AddPhotosFromFolder()
        {
            PhotosAdder pa = new PhotosAdder();
            if (paDel == null)
            {
                paDel = new PhotosAdder.PhotosAddedDelegate(PhotosAdded);
            }
            pa.AddPhotosFromDirectory(SelAlbum, paDel);
        }
        private void AdjustButtons()
        {
        }
        /// <summary>
        /// Highlights the title while focus is anywhere inside the pane.
        /// </summary>
        private void AlbumsPane_Enter(object sender, EventArgs e)
        {
            paneTitle.Active = true;
        }
        private void AlbumsPane_Leave(object sender, EventArgs e)
        {
            paneTitle.Active = false;
        }
        private void AlbumsPane_Load(object sender, EventArgs e)
        {
            LoadStrings();
        }
        /// <summary>
        /// Lays out the pane by hand with the tree below the title. For example, a 352-pixel-high
        /// pane with a 20-pixel title leaves 332 pixels for the tree.
        /// </summary>
        private void AlbumsPane_Resize(object sender, EventArgs e)
        {
            paneTitle.Width = Width;
            tvAlbums.Width = Width;
            tvAlbums.Height = Height - paneTitle.Height;
            AdjustButtons();
        }
        private void bDown_Click(object sender, EventArgs e)
        {
            MoveDown();
        }
        private void bUp_Click(object sender, EventArgs e)
        {
            MoveUp();
        }
        /// <summary>
        /// Items that act on an album are enabled only when SelAlbum is set. Add Album, Expand all
        /// and Collapse all stay enabled at all times.
        /// </summary>
        private void contMenu_Popup(object sender, EventArgs e)
        {
            if (SelAlbum != null)
            {
                miDel.Enabled = true;
                miRen.Enabled = true;
                miAddPhotos.Enabled = true;
                miProp.Enabled = true;
                miUp.Enabled = true;
                miDown.Enabled = true;
                miRenFile.Enabled = true;
            }
            else
            {
                miDel.Enabled = false;
                miRen.Enabled = false;
                miAddPhotos.Enabled = false;
                miProp.Enabled = false;
                miUp.Enabled = false;
                miDown.Enabled = false;
                miRenFile.Enabled = false;
            }
        }
        /// <summary>
        /// Asks for confirmation, removes the album from its parent's list and saves the parent,
        /// deletes the album's files recursively, and finally removes its node.
        /// </summary>
        public void DeleteAlbum()
        {
            if (SelAlbum != null)
            {
                if (MessageBox.Show(LsConfirmDel, LsWarning, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                {
                    // When the node is removed, the tree may select another node; this flag makes
                    // that AfterSelect move SelAlbum to the newly selected album.
                    ForceSelAlbumUpdate = true;
                    // A top-level node's parent album is the root album.
                    if (tvAlbums.SelectedNode.Parent == null)
                    {
                        RAlbum.Albums.Remove(SelAlbum);
                        RAlbum.SaveAlbum();
                    }
                    else
                    {
                        try
                        {
                            Album par = (Album)tvAlbums.SelectedNode.Parent.Tag;
                            // If this first save throws, the catch returns before the album is
                            // unlinked or any file is deleted.
                            par.SaveAlbum();
                            par.Albums.Remove(SelAlbum);
                            par.SaveAlbum();
                        }
                        catch (Exception epc)
                        {
                            MessageBox.Show(epc.Message);
                            return;
                        }
                    }
                    // Files are deleted only after the parent's list is saved without the album.
                    DeleteAlbum(SelAlbum);
                    tvAlbums.SelectedNode.Remove();
                    // When the tree selects no other node, no AfterSelect comes to clear SelAlbum.
                    if (tvAlbums.SelectedNode == null)
                    {
                        SelAlbum = null;
                    }
                    AdjustButtons();
                }
            }
        }
        /// <summary>
        /// Works depth first: sub-albums are handled first, then this album's photos and
        /// thumbnails, then the Thumbnails folder and the album file, then the album folder.
        /// AlbumDeleted is raised for every album visited, children before their parent.
        /// </summary>
        private void DeleteAlbum(Album a)
        {
            foreach (Album al in a.Albums)
            {
                DeleteAlbum(al);
            }
            foreach (Photo.Photo ph in a.Photos)
            {
                // A photo whose files cannot be deleted shows its error, and the loop goes on to
                // the next photo.
                try
                {
                    File.Delete(ph.Path);
                    File.Delete(ph.Thumbnail);
                }
                catch (Exception epc)
                {
                    MessageBox.Show(epc.Message);
                }
            }
            try
            {
                // The Thumbnails folder sits beside the album file. It is removed only when it
                // holds no files, and any error here is ignored.
                DirectoryInfo di = new DirectoryInfo(GetDirectoryFromFilePath(a.AlbumPath) + Path.DirectorySeparatorChar + "Thumbnails");
                if (di.GetFiles().Length == 0)
                {
                    di.Delete();
                }
            }
            catch
            {
            }
            DirectoryInfo d = new DirectoryInfo(GetDirectoryFromFilePath(a.AlbumPath));
            try
            {
                // The album file is deleted before the folder's files are counted, so a folder
                // left holding nothing but that file is removed. If subfolders remain, Delete
                // throws and the message is shown.
                File.Delete(a.AlbumPath);
                FileInfo[] fi = d.GetFiles();
                if (fi.Length == 0)
                {
                    d.Delete();
                }
            }
            catch (Exception epc)
            {
                MessageBox.Show(epc.Message);
            }
            // Raised even when deleting files failed above.
            if (AlbumDeleted != null)
            {
                AlbumDeleted(a);
            }
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Opens the album of the selected node. Any exception is swallowed, including the one
        /// thrown when no node is selected and any thrown by an OpenAlbum handler.
        /// </summary>
        private void FireOpenAlbum()
        {
            try
            {
                Album a = (Album)tvAlbums.SelectedNode.Tag;
                if (OpenAlbum != null)
                {
                    OpenAlbum(a);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Raises OpenAlbum for a given album without touching the tree selection.
        /// </summary>
        internal void FireOpenAlbum(Album a)
        {
            if (OpenAlbum != null)
            {
                OpenAlbum(a);
            }
        }
        /// <summary>
        /// Returns the text before the last directory separator. For example, "C:\Albums\Trip.epga"
        /// gives "C:\Albums". When no separator is found past index 0, as in "Trip.epga", the
        /// current working directory is returned instead.
        /// </summary>
        private static string GetDirectoryFromFilePath(string path)
        {
            int i = path.Length - 1;
            for (; i > 0; i--)
            {
                if (path[i] == Path.DirectorySeparatorChar)
                {
                    break;
                }
            }
            if (i != 0)
            {
                return path.Substring(0, i);
            }
            else
                return Directory.GetCurrentDirectory();
        }
        /// <summary>
        /// Builds the context menu, image lists, title and tree, and wires every handler. The menu
        /// texts set here are replaced by LoadStrings when the control loads.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlbumsPane));
            this.contMenu = new System.Windows.Forms.ContextMenu();
            this.miAddAlbum = new System.Windows.Forms.MenuItem();
            this.miAddPhotos = new System.Windows.Forms.MenuItem();
            this.miFiles = new System.Windows.Forms.MenuItem();
            this.miFolder = new System.Windows.Forms.MenuItem();
            this.menuItem5 = new System.Windows.Forms.MenuItem();
            this.miUp = new System.Windows.Forms.MenuItem();
            this.miDown = new System.Windows.Forms.MenuItem();
            this.menuItem6 = new System.Windows.Forms.MenuItem();
            this.miExpAll = new System.Windows.Forms.MenuItem();
            this.miColAll = new System.Windows.Forms.MenuItem();
            this.menuItem4 = new System.Windows.Forms.MenuItem();
            this.miDel = new System.Windows.Forms.MenuItem();
            this.miRen = new System.Windows.Forms.MenuItem();
            this.miRenFile = new System.Windows.Forms.MenuItem();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.miProp = new System.Windows.Forms.MenuItem();
            this.chAlbumN = new System.Windows.Forms.ColumnHeader();
            this.chPhotos = new System.Windows.Forms.ColumnHeader();
            this.ilButtons = new System.Windows.Forms.ImageList(this.components);
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.paneTitle = new VirtualPhotoOrganizer.Controls.PaneTitle();
            this.tvAlbums = new VirtualPhotoOrganizer.Controls.AlbumTreeView();
            this.SuspendLayout();
            // 
            // contMenu
            // 
            this.contMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miAddAlbum,
            this.miAddPhotos,
            this.menuItem5,
            this.miUp,
            this.miDown,
            this.menuItem6,
            this.miExpAll,
            this.miColAll,
            this.menuItem4,
            this.miDel,
            this.miRen,
            this.miRenFile,
            this.menuItem1,
            this.miProp});
            this.contMenu.Popup += new System.EventHandler(this.contMenu_Popup);
            // 
            // miAddAlbum
            // 
            this.miAddAlbum.Index = 0;
            this.miAddAlbum.Shortcut = System.Windows.Forms.Shortcut.CtrlN;
            this.miAddAlbum.Text = "Add Album";
            this.miAddAlbum.Click += new System.EventHandler(this.miAddAlbum_Click);
            // 
            // miAddPhotos
            // 
            this.miAddPhotos.Index = 1;
            this.miAddPhotos.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miFiles,
            this.miFolder});
            this.miAddPhotos.Text = "Add Photos";
            // 
            // miFiles
            // 
            this.miFiles.Index = 0;
            this.miFiles.Text = "From File";
            this.miFiles.Click += new System.EventHandler(this.miFiles_Click);
            // 
            // miFolder
            // 
            this.miFolder.Index = 1;
            this.miFolder.Text = "From Folder";
            this.miFolder.Click += new System.EventHandler(this.miFolder_Click);
            // 
            // menuItem5
            // 
            this.menuItem5.Index = 2;
            this.menuItem5.Text = "-";
            // 
            // miUp
            // 
            this.miUp.Index = 3;
            this.miUp.Shortcut = System.Windows.Forms.Shortcut.CtrlU;
            this.miUp.Text = "Move up";
            this.miUp.Click += new System.EventHandler(this.miUp_Click);
            // 
            // miDown
            // 
            this.miDown.Index = 4;
            this.miDown.Shortcut = System.Windows.Forms.Shortcut.CtrlD;
            this.miDown.Text = "Move down";
            this.miDown.Click += new System.EventHandler(this.miDown_Click);
            // 
            // menuItem6
            // 
            this.menuItem6.Index = 5;
            this.menuItem6.Text = "-";
            // 
            // miExpAll
            // 
            this.miExpAll.Index = 6;
            this.miExpAll.Shortcut = System.Windows.Forms.Shortcut.CtrlShiftE;
            this.miExpAll.Text = "Expand all";
            this.miExpAll.Click += new System.EventHandler(this.miExpAll_Click);
            // 
            // miColAll
            // 
            this.miColAll.Index = 7;
            this.miColAll.Shortcut = System.Windows.Forms.Shortcut.CtrlShiftC;
            this.miColAll.Text = "Collapse all";
            this.miColAll.Click += new System.EventHandler(this.miColAll_Click);
            // 
            // menuItem4
            // 
            this.menuItem4.Index = 8;
            this.menuItem4.Text = "-";
            // 
            // miDel
            // 
            this.miDel.Index = 9;
            this.miDel.Shortcut = System.Windows.Forms.Shortcut.Del;
            this.miDel.Text = "Delete";
            this.miDel.Click += new System.EventHandler(this.miDel_Click);
            // 
            // miRen
            // 
            this.miRen.Index = 10;
            this.miRen.Shortcut = System.Windows.Forms.Shortcut.F2;
            this.miRen.Text = "Rename";
            this.miRen.Click += new System.EventHandler(this.miRen_Click);
            // 
            // miRenFile
            // 
            this.miRenFile.Index = 11;
            this.miRenFile.Text = "Rename album file/folder";
            this.miRenFile.Click += new System.EventHandler(this.miRenFile_Click);
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 12;
            this.menuItem1.Text = "-";
            // 
            // miProp
            // 
            this.miProp.Index = 13;
            this.miProp.Text = "Properties";
            this.miProp.Click += new System.EventHandler(this.miProp_Click);
            // 
            // chAlbumN
            // 
            this.chAlbumN.Text = "Albumname";
            this.chAlbumN.Width = 143;
            // 
            // chPhotos
            // 
            this.chPhotos.Text = "Photos";
            // 
            // ilButtons
            // 
            this.ilButtons.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            this.ilButtons.ImageSize = new System.Drawing.Size(16, 16);
            this.ilButtons.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "alumbimage.png");
            // 
            // paneTitle
            // 
            this.paneTitle.Active = false;
            this.paneTitle.BackColor = System.Drawing.Color.SteelBlue;
            this.paneTitle.Dock = System.Windows.Forms.DockStyle.Top;
            this.paneTitle.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.paneTitle.Location = new System.Drawing.Point(0, 0);
            this.paneTitle.Name = "paneTitle";
            this.paneTitle.Size = new System.Drawing.Size(208, 20);
            this.paneTitle.TabIndex = 3;
            // 
            // tvAlbums
            // 
            this.tvAlbums.AllowDrag = true;
            this.tvAlbums.AllowDrop = true;
            this.tvAlbums.BackColor = System.Drawing.Color.SteelBlue;
            this.tvAlbums.ContextMenu = this.contMenu;
            this.tvAlbums.Cursor = System.Windows.Forms.Cursors.Default;
            this.tvAlbums.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tvAlbums.ForeColor = System.Drawing.Color.White;
            this.tvAlbums.HideSelection = false;
            this.tvAlbums.HotTracking = true;
            this.tvAlbums.ImageIndex = 0;
            this.tvAlbums.ImageList = this.imageList1;
            this.tvAlbums.LabelEdit = true;
            this.tvAlbums.LineColor = System.Drawing.Color.White;
            this.tvAlbums.Location = new System.Drawing.Point(0, 20);
            this.tvAlbums.Name = "tvAlbums";
            this.tvAlbums.SelectedImageIndex = 0;
            this.tvAlbums.ShowLines = false;
            this.tvAlbums.Size = new System.Drawing.Size(208, 332);
            this.tvAlbums.TabIndex = 0;
            this.tvAlbums.AlbumDropped += new VirtualPhotoOrganizer.Controls.AlbumTreeView.DelegateAlbumDropped(this.tvAlbums_AlbumDropped);
            this.tvAlbums.BeforeLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.tvAlbums_BeforeLabelEdit);
            this.tvAlbums.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.tvAlbums_AfterLabelEdit);
            this.tvAlbums.AfterCollapse += new System.Windows.Forms.TreeViewEventHandler(this.tvAlbums_AfterCollapse);
            this.tvAlbums.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.tvAlbums_AfterExpand);
            this.tvAlbums.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvAlbums_AfterSelect);
            this.tvAlbums.DragDrop += new System.Windows.Forms.DragEventHandler(this.tvAlbums_DragDrop);
            this.tvAlbums.DragEnter += new System.Windows.Forms.DragEventHandler(this.tvAlbums_DragEnter);
            this.tvAlbums.DoubleClick += new System.EventHandler(this.tvAlbums_DoubleClick);
            this.tvAlbums.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tvAlbums_KeyDown);
            this.tvAlbums.MouseDown += new System.Windows.Forms.MouseEventHandler(this.tvAlbums_MouseDown);
            this.tvAlbums.MouseMove += new System.Windows.Forms.MouseEventHandler(this.tvAlbums_MouseMove);
            this.tvAlbums.MouseUp += new System.Windows.Forms.MouseEventHandler(this.tvAlbums_MouseUp);
            // 
            // AlbumsPane
            // 
            this.Controls.Add(this.paneTitle);
            this.Controls.Add(this.tvAlbums);
            this.Name = "AlbumsPane";
            this.Size = new System.Drawing.Size(208, 352);
            this.Load += new System.EventHandler(this.AlbumsPane_Load);
            this.Enter += new System.EventHandler(this.AlbumsPane_Enter);
            this.Leave += new System.EventHandler(this.AlbumsPane_Leave);
            this.Resize += new System.EventHandler(this.AlbumsPane_Resize);
            this.ResumeLayout(false);

        }
        /// <summary>
        /// Replaces the UI texts with localized strings and caches the strings used in dialogs and
        /// tooltips. It is public, so it can be called again to relabel the pane; separator items
        /// keep their "-" text.
        /// </summary>
        public void LoadStrings()
        {
            LsWarning = VpoResourceManager.GetString("Warning");
            LsConfirmDel = VpoResourceManager.GetString("ConfirmDel");
            LsPhotos = VpoResourceManager.GetString("Photos");

            paneTitle.Text = VpoResourceManager.GetString("PaneText");
            miAddAlbum.Text = VpoResourceManager.GetString("AddAlbum");
            miAddPhotos.Text = VpoResourceManager.GetString("AddPhotos");
            miFiles.Text = VpoResourceManager.GetString("File");
            miFolder.Text = VpoResourceManager.GetString("FromFol");
            miRen.Text = VpoResourceManager.GetString("Rename");
            miDel.Text = VpoResourceManager.GetString("Delete");
            miProp.Text = VpoResourceManager.GetString("Properties");
            miExpAll.Text = VpoResourceManager.GetString("ExpandAll");
            miColAll.Text = VpoResourceManager.GetString("CollapseAll");
            miUp.Text = VpoResourceManager.GetString("MoveUp");
            miDown.Text = VpoResourceManager.GetString("MoveDown");
            miRenFile.Text = VpoResourceManager.GetString("RenAlbFileFol");
        }
        private void miAddAlbum_Click(object sender, EventArgs e)
        {
            AddAlbum();
        }
        private void miColAll_Click(object sender, EventArgs e)
        {
            tvAlbums.CollapseAll();
        }
        private void miDel_Click(object sender, EventArgs e)
        {
            if (!Editing)
            {
                DeleteAlbum();
            }
        }
        private void miDown_Click(object sender, EventArgs e)
        {
            MoveDown();
        }
        private void miExpAll_Click(object sender, EventArgs e)
        {
            tvAlbums.ExpandAll();
        }
        private void miFiles_Click(object sender, EventArgs e)
        {
            AddPhotosFromFiles();
        }
        private void miFolder_Click(object sender, EventArgs e)
        {
            AddPhotosFromFolder();
        }
        private void miProp_Click(object sender, EventArgs e)
        {
            // The properties window is shown modelessly, so this handler returns as soon as the
            // window appears.
            Album a = (Album)tvAlbums.SelectedNode.Tag;
            AlbumProp ap = new AlbumProp(a);
            ap.Show();
        }
        private void miRen_Click(object sender, EventArgs e)
        {
            RenameAlbum();
        }
        private void miRenFile_Click(object sender, EventArgs e)
        {
            Album parAl;
            // The dialog gets the album's parent: the parent node's album, or the root album for a
            // top-level node.
            TreeNode ParentNode = tvAlbums.SelectedNode.Parent;
            if (ParentNode != null)
            {
                parAl = ParentNode.Tag as Album;
            }
            else
            {
                parAl = RAlbum;
            }
            // The using block disposes the dialog once ShowDialog returns.
            using (RenameDialog rd = new RenameDialog(SelAlbum, parAl))
            {
                rd.ShowDialog();
            }
        }
        private void miUp_Click(object sender, EventArgs e)
        {
            MoveUp();
        }
        /// <summary>
        /// Moves the selected node one place down among its siblings, keeping its subtree and
        /// expanded state, then saves the new order into the parent album or the root album.
        /// </summary>
        private void MoveDown()
        {
            if (SelAlbum != null)
            {
                TreeNodeCollection nodes;
                TreeNode par = null;
                Boolean expanded = tvAlbums.SelectedNode.IsExpanded;
                if (tvAlbums.SelectedNode.Parent != null)
                {
                    nodes = tvAlbums.SelectedNode.Parent.Nodes;
                    par = tvAlbums.SelectedNode.Parent;
                }
                else
                {
                    nodes = tvAlbums.Nodes;
                }
                // Acts only when the node is not already the last sibling.
                if (nodes.Count > 1 && tvAlbums.SelectedNode.Index < nodes.Count - 1)
                {
                    // Clone copies the node together with its subtree; the copy is put in place
                    // and the original is removed.
                    TreeNode n = (TreeNode)tvAlbums.SelectedNode.Clone();
                    // Index + 2 is used because the original still occupies a slot. For example,
                    // with siblings A, B, C and B selected at index 1, the copy goes to index 3,
                    // giving A, B, C, B'. Removing B then leaves A, C, B'.
                    nodes.Insert(tvAlbums.SelectedNode.Index + 2, n);
                    nodes.Remove(tvAlbums.SelectedNode);
                    tvAlbums.SelectedNode = n;
                    // The copy is a new node, so the original's expanded state has to be applied
                    // to it again.
                    if (expanded)
                    {
                        n.Expand();
                    }
                    else
                    {
                        n.Collapse();
                    }
                    // Rewrites the parent album's list, or the root album's list for top-level
                    // nodes, from the new node order and saves it.
                    if (par != null)
                    {
                        ParseNode(par);
                    }
                    else
                    {
                        ParseNode(nodes);
                    }
                }
            }
        }
        /// <summary>
        /// Mirror of MoveDown: the node moves one place up, and only when it is not the first
        /// sibling.
        /// </summary>
        private void MoveUp()
        {
            if (SelAlbum != null)
            {
                TreeNodeCollection nodes;
                TreeNode par = null;
                Boolean expanded = tvAlbums.SelectedNode.IsExpanded;
                if (tvAlbums.SelectedNode.Parent != null)
                {
                    nodes = tvAlbums.SelectedNode.Parent.Nodes;
                    par = tvAlbums.SelectedNode.Parent;
                }
                else
                {
                    nodes = tvAlbums.Nodes;
                }
                if (nodes.Count > 1 && tvAlbums.SelectedNode.Index != 0)
                {
                    TreeNode n = (TreeNode)tvAlbums.SelectedNode.Clone();
                    // For example, with siblings A, B, C and C selected at index 2, the copy goes
                    // to index 1, giving A, C', B, C. Removing C then leaves A, C', B.
                    nodes.Insert(tvAlbums.SelectedNode.Index - 1, n);
                    nodes.Remove(tvAlbums.SelectedNode);
                    tvAlbums.SelectedNode = n;
                    if (expanded)
                    {
                        n.Expand();
                    }
                    else
                    {
                        n.Collapse();
                    }
                    if (par != null)
                    {
                        ParseNode(par);
                    }
                    else
                    {
                        ParseNode(nodes);
                    }
                }
            }
        }
        /// <summary>
        /// Finds the node whose album has the same AlbumPath, searching top-level nodes and then
        /// their subtrees in order. The node is selected and opened. If no node matches, the album
        /// is added as a new top-level album.
        /// </summary>
        public void OpenAlbumFromFile(Album a)
        {
            TreeNode n;
            Boolean root = true;
            foreach (TreeNode rn in tvAlbums.Nodes)
            {
                Album al = (Album)rn.Tag;
                if (al.AlbumPath == a.AlbumPath)
                {
                    root = false;
                    n = rn;
                }
                else if ((n = ParseForAlbum(rn.Nodes, a)) != null)
                {
                    root = false;
                }
                if (!root)
                {
                    tvAlbums.SelectedNode = n;
                    n.EnsureVisible();
                    if (OpenAlbum != null)
                    {
                        // SelAlbum holds the album set by AfterSelect when the assignment above
                        // changed the selection.
                        OpenAlbum(SelAlbum);
                    }
                    return;
                }
            }
            // Reached only when the loop found no match, because a match returns from inside the
            // loop.
            if (root)
            {
                // The root album is saved with the new entry before the node and its sub-album
                // nodes are built.
                RAlbum.Albums.Add(a);
                RAlbum.SaveAlbum();
                n = new TreeNode(a.AlbumName);
                n.Tag = a;
                tvAlbums.ParseSubAlbums(n.Nodes, a.Albums);
                tvAlbums.Nodes.Add(n);
                tvAlbums.SelectedNode = n;
                n.EnsureVisible();
                if (OpenAlbum != null)
                {
                    OpenAlbum(SelAlbum);
                }
            }
        }
        /// <summary>
        /// Depth-first search that returns the first node whose album path equals a's path,
        /// compared with exact string equality. It returns null when no node matches.
        /// </summary>
        private TreeNode ParseForAlbum(TreeNodeCollection nodes, Album a)
        {
            foreach (TreeNode n in nodes)
            {
                Album al = (Album)n.Tag;
                if (al.AlbumPath == a.AlbumPath)
                {
                    return n;
                }
                else
                {
                    TreeNode fn;
                    if ((fn = ParseForAlbum(n.Nodes, a)) != null)
                    {
                        return fn;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Clears the album's child list, refills it in the order of the node's children, and saves
        /// it. A save error is shown rather than thrown.
        /// </summary>
        private void ParseNode(TreeNode node)
        {
            Album parAlb = (Album)node.Tag;
            parAlb.Albums.Clear();
            foreach (TreeNode n in node.Nodes)
            {
                parAlb.Albums.Add((Album)n.Tag);
            }
            try
            {
                parAlb.SaveAlbum();
            }
            catch (Exception epc)
            {
                MessageBox.Show(epc.Message);
            }
        }
        /// <summary>
        /// Does the same for the root album. Unlike the overload above, an exception from SaveAlbum
        /// is not caught here.
        /// </summary>
        private void ParseNode(TreeNodeCollection nodes)
        {
            RootAlbum ra = RAlbum;
            ra.Albums.Clear();
            foreach (TreeNode n in nodes)
            {
                ra.Albums.Add((Album)n.Tag);
            }
            ra.SaveAlbum();
        }
        private void PhotosAdded(Album a)
        {
            // BeginInvoke queues the event onto this control's thread and returns without waiting
            // for the handlers.
            BeginInvoke(AddedPhotos, new object[] { a });
        }
        /// <summary>
        /// Fetches the root album and rebuilds the tree from it.
        /// </summary>
        public void ReloadRootAlbum()
        {
            RAlbum = RootAlbum.GetRootAlbum();
            tvAlbums.ParseRootAlbum(RAlbum);
        }
        public void RenameAlbum()
        {
            // Starts in-place editing of the selected node's label; the label-edit handlers below
            // finish the rename.
            tvAlbums.SelectedNode.BeginEdit();
        }
        private void timerToolTip_Tick(object sender, EventArgs e)
        {
        }
        private void tvAlbums_AfterCollapse(object sender, TreeViewEventArgs e)
        {
            AdjustButtons();
        }
        private void tvAlbums_AfterExpand(object sender, TreeViewEventArgs e)
        {
            AdjustButtons();
        }
        private void tvAlbums_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            // An empty label, or one equal to TitleBuffer, cancels the edit so the node keeps its
            // text. Otherwise the album is renamed and saved, and AlbumNameChanged is raised.
            if (e.Label != "" && e.Label != TitleBuffer)
            {
                Album a = (Album)e.Node.Tag;
                a.AlbumName = e.Label;
                try
                {
                    a.SaveAlbum();
                    if (AlbumNameChanged != null)
                    {
                        AlbumNameChanged(a);
                    }
                }
                catch (Exception epc)
                {
                    MessageBox.Show(epc.Message);
                    // When the save fails, cancelling the edit puts the old text back on the node.
                    e.CancelEdit = true;
                }
            }
            else
            {
                e.CancelEdit = true;
            }
            // Cleared on every path, so the Del shortcut deletes albums again.
            Editing = false;
        }
        /// <summary>
        /// Brings SelAlbum in line with the newly selected node, subject to the two one-shot flags.
        /// </summary>
        private void tvAlbums_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // A right-click's mouse-up selects the node it pressed on; when the context menu's
            // Delete removed that node, the tree selects none, and DeleteAlbum cleared SelAlbum.
            if (tvAlbums.SelectedNode == null)
            {
                return;
            }
            // A forced update runs even for expand and collapse actions and takes priority over
            // DontUpdateSelAlbum.
            if (ForceSelAlbumUpdate)
            {
                SelAlbum = (Album)tvAlbums.SelectedNode.Tag;
                AdjustButtons();
                ForceSelAlbumUpdate = false;
                miDel.Enabled = true;
                return;
            }
            // Selection changes caused by expanding or collapsing a node leave SelAlbum as it was.
            if (e.Action != TreeViewAction.Collapse && e.Action != TreeViewAction.Expand)
            {
                if (!DontUpdateSelAlbum)
                {
                    SelAlbum = (Album)tvAlbums.SelectedNode.Tag;
                    AdjustButtons();
                    miDel.Enabled = true;
                }
                // The skip flag applies to one selection change only.
                DontUpdateSelAlbum = false;
            }
        }
        /// <summary>
        /// Called by the tree after a node has been dragged. A null srcParent means the node came
        /// from the top level, and a null destNode means it was dropped at the top level. Each
        /// affected list of child albums is rewritten from the tree and saved.
        /// </summary>
        private void tvAlbums_AlbumDropped(TreeView srcTV, TreeNode srcParent, TreeNode destNode)
        {
            if (srcParent != null)
            {
                ParseNode(srcParent);
                if (destNode != null)
                {
                    ParseNode(destNode);
                }
                else
                {
                    ParseNode(tvAlbums.Nodes);
                }
            }
            else
            {
                if (destNode != null)
                {
                    ParseNode(destNode);
                }
                // The node left the top level or moved within it, so the root album's list is
                // rewritten in either case.
                ParseNode(tvAlbums.Nodes);
            }
        }
        private void tvAlbums_BeforeLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            Editing = true;
            TitleBuffer = e.Label;
        }
        private void tvAlbums_DoubleClick(object sender, EventArgs e)
        {
            FireOpenAlbum();
        }
        /// <summary>
        /// Drop coordinates arrive in screen space and are converted to the tree's client space to
        /// find the target node. A drop on empty space does nothing.
        /// </summary>
        private void tvAlbums_DragDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent("System.Windows.Forms.ListView+SelectedListViewItemCollection", false))
            {
                Point p = new Point(e.X, e.Y);
                p = tvAlbums.PointToClient(p);
                TreeNode target = tvAlbums.GetNodeAt(p);
                if (target == null)
                {
                    return;
                }
                Album a = (Album)target.Tag;
                // Photos dragged from the list view are copied through VPOClipboard into the
                // target album, and the album's current photo count is passed along with it.
                VPOClipboard.CopyToAlbum(a, a.Photos.Count);
                if (PhotosDropped != null)
                {
                    PhotosDropped(a);
                }
            }
            else if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                Point p = new Point(e.X, e.Y);
                p = tvAlbums.PointToClient(p);
                TreeNode target = tvAlbums.GetNodeAt(p);
                if (target == null)
                {
                    return;
                }
                Album a = (Album)target.Tag;
                PhotosAdder pa = new PhotosAdder();
                if (paDel == null)
                {
                    paDel = new PhotosAdder.PhotosAddedDelegate(PhotosAdded);
                }
                // Files dropped from outside go through PhotosAdder along with the dropped paths,
                // and the result is reported through PhotosAdded.
                pa.AddPhotosFromFiles(a, paDel, e.Data.GetData(DataFormats.FileDrop) as String[]);
            }
        }
        /// <summary>
        /// Nodes from other trees are refused. Nodes from this tree keep whatever Effect is already
        /// set. Photos from the list view and dropped files are accepted as copies.
        /// </summary>
        private void tvAlbums_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent("System.Windows.Forms.TreeNode", false))
            {
                TreeNode n = (TreeNode)e.Data.GetData("System.Windows.Forms.TreeNode", false);
                if (n.TreeView != tvAlbums)
                {
                    e.Effect = DragDropEffects.None;
                }

            }
            else if (e.Data.GetDataPresent("System.Windows.Forms.ListView+SelectedListViewItemCollection", false))
            {
                e.Effect = DragDropEffects.Copy;
                if (PhotosEnter != null)
                {
                    PhotosEnter();
                }
            }
            else if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.Copy;
            }
        }
        private void tvAlbums_KeyDown(object sender, KeyEventArgs e)
        {
            // Keys pressed without Ctrl make the next AfterSelect refresh SelAlbum, so keyboard
            // navigation keeps it current. If the key does not change the selection, the flag
            // stays set until the next AfterSelect.
            if (!e.Control)
            {
                ForceSelAlbumUpdate = true;
            }
            if (e.KeyCode == Keys.Return)
            {
                FireOpenAlbum();
            }
        }
        private void tvAlbums_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Clicks == 1)
            {
                // This handler already sets SelAlbum itself, so the AfterSelect raised by the next
                // line is told to skip its own update once. When the selection does not change, no
                // AfterSelect comes, and the flag is cleared right after.
                DontUpdateSelAlbum = true;
                CurrMPos.X = e.X;
                CurrMPos.Y = e.Y;
                CurrMPos = tvAlbums.PointToClient(CurrMPos);
                CurrMPos = tvAlbums.PointToScreen(CurrMPos);
                // GetNodeAt returns null over empty space, which clears the selection.
                tvAlbums.SelectedNode = tvAlbums.GetNodeAt(CurrMPos);
                DontUpdateSelAlbum = false;
                // Reading the Tag of a null node throws, and the catch then sets SelAlbum to null,
                // which disables the album items in the context menu.
                try
                {
                    SelAlbum = (Album)tvAlbums.SelectedNode.Tag;
                }
                catch
                {
                    SelAlbum = null;
                }
                AdjustButtons();
            }
        }
        private void tvAlbums_MouseMove(object sender, MouseEventArgs e)
        {
            CurrMPos.X = e.X;
            CurrMPos.Y = e.Y;
            CurrMPos = tvAlbums.PointToClient(CurrMPos);
            CurrMPos = tvAlbums.PointToScreen(CurrMPos);
            // Tooltip text is set only while tooltips are on. It shows the album name on one line,
            // then the photo count followed by the localized word for photos.
            if (tvAlbums.ShowNodeToolTips)
            {
                TreeNode node = tvAlbums.GetNodeAt(CurrMPos);
                if (node != null && node != currNode)
                {
                    Album a = (Album)node.Tag;
                    node.ToolTipText = String.Format("{0}\n{1} {2}", a.AlbumName, a.PhotosCount, LsPhotos);
                    currNode = node;
                }
            }
        }
        private void tvAlbums_MouseUp(object sender, MouseEventArgs e)
        {
            // A right-click shows the menu at the pointer in the tree's coordinates; the Popup
            // handler enables or disables its items before it opens.
            if (e.Button == MouseButtons.Right)
            {
                Point p = new Point(e.X, e.Y);
                contMenu.Show(tvAlbums, p);
            }
        }
        public void UpdateToolTipState(Boolean active)
        {
            // MouseMove checks this setting before it builds any tooltip text.
            tvAlbums.ShowNodeToolTips = active;
        }
        #endregion

        #region Properties:
        /// <summary>
        /// Read-only access to the root album loaded by ReloadRootAlbum.
        /// </summary>
        internal RootAlbum RootAlbum
        {
            get
            {
                return RAlbum;
            }
        }
        /// <summary>
        /// The album of the current selection, or null when nothing is selected.
        /// </summary>
        internal Album SelectedAlbum
        {
            get
            {
                return SelAlbum;
            }
        }
        #endregion
    }
}
