/*
 * Holds the values that Album reads from and writes to each photo element of an album file: the
 * photo's path, its thumbnail path, title, description and time taken. The constructor assigns the
 * strings through their properties instead of the fields, so the setters' null rule also applies
 * to values given at construction.
 */
using System;

namespace VirtualPhotoOrganizer.Photo
{
    /// <summary>
    /// One photo of an album: its file, its thumbnail and the texts shown for it. Null strings are
    /// stored as empty ones.
    /// </summary>
    class Photo
    {
        private string _Path;
        /// <summary>
        /// Empty when the album file gives no thumbnail; File.Exists returns false for an empty
        /// path, so ShowPhotos shows no image for such a photo.
        /// </summary>
        private string _Thumbnail;
        private string _Title;
        private string _Description;
        private DateTime _TimeTaken;

        public Photo(string path, string thumbnail, string title, string description, DateTime timeTaken)
        {
            this.Path = path;
            this.Thumbnail = thumbnail;
            this.Title = title;
            this.Description = description;
            // The time is stored as given; Album.SaveAlbum writes it in round-trip format, and
            // Load parses it back with the matching style.
            this._TimeTaken = timeTaken;
        }

        public string Path
        {
            get { return this._Path; }
            set { this._Path = value ?? string.Empty; }
        }

        public string Thumbnail
        {
            get { return this._Thumbnail; }
            set { this._Thumbnail = value ?? string.Empty; }
        }

        public string Title
        {
            get { return this._Title; }
            set { this._Title = value ?? string.Empty; }
        }

        public string Description
        {
            get { return this._Description; }
            set { this._Description = value ?? string.Empty; }
        }

        public DateTime TimeTaken
        {
            get { return this._TimeTaken; }
            set { this._TimeTaken = value; }
        }
    }
}
