using System.IO;
using System.Windows.Forms;
using VirtualPhotoOrganizer.Photo;

namespace VirtualPhotoOrganizer.Burning
{
	/// <summary>
	/// Lays out an album for a disc as a tree of folders and files, which a burner then adds to its
	/// compilation.
	/// </summary>
	internal abstract class AlbumBurnFileHandler
	{
		#region Methods
		/// <summary>
		/// Builds the disc's tree: the album's photos in a folder named after it, each sub-album a
		/// folder below it; at the disc's root the viewer, the autorun file and the album's file
		/// when bi asks for them. The root is then handed to AddFilesToCompilation.
		/// </summary>
		protected void CreateDirectoryStructure(BurnInfo bi)
		{
			VpoDirectory root = new VpoDirectory(string.Empty, null);
			VpoDirectory albumDir;

			Album discAlbum = this.AddAlbum(bi.RootAlbum, root, bi.CreateCdRootAlbum, out albumDir);

			if(bi.CreateCdRootAlbum)
				this.WriteAlbumFile(discAlbum, Path.GetFileName(bi.RootAlbum.AlbumPath), root);

			string exe = Path.GetFileName(typeof(AlbumBurnFileHandler).Assembly.Location);

			if(bi.IncludeVpoViewer)
			{
				// What the viewer needs of the program's folder: the exe, the assemblies beside it,
				// their config files and the settings; not the burn programs, the debug files or
				// the folders below it.
				foreach(string file in Directory.GetFiles(Application.StartupPath))
				{
					string name = Path.GetFileName(file), ext = Path.GetExtension(file).ToLower();
					if(name == exe || name == "VpoSettings.xml" || ext == ".dll" || ext == ".config")
						this.AddFile(file, root);
				}
			}

			if(bi.CreateAutorun)
			{
				string autorun = Path.GetTempFileName();
				using(StreamWriter sw = new StreamWriter(autorun))
				{
					sw.Write("[autorun]\r\nopen=" + exe + "\r\n");
				}
				this.AddFile(autorun, root).FileName = "autorun.inf";
			}

			this.AddFilesToCompilation(root);
		}

		/// <summary>
		/// Adds the album's folder below parent with its photos and the folders of its sub-albums.
		/// With forDisc set it also returns a copy of the album whose paths are its files' paths on
		/// the disc (photos, thumbnails, which then go into a Thumbnails folder, and the sub-albums'
		/// files, which are written into their folders); otherwise it returns null.
		/// </summary>
		private Album AddAlbum(Album album, VpoDirectory parent, bool forDisc, out VpoDirectory dir)
		{
			dir = new VpoDirectory(album.AlbumName + Path.DirectorySeparatorChar, parent);
			parent.SubDirectories.Add(dir);

			Album discAlbum = forDisc ? new Album(album.AlbumName, string.Empty) : null;
			VpoDirectory thumbDir = null;

			foreach(Photo.Photo p in album.Photos)
			{
				VpoFile photo = this.AddFile(p.Path, dir);
				if(forDisc)
				{
					string thumbnail = string.Empty;
					if(File.Exists(p.Thumbnail))
					{
						if(thumbDir == null)
						{
							thumbDir = new VpoDirectory("Thumbnails" + Path.DirectorySeparatorChar, dir);
							dir.SubDirectories.Add(thumbDir);
						}
						thumbnail = this.AddFile(p.Thumbnail, thumbDir).PathOnCD;
					}
					discAlbum.Photos.Add(new Photo.Photo(photo.PathOnCD, thumbnail, p.Title, p.Description, p.TimeTaken));
				}
			}

			foreach(Album sub in album.Albums)
			{
				VpoDirectory subDir;
				Album discSub = this.AddAlbum(sub, dir, forDisc, out subDir);
				if(forDisc)
				{
					this.WriteAlbumFile(discSub, Path.GetFileName(sub.AlbumPath), subDir);
					discAlbum.Albums.Add(discSub);
				}
			}

			return discAlbum;
		}

		/// <summary>
		/// Saves the album to a temporary file that goes on the disc as fileName in dir, with its
		/// paths made relative to dir, as Album reads them; afterwards the album's AlbumPath is its
		/// path on the disc, which its parent's file makes relative in turn.
		/// </summary>
		private void WriteAlbumFile(Album discAlbum, string fileName, VpoDirectory dir)
		{
			int below = 0;
			for(VpoDirectory d = dir; d != null; d = d.ParentDirectory)
				below += d.Name.Length;
			foreach(Photo.Photo p in discAlbum.Photos)
			{
				p.Path = p.Path.Substring(below);
				if(p.Thumbnail != string.Empty)
					p.Thumbnail = p.Thumbnail.Substring(below);
			}
			foreach(Album sub in discAlbum.Albums)
				sub.AlbumPath = sub.AlbumPath.Substring(below);

			discAlbum.AlbumPath = Path.GetTempFileName();
			discAlbum.SaveAlbum();

			VpoFile file = this.AddFile(discAlbum.AlbumPath, dir);
			file.FileName = fileName;
			discAlbum.AlbumPath = file.PathOnCD;
		}

		/// <summary>
		/// VpoFile's constructor does not join the parent's Files, so this does.
		/// </summary>
		private VpoFile AddFile(string path, VpoDirectory dir)
		{
			VpoFile file = new VpoFile(path, dir);
			dir.Files.Add(file);
			return file;
		}

		protected abstract void AddFilesToCompilation(VpoDirectory dir);
		#endregion
	}
}
