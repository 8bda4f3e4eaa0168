using System;
using System.Globalization;
using System.IO;
using System.Xml;

namespace VirtualPhotoOrganizer.Photo
{
    /// <summary>
    /// An album and its file (.epga, plain XML): the photos in order and the files of the
    /// sub-albums, which are loaded with it.
    /// </summary>
    class Album
    {
        private string _AlbumName;
        private string _AlbumPath;
        private PhotoCollection _Photos = new PhotoCollection();
        private AlbumCollection _Albums = new AlbumCollection();

        public Album(string name, string albumFilePath)
        {
            this._AlbumName = name;
            this._AlbumPath = albumFilePath;
        }

        /// <summary>
        /// Loads an album file and, through it, the files of all its sub-albums.
        /// </summary>
        public static Album FromFile(string albumFilePath)
        {
            Album album = new Album(string.Empty, albumFilePath);
            album.Load();
            return album;
        }

        /// <summary>
        /// A relative path in the file (as on a burned disc) is read against the file's folder;
        /// absolute paths stay as they are.
        /// </summary>
        protected void Load()
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(this._AlbumPath);
            XmlElement root = doc.DocumentElement;
            string folder = Path.GetDirectoryName(Path.GetFullPath(this._AlbumPath));
            this._AlbumName = root.GetAttribute("name");
            foreach (XmlElement p in root.SelectNodes("photos/photo"))
            {
                string thumbnail = p.GetAttribute("thumbnail");
                this._Photos.Add(new Photo(Path.Combine(folder, p.GetAttribute("path")), thumbnail == string.Empty ? thumbnail : Path.Combine(folder, thumbnail), p.GetAttribute("title"),
                    p.GetAttribute("description"), DateTime.Parse(p.GetAttribute("timeTaken"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind)));
            }
            foreach (XmlElement a in root.SelectNodes("albums/album"))
            {
                this._Albums.Add(Album.FromFile(Path.Combine(folder, a.GetAttribute("path"))));
            }
        }

        /// <summary>
        /// Writes this album's file only; sub-albums are listed by their file paths.
        /// </summary>
        public void SaveAlbum()
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            using (XmlWriter w = XmlWriter.Create(this._AlbumPath, settings))
            {
                w.WriteStartElement("album");
                w.WriteAttributeString("name", this._AlbumName);
                w.WriteStartElement("photos");
                foreach (Photo p in this._Photos)
                {
                    w.WriteStartElement("photo");
                    w.WriteAttributeString("path", p.Path);
                    w.WriteAttributeString("thumbnail", p.Thumbnail);
                    w.WriteAttributeString("title", p.Title);
                    w.WriteAttributeString("description", p.Description);
                    w.WriteAttributeString("timeTaken", p.TimeTaken.ToString("o", CultureInfo.InvariantCulture));
                    w.WriteEndElement();
                }
                w.WriteEndElement();
                w.WriteStartElement("albums");
                foreach (Album a in this._Albums)
                {
                    w.WriteStartElement("album");
                    w.WriteAttributeString("path", a.AlbumPath);
                    w.WriteEndElement();
                }
                w.WriteEndElement();
                w.WriteEndElement();
            }
        }

        public string AlbumName
        {
            get { return this._AlbumName; }
            set { this._AlbumName = value; }
        }

        public string AlbumPath
        {
            get { return this._AlbumPath; }
            set { this._AlbumPath = value; }
        }

        public PhotoCollection Photos
        {
            get { return this._Photos; }
        }

        public AlbumCollection Albums
        {
            get { return this._Albums; }
        }

        public int PhotosCount
        {
            get { return this._Photos.Count; }
        }
    }
}
