using System.IO;
using VirtualPhotoOrganizer.Photo;

namespace VirtualPhotoOrganizer.Util
{
    /// <summary>
    /// Holds the photos dragged out of the photo list until they are dropped on an album.
    /// </summary>
    internal class VPOClipboard
    {
        public static PhotoCollection Photos = new PhotoCollection();

        /// <summary>
        /// Copies the held photos' files and thumbnails into the album's folder, inserts them at
        /// index and saves the album. A name that is taken gets _1, _2 and so on.
        /// </summary>
        public static void CopyToAlbum(Album a, int index)
        {
            string albumDir = AlbumCreator.GetDirectoryFromFilePath(a.AlbumPath);
            string thumbDir = albumDir + Path.DirectorySeparatorChar + "Thumbnails";
            Directory.CreateDirectory(thumbDir);
            foreach (Photo.Photo photo in Photos)
            {
                string name = Path.GetFileNameWithoutExtension(photo.Path);
                string ext = Path.GetExtension(photo.Path);
                string dest = albumDir + Path.DirectorySeparatorChar + name + ext;
                for (int i = 1; File.Exists(dest); i++)
                {
                    dest = albumDir + Path.DirectorySeparatorChar + name + '_' + i + ext;
                }
                File.Copy(photo.Path, dest);
                string thumb = thumbDir + Path.DirectorySeparatorChar + "th_" + Path.GetFileNameWithoutExtension(dest) + ".png";
                if (File.Exists(photo.Thumbnail))
                {
                    File.Copy(photo.Thumbnail, thumb, true);
                }
                a.Photos.Insert(index++, new Photo.Photo(dest, thumb, photo.Title, photo.Description, photo.TimeTaken));
            }
            a.SaveAlbum();
        }
    }
}
