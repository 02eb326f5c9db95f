/*
 * Starts the Commander program on a saved case and checks, from an idle handler on the UI thread,
 * what its tree and grid show. A second test checks that the free space monitor reports a drive
 * below its threshold only once. The class is in the "Model" collection, so xUnit does not run
 * these tests in parallel with the other tests that share the static model.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using P2CModel.Utils;
using Xunit;

namespace Tests
{
	[Collection("Model")]
	public class CommanderTests : IDisposable
	{
		private string dir = Path.Combine(Path.GetTempPath(), "start" + Guid.NewGuid().ToString("N"));

		/// <summary>
		/// The folder is deleted with everything under it, but only if a test created it.
		/// </summary>
		public void Dispose()
		{
			if (Directory.Exists(dir))
			{
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void StartOpensTheCaseAndShowsItsTree()
		{
			string caseFolder = Path.Combine(dir, "case");
			NodesTests.Mount(caseFolder, NodesTests.MakeEvidence(dir));
			P2CModel.Model.Model.MainModel.ActiveCase.Save();
			string[] shown = null;
			EventHandler idle = null;
			// The handler removes itself first, so it runs on the first idle only. Main blocks
			// until form.Close ends the message loop, so shown is set before the assert reads it.
			idle = delegate
			{
				Application.Idle -= idle;
				Form form = Application.OpenForms[0];
				TreeView tree = ChatEvidenceTests.F<TreeView>(form, "tree");
				TreeNode evidence = tree.Nodes[0].Nodes[0];
				evidence.Expand();
				evidence.Nodes[0].Expand();
				tree.SelectedNode = evidence.Nodes[0];
				ListView grid = ChatEvidenceTests.F<ListView>(form, "grid");
				// A column sort of one node's grid leaves the next node's grid in its own order.
				typeof(ListView).GetMethod("OnColumnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(grid, new object[] { new ColumnClickEventArgs(0) });
				tree.SelectedNode = evidence;
				// After the sort on the child node's grid, selecting the evidence node must show
				// its own one item with no item sorter left set.
				shown = new string[] { tree.Nodes[0].Text, evidence.Text, evidence.Nodes[0].Nodes.Count.ToString(), grid.Items.Count.ToString(),
					(grid.ListViewItemSorter == null).ToString() };
				form.Close();
			};
			Application.Idle += idle;
			Commander.Program.Main(new string[] { caseFolder });
			Assert.Equal(new string[] { "case", "evidence", "4", "1", "True" }, shown);
		}

		/// <summary>
		/// A drive below the threshold is reported once, not at every poll, though a missing drive
		/// before it fails at every poll.
		/// </summary>
		[Fact]
		public void LowDiskSpaceIsReportedOnceADrop()
		{
			// The threshold is 1L << 40 bytes. The 500 ms sleep lets many polls pass, so the count
			// of 1 shows that repeated polls of the same drive do not raise the event again.
			FreeSpaceMonitor monitor = new FreeSpaceMonitor(1L << 40, 20);
			int reported = 0;
			// Interlocked keeps the count correct if the event is raised on the monitor's thread
			// instead of the test thread.
			monitor.LowDiskSpace += delegate(char letter) { Interlocked.Increment(ref reported); };
			monitor.AddMonitoringDrive('Q');
			monitor.AddMonitoringDrive(Path.GetPathRoot(dir)[0]);
			Thread.Sleep(500);
			monitor.RemoveMonitoringDrive('Q');
			monitor.RemoveMonitoringDrive(Path.GetPathRoot(dir)[0]);
			Assert.Equal(1, reported);
		}
	}
}
