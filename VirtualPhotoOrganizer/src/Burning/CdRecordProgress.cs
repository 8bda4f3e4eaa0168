using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace VirtualPhotoOrganizer.Burning
{
	/// <summary>
	/// Reads the error output of a mkisofs | cdrecord run: takes the percentages from mkisofs's
	/// progress lines and keeps all of the text, which is where both programs report their results.
	/// cdrecord reads the image from the pipe as it writes it, so it cannot tell how much is left,
	/// and mkisofs, held back by the pipe, is only as far as the write.
	/// </summary>
	internal class CdRecordProgress
	{
		public delegate void ProgressUpdateDelegate(int percent);

		/// <summary>
		/// Raised on the reading thread each time the percentage changes.
		/// </summary>
		public event ProgressUpdateDelegate ProgressUpdate;

		// e.g. " 25.40% done, estimate finish Sun Dec 13 16:19:08 2026"
		private static Regex imageProgress = new Regex(@"(\d+)\.\d+% done");

		private StringBuilder errors = new StringBuilder();

		private bool reading = false;

		private int lastPercent = -1;

		/// <summary>
		/// Reads the stream to its end on the calling thread. cdrecord ends its progress lines with
		/// a carriage return only, which ReadLine also takes as a line end.
		/// </summary>
		public void HookIntoStream(StreamReader sr)
		{
			lock(this)
			{
				this.reading = true;
			}

			try
			{
				string line;
				while((line = sr.ReadLine()) != null)
				{
					lock(this)
					{
						this.errors.Append(line).Append('\n');
					}

					Match m = imageProgress.Match(line);
					if(m.Success)
					{
						int percent = int.Parse(m.Groups[1].Value);
						if(percent != this.lastPercent && this.ProgressUpdate != null)
							this.ProgressUpdate(percent);
						this.lastPercent = percent;
					}
				}
			}
			finally
			{
				lock(this)
				{
					this.reading = false;
					Monitor.PulseAll(this);
				}
			}
		}

		/// <summary>
		/// All of the text read. While a stream is still being read this waits for its end: the
		/// process's Exited event can come before the last lines have been read.
		/// </summary>
		public string Errors
		{
			get
			{
				lock(this)
				{
					while(this.reading)
						Monitor.Wait(this);
					return this.errors.ToString();
				}
			}
		}
	}
}
