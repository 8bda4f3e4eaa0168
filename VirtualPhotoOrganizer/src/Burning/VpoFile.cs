/*
 * Models a file placed in a virtual directory tree for burning, keeping its path on disk, its own
 * name and its parent directory. The CD path is built by walking up through the parent
 * directories, and assigning a new parent also moves the file between the two directories' Files
 * lists.
 */
using System.Collections.Generic;
using System.IO;

namespace VirtualPhotoOrganizer.Burning
{
	public class VpoFile
	{
		private string _FileName;

		private VpoDirectory Parent;

		private string Path;

		public VpoFile(string path, VpoDirectory parentDir)
		{
			this.Path = path;
			this.Parent = parentDir;
			this._FileName = System.IO.Path.GetFileName(path);
		}



		private VpoDirectory AppendParentDir(ref string path, VpoDirectory parentDir)
		{
			path = parentDir.Name + path;
			return parentDir.ParentDirectory;
		}

		public string FileName
		{
			get
			{
				return _FileName;
			}
			set
			{
				_FileName = value;
			}
		}

		public string FullPathOnHD
		{
			get
			{
				return Path;
			}
			set
			{
				Path = value;
			}
		}

		public VpoDirectory ParentDirectory
		{
			get
			{
				return Parent;
			}
			// Removes the file from the old parent's Files and adds it to the new one's, so the
			// list stays in step with this reference; null detaches it.
			set
			{
				if (Parent != null)
				{
					Parent.Files.Remove(this);
				}

				Parent = value;

				if (value != null)
				{
					Parent.Files.Add(this);
				}
			}

		}

		public string PathOnCD
		{
			// Prepends each ancestor's Name, from the parent up to the root, with nothing inserted
			// between them: for file x.jpg, parent Name "B" and grandparent Name "A", the result
			// is "AB" + "x.jpg".
			get
			{
				string itemPath = _FileName;
				VpoDirectory dir = Parent;
				while (dir != null)
				{
					itemPath = dir.Name + itemPath;
					dir = dir.ParentDirectory;
				}

				return itemPath;
			}

		}

	}

}
