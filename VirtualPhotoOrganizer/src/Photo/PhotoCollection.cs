/*
 * A photo list whose Clone builds a new Photo for each entry, passing on its path, thumbnail,
 * title, description and time taken.
 */
using System;
using System.Collections.Generic;

namespace VirtualPhotoOrganizer.Photo
{
    class PhotoCollection : List<Photo>, ICloneable
    {
        public object Clone()
        {
            PhotoCollection photos = new PhotoCollection();

            foreach (Photo ph in this)
            {
                photos.Add(new Photo(ph.Path, ph.Thumbnail, ph.Title, ph.Description, ph.TimeTaken));
            }

            return photos;
        }
    }

}
