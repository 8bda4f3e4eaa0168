/*
 * Adds a set of photos to an album on a background thread, in three phases that share the Album,
 * Photos and Cancel fields. First each photo outside the album folder is copied in, and a name
 * clash is settled by a dialog (rename, overwrite or skip). Next a PNG thumbnail is made for each
 * newly added entry. Last, if requested, the originals are deleted, except those whose indexes
 * were recorded as skipped. A cancel request from the progress dialog ends the run, and
 * FinishPhotoAdd saves the album and reports back in every case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using VirtualPhotoOrganizer.Dialogs;
using VirtualPhotoOrganizer.Photo;

namespace VirtualPhotoOrganizer.Util
{
    class AlbumCreator
    {
        /// <summary>
        /// Written by CancelProcess when the progress dialog asks to cancel, and read by the worker
        /// thread after each photo in every phase.
        /// </summary>
        private OperationAbort Cancel = new OperationAbort();

        private IProgressUpdate ProgUpdate;

        /// <summary>
        /// Loaded once in the constructor. LsCopy, LsThumb and LsDeleting label the three progress
        /// phases.
        /// </summary>
        private string LsCopy;
        private string LsDeleting;
        private string LsExists;
        private string LsOverwrite;
        private string LsThumb;

        /// <summary>
        /// Set by the public AddPhotosToAlbum before the worker thread starts, and read only by
        /// that thread.
        /// </summary>
        private Album Album;
        private PhotoCollection Photos;
        private bool DelOrigs;
        private PhotosAdder.PhotosAddedDelegate paDel;

        public AlbumCreator()
        {
            this.LoadStrings();
            this.Cancel.Value = false;
        }

        private void AddPhotosToAlbum()
        {
            // Destination of the copied images
            string albumDir = GetDirectoryFromFilePath(this.Album.AlbumPath);
            // Thumbnails go in a "Thumbnails" subfolder with a "th_" prefix, e.g. album folder
            // C:\Pics gives C:\Pics\Thumbnails\th_a.png.
            string thumbnailDir = albumDir + Path.DirectorySeparatorChar + "Thumbnails" + Path.DirectorySeparatorChar;
            string thumbPref = thumbnailDir + "th_";

            string src = string.Empty;
            string dest = string.Empty;
            
            // Index of the current photo in Photos. It must advance for every photo, skipped ones
            // included, so the indexes in t_skipped match the deletion loop's own count.
            int count = 0;
            
            // Queue for resizing thumbnails
            PhotoCollection newPhotos = new PhotoCollection();

            // Queue for notifying the user about images that failed to be added
            List<int> t_skipped = new List<int>();

            // Created here so that later thumbnail writes have a folder to go into.
            if (!Directory.Exists(thumbnailDir))
            {
                Directory.CreateDirectory(thumbnailDir);
            }

            DialogResult res = DialogResult.None;

            // Reset for each run, so that a "use this" choice from an earlier run does not answer
            // a new clash.
            PermUseThisAction = false;

            ProgUpdate.BeginInvokeMaxUpdate(Photos.Count, LsCopy);

            foreach (Photo.Photo photo in Photos)
            {
                FileInfo info = new FileInfo(photo.Path);
 
                if (!info.Exists)
                {
                    // A missing source file is skipped. Reading Length on a FileInfo for a missing
                    // file throws, so the message box shows the reason.
                    t_skipped.Add(count);

                    try
                    {
                        long temp = info.Length;
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(e.Message);
                    }
                }
                else
                {
                    src = info.Name;

                    // Thumbnail name uses the source file name; a photo renamed by Retry gets
                    // the new name's thumbnail instead, e.g. "a.jpg" copied as "a_1.jpg" gets
                    // "th_a_1.png".
                    dest = thumbPref + Path.GetFileNameWithoutExtension(photo.Path) + ".png";

                    // Photos outside the album folder are copied in. Photos already inside it are
                    // only registered.
                    if (info.Directory.FullName != albumDir)
                    {
                        // If no file of that name is in the album folder, a plain copy is made
                        // with no dialog.
                        if (!File.Exists(albumDir + Path.DirectorySeparatorChar + src))
                        {
                            // A copy that fails is reported, and the photo is skipped so its
                            // original is kept.
                            try
                            {
                                File.Copy(photo.Path, albumDir + Path.DirectorySeparatorChar + src, true);

                                Album.Photos.Add(new VirtualPhotoOrganizer.Photo.Photo(albumDir + Path.DirectorySeparatorChar + src, dest,
                                                                photo.Title, photo.Description, photo.TimeTaken));

                                // newPhotos holds only the entries added in this run, so the
                                // thumbnail phase works on those alone.
                                newPhotos.Add(Album.Photos[Album.Photos.Count - 1]);
                            }
                            catch (Exception e)
                            {
                                MessageBox.Show(e.Message);
                                t_skipped.Add(count);
                            }

                        }
                        else
                        {
                            // Once the user has checked "use this", later clashes skip the dialog
                            // and reuse the last res.
                            if (!PermUseThisAction)
                            {
                                if (PExDlg == null)
                                {
                                    PExDlg = new PhotoExistsDialog();
                                }

                                // The handler is attached only while the shared dialog is shown
                                // and removed afterwards, so it is never attached more than once.
                                PExDlg.CheckedUseThis += new VirtualPhotoOrganizer.Dialogs.PhotoExistsDialog.UseThisChecked
                                                            (PExDlg_CheckedUseThis);

                                PExDlg.PhotoPath = (albumDir + Path.DirectorySeparatorChar + src);

                                // locking the thread on purpose here.
                                res = PExDlg.ShowDialog();


                                PExDlg.CheckedUseThis -= new VirtualPhotoOrganizer.Dialogs.PhotoExistsDialog.UseThisChecked
                                                            (PExDlg_CheckedUseThis);

                            }

                            // Any result other than Retry or Yes, such as a closed dialog, adds
                            // nothing and marks the photo as skipped, so its original is kept.
                            switch (res)
                            {
                                case DialogResult.Retry:
                                    {
                                        int t_num = 0;

                                        // Adds an increasing suffix until a free name is found,
                                        // e.g. with a.jpg and a_1.jpg present, the copy is named
                                        // a_2.jpg. The title gets the same "_2" suffix.
                                        while (File.Exists(albumDir + Path.DirectorySeparatorChar + src))
                                        {
                                            t_num++;
                                            src = info.Name.Substring(0, info.Name.Length - info.Extension.Length)
                                                + '_' + t_num.ToString() + info.Extension;
                                        }

                                        try
                                        {
                                            File.Copy(photo.Path, albumDir + Path.DirectorySeparatorChar + src, true);
                                            dest = thumbPref + Path.GetFileNameWithoutExtension(src) + ".png";

                                            Album.Photos.Add(new VirtualPhotoOrganizer.Photo.Photo(albumDir + Path.DirectorySeparatorChar + src, dest,
                                                                        photo.Title  + '_' +  t_num.ToString(), photo.Description, photo.TimeTaken));

                                            newPhotos.Add(Album.Photos[Album.Photos.Count - 1]);
                                        }
                                        catch (Exception e)
                                        {
                                            MessageBox.Show(e.Message);
                                            t_skipped.Add(count);
                                        }
                                    }
                                    break;

                                case DialogResult.Yes:

                                    try
                                    {
                                        File.Copy(photo.Path, albumDir + Path.DirectorySeparatorChar + src, true);

                                        // Removes the old album entry with that path once the file
                                        // is overwritten, so the album does not list the file twice.
                                        DeletePhotoFromAlbum(this.Album, albumDir + Path.DirectorySeparatorChar + src);

                                        Album.Photos.Add(new VirtualPhotoOrganizer.Photo.Photo(albumDir + Path.DirectorySeparatorChar + src, dest,
                                                            photo.Title, photo.Description, photo.TimeTaken));

                                        newPhotos.Add(Album.Photos[Album.Photos.Count - 1]);
                                    }
                                    catch (Exception e)
                                    {
                                        MessageBox.Show(e.Message);
                                        t_skipped.Add(count);
                                    }
                                    break;

                                case DialogResult.No:
                                default:
                                    t_skipped.Add(count);
                                    break;
                            }

                        }

                    }
                    else
                    {
                        // A file already in the album folder is added only if no album entry has
                        // its path.
                        bool isCoolToAdd = true;

                        foreach (Photo.Photo tPhoto in Album.Photos)
                        {
                            if (tPhoto.Path == photo.Path)
                            {
                                isCoolToAdd = false;
                                break;
                            }
                        }

                        if (isCoolToAdd)
                        {
                            Album.Photos.Add(new VirtualPhotoOrganizer.Photo.Photo(albumDir + Path.DirectorySeparatorChar + src, dest,
                                                            photo.Title, photo.Description, photo.TimeTaken));

                            newPhotos.Add(Album.Photos[Album.Photos.Count - 1]);
                        }

                        // Always recorded as skipped, so the deletion phase never removes a file
                        // that lives in the album folder itself.
                        t_skipped.Add(count);

                    }

                }

                count = count + 1;

                ProgUpdate.BeginInvokeProgressUpdate(count);

                // On cancel the photos copied so far are saved with the album. No thumbnails are
                // made and no originals are deleted.
                if (Cancel.Value)
                {
                    FinishPhotoAdd(Album);
                    return;
                }

            }


            // RESIZE //
            Resizer resizer = new Resizer();

            count = 0;

            // The loop runs only over newly added photos, so they are the maximum. A thumbnail
            // that can not be made is reported and the next one goes ahead.
            ProgUpdate.BeginInvokeMaxUpdate(newPhotos.Count, LsThumb);

            foreach (Photo.Photo phot in newPhotos)
            {
                try
                {
                    // Reads the copied album file and writes the thumbnail path that was fixed
                    // when the entry was built.
                    resizer.CreateThumbnail(phot.Path, phot.Thumbnail);
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                }

                count = count + 1;

                ProgUpdate.BeginInvokeProgressUpdate(count);

                // On cancel in this phase, some thumbnails may be missing but nothing is deleted.
                if (Cancel.Value)
                {
                    FinishPhotoAdd(Album);
                    return;
                }
            }

            // CLEAN UP ORIGINALS //
            if (DelOrigs)
            {
                bool t_skip = false;

                // count advances for every photo, skipped ones included, so all of them are the
                // maximum.
                ProgUpdate.BeginInvokeMaxUpdate(Photos.Count, LsDeleting);

                count = 0;

                foreach (Photo.Photo f in Photos)
                {
                    // A linear search for this index in t_skipped. t_skip becomes true on a match
                    // and otherwise ends false. It stays false when the list is empty.
                    for (int i = 0; i < t_skipped.Count; i++)
                    {
                        if (t_skipped[i] == count)
                        {
                            t_skip = true;
                            break;
                        }

                        t_skip = false;
                    }

                    if (!t_skip)
                    {

                        try
                        {
                            // Deletes the source path, so only originals that were copied in are
                            // removed.
                            File.Delete(f.Path);
                        }
                        catch (Exception e)
                        {
                            MessageBox.Show(e.Message);
                        }
                    }

                    count = count + 1;

                    ProgUpdate.BeginInvokeProgressUpdate(count);

                    if (Cancel.Value)
                    {
                        // Breaks rather than returns, so the album is still saved by the
                        // FinishPhotoAdd call after the loop.
                        break;
                    }

                }

            }

            FinishPhotoAdd(Album);
        }

        /// <summary>
        /// Stores the arguments in fields for the worker, subscribes to cancel and shows the
        /// progress dialog. Only then does it start the thread, which returns control to the caller
        /// at once.
        /// </summary>
        public void AddPhotosToAlbum(Album album, PhotoCollection photos, bool deleteOriginals,
            IProgressUpdate progUpdate, PhotosAdder.PhotosAddedDelegate pad)
        {
            this.Album = album;
            this.Photos = photos;
            this.DelOrigs = deleteOriginals;
            this.paDel = pad;
            this.ProgUpdate = progUpdate;

            this.ProgUpdate.CancelProcess += this.CancelProcess;
            
            this.ProgUpdate.ShowProgressDialog();

            // The copy, resize and delete phases run here, not on the calling thread, and report
            // progress only through ProgUpdate.
            System.Threading.Thread thr = new System.Threading.Thread(this.AddPhotosToAlbum);
            thr.Start();
        }

        private void CancelProcess()
        {
            Cancel.Value = true;
        }

        /// <summary>
        /// Removes only the first entry whose path matches. Breaking right after RemoveAt also
        /// stops the foreach before it goes on over the changed list.
        /// </summary>
        private void DeletePhotoFromAlbum(Album a, string photoPath)
        {
            int count = 0;
            foreach (Photo.Photo p in a.Photos)
            {
                if (p.Path == photoPath)
                {
                    a.Photos.RemoveAt(count);
                    break;
                }
                count++;
            }
        }

        /// <summary>
        /// The only way a run ends. It saves the album, reports completion, then calls the callback
        /// with the album. Clearing Cancel last lets the same instance be used again.
        /// </summary>
        private void FinishPhotoAdd(Album album)
        {
            album.SaveAlbum();

            ProgUpdate.BeginInvokeProcessFinished();

            paDel.Invoke(album);

            Cancel.Value = false;
        }

        /// <summary>
        /// Using a full file path, gets the directory the file path
        /// is located on.
        /// </summary>
        /// <param name="path">File path.</param>
        /// <returns>Directory path.</returns>
        public static string GetDirectoryFromFilePath(string path)
        {
            // Scans backward from the last character for a separator, e.g. "C:\Pics\a.vpoa" stops
            // at index 7 and gives "C:\Pics".
            int n = (path.Length - 1);
            while (n > 0)
            {
                if (path[n] == Path.DirectorySeparatorChar)
                    break;

                n--;
            }

            // When no separator is found after index 0, including a path whose only separator is
            // its first character, the current directory is returned.
            if (n != 0)
                return path.Substring(0, n);
            else
                return Directory.GetCurrentDirectory();
        }

        private void LoadStrings()
        {
            LsCopy = VpoResourceManager.GetString("CopyingPhotos");
            LsThumb = VpoResourceManager.GetString("ProgThumbs");
            LsDeleting = VpoResourceManager.GetString("Deleting");
            LsExists = VpoResourceManager.GetString("HTMLOverwrite");
            LsOverwrite = VpoResourceManager.GetString("OverwriteQ");
        }

        /// <summary>
        /// Set by the dialog's "use this" checkbox through PExDlg_CheckedUseThis, and reset at the
        /// start of each run.
        /// </summary>
        private bool PermUseThisAction = false;

        private void PExDlg_CheckedUseThis(bool isChecked)
        {
            PermUseThisAction = isChecked;
        }

        /// <summary>
        /// Created on the first clash and reused for later ones.
        /// </summary>
        private PhotoExistsDialog PExDlg;

    }
}
