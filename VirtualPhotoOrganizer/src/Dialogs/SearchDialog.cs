/*
 * Builds a Search from the pattern, the five SearchType flags and a flat list of albums, attaches
 * ResultUpdate and SearchEnded, and starts it. The Search receives the dialog itself. SetSearching
 * locks the inputs and enables Stop while a search runs, and the Searching flag it sets decides
 * whether closing the form raises EndSearchNow. Each result row keeps its SearchResult in Tag, so
 * a double-click can open the album it came from.
 */
#region

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using VirtualPhotoOrganizer.Controls;
using VirtualPhotoOrganizer.Photo;
using VirtualPhotoOrganizer.Util;

#endregion

namespace VirtualPhotoOrganizer.Dialogs
{
	/// <summary>
	///     Searches the photos of all albums of the root album's tree (sub-albums included) with a
	///     regular expression and lists the matches; double-clicking one opens its album in the
	///     main window.
	/// </summary>
	internal class SearchDialog : Form
	{
		/// <summary>
		/// Gives the root album tree and the FireOpenAlbum call.
		/// </summary>
		private AlbumsPane APane;
		private Button bSearch;
		private Button bStop;
		private CheckBox cbDescription;
		private CheckBox cbMatchCase;
		private CheckBox cbPath;
		private CheckBox cbTimeTaken;
		private CheckBox cbTitle;
		private ColumnHeader chAlbum;
		private ColumnHeader chTitle;
		private Container components;
		private Label lbPattern;
		private Label lbStatus;
		/// <summary>
		/// Format string that receives the result count.
		/// </summary>
		private string LsFound;
		private string LsInvalidPattern;
		private ListView lvResults;
		/// <summary>
		/// True from SetSearching(true) in bSearch_Click until SearchEnded; read by the closing
		/// handler.
		/// </summary>
		private bool Searching;
		private TextBox tbPattern;

		public SearchDialog(AlbumsPane albumsPane)
		{
			InitializeComponent();
			LoadStrings();
			APane = albumsPane;
		}

		/// <summary>
		///     Raised by the Stop button (and when the dialog is closed during a search)
		/// </summary>
		public event EndSearchNowDelegate EndSearchNow;

		/// <summary>
		///     Runs d on the dialog's thread once it is idle; a null arg means d takes no arguments.
		///     Calls that come after the dialog was closed are dropped.
		/// </summary>
		public void InvokeDelegateAsync(Delegate d, object arg)
		{
			// A disposed form has no handle left to post to.
			if (IsDisposed)
				return;
			// Wrapping arg in its own array passes an argument that is itself an object[] as one
			// argument, instead of spreading it.
			if (arg == null)
				BeginInvoke(d);
			else
				BeginInvoke(d, new object[] {arg});
		}

		/// <summary>
		///     Adds the albums and all their sub-albums to target, depth first
		/// </summary>
		private static void AddAlbums(AlbumCollection target, AlbumCollection albums)
		{
			// Example: albums A (with sub-album A1) and B give A, A1, B.
			foreach (Album a in albums)
			{
				target.Add(a);
				AddAlbums(target, a.Albums);
			}
		}

