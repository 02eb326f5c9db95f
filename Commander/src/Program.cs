using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using P2CModel.Utils;

namespace Commander
{
	/// <summary>
	/// The start: opens the case folder named on the command line (made if it does not exist),
	/// writes the trace (the mount log) to case.log in it as it comes, watches the free space of
	/// its drive and shows the main window.
	/// </summary>
	public static class Program
	{
		[STAThread]
		public static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			string caseFolder = args.Length > 0 ? args[0] :
				Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Security case");
			P2CModel.Model.Model.MainModel.OpenCase(caseFolder);
			TraceListener log = new TextWriterTraceListener(Path.Combine(P2CModel.Model.Model.MainModel.ActiveCase.Folder, "case.log"));
			Trace.Listeners.Add(log);
			Trace.AutoFlush = true;

			FreeSpaceMonitor monitor = new FreeSpaceMonitor();
			monitor.AddMonitoringDrive(Path.GetPathRoot(P2CModel.Model.Model.MainModel.ActiveCase.Folder)[0]);
			monitor.LowDiskSpace += delegate(char letter)
			{
				MessageBox.Show(string.Format(Common.ResourceManager.GetMessage("LowDiskSpace"), letter, monitor.MinFreeSpaceMb),
					"Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			};

			Application.Run(new MainForm());
			Trace.Listeners.Remove(log);
			log.Close();
		}
	}
}
