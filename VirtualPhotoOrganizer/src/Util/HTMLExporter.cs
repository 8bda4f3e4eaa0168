/*
 * Exports a photo collection as a static HTML album under a destination folder, running the work
 * on a background thread started by the public Export overloads. The photo files are copied,
 * resized or re-encoded into an Img subfolder, thumbnails are created in Thumbs, and then an index
 * page plus one linked page per photo are written. Each stage rewrites the Path and Thumbnail of
 * the photos in the cloned collection, and the next stage reads those values, so the stages must
 * run in this order. Progress and cancellation pass through IProgressUpdate, and a shared cancel
 * flag is checked after every photo and before every stage.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using VirtualPhotoOrganizer.Photo;
using VirtualPhotoOrganizer.Util;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading;

namespace VirtualPhotoOrganizer.Util
{
    class HTMLExporter
    {
        /// <summary>
        /// Receives the cancel flag at the end of an export, so true means the user cancelled.
        /// </summary>
        public delegate void HtmlExportDoneDelegate(bool cancelled);

        HtmlExportDoneDelegate doneDel;
        /// <summary>
        /// Set from the progress dialog's cancel event and read by the worker thread's loops;
        /// Export resets it after signalling completion.
        /// </summary>
        OperationAbort Cancel = new OperationAbort();

        /// <summary>
        /// Localized labels for progress messages, the overwrite prompt and page text, filled by
        /// LoadStrings.
        /// </summary>
        string LsCopy;
        string LsResize;
        string LsVPO;
        string LsHTML;
        string LsThumb;
        string LsOverwrite;
        string LsPrev;
        string LsNext;
        string LsDesc;
        string LsThumbs;

        /// <summary>
        /// Resize bounds, JPEG quality and interpolation are only meaningful for the overloads that
        /// set them; the other overloads leave earlier values in place.
        /// </summary>
        int MaxWidth;
        int MaxHeight;
        int Quality;

        /// <summary>
        /// Selects the first stage: plain copy when both flags are false, resize when DoResize is
        /// set, re-encode when DoDiffQSave is set.
        /// </summary>
        bool DoResize;
        bool DoDiffQSave;
        InterpolationMode IntMode;

        /// <summary>
        /// Target of the footer link written on every page.
        /// </summary>
        string URL = "http://www.lansavo.co.uk";

        IProgressUpdate ProgUpdate;
        PhotoCollection Photos;
        bool ExpDesc;
        string DestPath;
        string MainAlbumName;
        Color BgColor;
        Color TextColor;

        public HTMLExporter(PhotoCollection photos, 
                            bool exportDescription, 
                            string language, 
                            IProgressUpdate progUpdate,
                            HtmlExportDoneDelegate dDel)
        {
            // Every stage iterates this clone and overwrites each photo's Path and Thumbnail on
            // it.
            this.Photos = (PhotoCollection)photos.Clone();
            this.ExpDesc = exportDescription;
            this.Cancel.Value = false;
            doneDel = dDel;
            LoadStrings(language);

            this.ProgUpdate = progUpdate;
            // Routes the progress dialog's cancel request to CancelProcess, which raises the flag
            // the stage loops poll.
            ProgUpdate.CancelProcess += new CancelProcessDelegate(CancelProcess);

        }
        
        private void CancelProcess() // CancelProcessDelegate
        {
            this.Cancel.Value = true;
        }

        /// <summary>
        /// Copies each photo into destPath/Img and points the photo at the copy and at its future
        /// thumbnail path. If a file already exists the user is asked, and declining keeps the
        /// existing file but still repoints the photo to it. Because the cancel check comes after
        /// the paths are updated, a cancelled run leaves that last photo repointed without
        /// reporting progress for it.
        /// </summary>
        private void CopyPhotos(string destPath)
        {
            if (Directory.Exists(string.Concat(destPath, Path.DirectorySeparatorChar, "Img")) == false)
            {
                Directory.CreateDirectory(string.Concat(destPath, Path.DirectorySeparatorChar, "Img"));
            }

            int i = 0;
            foreach (Photo.Photo photo in this.Photos)
            {
                FileInfo photoInfo = new FileInfo(photo.Path);
                string newPhotoPath = destPath + Path.DirectorySeparatorChar + "Img" + Path.DirectorySeparatorChar + photoInfo.Name;
                if (File.Exists(newPhotoPath))
                {
                    if (MessageBox.Show(this.LsOverwrite, photoInfo.Name, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.Yes)
                    {
                        photoInfo.CopyTo(newPhotoPath, true);
                    }
                }
                else
                {
                    photoInfo.CopyTo(newPhotoPath);
                }

                photo.Path = newPhotoPath;
                // Thumbnail name is derived from the file name, e.g. IMG1.jpg becomes
                // destPath/Thumbs/th_IMG1.jpg, the path CreateThumbs writes and WriteHTML links
                // to.
                photo.Thumbnail = destPath + Path.DirectorySeparatorChar + "Thumbs" + Path.DirectorySeparatorChar + "th_" + photoInfo.Name;

                if (this.Cancel.Value == true)
                    break;
                ProgUpdate.BeginInvokeProgressUpdate(++i);
            }
        }

        /// <summary>
        /// Builds a thumbnail for each photo from its Path, which the previous stage has already
        /// pointed at the Img copy, into the Thumbnail path that stage set. Overwriting an existing
        /// thumbnail needs the user's consent.
        /// </summary>
        private void CreateThumbs(string destPath)
        {
            if (Directory.Exists(string.Concat(destPath, Path.DirectorySeparatorChar, "Thumbs")) == false)
            {
                Directory.CreateDirectory(string.Concat(destPath, Path.DirectorySeparatorChar, "Thumbs"));
            }

            int i = 0;
            Resizer resizer = new Resizer();
            foreach (Photo.Photo photo in this.Photos)
            {
                if (File.Exists(photo.Thumbnail))
                {
                    if (MessageBox.Show(this.LsOverwrite, photo.Thumbnail, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.Yes)
                    {
                        resizer.CreateThumbnailWoBorders(photo.Path, photo.Thumbnail);
                    }
                }
                else
                {
                    resizer.CreateThumbnailWoBorders(photo.Path, photo.Thumbnail);
                }

                if (this.Cancel.Value == true)
                    break;
                ProgUpdate.BeginInvokeProgressUpdate(++i);
            }
        }

        /// <summary>
        /// Re-encodes each photo as a JPEG at the given quality into destPath/Img, asking before
        /// overwriting. Like the other first stages, it repoints Path and Thumbnail whether or not
        /// the file was written.
        /// </summary>
        private void DiffQSave(string destPath, int quality)
        {
            if (Directory.Exists(string.Concat(destPath, Path.DirectorySeparatorChar, "Img")) == false)
            {
                Directory.CreateDirectory(string.Concat(destPath, Path.DirectorySeparatorChar, "Img"));
            }

            int i = 0;
            JpegSaver saver = new JpegSaver();
            foreach (Photo.Photo photo in this.Photos)
            {
                FileInfo photoInfo = new FileInfo(photo.Path);
                string newPhotoPath = destPath + Path.DirectorySeparatorChar + "Img" + Path.DirectorySeparatorChar + photoInfo.Name;
                bool save;
                
                if (File.Exists(newPhotoPath))
                {
                    if (MessageBox.Show(this.LsOverwrite, photoInfo.Name, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.Yes)
                    {
                        save = true;
                    }
                    else
                    {
                        save = false;
                    }
                }
                else
                {
                    save = true;
                }
                
                if (save)
                {
                    // Image.FromFile keeps the source file open until it is disposed, so both
                    // images are released right after the save.
                    Image imgOrig = Image.FromFile(photo.Path);
                    Bitmap bmp = new Bitmap(imgOrig);
                    saver.SaveJpeg(newPhotoPath, bmp, quality);
                    bmp.Dispose();
                    imgOrig.Dispose();
                }

                photo.Path = newPhotoPath;
                photo.Thumbnail = destPath + Path.DirectorySeparatorChar + "Thumbs" + Path.DirectorySeparatorChar + "th_" + photoInfo.Name;

                if (this.Cancel.Value == true)
                    break;
                ProgUpdate.BeginInvokeProgressUpdate(++i);
            }
        }

        /// <summary>
        /// Runs on the worker thread. It performs exactly one first stage (resize takes precedence
        /// if both flags were set), then thumbnails, then HTML, and skips any stage still pending
        /// once Cancel is raised. ProcessFinished and the done callback are called in every case,
        /// including cancellation.
        /// </summary>
        private void Export()
        {
            if (Directory.Exists(DestPath) == false)
                Directory.CreateDirectory(DestPath);

            // The progress maximum is the photo count for every stage, matching the one progress
            // update per photo each loop sends.
            if (this.DoResize == false && this.DoDiffQSave == false && this.Cancel.Value == false)
            {
                this.ProgUpdate.BeginInvokeMaxUpdate(this.Photos.Count, this.LsCopy);
                this.CopyPhotos(DestPath);
            }
            else if (this.DoResize == true && this.Cancel.Value == false)
            {
                this.ProgUpdate.BeginInvokeMaxUpdate(this.Photos.Count, this.LsResize);
                Resize(DestPath, this.MaxWidth, this.MaxHeight, this.Quality, this.IntMode);
            }
            else if (this.DoDiffQSave == true && this.Cancel.Value == false)
            {
                // Re-encoding reuses the resizing label for its progress message.
                this.ProgUpdate.BeginInvokeMaxUpdate(this.Photos.Count, this.LsResize);
                DiffQSave(DestPath, this.Quality);
            }

            // Thumbnails depend on the Img files and Thumbnail paths from the stage above, so they
            // only run if that stage was not cancelled.
            if (this.Cancel.Value == false)
            {
                this.ProgUpdate.BeginInvokeMaxUpdate(this.Photos.Count, this.LsThumb);
                this.CreateThumbs(DestPath);
            }
            if (this.Cancel.Value == false)
            {
                this.ProgUpdate.BeginInvokeMaxUpdate(this.Photos.Count, this.LsHTML);
                this.WriteHTML(DestPath, this.MainAlbumName, this.BgColor, this.TextColor);
            }
            this.ProgUpdate.BeginInvokeProcessFinished();

            // The argument is the cancel flag, so true means the export was cancelled.
            doneDel(this.Cancel.Value);
            // Cleared after the callback so the same exporter can run another export.
            this.Cancel.Value = false;
        }

        /// <summary>
        /// Plain copy export. Fields are assigned before the thread starts because the worker reads
        /// them without taking any parameters.
        /// </summary>
        public void Export(string destPath, string mainAlbumName, Color bgColor, Color textColor)
        {
            this.DestPath = destPath;
            this.MainAlbumName = mainAlbumName;
            this.BgColor = bgColor;
            this.TextColor = textColor;
            DoResize = false;
            DoDiffQSave = false;

            // The dialog is shown before the thread starts so the first progress updates have a
            // target.
            this.ProgUpdate.ShowProgressDialog();
            new Thread(new ThreadStart(this.Export)).Start();
        }

        /// <summary>
        /// Export that re-encodes each photo at the given JPEG quality instead of copying it.
        /// </summary>
        public void Export(string destPath, string mainAlbumName, Color bgColor, Color textColor, int quality)
        {
            this.DestPath = destPath;
            this.MainAlbumName = mainAlbumName;
            this.BgColor = bgColor;
            this.TextColor = textColor;
            Quality = quality;
            DoDiffQSave = true;
            DoResize = false;

            this.ProgUpdate.ShowProgressDialog();
            new Thread(new ThreadStart(this.Export)).Start();
        }

        /// <summary>
        /// Export that resizes photos to the given bounds with the given quality and interpolation
        /// mode.
        /// </summary>
        public void Export(string destPath, string mainAlbumName, Color bgColor, Color textColor, int width, int height, int quality, InterpolationMode intMode)
        {
            this.DestPath = destPath;
            this.MainAlbumName = mainAlbumName;
            this.BgColor = bgColor;
            this.TextColor = textColor;
            MaxWidth = width;
            MaxHeight = height;
            Quality = quality;
            IntMode = intMode;
            DoResize = true;
            DoDiffQSave = false;

            this.ProgUpdate.ShowProgressDialog();
            new Thread(new ThreadStart(this.Export)).Start();
        }

        /// <summary>
        /// Fills every label of the progress messages, the overwrite question and the pages from
        /// the string table; language is not used.
        /// </summary>
        private void LoadStrings(string language)
        {
            this.LsCopy = VpoResourceManager.GetString("CopyingPhotos");
            this.LsThumb = VpoResourceManager.GetString("ProgThumbs");
            this.LsHTML = VpoResourceManager.GetString("HTML");
            this.LsOverwrite = VpoResourceManager.GetString("HTMLOverwrite");
            this.LsResize = VpoResourceManager.GetString("Resizing");
            this.LsVPO = VpoResourceManager.GetString("HTMLVPO");
            this.LsPrev = VpoResourceManager.GetString("HTMLPrev");
            this.LsNext = VpoResourceManager.GetString("HTMLNext");
            this.LsDesc = VpoResourceManager.GetString("HTMLDesc");
            this.LsThumbs = VpoResourceManager.GetString("HTMLThumbs");
        }

        /// <summary>
        /// Resizes each photo into destPath/Img using the Resizer with the given bounds, quality
        /// and interpolation mode. Overwrite prompting, repointing and cancellation work as in
        /// CopyPhotos.
        /// </summary>
        private void Resize(string destPath, int width, int height, int quality, InterpolationMode intMode)
        {
            if (Directory.Exists(destPath + Path.DirectorySeparatorChar + "Img") == false)
            {
                Directory.CreateDirectory(destPath + Path.DirectorySeparatorChar + "Img");
            }

            int i = 0;
            Resizer resizer = new Resizer();
            foreach (Photo.Photo photo in this.Photos)
            {
                FileInfo photoInfo = new FileInfo(photo.Path);
                string newPhotoPath = destPath + Path.DirectorySeparatorChar + "Img" + Path.DirectorySeparatorChar + 
                                      photoInfo.Name;
                if (File.Exists(newPhotoPath))
                {
                    if (MessageBox.Show(this.LsOverwrite, photoInfo.Name, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.Yes)
                    {
                        resizer.Resize(photo.Path, newPhotoPath, width, height, quality, intMode);
                    }
                }
                else
                {
                    resizer.Resize(photo.Path, newPhotoPath, width, height, quality, intMode);
                }

                photo.Path = newPhotoPath;
                photo.Thumbnail = destPath + Path.DirectorySeparatorChar + "Thumbs" + Path.DirectorySeparatorChar + "th_" + photoInfo.Name;
                
                if (this.Cancel.Value == true)
                    break;
                ProgUpdate.BeginInvokeProgressUpdate(++i);
            }
        }

        /// <summary>
        /// Writes the index page first, then one page per photo named after its file name plus
        /// .htm. Prev and next hold the neighbouring page names, or are empty at either end. For
        /// photos a.jpg, b.jpg and c.jpg, the page b.jpg.htm links to a.jpg.htm and c.jpg.htm,
        /// while a.jpg.htm has no previous link.
        /// </summary>
        private void WriteHTML(string destPath, string mAlbName, Color bgColor, Color textColor)
        {
            this.WriteMainAlbum(destPath, mAlbName, bgColor, textColor);
            // i tracks the position of the current photo for neighbour lookup. It is only
            // incremented at the end of each pass, so it matches the foreach position.
            int i = 0;
            foreach (Photo.Photo photo in this.Photos)
            {
                string prev;
                string next;
                if (i == 0)
                    prev = "";
                else
                {
                    FileInfo tmp = new FileInfo(Photos[i-1].Path);
                    prev = tmp.Name + ".htm";
                }
                if (i == Photos.Count - 1)
                    next = "";
                else
                {
                    FileInfo tmp = new FileInfo(Photos[i + 1].Path);
                    next = tmp.Name + ".htm";
                }

                FileInfo inf = new FileInfo(photo.Path);
                // The page sits directly in destPath, so the image and thumbnail links passed
                // below are relative paths into Img and Thumbs.
                string subName = destPath + Path.DirectorySeparatorChar + inf.Name + ".htm";
                if (File.Exists(subName))
                {
                    if (MessageBox.Show(this.LsOverwrite, inf.Name+".htm", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.Yes)
                    {
                        WritePhoto(subName, prev, next, mAlbName, bgColor, textColor, "Img/" + inf.Name, "Thumbs/th_" + inf.Name, photo.Title, photo.Description);
                    }
                }
                else
                {
                    WritePhoto(subName, prev, next, mAlbName, bgColor, textColor, "Img/" + inf.Name, "Thumbs/th_" + inf.Name, photo.Title, photo.Description);
                }

                if (this.Cancel.Value == true)
                    break;
                ProgUpdate.BeginInvokeProgressUpdate(++i);
            }
        }

        /// <summary>
        /// Writes the index page, named mAlbName, directly in destPath after asking before
        /// overwriting it. Thumbnails are laid out five per row, and each one links to the photo's
        /// page with its HTML-encoded title beneath.
        /// </summary>
        private void WriteMainAlbum(string destPath, string mAlbName, Color bgColor, Color textColor)
        {
            bool save;

            if (File.Exists(destPath + Path.DirectorySeparatorChar + mAlbName))
            {
                if (MessageBox.Show(this.LsOverwrite, mAlbName, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.Yes)
                {
                    save = true;
                }
                else
                {
                    save = false;
                }
            }
            else
            {
                save = true;
            }

            if (save)
            {
                string tmp = "<html><head>" +
                    "<title>PeldeRix HTML Album</title>";
                tmp += "<style>body {font-family:Verdana; font-color:" + ColorTranslator.ToHtml(textColor) + ";}</style>";
                tmp += "</head>";
                string head = tmp +
                    "\n<body bgcolor=\"" +
                    ColorTranslator.ToHtml(bgColor) +
                    "\">" +
                    "<font color=\"" +
                    ColorTranslator.ToHtml(textColor) +
                    "\">" +
                    "<center><h3>PeldeRix HTML Album</h3>\n" +
                    "<table>\n" +
                    "<tr>";

                int i = 0;
                string mid = "";
                foreach (Photo.Photo photo in this.Photos)
                {
                    // Closes the row before the 6th, 11th and later thumbnails; 7 photos give a
                    // row of 5 and a row of 2.
                    if (i % 5 == 0 && i != 0)
                    {
                        mid += "</tr><tr>";
                    }
                    FileInfo inf = new FileInfo(photo.Path);
                    mid += "<td align=center valign=bottom><a href=\"" + inf.Name + ".htm\"><img src=\"Thumbs/th_" + inf.Name + "\"><div style=\"text-align: center\">" + HttpUtility.HtmlEncode(photo.Title) + "</div></a></td>";
                    i++;
                }

                string end = mid + "</tr></table>" +
                    "<br><br>\n" +
                    "<h4>" +
                    "<small>" +
                    "<a href=\"" + this.URL + "\">" +
                    HttpUtility.HtmlEncode(this.LsVPO) +
                    "</a>" +
                    "</h4>" +
                        "</font></center></body></html>";

                string text = head + end;
                // false opens the writer in overwrite mode, replacing any existing file that the
                // user agreed to replace.
                StreamWriter write = new StreamWriter(destPath + Path.DirectorySeparatorChar + mAlbName, false);
                write.Write(text);
                write.Close();
            }
        }

        /// <summary>
        /// Builds one photo page: a three-cell navigation row (previous on the left, next on the
        /// right), the photo, an optional description block, a link back to the index and the
        /// footer. The name and description are HTML-encoded before they are inserted.
        /// </summary>
        private void WritePhoto(string path, string prev, string next, string mAlbum, Color bgColor, Color textColor, string photo, string thumb, string name, string desc)
        {
            string head = "<html><head>" +
                "<title>" + HttpUtility.HtmlEncode(name) + "</title>";
            head += "<style>body {font-family:Verdana; font-color:" + ColorTranslator.ToHtml(textColor) + ";}</style>";
            head += "</head>";

            string top = head +
                    "\n<body bgcolor=\"" +
                    ColorTranslator.ToHtml(bgColor) +
                    "\">" +
                    "<font color=\"" +
                    ColorTranslator.ToHtml(textColor) +
                    "\">" +
                    "<center><h3>" +
                    HttpUtility.HtmlEncode(name) +
                    "</h3>" +
                    "<table width=100%>" +
                    "<tr><td align=left>";

            // An empty prev means the first photo, so no previous link is written; next is handled
            // the same way for the last photo.
            if (prev != "")
            {
                top += "<h4>" +
                    "<a href=\"" + prev + "\">" +
                    HttpUtility.HtmlEncode(this.LsPrev) +
                    "</a>" +
                    "</h4>";
            }
            top += "</td><td align=center>" +
                "</td><td align=right>";
            if (next != "")
            {
                top += "<h4>" +
                    "<a href=\"" + next + "\">" +
                    HttpUtility.HtmlEncode(this.LsNext) +
                    "</a>" +
                    "</h4>";
            }
            top += "</td></tr></table>" +
                    "<br>" +
                    "<img src=\"" + photo + "\">";

            string mid = "";
            // The description section is only included when the exporter was constructed with
            // exportDescription true.
            if (this.ExpDesc == true)
            {
                mid += "<p align=left>" +
                "<b>" +
                this.LsDesc +
                "</b>" +
                "<br>" +
                HttpUtility.HtmlEncode(desc) +
                "</p>";
            }

            string tmp = top + mid +
                    "<br>" +
                    "<a href=\"" + mAlbum + "\">" +
                    HttpUtility.HtmlEncode(this.LsThumbs) +
                    "</a>";

            string end = tmp +
                    "<br><br>\n" +
                    "<h4>" +
                    "<small>" +
                    "<a href=\"" + this.URL + "\">" +
                    HttpUtility.HtmlEncode(this.LsVPO) +
                    "</a>" +
                    "</h4>" +
                        "</center></font></body></html>";

            StreamWriter write = new StreamWriter(path, false);
            write.Write(end);
            write.Close();
        }

    }

}
