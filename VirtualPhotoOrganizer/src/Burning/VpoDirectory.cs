using System.Collections.Generic;

namespace VirtualPhotoOrganizer.Burning
{
	/// <summary>
	/// A folder of the tree that is built for a disc. Its Name ends with its own separator (the
	/// root's is empty), so VpoFile.PathOnCD can join the names from the file up to the root.
	/// </summary>
	public class VpoDirectory
	{
		private string _Name;

		private VpoDirectory Parent;

		private List<VpoFile> _Files = new List<VpoFile>();

		private List<VpoDirectory> _SubDirectories = new List<VpoDirectory>();

		/// <summary>
		/// Like VpoFile's constructor, this does not add the folder to the parent's SubDirectories.
		/// </summary>
		public VpoDirectory(string name, VpoDirectory parentDir)
		{
			this._Name = name;
			this.Parent = parentDir;
		}

		public string Name
		{
			get
			{
				return _Name;
			}
		}

		public VpoDirectory ParentDirectory
		{
			get
			{
				return Parent;
			}
		}

		public List<VpoFile> Files
		{
			get
			{
				return _Files;
			}
		}

		public List<VpoDirectory> SubDirectories
		{
			get
			{
				return _SubDirectories;
			}
		}
	}
}
