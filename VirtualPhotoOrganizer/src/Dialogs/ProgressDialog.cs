#region

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using VirtualPhotoOrganizer.Util;

#endregion

namespace VirtualPhotoOrganizer.Dialogs
{
	/// <summary>
	///     Non-modal progress window of a process running on a worker thread. The BeginInvoke*
	///     members may be called from any thread; they run the update on the dialog's thread.
	/// </summary>
	internal class ProgressDialog : Form, IProgressUpdate
	{
		private Button bCancel;
		private Container components;
		private Label lbMessage;
		private ProgressBar pbProgress;

		public ProgressDialog()
		{
			InitializeComponent();
			LoadStrings();
		}

		#region IProgressUpdate Members

		public event CancelProcessDelegate CancelProcess;

		public IAsyncResult BeginInvokeMaxUpdate(int max, string message)
		{
			return Post(new MaxUpdateDelegate(MaxUpdate), max, message);
		}

		public IAsyncResult BeginInvokeProcessFinished()
		{
			return Post(new ProcessFinishedDelegate(ProcessFinished));
		}

		public IAsyncResult BeginInvokeProgressUpdate(int pos)
		{
			return Post(new ProgressUpdateDelegate(ProgressUpdate), pos);
		}

		/// <summary>
		///     Called on the UI thread before the worker starts; showing creates the window handle
		///     that the BeginInvoke* members need.
		/// </summary>
		public void ShowProgressDialog()
		{
			Show();
		}

		#endregion

		private void bCancel_Click(object sender, EventArgs e)
		{
			bCancel.Enabled = false;
			if (CancelProcess != null)
				CancelProcess();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			bCancel = new Button();
			lbMessage = new Label();
			pbProgress = new ProgressBar();
			SuspendLayout();
			bCancel.FlatStyle = FlatStyle.System;
			bCancel.Location = new Point(288, 72);
			bCancel.Name = "bCancel";
			bCancel.Size = new Size(88, 23);
			bCancel.TabIndex = 0;
			bCancel.Text = "&Cancel";
			bCancel.Click += bCancel_Click;
			lbMessage.Location = new Point(16, 12);
			lbMessage.Name = "lbMessage";
			lbMessage.Size = new Size(360, 20);
			lbMessage.TabIndex = 1;
			pbProgress.Location = new Point(16, 36);
			pbProgress.Name = "pbProgress";
			pbProgress.Size = new Size(360, 23);
			pbProgress.TabIndex = 2;
			AutoScaleBaseSize = new Size(5, 13);
			ClientSize = new Size(392, 106);
			Controls.Add(pbProgress);
			Controls.Add(lbMessage);
			Controls.Add(bCancel);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			// After FormBorderStyle: set before it, Mono takes the caption off the client height.
			ControlBox = false;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "ProgressDialog";
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterScreen;
			Text = "Progress";
			ResumeLayout(false);
		}

		private void LoadStrings()
		{
			Text = VpoResourceManager.GetString("Progress");
			bCancel.Text = VpoResourceManager.GetString("Cancel");
		}

		private void MaxUpdate(int max, string message)
		{
			pbProgress.Value = 0;
			pbProgress.Maximum = max;
			lbMessage.Text = message;
		}

		/// <summary>
		///     Runs a member on the dialog's thread. Calls that come after ProcessFinished closed the
		///     dialog are dropped.
		/// </summary>
		private IAsyncResult Post(Delegate d, params object[] args)
		{
			if (IsDisposed)
				return null;
			return BeginInvoke(d, args);
		}

		private void ProcessFinished()
		{
			Close();
		}

		private void ProgressUpdate(int pos)
		{
			// A position past the maximum stops the bar at its end.
			pbProgress.Value = Math.Min(Math.Max(pos, 0), pbProgress.Maximum);
		}
	}
}
