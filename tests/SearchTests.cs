/*
 * Tests the photo search, both through Util.Search directly and through the SearchDialog's
 * buttons. The albums are built in memory with made-up paths, so the search reads only titles,
 * descriptions, times and paths, never image files. A test either waits for the SearchEnded
 * callback or waits until the Search button is enabled again. Only then does it check the results,
 * because the search reports them while Ui.WaitUntil pumps messages.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using VirtualPhotoOrganizer.Controls;
using VirtualPhotoOrganizer.Dialogs;
using VirtualPhotoOrganizer.Photo;
using VirtualPhotoOrganizer.Util;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Search over the albums' photos, through Util.Search and the SearchDialog it reports to.
    /// </summary>
    public class SearchTests
    {
        /// <summary>
        /// Each photo is titled "&lt;name&gt; photo", so a pattern can pick photos by album name;
        /// the thumbnail is empty and no file is written.
        /// </summary>
        private static Album AlbumWith(string name, int photos)
        {
            Album a = new Album(name, "/albums/" + name + ".epga");
            for (int i = 0; i < photos; i++)
            {
                a.Photos.Add(new VirtualPhotoOrganizer.Photo.Photo("/albums/" + name + i + ".jpg", "", name + " photo", "", DateTime.Now));
            }
            return a;
        }

        /// <summary>
        /// A shown dialog over a pane whose root album holds the given albums (in memory only).
        /// </summary>
        private static SearchDialog ShownDialog(params Album[] albums)
        {
            AlbumsPane pane = new AlbumsPane();
            // Clearing first drops whatever albums the pane loaded, so only the given albums are
            // searched.
            pane.RootAlbum.Albums.Clear();
            pane.RootAlbum.Albums.AddRange(albums);
            SearchDialog sd = new SearchDialog(pane);
            sd.Show();
            return sd;
        }

        /// <summary>
        /// Clicks Search and waits until the search has ended and the dialog is enabled again.
        /// </summary>
        private static ListView.ListViewItemCollection ClickSearch(SearchDialog sd, string pattern)
        {
            Ui.Find<TextBox>(sd, "tbPattern").Text = pattern;
            Button search = Ui.Find<Button>(sd, "bSearch");
            search.PerformClick();
            // The results list is read only after this wait, which fails the test after 30
            // seconds.
            Ui.WaitUntil(() => search.Enabled);
            return Ui.Find<ListView>(sd, "lvResults").Items;
        }

        [Theory]
        [InlineData("sunset", "T", true)]        // title, in any case
        [InlineData("beach", "D", true)]
        [InlineData("2004", "X", true)]
        [InlineData("holiday", "P", true)]
        [InlineData("sunset", "DXP", false)]     // only the ticked fields are looked at
        [InlineData("beach", "TXP", false)]
        [InlineData("SUNSET", "TM", false)]      // match case
        [InlineData("Sunset", "TM", true)]
        [InlineData("^S.n+set$", "T", true)]     // a regular expression, not literal text
        public void SearchMatchesTheTickedFields(string pattern, string fields, bool found)
        {
            // The one photo has title "Sunset", description "Beach walk", the year 2004 in its
            // time and "holiday" in its path, so each ticked field alone can match.
            Album a = new Album("Trip", "/albums/Trip.epga");
            a.Photos.Add(new VirtualPhotoOrganizer.Photo.Photo("/albums/holiday.jpg", "", "Sunset", "Beach walk", new DateTime(2004, 7, 15)));
            // Declared without new, so every field must be assigned before it is passed to Search.
            Search.SearchType st;
            st.Title = fields.Contains("T");
            st.Description = fields.Contains("D");
            st.TimeTaken = fields.Contains("X");
            st.Path = fields.Contains("P");
            st.MatchCase = fields.Contains("M");

            // A null pane is enough here because the albums reach Search directly.
            using (SearchDialog sd = new SearchDialog(null))
            {
                sd.Show();
                List<Search.SearchResult> results = new List<Search.SearchResult>();
                bool ended = false;
                Search s = new Search(sd, pattern, new AlbumCollection { a }, st);
                s.ResultUpdate = r => results.Add(r);
                s.SearchEnded = () => ended = true;
                s.ExecuteSearch();
                Ui.WaitUntil(() => ended);

                // Each match adds one result, so one photo gives 1 or 0.
                Assert.Equal(found ? 1 : 0, results.Count);
            }
        }

        [Fact]
        public void DialogListsPhotosOfSubAlbums()
        {
            Album top = AlbumWith("Top", 1);
            top.Albums.Add(AlbumWith("Sub", 2));
            using (SearchDialog sd = ShownDialog(top, AlbumWith("Other", 1)))
            {
                // Without match case, "PHOTO" matches "photo". The pattern takes Top's photo and
                // both Sub photos but not Other's.
                ListView.ListViewItemCollection items = ClickSearch(sd, "^(top|sub) PHOTO");

                Assert.Equal(3, items.Count);
                Assert.Equal("Sub photo", items[2].Text);
                // The second column holds the album the photo came from.
                Assert.Equal("Sub", items[2].SubItems[1].Text);
            }
        }

        [Fact]
        public void StopEndsTheSearchEarly()
        {
            using (SearchDialog sd = ShownDialog(AlbumWith("Many", 50)))
            {
                // Runs at the search's first pause for input, when Stop is enabled.
                Button stop = Ui.Find<Button>(sd, "bStop");
                sd.BeginInvoke(new MethodInvoker(stop.PerformClick));

                // All 50 titles contain "photo", so an empty list shows the search stopped before
                // reporting any.
                Assert.Empty(ClickSearch(sd, "photo"));
                Assert.False(stop.Enabled);
            }
        }
    }
}
