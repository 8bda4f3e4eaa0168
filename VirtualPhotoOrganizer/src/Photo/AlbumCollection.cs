using System.Collections.Generic;

namespace VirtualPhotoOrganizer.Photo
{
    /// <summary>
    /// A typed list of albums, used for sub-albums and for the albums a search runs over.
    /// </summary>
    class AlbumCollection : List<Album>
    {
    }
}
