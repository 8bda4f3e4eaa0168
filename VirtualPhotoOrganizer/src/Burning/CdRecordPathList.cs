#region using

using System;
using System.IO;

#endregion

namespace VirtualPhotoOrganizer.Burning
{
	/// <summary>
	///     CdRecord.Pathlist object that handles temporary file names and deletion.
	/// </summary>
	internal class CdRecordPathList
	{
		private StreamWriter sw;

		private string path = System.IO.Path.GetTempFileName();

		/// <summary>
		///     Constructor
		/// </summary>
		public CdRecordPathList()
		{
			sw = new StreamWriter(path);
		}

		/// <summary>
		///     Add's a file path to the CdrecordPathlist object
		/// </summary>
		/// <param name="file">The VpoFile object, the file name on the cd and the full path on the HD will be added</param>
		public void AddFile(VpoFile file)
		{
			// Writes one line per file as "path on disc=path on disk" with forward slashes, e.g.
			// "Album\a.jpg" and "C:\Pics\a.jpg" give "Album/a.jpg=C:/Pics/a.jpg".
			sw.WriteLine(file.PathOnCD.Replace('\\', '/') + '=' + file.FullPathOnHD.Replace('\\', '/'));
		}

		/// <summary>
		///     Delete the temporary file
		/// </summary>
		public void DeletePathList()
		{
			DeletePathList(true);
		}

		/// <summary>
		///     Delete the temporary file
		/// </summary>
		/// <param name="userCall">True if the user called the method, false if the destructor did it</param>
		private void DeletePathList(bool userCall)
		{
			if (sw != null)
			{
				sw.Close();
			}
			if (File.Exists(path))
			{
				// A failed delete is ignored and leaves the temporary file behind.
				try
				{
					File.Delete(path);
				}
				catch
				{
				}
			}
			if (userCall)
			{
				GC.SuppressFinalize(this);
			}
		}

		/// <summary>
		///     Path to the cdrecord pathlist file
		/// </summary>
		public string Path
		{
			// Closing the writer flushes the list so the file is complete for its reader; AddFile
			// cannot be used after this.
			get
			{
				if (sw != null)
				{
					sw.Close();
					sw = null;
				}
				return path;
			}
		}

		/// <summary>
		///     Destructor
		/// </summary>
		~CdRecordPathList()
		{
			// Removes the temporary file if DeletePathList was never called.
			DeletePathList(false);
		}
	}
}
