#region using

using System;

#endregion

namespace VirtualPhotoOrganizer.Burning
{
	/// <summary>
	///     Marks a class as a burn interface
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	internal class IsBurnInterface : Attribute
	{
		/// <summary>
		///     Constructor ;)
		/// </summary>
		public IsBurnInterface()
		{
		}
	}
}
