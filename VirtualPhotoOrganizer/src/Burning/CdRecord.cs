/*
 * Burns album photos to CD by driving the external mkisofs and cdrecord tools that sit beside the
 * application executable. Drive discovery runs cdrecord once to scan the bus, keeps CD-ROM
 * entries, then probes each one and keeps only those that write CD-R media; the SCSI ids and
 * display names stay index-aligned. A burn fills a fresh path list on a worker thread, then runs
 * cmd.exe to pipe mkisofs output straight into cdrecord. Progress parsed from standard error goes
 * to the progress interface, and the Exited callback resets state and reports the result.
 * Cancelling sets a shared flag and kills the matching mkisofs processes.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using VirtualPhotoOrganizer.Util;

namespace VirtualPhotoOrganizer.Burning
{
	/// <summary>
	/// Burns data to CDs
	/// </summary>
	[IsBurnInterface]
	internal class CdRecord : AlbumBurnFileHandler, IBurn
	{
		#region Constants
		/// <summary>
		/// The empty quote pair opens an outer quote that cmd /c strips, so the quoted tool paths
		/// inside survive; the final " -\"" closes it.
		/// </summary>
		private const string SHELLARGS = "/c \"\"";

		private const string MKISOFSARGS = "\" -J -joliet-long -R -U -D -graft-points -volid \"";

		/// <summary>
		/// The SCSI id is appended after -dev=, and a trailing "-" makes cdrecord read the image
		/// from standard input.
		/// </summary>
		private const string CDRECORDARGS = "\" -driveropts=burnfree -eject -gracetime=5 -dev=";

		private const string shell = @"C:\Windows\System32\cmd.exe";
		#endregion

		#region Class Data Members
		private string[] drives;
		
		private string cdrecordPath;

		private string mkisofsPath;

		/// <summary>
		/// Index-aligned with drives, so BurnInfo.Drive selects both the shown name and the id
		/// passed to cdrecord.
		/// </summary>
		private StringCollection scsiIDs = new StringCollection();

		private CdRecordPathList pathList;		
		
		private int percentCompleted;

		private Process cdrecord;

		private bool processStarted = false;

		private OperationAbort cancel = new OperationAbort();

		private bool working = false;

		private BurnInfo bInfo;

		private CdRecordProgress progress;

		private IProgressUpdate progUpdate;
		#endregion

		#region Constructors
		public CdRecord()
		{
			cdrecordPath = Application.StartupPath + @"\cdrecord.exe";
			mkisofsPath = Application.StartupPath + @"\mkisofs.exe";
		}
		#endregion

		#region Properties
		public bool IsAvailable
		{
			get
			{
				bool avail = false;

				if(File.Exists(this.cdrecordPath)) avail = true;
				else avail = false;
				
				if(avail && File.Exists(this.mkisofsPath)) avail = true;
				else avail = false;
				
				// GetDrives runs cdrecord to scan the bus the first time, so this check can take a
				// while.
				if(avail && this.GetDrives().Length == 0) avail = false;					
				
				return avail;
			}
		}
		#endregion

		#region Methods
		#region IBurn impl
		/// <summary>
		/// Retrieves a list of the CD burners 
		/// available on the system
		/// </summary>
		/// <returns>a string array of CD burners</returns>
		public string[] GetDrives()
		{
			if(this.drives == null) 
				this.SetupDriveList();
			
			return this.drives;
		}

		/// <summary>
		/// Begins the burn process asynchronously
		/// </summary>
		/// <param name="bi"></param>
		public void StartBurningProcess(BurnInfo bi)
		{
			lock(this)
			{
				// A second request while a burn is running is silently ignored.
				if(this.working) return;
			}
			this.working = true;
			this.pathList = new CdRecordPathList();			
			this.cancel.Value = false;
			this.bInfo = bi;
			
			this.progUpdate = bi.UpdateInterface;

			this.progUpdate.CancelProcess += new CancelProcessDelegate(progUpdate_CancelProcess);
			this.progUpdate.ShowProgressDialog();

			Thread th = new Thread(new ThreadStart(StartBurnProcess));
			th.Start();
		}

		#endregion

		private void SetupDriveList()
		{
			InitProcess();

			this.cdrecord.StartInfo.Arguments = "-scanbus";
			
			this.cdrecord.Start();
			string line;

			StringCollection driveNames = new StringCollection();
			Regex cdRom = new Regex("CD-ROM", RegexOptions.IgnoreCase);
			while((line = this.cdrecord.StandardOutput.ReadLine()) != null)
			{
				if(cdRom.IsMatch(line))
				{
					// The SCSI id is the text between the first and second tab; for "\t0,1,0\t 1)
					// 'ACME ..." that is "0,1,0". Lines without two tabs are dropped.
					int start = line.IndexOf('\t', 0);
					int end = -1;
					if(start>-1)
					{
						start +=1;
						end = line.IndexOf('\t', start);
					}
					if(end > -1)
					{
						this.scsiIDs.Add(line.Substring(start, end-start));
						driveNames.Add(line);
					}
				}
			}
			
			// Both collections are pruned together, and the index steps back after a removal so
			// the next entry is not skipped.
			for(int i=0; i < this.scsiIDs.Count; ++i)
			{
				if(!this.IsBurner(this.scsiIDs[i]))
				{
					this.scsiIDs.RemoveAt(i);
					driveNames.RemoveAt(i);
					--i;
				}
				else
				{
					string driveLine = driveNames[i];

					// Builds the name from the first word after the first quote plus the next
					// quoted field; "'ACME    ' 'CDRW 52X ' ..." gives "ACME CDRW 52X ".
					int start = driveLine.IndexOf(@"'", 0);
					int end = -1;
					if(start>-1)
					{
						start +=1;
						end = driveLine.IndexOf(@" ", start);
					}
					if(end > -1)
					{
						driveNames[i] = driveLine.Substring(start, end-start);
						
						start = driveLine.IndexOf(@"' '", end);
						end = -1;
						if(start>-1)
						{
							start += 2;
							// Together with the += 2 above, start moves three characters past the
							// "' '" separator.
							end = driveLine.IndexOf(@"' '", start+=1);
						}
						if(end > -1)
						{
							driveNames[i] += ' '+driveLine.Substring(start, end-start);
						}
					}					
				}
			}

			drives = new string[driveNames.Count];
			for(int i=0; i<drives.Length; ++i)
			{
				drives[i] = driveNames[i];
			}

		}

		/// <summary>
		/// Reuses the Process set up by InitProcess, restarting it with new arguments; waiting for
		/// exit lets the next id start it again.
		/// </summary>
		private bool IsBurner(string scsiID)
		{
			this.cdrecord.StartInfo.Arguments = "-prcap -dev=" + scsiID;
			string line;

			Regex writesCdR = new Regex("Does write CD-R media", RegexOptions.IgnoreCase);

			this.cdrecord.Start();
			
			bool isBurner = false;

			while( ( line = this.cdrecord.StandardOutput.ReadLine() )!= null)
			{
				if(writesCdR.IsMatch(line))
				{
					isBurner = true;
					break;
				}
			}

			while(!this.cdrecord.HasExited) Thread.Sleep(10);
			
			return isBurner;
		}

		private string GetDriveAddress(int index)
		{
			string drive = this.drives[index];
			int spaceIndex = drive.IndexOf(' ', 1);
			return drive.Substring(1, spaceIndex);
		}

		private void InitProcess()
		{
			this.cdrecord = new Process();
			this.cdrecord.StartInfo.UseShellExecute = false;
			this.cdrecord.StartInfo.RedirectStandardInput = true;
			this.cdrecord.StartInfo.RedirectStandardOutput = true;
			this.cdrecord.StartInfo.RedirectStandardError = true;
			
			this.cdrecord.StartInfo.CreateNoWindow = true;

			this.cdrecord.StartInfo.FileName = this.cdrecordPath;
		}

		
		
		private void StartBurnProcess()
		{
			const int MAX = 100;

			this.progUpdate.BeginInvokeMaxUpdate(MAX, VpoResourceManager.GetString("CreatingDirStruct"));
			this.CreateDirectoryStructure(this.bInfo);
			

			this.InitProcess();

			this.cdrecord.StartInfo.FileName = shell;

			// Quotes and percent signs are removed so the name cannot end the quoted argument or
			// trigger cmd variable expansion.
			string discName = (bInfo.DiscName ?? string.Empty).Replace("\"", string.Empty).Replace("%", string.Empty);
			
			this.cdrecord.StartInfo.Arguments = SHELLARGS+mkisofsPath+MKISOFSARGS+discName+"\" -path-list \"" 
				+ this.pathList.Path + "\" | \"" + cdrecordPath + CDRECORDARGS 
				+ scsiIDs[bInfo.Drive] + " -\"";
			
			// Without this, Exited would never fire, and the result would never be reported.
			this.cdrecord.EnableRaisingEvents = true;
									
			this.cdrecord.Exited += new EventHandler(cdrecord_Exited);
			
			this.progress = new CdRecordProgress();
			this.percentCompleted = 0;
			
			this.progress.ProgressUpdate += new CdRecordProgress.ProgressUpdateDelegate(progress_ProgressUpdate);


			
			this.progUpdate.BeginInvokeMaxUpdate(MAX, VpoResourceManager.GetString("WritingFiles"));

			bool aborted;
			// Checking cancel and starting under the same lock as progUpdate_CancelProcess means a
			// cancel either prevents the start or sees processStarted set.
			lock(this)
			{
				aborted = this.cancel.Value;
				if(!aborted)
				{
					this.cdrecord.Start();
					this.processStarted = true;
				}
			}

			if(aborted)
			{
				// Calls the exit handler directly to reset state and show the abort message, since
				// no process will raise Exited.
				this.cdrecord_Exited(null, null);
				return;
			}

			// Both tools write progress and errors to the shared standard error of the shell,
			// which CdRecordProgress parses.
			this.progress.HookIntoStream(this.cdrecord.StandardError);
		}

		#region Call backs
		private void progress_ProgressUpdate(int percent)
		{
			this.percentCompleted = percent;
			this.progUpdate.BeginInvokeProgressUpdate(this.percentCompleted);
		}

		private void cdrecord_Exited(object sender, EventArgs e)
		{
			lock(this)
			{
				this.cdrecord = null;
				this.working = false;
				this.processStarted = false;
			}
			
			string error = this.progress.Errors;

			Regex extentsWritten = new Regex("extents written", RegexOptions.IgnoreCase);
			// Success is judged only by the "extents written" summary in the captured error
			// output; otherwise the output is shown as the failure reason, unless the user
			// cancelled.
			if(!extentsWritten.IsMatch(error))
			{
				if(this.cancel.Value)
					MessageBox.Show(VpoResourceManager.GetString("UserAbort"));
				else
					MessageBox.Show(error, VpoResourceManager.GetString("BurnFailed"), MessageBoxButtons.OK, MessageBoxIcon.Stop);
			}
			else
			{
				MessageBox.Show(VpoResourceManager.GetString("Success"));
			}
			
			this.progUpdate.BeginInvokeProcessFinished();
		}

		private void progUpdate_CancelProcess()
		{
			this.cancel.Value = true;
			lock(this)
			{
				if(this.processStarted && this.cdrecord != null)
				{
					this.progUpdate.BeginInvokeMaxUpdate(100, VpoResourceManager.GetString("Aborting"));

					Process[] mkisofs = Process.GetProcessesByName("mkisofs");

					foreach(Process proc in mkisofs)
					{                        
						// Only mkisofs processes started at or after the shell are killed, so
						// older mkisofs instances are left running.
						if(proc.StartTime>= this.cdrecord.StartTime)
							proc.Kill();
					}
				}
			}			
			
		}
		#endregion

		#endregion

		#region AlbumBurnfileHandler methods
		protected override void AddFilesToCompilation(VpoDirectory dir)
		{
			// Once cancelled, the recursion stops adding files.
			if(!this.cancel.Value)
			{
				foreach(VpoFile f in dir.Files)
				{
					this.pathList.AddFile(f);
				}
				foreach(VpoDirectory d in dir.SubDirectories)
				{
					this.AddFilesToCompilation(d);
				}
			}
		}
		#endregion

		#region Object Overrides
		public override string ToString()
		{
			return VpoResourceManager.GetString("Cdrecord");
		}
		#endregion
	}
}
