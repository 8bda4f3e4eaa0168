using System;
using System.IO;

namespace VirtualPhotoOrganizer.Photo
{
    /// <summary>
    /// The album that lists the top-level albums. Its file lives in the user's application data
    /// folder and is created on first use.
    /// </summary>
    class RootAlbum : Album
    {
        private RootAlbum(string albumFilePath)
            : base("Root", albumFilePath)
        {
        }

        public static RootAlbum GetRootAlbum()
        {
            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "VirtualPhotoOrganizer");
            RootAlbum root = new RootAlbum(Path.Combine(dir, "RootAlbum.epga"));
            if (File.Exists(root.AlbumPath))
            {
                root.Load();
            }
            else
            {
                Directory.CreateDirectory(dir);
                root.SaveAlbum();
            }
            return root;
        }
    }
}
