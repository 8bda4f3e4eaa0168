using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using VirtualPhotoOrganizer.Dialogs;
using VirtualPhotoOrganizer.Photo;

namespace VirtualPhotoOrganizer.Util
{
	/// <summary>
	///     performs the search through the db and notifies for updates.
	/// </summary>
	internal class Search
	{
		private OperationAbort Abort;

		/// <summary>
		///     Update the listview whenever a photo which matches the query is found
		/// </summary>
		public SearchResultUpdate ResultUpdate;

		private SearchDialog Sd;

		/// <summary>
		///     Called when search is ended
		/// </summary>
		public SearchEndedDelegate SearchEnded;

		private Regex SearchExpr;
		private SearchType SType;
		private AlbumCollection TargetAlbums;

		/// <summary>
		///     Constructor
		/// </summary>
		/// <param name="sd">reference to the search dialog</param>
		/// <param name="pattern">pattern to search for</param>
		/// <param name="searchAlbums">albums to search trough</param>
		/// <param name="sType">search only title, decription, date taken or path?</param>
		public Search(SearchDialog sd, string pattern, AlbumCollection searchAlbums, SearchType sType)
		{
			Abort = new OperationAbort();
			Sd = sd;

			// With MatchCase off, matching ignores case.
			RegexOptions opts;
			if (!sType.MatchCase)
				opts = RegexOptions.IgnoreCase;
			else
			{
				opts = RegexOptions.None;
			}

			TargetAlbums = searchAlbums;
			SType = sType;
			// The pattern is a regular expression, not literal text, so "a.b" also matches "axb";
			// an invalid pattern throws here.
			SearchExpr = new Regex(pattern, opts);

			Sd.EndSearchNow += Sd_EndSearchNow;
		}

		/// <summary>
		///     Searches through the photos and gives updates via the ResultUpdate event
		/// </summary>
		/// <remarks>SearchEnded is called</remarks>
		public void ExecuteSearch()
		{
			foreach (Album album in TargetAlbums)
			{
				foreach (Photo.Photo photo in album.Photos)
				{
					// Lets the dialog process input so EndSearchNow can set Abort while this loop
					// runs on the UI thread.
					Application.DoEvents();


					// Checked once per photo; SearchEnded is raised both here and after the loop,
					// so it fires once per run either way.
					if (Abort.Value == true)
					{
						Sd.InvokeDelegateAsync(SearchEnded, null);
						return;
					}

					// A photo is a result if any selected field matches; it is skipped only when
					// every selected field fails.
					if (!SType.Title || !SearchExpr.IsMatch(photo.Title))
					{
						if (!SType.Description || !SearchExpr.IsMatch(photo.Description))
						{
							// Matched against the text form of the time taken, so the pattern has
							// to fit that format.
							if (!SType.TimeTaken || !SearchExpr.IsMatch(photo.TimeTaken.ToString()))
							{
								if (!SType.Path || !SearchExpr.IsMatch(photo.Path))
								{
									continue;
								}
							}
						}
					}

					SearchResult res;
					res.Album = album;
					res.Photo = photo;

					Sd.InvokeDelegateAsync(ResultUpdate, res);
				}
			}
			Sd.InvokeDelegateAsync(SearchEnded, null);
		}

		private void Sd_EndSearchNow()
		{
			Abort.Value = true;
		}

		#region Nested type: SearchEndedDelegate

		public delegate void SearchEndedDelegate();

		#endregion

		#region Nested type: SearchResult

		/// <summary>
		///     Generated when a photo matches the pattern. Contains both the photo and the album it belongs to.
		/// </summary>
		public struct SearchResult
		{
			public Album Album;
			public Photo.Photo Photo;
		}

		#endregion

		#region Nested type: SearchResultUpdate

		/// <summary>
		///     Delegate the code that processes the results
		/// </summary>
		public delegate void SearchResultUpdate(SearchResult sr);

		#endregion

		#region Nested type: SearchType

		public struct SearchType
		{
			/// <summary>Which parts of the photos are to be included in the pattern match</summary>
			public bool Title;
			public bool Description;
			public bool TimeTaken;
			public bool Path;
			public bool MatchCase;
		}

		#endregion
	}
}