		/// <summary>
		///     The search runs here on the UI thread; Search lets the dialog handle input (Stop)
		///     between the photos, and results come in as posted calls.
		/// </summary>
		private void bSearch_Click(object sender, EventArgs e)
		{
			// A local struct declared without new must have every field assigned before it is
			// passed on, so all five are set.
			Search.SearchType st;
			st.Title = cbTitle.Checked;
			st.Description = cbDescription.Checked;
			st.TimeTaken = cbTimeTaken.Checked;
			st.Path = cbPath.Checked;
			st.MatchCase = cbMatchCase.Checked;

			// Gathered for every search, as albums may have been added since the dialog opened.
			AlbumCollection albums = new AlbumCollection();
			// Starts from the root's sub-albums, so the root album itself is not in the list.
			AddAlbums(albums, APane.RootAlbum.Albums);

			Search s;
			try
			{
				s = new Search(this, tbPattern.Text, albums, st);
			}
			catch (ArgumentException epc)
			{
				// Returns before anything is cleared, so the previous results stay listed.
				MessageBox.Show(epc.Message, LsInvalidPattern, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			// The callbacks are attached before ExecuteSearch, so no result is reported before
			// they are set.
			s.ResultUpdate = ResultUpdate;
			s.SearchEnded = SearchEnded;

			lvResults.Items.Clear();
			lbStatus.Text = "";
			// Switched on before the search starts, so Stop is usable while it runs.
			SetSearching(true);
			s.ExecuteSearch();
		}

		private void bStop_Click(object sender, EventArgs e)
		{
			// Does nothing when no handler is attached.
			if (EndSearchNow != null)
				EndSearchNow();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			bSearch = new Button();
			bStop = new Button();
			cbDescription = new CheckBox();
			cbMatchCase = new CheckBox();
			cbPath = new CheckBox();
			cbTimeTaken = new CheckBox();
			cbTitle = new CheckBox();
			chAlbum = new ColumnHeader();
			chTitle = new ColumnHeader();
			lbPattern = new Label();
			lbStatus = new Label();
			lvResults = new ListView();
			tbPattern = new TextBox();
			SuspendLayout();
			lbPattern.Location = new Point(16, 16);
			lbPattern.Name = "lbPattern";
			lbPattern.Size = new Size(336, 16);
			lbPattern.TabIndex = 0;
			lbPattern.Text = "Search for (regular expression):";
			tbPattern.Location = new Point(16, 34);
			tbPattern.Name = "tbPattern";
			tbPattern.Size = new Size(336, 20);
			tbPattern.TabIndex = 1;
			bSearch.FlatStyle = FlatStyle.System;
			bSearch.Location = new Point(368, 32);
			bSearch.Name = "bSearch";
			bSearch.Size = new Size(88, 23);
			bSearch.TabIndex = 7;
			bSearch.Text = "&Search";
			bSearch.Click += bSearch_Click;
			bStop.Enabled = false;
			bStop.FlatStyle = FlatStyle.System;
			bStop.Location = new Point(368, 64);
			bStop.Name = "bStop";
			bStop.Size = new Size(88, 23);
			bStop.TabIndex = 8;
			bStop.Text = "S&top";
			bStop.Click += bStop_Click;
			cbTitle.Checked = true;
			cbTitle.FlatStyle = FlatStyle.System;
			cbTitle.Location = new Point(16, 64);
			cbTitle.Name = "cbTitle";
			cbTitle.Size = new Size(104, 20);
			cbTitle.TabIndex = 2;
			cbTitle.Text = "Title";
			cbDescription.Checked = true;
			cbDescription.FlatStyle = FlatStyle.System;
			cbDescription.Location = new Point(128, 64);
			cbDescription.Name = "cbDescription";
			cbDescription.Size = new Size(112, 20);
			cbDescription.TabIndex = 3;
			cbDescription.Text = "Description";
			cbTimeTaken.FlatStyle = FlatStyle.System;
			cbTimeTaken.Location = new Point(248, 64);
			cbTimeTaken.Name = "cbTimeTaken";
			cbTimeTaken.Size = new Size(104, 20);
			cbTimeTaken.TabIndex = 4;
			cbTimeTaken.Text = "Time taken";
			cbPath.FlatStyle = FlatStyle.System;
			cbPath.Location = new Point(16, 88);
			cbPath.Name = "cbPath";
			cbPath.Size = new Size(104, 20);
			cbPath.TabIndex = 5;
			cbPath.Text = "Path";
			cbMatchCase.FlatStyle = FlatStyle.System;
			cbMatchCase.Location = new Point(128, 88);
			cbMatchCase.Name = "cbMatchCase";
			cbMatchCase.Size = new Size(112, 20);
			cbMatchCase.TabIndex = 6;
			cbMatchCase.Text = "Match case";
			chTitle.Text = "Title";
			chTitle.Width = 240;
			chAlbum.Text = "Album";
			chAlbum.Width = 180;
			lvResults.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			lvResults.Columns.AddRange(new ColumnHeader[] {chTitle, chAlbum});
			lvResults.FullRowSelect = true;
			lvResults.HideSelection = false;
			lvResults.Location = new Point(16, 120);
			lvResults.MultiSelect = false;
			lvResults.Name = "lvResults";
			lvResults.Size = new Size(440, 200);
			lvResults.TabIndex = 9;
			lvResults.View = View.Details;
			lvResults.DoubleClick += lvResults_DoubleClick;
			lbStatus.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			lbStatus.Location = new Point(16, 328);
			lbStatus.Name = "lbStatus";
			lbStatus.Size = new Size(440, 16);
			lbStatus.TabIndex = 10;
			AcceptButton = bSearch;
			AutoScaleBaseSize = new Size(5, 13);
			ClientSize = new Size(472, 352);
			Controls.Add(lbStatus);
			Controls.Add(lvResults);
			Controls.Add(cbMatchCase);
			Controls.Add(cbPath);
			Controls.Add(cbTimeTaken);
			Controls.Add(cbDescription);
			Controls.Add(cbTitle);
			Controls.Add(bStop);
			Controls.Add(bSearch);
			Controls.Add(tbPattern);
			Controls.Add(lbPattern);
			MinimizeBox = false;
			MinimumSize = new Size(480, 300);
			Name = "SearchDialog";
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Search";
			FormClosing += SearchDialog_FormClosing;
			ResumeLayout(false);
			PerformLayout();
		}

		private void LoadStrings()
		{
			Text = VpoResourceManager.GetString("SearchDlg");
			lbPattern.Text = VpoResourceManager.GetString("SearchFor");
			bSearch.Text = VpoResourceManager.GetString("SearchBtn");
			bStop.Text = VpoResourceManager.GetString("StopBtn");
			cbTitle.Text = VpoResourceManager.GetString("Title");
			cbDescription.Text = VpoResourceManager.GetString("SearchDesc");
			cbTimeTaken.Text = VpoResourceManager.GetString("SearchTaken");
			cbPath.Text = VpoResourceManager.GetString("SearchPath");
			cbMatchCase.Text = VpoResourceManager.GetString("MatchCase");
			chTitle.Text = VpoResourceManager.GetString("Title");
			chAlbum.Text = VpoResourceManager.GetString("SearchAlbum");
			LsFound = VpoResourceManager.GetString("SearchFound");
			LsInvalidPattern = VpoResourceManager.GetString("InvalidPattern");
		}

		private void lvResults_DoubleClick(object sender, EventArgs e)
		{
			// Without a selection, nothing is opened.
			if (lvResults.SelectedItems.Count != 0)
			{
				Search.SearchResult res = (Search.SearchResult) lvResults.SelectedItems[0].Tag;
				APane.FireOpenAlbum(res.Album);
			}
		}

		private void ResultUpdate(Search.SearchResult sr)
		{
			ListViewItem item = new ListViewItem(sr.Photo.Title);
			item.SubItems.Add(sr.Album.AlbumName);
			// Tag carries the result to lvResults_DoubleClick.
			item.Tag = sr;
			lvResults.Items.Add(item);
		}

		private void SearchDialog_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Closing an idle dialog raises nothing.
			if (Searching && EndSearchNow != null)
				EndSearchNow();
		}

		private void SearchEnded()
		{
			SetSearching(false);
			// Counts the rows in the list; example: three matches give LsFound formatted with 3.
			lbStatus.Text = String.Format(LsFound, lvResults.Items.Count);
		}

		private void SetSearching(bool searching)
		{
			// The inputs stay locked during a search so its settings cannot change, and Stop is
			// enabled only then.
			Searching = searching;
			bSearch.Enabled = !searching;
			tbPattern.Enabled = !searching;
			cbTitle.Enabled = !searching;
			cbDescription.Enabled = !searching;
			cbTimeTaken.Enabled = !searching;
			cbPath.Enabled = !searching;
			cbMatchCase.Enabled = !searching;
			bStop.Enabled = searching;
		}

		#region Nested type: EndSearchNowDelegate

		public delegate void EndSearchNowDelegate();

		#endregion
	}
}
