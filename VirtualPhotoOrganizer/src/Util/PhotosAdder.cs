/*
 * Turns files and folders the user picks into photos and adds them to an album. Three entry points
 * gather paths from a folder dialog, a multi-select file dialog, or a given array. Each asks
 * whether to delete the originals, with No as the default, then passes the photos, that choice, a
 * new ProgressDialog and the callback to AlbumCreator.AddPhotosToAlbum. Each photo gets its file
 * name as title, an empty thumbnail and description, and the file's last write time as time taken.
 * Dialog texts are loaded from resources in the constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using VirtualPhotoOrganizer.Dialogs;
using VirtualPhotoOrganizer.Photo;

namespace VirtualPhotoOrganizer.Util
{
    class PhotosAdder
    {
        /// <summary>
        /// Localized dialog texts, filled by LoadLanguageStrings.
        /// </summary>
        private string LsAllFormats;
        private string LsDelete;
        private string LsDeleteQ;
        private string LsFiles;
        private string LsFolder;

        /// <summary>
        /// Callback taking an album; it is handed on to AlbumCreator unchanged.
        /// </summary>
        public delegate void PhotosAddedDelegate(Album a);

        public PhotosAdder()
        {
            this.LoadLanguageStrings();
        }

        /// <summary>
        /// Only the chosen folder's own files are collected, with no subfolders, unlike folders
        /// given to the array overload. Cancelling the folder dialog adds nothing and asks nothing.
        /// </summary>
        public void AddPhotosFromDirectory(Album a, PhotosAdder.PhotosAddedDelegate pad)
        {
            System.Windows.Forms.FolderBrowserDialog fd = new System.Windows.Forms.FolderBrowserDialog();
            if (fd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                bool deleteOrig = false;
                // Button2 makes No the default answer, so pressing Enter keeps the originals.
                if (System.Windows.Forms.MessageBox.Show(LsDeleteQ, LsDelete, System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question, System.Windows.Forms.MessageBoxDefaultButton.Button2) == System.Windows.Forms.DialogResult.Yes)
                {
                    deleteOrig = true;
                }
                AlbumCreator ac = new AlbumCreator();
                // The question comes before the folder is scanned, so it is asked even when the
                // folder holds no photos.
                PhotoCollection photos = this.GetPhotos(new DirectoryInfo(fd.SelectedPath), false);
                ac.AddPhotosToAlbum(a, photos, deleteOrig, new ProgressDialog(), pad);
            }
        }

        /// <summary>
        /// The chosen files are used without an extension check; the filter only limits what the
        /// dialog lists.
        /// </summary>
        public void AddPhotosFromFiles(Album a, PhotosAdder.PhotosAddedDelegate pad)
        {
            System.Windows.Forms.OpenFileDialog od = new System.Windows.Forms.OpenFileDialog();
            od.Multiselect = true;
            // Filter entries alternate label and pattern list, separated by |, with patterns in a
            // list separated by ;. The first entry covers all seven extensions.
            od.Filter = LsAllFormats + "|*.jpg;*.jpeg;*.tif;*.tiff;*.png;*.bmp;*.gif" +
                        "|JPEGs (*.jpg, *.jpeg)|*.jpg;*.jpeg" +
                        "|Tagged Image File Format (*.tif, *.tiff)|*.tif;*.tiff" +
                        "|Portable Network Graphics (*.png)|*.png" +
                        "|Windows Bitmaps (*.bmp)|*.bmp" +
                        "|CompuServe Graphics Interchange (*.gif)|*.gif";
            od.FilterIndex = 0;
            if (od.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                bool deleteOrig = false;
                if (System.Windows.Forms.MessageBox.Show(LsDeleteQ, LsDelete, System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question, System.Windows.Forms.MessageBoxDefaultButton.Button2) == System.Windows.Forms.DialogResult.Yes)
                {
                    deleteOrig = true;
                }
                AlbumCreator ac = new AlbumCreator();
                PhotoCollection photos = this.GetPhotos(od.FileNames);
                ac.AddPhotosToAlbum(a, photos, deleteOrig, new ProgressDialog(), pad);
            }
        }

        /// <summary>
        /// Folders among the given paths are searched recursively, and files are kept only for the
        /// seven image extensions. When nothing is found, no question is asked and nothing is
        /// added.
        /// </summary>
        public void AddPhotosFromFiles(Album a, PhotosAdder.PhotosAddedDelegate pad, string[] files)
        {
            PhotoCollection photos = this.GetPhotosVerified(files);
            if (photos.Count != 0)
            {
                bool deleteOrig = false;
                if (System.Windows.Forms.MessageBox.Show(LsDeleteQ, LsDelete, System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question, System.Windows.Forms.MessageBoxDefaultButton.Button2) == System.Windows.Forms.DialogResult.Yes)
                {
                    deleteOrig = true;
                }
                AlbumCreator ac = new AlbumCreator();
                ac.AddPhotosToAlbum(a, photos, deleteOrig, new ProgressDialog(), pad);
            }
        }

        /// <summary>
        /// Returns the name with its extension: pics\a.jpg gives a.jpg.
        /// </summary>
        private string GetFileNameFromPath(string path)
        {
            FileInfo file = new FileInfo(path);
            return file.Name;
        }

        /// <summary>
        /// Every given path becomes a photo, with no check of its extension.
        /// </summary>
        private PhotoCollection GetPhotos(string[] fileNames)
        {
            PhotoCollection photos = new PhotoCollection();
            foreach (string path in fileNames)
            {
                photos.Add(new Photo.Photo(path, "", this.GetFileNameFromPath(path), "", File.GetLastWriteTime(path)));
            }
            return photos;
        }

        /// <summary>
        /// With recurseSubDirs, subfolders are handled first, depth first, so their photos come
        /// before this folder's own files.
        /// </summary>
        private PhotoCollection GetPhotos(DirectoryInfo dir, bool recurseSubDirs)
        {
            PhotoCollection photos = new PhotoCollection();
            if (recurseSubDirs)
            {
                foreach (DirectoryInfo subDir in dir.GetDirectories())
                {
                    photos.AddRange(GetPhotos(subDir, true));
                }
            }
            string tempPathToFile;
            foreach (FileInfo file in dir.GetFiles())
            {
                tempPathToFile = file.FullName;
                // Matching on the lowercased extension accepts any letter case, such as PHOTO.JPG;
                // any other extension falls through the switch and the file is skipped.
                switch (file.Extension.ToLower())
                {
                    case ".jpg":
                        photos.Add(new Photo.Photo(tempPathToFile, string.Empty, this.GetFileNameFromPath(tempPathToFile), string.Empty, File.GetLastWriteTime(tempPathToFile)));
                        continue;

                    case ".tif":
                        photos.Add(new Photo.Photo(tempPathToFile, string.Empty, this.GetFileNameFromPath(tempPathToFile), string.Empty, File.GetLastWriteTime(tempPathToFile)));
                        continue;

                    case ".png":
                        photos.Add(new Photo.Photo(tempPathToFile, string.Empty, this.GetFileNameFromPath(tempPathToFile), string.Empty, File.GetLastWriteTime(tempPathToFile)));
                        continue;

                    case ".bmp":
                        photos.Add(new Photo.Photo(tempPathToFile, string.Empty, this.GetFileNameFromPath(tempPathToFile), string.Empty, File.GetLastWriteTime(tempPathToFile)));
                        continue;

                    case ".gif":
                        photos.Add(new Photo.Photo(tempPathToFile, string.Empty, this.GetFileNameFromPath(tempPathToFile), string.Empty, File.GetLastWriteTime(tempPathToFile)));
                        continue;

                    case ".jpeg":
                        photos.Add(new Photo.Photo(tempPathToFile, string.Empty, this.GetFileNameFromPath(tempPathToFile), string.Empty, File.GetLastWriteTime(tempPathToFile)));
                        continue;

                    case ".tiff":
                        photos.Add(new Photo.Photo(tempPathToFile, string.Empty, this.GetFileNameFromPath(tempPathToFile), string.Empty, File.GetLastWriteTime(tempPathToFile)));
                        continue;
                }
            }
            return photos;
        }

        private PhotoCollection GetPhotosVerified(string[] files)
        {
            PhotoCollection photos = new PhotoCollection();
            foreach (string path in files)
            {
                // A folder path is expanded into its photos and skips the extension switch below,
                // so a folder whose name ends in an image extension is not added as a photo.
                if (Directory.Exists(path))
                {
                    photos.AddRange(GetPhotos(new DirectoryInfo(path), true));
                    continue;
                }
                FileInfo fileInf = new FileInfo(path);
                switch (fileInf.Extension.ToLower())
                {
                    case ".jpg":
                        photos.Add(new Photo.Photo(path, string.Empty, this.GetFileNameFromPath(path), string.Empty, File.GetLastWriteTime(path)));
                        continue;

                    case ".tif":
                        photos.Add(new Photo.Photo(path, string.Empty, this.GetFileNameFromPath(path), string.Empty, File.GetLastWriteTime(path)));
                        continue;

                    case ".png":
                        photos.Add(new Photo.Photo(path, string.Empty, this.GetFileNameFromPath(path), string.Empty, File.GetLastWriteTime(path)));
                        continue;

                    case ".bmp":
                        photos.Add(new Photo.Photo(path, string.Empty, this.GetFileNameFromPath(path), string.Empty, File.GetLastWriteTime(path)));
                        continue;

                    case ".gif":
                        photos.Add(new Photo.Photo(path, string.Empty, this.GetFileNameFromPath(path), string.Empty, File.GetLastWriteTime(path)));
                        continue;

                    case ".jpeg":
                        photos.Add(new Photo.Photo(path, string.Empty, this.GetFileNameFromPath(path), string.Empty, File.GetLastWriteTime(path)));
                        continue;

                    case ".tiff":
                        photos.Add(new Photo.Photo(path, string.Empty, this.GetFileNameFromPath(path), string.Empty, File.GetLastWriteTime(path)));
                        continue;
                }
            }
            return photos;
        }

        /// <summary>
        /// Runs from the constructor, so the texts are set before any dialog opens.
        /// </summary>
        private void LoadLanguageStrings()
        {
            LsAllFormats = VpoResourceManager.GetString("AllFormats");
            LsFiles = VpoResourceManager.GetString("Files");
            LsFolder = VpoResourceManager.GetString("PFromFol");
            LsDeleteQ = VpoResourceManager.GetString("PAdderDeleteQ");
            LsDelete = VpoResourceManager.GetString("DelOrigs");
        }
    }
}
