using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace VirtualPhotoOrganizer.Burning
{
	/// <summary>
	/// Reads the error output of a mkisofs | cdrecord run: turns cdrecord's progress lines into
	/// percentages and keeps all of the text, which is where both programs report their results.
	/// </summary>
	internal class CdRecordProgress
	{
		public delegate void ProgressUpdateDelegate(int percent);

		/// <summary>
		/// Raised on the reading thread each time the written percentage changes.
		/// </summary>
		public event ProgressUpdateDelegate ProgressUpdate;

		// e.g. "Track 01:   12 of   25 MB written (fifo 100%) [buf  99%]   4.0x."
		private static Regex trackProgress = new Regex(@"Track\s+\d+:\s*(\d+)\s+of\s+(\d+)\s+MB written");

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

					Match m = trackProgress.Match(line);
					if(m.Success)
					{
						int total = int.Parse(m.Groups[2].Value);
						if(total > 0)
						{
							int percent = int.Parse(m.Groups[1].Value) * 100 / total;
							if(percent != this.lastPercent && this.ProgressUpdate != null)
								this.ProgressUpdate(percent);
							this.lastPercent = percent;
						}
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
