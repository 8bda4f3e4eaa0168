using System;
using System.Drawing;
using System.IO;

namespace VirtualPhotoOrganizer.Photo {
    /// <summary>
    /// Holds file and album details read at load time. Pixel size and resolution are read from the
    /// image only when first asked for.
    /// </summary>
    internal class PhotoInfo {
        //lazily loaded information
        private string _Description;
        private float _FileSize;
        private string _FileSizeStr;
        private float _HorizontalResolution;
        private int _ImageHeight;
        private string _ImageType;
        private int _ImageWidth;
        private string _PhotoName;
        private string _PhotoPath;
        private string _PhotoTitle;
        private string _Thumbnail;
        private string _TimeTaken;
        private float _VerticalResolution;

        //load the photo and its info
        public PhotoInfo(Album album, int photoIndex) {
            // FileInfo.Length throws if the file no longer exists, so construction fails for a
            // missing photo.
            this.LoadPhoto(album, photoIndex);
        }

        //return the directory path from a filepath
        private string GetDirectoryFromFilePath(string path) {
            // Position of the last directory separator in path
            int pos = path.Length - 1;
            // Scans back to the last separator. For example, "C:\a\b.jpg" gives "C:\a". With no
            // separator, or only one at index 0, the result is "".
            for (; pos > 0; pos--) {
                if (path[pos] == Path.DirectorySeparatorChar) // "\"
                {
                    break;
                }
            }
            if (pos != 0) {
                return path.Substring(0, pos);
            }

            return "";
        }

        //make a pretty filestring according to the file size
        //MB, KB, etc in a string
        private string GetFileSizeString(float size) {
            float rounded = 0.0F;
            // 1048576 is 1024 * 1024. For example, 2621440 gives "2.5 MB" and 1536 gives "1.5 KB",
            // formatted in the current culture.
            if (size >= 1048576) {
                rounded = (float)System.Math.Round(size / 1048576, 2);
                return rounded.ToString() + " MB";
            }
            else if (size >= 1024) {
                rounded = (float)System.Math.Round(size / 1024, 2);
                return rounded.ToString() + " KB";
            }
            else return size.ToString() + " B";
        }
        //Returns the file type as a string
        //for ex. JPEG or Windows Bitmap
        private string GetImageType(System.IO.FileInfo fi) {
            // The extension is lowercased, so ".JPG" and ".jpg" match alike; anything not listed
            // reports "Unknown".
            switch (fi.Extension.ToLower()) {
                case ".jpg":
                    return "JPEG-Compliant (JPG)";
                case ".tif":
                    return "Tagged Image File Format (TIF)";
                case ".png":
                    return "Portable Network Graphics (PNG)";
                case ".bmp":
                    return "Windows Bitmap (BMP)";
                case ".gif":
                    return "CompuServe Graphics Interchange (GIF)";
                case ".jpeg":
                    return "JPEG-Compliant (JPEG)";
                case ".tiff":
                    return "Tagged Image File Format (TIFF)";
                default:
                    return "Unknown";
            }
        }

        //load info for desired photo
        public void LoadPhoto(Album album, int photoIndex) {
            //initialize stuff
            this._ImageWidth = 0;
            // Zero marks the image fields as not yet read, so reusing this object for another
            // photo makes them load again from the new file.
            this._ImageHeight = 0;
            this._HorizontalResolution = 0F;
            this._VerticalResolution = 0F;

            //load in the photopath for the file info object
            System.IO.FileInfo fi = new System.IO.FileInfo(album.Photos[photoIndex].Path);

            //set the file path
            this._PhotoPath = album.Photos[photoIndex].Path;
            //the photo name
            this._PhotoName = fi.Name;
            //the default thumb
            this._Thumbnail = album.Photos[photoIndex].Thumbnail;
            //the photo title
            this._PhotoTitle = album.Photos[photoIndex].Title;
            //the photo description
            this._Description = album.Photos[photoIndex].Description;
            //the photo time taken
            this._TimeTaken = album.Photos[photoIndex].TimeTaken.ToString();
            //photo image type
            this._ImageType = this.GetImageType(fi);
            //the photo file size
            this._FileSize = fi.Length;
            //create a string w/ info about the size
            this._FileSizeStr = this.GetFileSizeString(FileSize);
        }

        //set info about the bitmap itself
        private void SetBitmapData() {
            // One load fills all four image fields, so the first access to any of them serves the
            // others.
            // The resolution is read from the loaded file; a copied bitmap does not keep it.
            Image image = Image.FromFile(this._PhotoPath);
            Bitmap bmp = new Bitmap(image);
            this._ImageHeight = bmp.Height;
            this._ImageWidth = bmp.Width;
            this._HorizontalResolution = image.HorizontalResolution;
            this._VerticalResolution = image.VerticalResolution;
            bmp.Dispose();
            image.Dispose();
        }

        //Properties provide lazy loading of some data

        //returns photo description
        public string Description {
            get {
                return this._Description;
            }
        }

        //returns file size
        public float FileSize {
            get {
                return _FileSize;
            }
        }

        //returns formatted file size
        public string FileSizeStr {
            get {
                return _FileSizeStr;
            }
        }

        //returns photo horizontal resolution
        //performs lazy loading
        public float HorizontalResolution {
            get {
                // Zero means not loaded, so an image that reports a resolution of 0 is reopened on
                // every access.
                if (this._HorizontalResolution == 0)
                    this.SetBitmapData();
                return _HorizontalResolution;
            }
        }

        //returns photo height
        //performs lazy loading
        public int ImageHeight {
            get {
                if (this._ImageHeight == 0)
                    this.SetBitmapData();
                return _ImageHeight;
            }
        }

        //returns image type
        public string ImageType {
            get {
                return this._ImageType;
            }
        }

        //returns photo width
        //performs lazy loading
        public int ImageWidth {
            get {
                if (this._ImageWidth == 0)
                    this.SetBitmapData();
                return _ImageWidth;
            }
        }

        //returns photo name
        public string PhotoName {
            get {
                return _PhotoName;
            }
        }

        //returns photo file path
        public string PhotoPath {
            get {
                return _PhotoPath;
            }
        }

        //returns photo title
        public string PhotoTitle {
            get {
                return _PhotoTitle;
            }
        }

        //returns thumbnail
        public string Thumbnail {
            get {
                return _Thumbnail;
            }
        }

        //returns photo time taken
        public string TimeTaken {
            get {
                return _TimeTaken;
            }
        }

        //returns photo vertical resolution
        //performs lazy loading
        public float VerticalResolution {
            get {
                if (this._VerticalResolution == 0) {
                    this.SetBitmapData();
                }
                return _VerticalResolution;
            }
        }
    }
}
