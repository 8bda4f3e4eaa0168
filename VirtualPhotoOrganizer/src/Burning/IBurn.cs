using VirtualPhotoOrganizer.Util;
using VirtualPhotoOrganizer.Photo;
namespace VirtualPhotoOrganizer.Burning
{
	/// <summary>
	/// Thw information used to burn albums to a medium supporting it
	/// </summary>
	internal struct BurnInfo
	{
		/// <summary>
		/// The root album of the media (whether it is CD or DVD)
		/// </summary>
		public Album RootAlbum;
		/// <summary>
		/// The name of the media
		/// </summary>
		public string DiscName;
		/// <summary>
		/// The drive to write to
		/// </summary>
		public int Drive;
		/// <summary>
		/// True if vpo should be included on the media
		/// </summary>
		public bool IncludeVpoViewer;
		/// <summary>
		/// True if an autorun file should be created
		/// </summary>
		public bool CreateAutorun;
		/// <summary>
		/// True if the current base album should
		/// be the cd Drive
		/// </summary>
		public bool CreateCdRootAlbum;
		/// <summary>
		/// The interface used to mofiy the progress
		/// displayed to the user
		/// </summary>
		public IProgressUpdate UpdateInterface;
	}
	/// <summary>
	/// Interface for burning media.  All of hte burning code is
	/// encapsulated here.
	/// </summary>
	internal interface IBurn
	{
		/// <summary>
		/// Determines whether the library is available for use
		/// </summary>
		bool IsAvailable{get;}
		/// <summary>
		/// Gets the drives compatible with this burner
		/// </summary>
		/// <returns></returns>
		string[] GetDrives();
		/// <summary>
		/// Starts the burning process asynchronously
		/// </summary>
		/// <param name="bi">the burn information</param>
		void StartBurningProcess(BurnInfo bi);
	}
}
