using System;
using System.Resources;
using System.Windows.Forms;
using VirtualPhotoOrganizer.Util;

namespace VirtualPhotoOrganizer.Util
{
	/// <summary>
	/// Receives the new progress position, on the scale set by the last maximum update.
	/// </summary>
	public delegate void ProgressUpdateDelegate(int pos);
	public delegate void ProcessFinishedDelegate();
	/// <summary>
	/// Sets the progress scale to max and shows message; the burner always passes 100 so positions
	/// are percentages.
	/// </summary>
	public delegate void MaxUpdateDelegate(int max, string message);


	/// <summary>
	/// A callback to cancel any current process
	/// </summary>
    public delegate void CancelProcessDelegate();

    /// <summary>
    /// Used to update progress in a progress window or 
    /// status bar indeterminately 
    /// </summary>
    public interface IProgressUpdate
    {
        /// <summary>
        /// An event fired when the user cancels this process
        /// </summary>
        event CancelProcessDelegate CancelProcess;
        /// <summary>
        /// Asynchronously changes the maximum and message
        /// </summary>
        /// <param name="max"></param>
        /// <param name="message"></param>
        /// <returns>IasyncResult</returns>
        IAsyncResult BeginInvokeMaxUpdate(int max, string message);
        /// <summary>
        /// Asynchronously marks the end of the process
        /// </summary>
        /// <returns>IAsyncResult</returns>
        IAsyncResult BeginInvokeProcessFinished();
        /// <summary>
        /// Updates the progress on the current process
        /// asynchronously
        /// </summary>
        /// <param name="pos">the new value</param>
        /// <returns>IAsyncResult</returns>
		IAsyncResult BeginInvokeProgressUpdate(int pos);
        /// <summary>
        /// Shows the progress dialog of this interface
        /// </summary>
        void ShowProgressDialog();
    }
}
