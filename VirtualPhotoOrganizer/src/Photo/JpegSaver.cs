/*
 * Writes images to disk as JPEG at a given quality. The constructor finds and keeps the codec
 * whose MIME type is image/jpeg. SaveJpeg encodes with that codec plus a quality parameter, or
 * falls back to the plain JPEG format when no codec was found. It lets a read-only target be
 * overwritten by clearing that flag around the save.
 */
using System.Drawing.Imaging;
using System.IO;

namespace VirtualPhotoOrganizer.Photo
{
    class JpegSaver
    {
        private ImageCodecInfo Codec;

        public JpegSaver()
        {
            foreach (ImageCodecInfo info in ImageCodecInfo.GetImageDecoders())
            {
                if (info.MimeType == "image/jpeg")
                {
                    this.Codec = info;
                    break;
                }
            }
        }

        public void SaveJpeg(string path, System.Drawing.Image image, int quality)
        {
            bool readOnlyRemoved = false;
            if (File.Exists(path))
            {
                FileAttributes attributes = File.GetAttributes(path);
                if ((attributes & FileAttributes.ReadOnly) != 0)
                {
                    // XOR clears only the read-only bit, because the check above proved it set;
                    // all other attributes stay as they were.
                    File.SetAttributes(path, attributes ^ FileAttributes.ReadOnly);
                    readOnlyRemoved = true;
                }
            }

            if (this.Codec == null)
            {
                image.Save(path, ImageFormat.Jpeg);
            }
            else
            {
                EncoderParameters encoderParams = new EncoderParameters();
                encoderParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)quality);
                image.Save(path, this.Codec, encoderParams);
                encoderParams.Dispose();
            }
            // The flag is restored only when this call cleared it, so a file that was writable
            // stays writable.
            if (readOnlyRemoved)
            {
                File.SetAttributes(path, File.GetAttributes(path) | FileAttributes.ReadOnly);
            }
        }

        public bool FoundJpegCodec
        {
            get
            {
                return (this.Codec != null);
            }
        }
    }
}
