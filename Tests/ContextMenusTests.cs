/*
 * Mounts a small evidence folder into a case, puts its nodes into a ListView grid on a shown form,
 * and opens and clicks the node context menus the way a user would. Handlers attached to
 * ExplorerManager's static events record into log what the menus ask of the application, and most
 * tests compare log at their end. Click runs a WinForms timer that answers or closes any dialog
 * the clicked item opens, so modal dialogs do not block the test. Until waits for work that
 * finishes on other threads. Dispose detaches the handlers, moves the model to another case and
 * deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CommanderControlLib.GridControls;
using CommanderControlLib.NodeControls.ContextMenus;
using CommanderControlLib.NodeControls.ContextMenus.Storage.NEMX;
using Common;
using P2CModel.Model;
using P2CModel.NativeWrappers;
using P2CModel.Nodes.Hashes;
using P2CModel.Nodes.Types;
using P2CModel.NodesLogic;
using P2CModel.Tasks;
using P2CModel.Tasks.Storage;
using UtilsLib.Generic;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The node menus over a mounted evidence, shown for grid rows or tree nodes and clicked.
	/// </summary>
	[Collection("Model")]
	public class ContextMenusTests : IDisposable
	{
		/// <summary>
		/// Both strings end in a space so that they join straight onto the description in the
		/// expected hash strings. A is the MD5 the indexing records for a.txt, and B is the one
		/// expected for b.txt.
		/// </summary>
		const string A = "2C1743A391305FBF367DF8E4F069F9F9 ", B = "987BCAB01B929EB2C07877B224215C92 ";
		const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
		private string dir = Path.Combine(Path.GetTempPath(), "menus" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// The grid has to sit on a shown form, so that its rows can own menus and dialogs have a
		/// form to open over.
		/// </summary>
		private Form form = new Form();
		private ListView grid = new ListView();
		private List<string> log = new List<string>();
		/// <summary>
		/// Read by the CanOpenSearch handler, so a test can turn search off while the menu is open.
		/// </summary>
		private bool searchable = true;

		public ContextMenusTests()
		{
			grid.View = View.Details;
			form.Controls.Add(grid);
			form.Show();
			ExplorerManager.ProcessException += ex => log.Add("error " + ex.Message);
			// Search is offered only while searchable is true, and never for b.txt.
			ExplorerManager.CanOpenSearch += (n, r) => r.Value = searchable && n.Name != "b.txt";
			ExplorerManager.OpenSearch += n => log.Add("search " + Names(n));
			// The acquire and export path passes a null node for a selection, which Names turns
			// into an empty part. For example, "export |a.txt,b.txt".
			ExplorerManager.ExportData += (n, c) => log.Add("export " + Names(new INode[] { n }) + "|" + Names(c));
			ExplorerManager.Print += (s, e) => log.Add("print");
			ExplorerManager.CreateListing += (s, e) => log.Add("listing " + s.GetType().Name);
			// The case counts as saved only while nothing has been logged yet. Once a test has
			// logged something, a save request is refused.
			ExplorerManager.SaveCaseAs += r => r.Value = log.Count == 0;
			// As the start handles them: index the nodes with the wizard's options, clear them.
			ExplorerManager.StartIndexing += (n, o) => { o.Nodes.AddRange(n); new IndexingTask(o).Run(); };
			ExplorerManager.ClearIndexing += IndexingTask.ClearIndexing;
			ExplorerManager.ShowSortedFiles += n => log.Add("sorted " + n.Name);
		}

		public void Dispose()
		{
			// The events are static, so handlers from one test would stay attached for the next.
			// The code relies on each event being stored in a non-public static field, and nulls
			// every one of them.
			foreach (FieldInfo handlers in typeof(ExplorerManager).GetFields(BindingFlags.NonPublic | BindingFlags.Static))
				handlers.SetValue(null, null);
			form.Dispose();
			// Opening a case in "other" moves the model off the tested case before its folder is
			// deleted. The case just opened is disposed at once.
			Model.MainModel.OpenCase(Path.Combine(dir, "other")).Dispose();
			Directory.Delete(dir, true);
		}

		#region Helpers

		/// <summary>
		/// Joins the names of the non-null nodes with commas, and gives "" for a null collection.
		/// The collection is locked while it is enumerated, because the waits below read node lists
		/// that a reread on another thread can change.
		/// </summary>
		private static string Names(IEnumerable<INode> nodes)
		{
			lock (nodes ?? new INode[0])
				return nodes == null ? "" : string.Join(",", nodes.Where(n => n != null).Select(n => n.Name).ToArray());
		}

		/// <summary>
		/// Polls every 10 ms for up to 500 tries, about 5 seconds. It returns the final check, so a
		/// caller can assert the result directly.
		/// </summary>
		private static bool Until(Func<bool> done)
		{
			for (int i = 0; i < 500 && !done(); i++)
				Thread.Sleep(10);
			return done();
		}

		/// <summary>
		/// Reads an instance field of any visibility through reflection. A private field is found
		/// only if it is declared on the runtime type itself.
		/// </summary>
		private static T F<T>(object o, string name)
		{
			return (T)o.GetType().GetField(name, Any).GetValue(o);
		}

		/// <summary>
		/// The node of path in the evidence folder ev (docs: a.txt, b.txt, d.txt the same as a.txt,
		/// sub/c.txt), mounted with the plugin, read.
		/// </summary>
		private INode Mount(string ev, string path, string plugin)
		{
			// The docs files are always written under "ev". The ev argument only picks which
			// folder under dir is mounted, so the mail test can mount its own layout instead.
			Directory.CreateDirectory(Path.Combine(dir, "ev/docs/sub"));
			File.WriteAllText(Path.Combine(dir, "ev/docs/a.txt"), "alpha");
			File.WriteAllText(Path.Combine(dir, "ev/docs/b.txt"), "beta");
			File.WriteAllText(Path.Combine(dir, "ev/docs/d.txt"), "alpha");
			File.WriteAllText(Path.Combine(dir, "ev/docs/sub/c.txt"), "gamma");
			// CreateMountPoint fills this reference with the mount point it creates. The path is
			// then resolved from the mount point's first child.
			ObjectRef<P2CModel.Nodes.Storage.Case.MountPointNode> mountPoint = new ObjectRef<P2CModel.Nodes.Storage.Case.MountPointNode>(null);
			Model.MainModel.OpenCase(Path.Combine(dir, "case")).CaseNode.CreateMountPoint(Path.Combine(dir, ev), null,
				P2CModel.Nodes.Storage.MountSourceType.Folder, Connection.Local.IpAddress, Connection.Local.Port, plugin, mountPoint);
			INode node = NodesTests.Child(mountPoint.Value.Nodes[0], path);
			node.Read();
			return node;
		}

		/// <summary>
		/// Grid rows (Name, Size, Note) of the nodes, those named selected; the first selected.
		/// </summary>
		private BaseGridItem Grid(IEnumerable<INode> nodes, params string[] selected)
		{
			// ListView.Clear removes the columns as well as the items, so the three columns are
			// added again on each call. Each row gets Size "1" and a Note with embedded quotes,
			// which the CSV test uses to check that quotes are doubled.
			grid.Clear();
			Array.ForEach(new string[] { "Name", "Size", "Note" }, c => grid.Columns.Add(c));
			foreach (INode n in nodes)
			{
				BaseGridItem row = new BaseGridItem(n);
				row.SubItems.AddRange(new string[] { "1", "say \"hi\"" });
				grid.Items.Add(row).Selected = selected.Contains(n.Name);
			}
			// At least one of the given names must match a node, or no row is selected and
			// indexing SelectedItems fails.
			return (BaseGridItem)grid.SelectedItems[0];
		}

		private static string Items(CsvExportableContextMenu menu, object owner)
		{
			// Showing and then closing the menu runs its opening logic for this owner, so items
			// and their enabled states reflect the owner. Items are joined with "|", so an item
			// that is neither first nor last appears as "|text|".
			menu.Owner = owner;
			menu.ContextMenu.Show(Point.Empty);
			menu.ContextMenu.Close();
			return string.Join("|", menu.ContextMenu.Items.Cast<ToolStripItem>().Select(i => i.Text).ToArray());
		}

		/// <summary>
		/// Clicks the item; the first dialog shown is answered once laid out (no answer: logged
		/// and closed), and past a deadline all are closed, so nothing hangs.
		/// </summary>
		private void Click(CsvExportableContextMenu menu, object owner, string text, Action<Form> answer = null)
		{
			Items(menu, owner);
			ToolStripItem item = menu.ContextMenu.Items.Cast<ToolStripItem>().First(i => i.Text == text);
			List<Form> seen = new List<Form>();
			DateTime end = DateTime.Now.AddSeconds(20);
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 150;
			// Each tick collects every form except the test form. A dialog gets its answer on the
			// first tick that finds it already seen, which is at least one tick after it appeared,
			// so it has been laid out. The null entry in seen marks that an answer has been given,
			// so only the first dialog is answered.
			timer.Tick += delegate
			{
				foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f != form).ToList())
				{
					// Past the 20-second deadline every other open form is closed, so a dialog
					// that got no answer or an answer that did nothing cannot hang the test.
					if (DateTime.Now > end)
						f.Close();
					else if (seen.Contains(f) && !seen.Contains(null))
					{
						seen.Add(null);
						Action<Form> act = answer ?? (d => { log.Add("closed " + d.Text); d.Close(); });
						// BeginInvoke queues the answer to run on the dialog's own message loop
						// after the tick returns, instead of running it inside the tick handler.
						f.BeginInvoke(new MethodInvoker(() => act(f)));
					}
					seen.Add(f);
				}
			};
			timer.Start();
			// PerformClick returns only when a modal dialog it opened has closed. The timer still
			// ticks while that dialog is open, because the modal loop keeps processing messages.
			item.PerformClick();
			timer.Stop();
		}

		private static Control Find(Control c, Func<Control, bool> match)
		{
			// Searches depth first, testing the control itself before its children, and returns
			// the first match or null.
			return match(c) ? c : c.Controls.Cast<Control>().Select(child => Find(child, match)).FirstOrDefault(f => f != null);
		}

		private static void Press(Form f, string text)
		{
			((Button)Find(f, c => c is Button && c.Text == text)).PerformClick();
		}

		/// <summary>
		/// Fills the hash dialog's group with "bad" and its description with "mine", then confirms
		/// with OK.
		/// </summary>
		private static void MD5Form(Form f)
		{
			F<TextBox>(f, "textBoxGroup").Text = "bad";
			F<TextBox>(f, "textBoxDescription").Text = "mine";
			Press(f, "OK");
		}

		#endregion

		[Fact]
		public void StorageMenuSearchesAcquiresBookmarksAndChecksTheSelection()
		{
			INode docs = Mount("ev", "docs", null), b = NodesTests.Child(docs, "b.txt");
			// The returned row is a.txt, the first selected row, and b.txt is selected with it.
			BaseGridItem row = Grid(docs.Nodes, "a.txt", "b.txt");
			// With a.txt already checked, "Add to report" still checks b.txt, so the item acts on
			// the whole selection. Because the row's node is now checked, the next menu no longer
			// offers the item.
			row.Node.IsChecked = true;
			Click(new StorageContextMenu(row.Node), row, "Add to report");
			Assert.True(b.IsChecked);
			Assert.DoesNotContain("Add to report", Items(new StorageContextMenu(row.Node), row));
			Click(new StorageContextMenu(row.Node), row, "Remove from report");
			Assert.False(row.Node.IsChecked || b.IsChecked);
			StorageContextMenu menu = new StorageContextMenu(row.Node);
			Click(menu, row, "Add to search");
			Click(menu, row, "Acquire");
			Click(menu, row, "Bookmark selection");
			Assert.Equal(new string[] { "a.txt " + docs.URL + "/a.txt", "b.txt " + docs.URL + "/b.txt" },
				Model.MainModel.ActiveCase.BookmarksRootNode.Bookmarks.Select(m => m.Name + " " + m.URL));

			// One row gets CSV export, a tree node not; search is offered when the node can be searched.
			Assert.Contains("|Export to CSV...|", Items(new StorageContextMenu(row.Node), Grid(docs.Nodes, "a.txt")));
			Assert.DoesNotContain("CSV", Items(menu = new StorageContextMenu(row.Node), null));
			Click(menu, null, "Add to search");
			searchable = false;
			Items(menu, null);
			// Once CanOpenSearch answers false, the search item stays in the menu but is disabled,
			// and clicking it logs nothing.
			Assert.False(F<ToolStripMenuItem>(menu, "menuItemAddToSearch").Enabled);
			Assert.Equal(new string[] { "search a.txt", "export |a.txt,b.txt", "search a.txt" }, log);
		}

		[Fact]
		public void ForceComputingTogglesTheCounterTask()
		{
			// The count waits at the pipe, so it runs when the menu opens, until it is stopped and
			// the pipe opened for both (which never blocks).
			string pipe = Path.Combine(dir, "ev/disk/pipe");
			// Opening a FIFO for reading blocks until a writer opens it, so the counting task
			// stays busy and is still running when Stop is clicked.
			NodesTests.Put(Path.Combine(dir, "ev/disk"), true, "type=NTFS");
			Process.Start("mkfifo", pipe).WaitForExit();
			FileCounterNode node = (FileCounterNode)Mount("ev", "disk", null);
			StorageContextMenu menu = new StorageContextMenu(node);
			Click(menu, null, "Start computing counters");
			// The task is reached through the node's private counterManager field, so the writer
			// thread can watch its non-public Stopping property.
			BaseTask task = F<BaseTask>(typeof(FileCounterNode).GetField("counterManager", Any).GetValue(node), "task");
			Thread writer = new Thread(() =>
			{
				// The writer releases the pipe only after Stop has been requested, so the task
				// ends because it was stopped and not because the count finished.
				Until(() => (bool)typeof(BaseTask).GetProperty("Stopping", Any).GetValue(task, null));
				new FileStream(pipe, FileMode.Open, FileAccess.ReadWrite).Dispose();
			});
			writer.Start();
			Click(menu, null, "Stop computing counters");
			Assert.False(node.ForceComputingRunning || node.ForceComputingCompleted);
			writer.Join();

			// With the pipe removed and a.txt as the only file in disk, the second run completes
			// and records Files=1. The menu then offers Start again.
			File.Delete(pipe);
			File.WriteAllText(Path.Combine(dir, "ev/disk/a.txt"), "alpha");
			Click(menu, null, "Start computing counters");
			Assert.True(Until(() => node.ForceComputingCompleted));
			Assert.Contains("|Start computing counters|", Items(menu, null));
			Assert.Equal("Files=1", node.PropertyBag.Properties[0].Name + "=" + node.PropertyBag.Properties[0].Value);
			Assert.Empty(log);
		}

		[Fact]
		public void IndexingItemsSortShowAndClearTheFilesAndAddTheirMd5s()
		{
			INode docs = Mount("ev", "docs", null);
			StorageNode a = (StorageNode)NodesTests.Child(docs, "a.txt");
			// Unchecking deep enumeration indexes only the files directly in docs: a.txt gets its
			// MD5, and sub/c.txt gets no result.
			Click(new StorageContextMenu(docs), null, "Sort files...", f =>
			{
				F<CheckBox>(f, "checkBoxDeepEnumerate").Checked = false;
				Press(f, "OK");
			});
			Assert.Equal(A.Trim(), a.IndexResult.MD5);
			Assert.Null(((StorageNode)NodesTests.Child(docs, "sub/c.txt")).IndexResult);

			Model.MainModel.ActiveCase.Info.InvestigatorName = "ann";
			DatabaseRootNode list = Model.MainModel.ActiveCase.HashesRootNode.CreateList("known");
			Click(new StorageContextMenu(docs), null, "Add MD5 to hash list...", MD5Form);
			Click(new StorageContextMenu(a), null, "Add MD5 to hash list...", MD5Form);
			Assert.Equal(new string[] { "bad " + A + "mine", "bad " + B + "b.txt from folder docs was added by ann" },
				list.Hashes.Select(h => h.Group + " " + h.MD5 + " " + h.Description));
			// Typing a name that matches no list into the list box creates a list "new" next to
			// "known". The new list holds only a.txt's entry.
			Click(new StorageContextMenu(a), null, "Add MD5 to hash list...", f => { F<ComboBox>(f, "comboBoxList").Text = "new"; MD5Form(f); });
			Assert.Equal(new string[] { "new bad " + A + "mine" }, Model.MainModel.ActiveCase.HashesRootNode.Nodes.Cast<DatabaseRootNode>().Skip(1)
				.SelectMany(l => l.Hashes.Select(h => l.Name + " " + h.Group + " " + h.MD5 + " " + h.Description)));

			Click(new StorageContextMenu(docs), null, "Show sorted files");
			Click(new StorageContextMenu(docs), null, "Clear file sorting");
			Assert.Null(a.IndexResult);
			// Not saved: no wizard, no indexing.
			Click(new StorageContextMenu(docs), null, "Sort files...");
			// Only the sorted-files request is logged. There is no "closed" entry, because the
			// SaveCaseAs handler refused once log was non-empty, so the last click opened no
			// dialog.
			Assert.Equal(new string[] { "sorted docs" }, log);
		}

		[Fact]
		public void MailMenusExportPrintListAndSkipTheSelection()
		{
			Directory.CreateDirectory(Path.Combine(dir, "mail/new"));
			Directory.CreateDirectory(Path.Combine(dir, "mail/tmp"));
			// cur is the container holding the messages m1, which has attachments, and m2, next to
			// the new and tmp folders. The mail folder is mounted with the maildir plugin.
			NodesTests.Put(Path.Combine(dir, "mail/cur"), true, "type=NEMX/Container");
			NodesTests.Put(Path.Combine(dir, "mail/cur/m1"), false, "type=NEMX/Message", "has_attachments:bool=true");
			NodesTests.Put(Path.Combine(dir, "mail/cur/m2"), false, "type=NEMX/Message");
			INode cur = Mount("mail", "cur", "maildir_plugin");
			StorageFolderNode db = (StorageFolderNode)cur.Parent;
			// Exporting from the database menu passes the database node, named mail, with no
			// selection, which gives "export mail|".
			Click(new NEMX_DatabaseContextMenu(db), null, "Export...");
			BaseGridItem row = Grid(cur.Nodes, "m1", "m2");
			NEMX_ContainerContextMenu menu = new NEMX_ContainerContextMenu(row.Node);
			Click(menu, row, "Print");
			Click(menu, row, "Create listing");
			Click(menu, row, "Export...");
			Assert.Equal(new string[] { "export mail|", "print", "listing NEMX_ContainerContextMenu", "export m1|m1,m2" }, log);
			try
			{
				row = Grid(db.Nodes, "cur");
				Click(new StorageContextMenu(row.Node), row, "Add to skip list", f => Press(f, "OK"));
				db.BeginReRead();
				// After cur is added to the skip list, a reread of the database lists only new and
				// tmp.
				Assert.True(Until(() => Names(db.Nodes) == "new,tmp"));
			}
			finally
			{
				// Sets the agent's skip list from a new SkipInfoBuilder even when the asserts
				// fail, so that the entry added here does not stay behind for later tests.
				Connection.Local.AgentInfoProcessor.SetSkipList(true, new SkipInfoBuilder().BuildSkipInfo());
			}
		}

		[Fact]
		public void AVirtualFolderIsMountedWhileTheWaitingFormShowsAndRemoved()
		{
			foreach (string folder in new string[] { "cur", "new", "tmp" })
				Directory.CreateDirectory(Path.Combine(dir, "ev/mbox", folder));
			StorageFolderNode mbox = (StorageFolderNode)Mount("ev", "mbox", null);
			// The empty answer leaves the waiting form alone instead of logging it and closing it.
			Click(new StorageContextMenu(mbox), null, "Mount as virtual folder", f => { });
			// The virtual folder appears as a child named mbox, a NEMX database node, next to cur,
			// new and tmp. Removing it leaves the three folders.
			Assert.True(Until(() => Names(mbox.Nodes) == "cur,mbox,new,tmp"));
			Assert.IsType<P2CModel.Nodes.Storage.NEMX.NEMX_DatabaseNode>(NodesTests.Child(mbox, "mbox"));
			Click(new StorageContextMenu(mbox), null, "Remove virtual folder");
			Assert.True(Until(() => Names(mbox.Nodes) == "cur,new,tmp"));
			Assert.Empty(log);
		}

		[Fact]
		public void ReportResultMenuAcquiresAddsMd5sAndExportsTheGridToCsv()
		{
			INode docs = Mount("ev", "docs", null);
			new IndexingTask(new IndexingOptions { Nodes = { docs } }).Run();
			List<INode> results = new List<INode>();
			foreach (List<IndexResult> type in Model.MainModel.ActiveCase.Provider.GetSortedFiles(docs.URL).Values)
				results.AddRange(type.Select(r => (INode)new IndexResultNode(null, r, Model.MainModel.ActiveCase.Provider)));
			BaseGridItem row = Grid(results, "a.txt", "b.txt", "d.txt");
			ReportResultContextMenu menu = new ReportResultContextMenu(row.Node);
			Assert.Equal("Acquire|Add MD5 to hash list...", Items(menu, row));
			// No hash list has been created yet at this point, and the MD5 item is disabled.
			Assert.False(F<ToolStripMenuItem>(menu, "menuItemAddMD5").Enabled);
			Click(menu, row, "Acquire");
			DatabaseRootNode list = Model.MainModel.ActiveCase.HashesRootNode.CreateList("known");
			Click(menu, row, "Add MD5 to hash list...", MD5Form);
			// Three rows were selected but the assert expects two entries. d.txt holds the same
			// text as a.txt.
			Assert.Equal(new string[] { A + "a.txt from folder docs", B + "b.txt from folder docs" }, list.Hashes.Select(h => h.MD5 + " " + h.Description));

			// The two leading columns are left out.
			string csv = Path.Combine(dir, "grid.csv");
			row = Grid(results, "a.txt");
			Click(new ReportResultContextMenu(row.Node), row, "Export to CSV...", f =>
			{
				// The save dialog's file name box is the combo box that allows typed text.
				Find(f, c => c is ComboBox && ((ComboBox)c).DropDownStyle == ComboBoxStyle.DropDown).Text = csv;
				Press(f, "Save");
			});
			// Only the Note column is written: a header line, then one line per row. Each value is
			// quoted, and its own quotes are doubled, so say "hi" becomes "say ""hi""".
			Assert.Equal(new string[] { "\"Note\"", "\"say \"\"hi\"\"\"", "\"say \"\"hi\"\"\"", "\"say \"\"hi\"\"\"" }, File.ReadAllLines(csv));
			// Acquire passed no node and the three selected result names.
			Assert.Equal(new string[] { "export |a.txt,b.txt,d.txt" }, log);
		}
	}
}
