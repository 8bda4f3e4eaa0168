/*
 * A list of System.Drawing images that adds no members of its own.
 */
using System.Collections.Generic;

namespace VirtualPhotoOrganizer.Photo
{
    public class ImageCollection : System.Collections.Generic.List<System.Drawing.Image>
    {
    }
}
