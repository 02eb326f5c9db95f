/*
 * Hosts a SearchResultsControl in a shown form, points it at searches for "keyword" over a mounted
 * evidence folder, and drives it as a user would. Toolbar clicks, menu items, tree rows and dialog
 * fields are reached by their private field names. The constructor writes the evidence, mounts it
 * with the NodesTests helpers and subscribes handlers to the static ExplorerManager events, which
 * log each view, chat, open and export into events. Dispose undoes this in reverse. Waits go
 * through Pump, and modal dialogs are answered by a timer in Answer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using cmn.Interfaces.CaseDB.Bookmark;
using CommanderControlLib.Controls.Search;
using CommanderControlLib.Forms;
using Common;
using GlacialComponents.Controls.GlacialTreeList;
using P2CModel.Nodes;
using P2CModel.Nodes.Storage.Chat.Trillian;
using P2CModel.NodesLogic;
using P2CModel.Tasks;
using P2CModel.Tasks.Storage;
using Xunit;
using Model = P2CModel.Model.Model;

namespace Tests
{
	/// <summary>
	/// The search results control hosted in a form over real searches, driven as a user drives it.
	/// </summary>
	[Collection("Model")]
	public class SearchResultsControlTests : IDisposable
	{
		private string dir = Path.Combine(Path.GetTempPath(), "srch" + Guid.NewGuid().ToString("N"));
		private INode root;
		private Form form = new Form();
		private SearchResultsControl control = new SearchResultsControl();
		private List<string> events = new List<string>();
		/// <summary>
		/// These are kept in fields so that Dispose can remove exactly these delegates from the
		/// static ExplorerManager events.
		/// </summary>
		private NodeNavigationFinishedDelegate navigated;
		private SelectChatMessageDelegate chat;
		private TextDelegate opened;
		private ExportSearchResultsDelegate exported;

		/// <summary>
		/// Eight results: chat/m1 (one hit in its message text) and docs/f0 to f6 (two hits each).
		/// </summary>
		public SearchResultsControlTests()
		{
			string ev = Path.Combine(dir, "ev");
			Directory.CreateDirectory(Path.Combine(ev, "docs"));
			for (int i = 0; i < 7; i++)
			{
				// Each file holds two case-differing hits. For example, "keyword, Keyword 0" has
				// one at position 0 and one at 9, each of length 7. Seven files plus the chat
				// message give 15 hits in 8 results.
				File.WriteAllText(Path.Combine(ev, "docs", "f" + i + ".txt"), "keyword, Keyword " + i);
			}
			NodesTests.Put(Path.Combine(ev, "chat"), true, "type=chat/trillian/database");
			NodesTests.Put(Path.Combine(ev, "chat", "m1"), false, "type=chat/trillian/message", "message text:string=a keyword");
			root = NodesTests.Mount(Path.Combine(dir, "case"), ev).Nodes[0];
			navigated = delegate(object s, INode node, Dictionary<string, string> p) { events.Add("view " + node.URL + " " + p["stream"]); };
			chat = delegate(IChatMessageNode node, Dictionary<string, string> p) { events.Add("chat " + ((INode)node).URL); };
			opened = delegate(string url) { events.Add("open " + url); };
			exported = delegate(List<SearchResultData> results) { events.Add("export " + string.Join(",", results.ConvertAll(r => r.Name).ToArray())); };
			ExplorerManager.NodeNavigationFinished += navigated;
			ExplorerManager.SelectChatMessage += chat;
			ExplorerManager.OpenURL += opened;
			ExplorerManager.ExportSearchResults += exported;
			control.Dock = DockStyle.Fill;
			form.Controls.Add(control);
			form.Show();
		}

		public void Dispose()
		{
			// Detaches the control from its search before the handlers and the form go away.
			control.SetSearchProcessor(null);
			ExplorerManager.NodeNavigationFinished -= navigated;
			ExplorerManager.SelectChatMessage -= chat;
			ExplorerManager.OpenURL -= opened;
			ExplorerManager.ExportSearchResults -= exported;
			form.Close();
			form.Dispose();
			Model.MainModel.OpenCase(Path.Combine(dir, "case")).Dispose();
			Directory.Delete(dir, true);
		}

		#region Helpers

		/// <summary>
		/// Forwards to ChatEvidenceTests.F. Every call here passes the name of a designer field of
		/// the control or of a dialog.
		/// </summary>
		static T F<T>(object o, string name)
		{
			return ChatEvidenceTests.F<T>(o, name);
		}

		static void Pump(Func<bool> done)
		{
			ChatEvidenceTests.Pump(done);
			// Asserts the condition again after the wait, so a wait that gave up fails here
			// instead of at a later, less clear assertion.
			Assert.True(done());
		}

		GlacialTreeList Tree
		{
			get { return F<GlacialTreeList>(control, "treeViewResults"); }
		}

		string Status
		{
			get { return F<ToolStripLabel>(control, "toolStripLabelProgress").Text; }
		}

		string Rows()
		{
			List<string> rows = new List<string>();
			foreach (GTLTreeNode node in Tree.Nodes)
			{
				// Keeps only the text after the last '/', so a row for ".../docs/f0.txt" reads
				// "f0.txt".
				rows.Add(node.Text.Substring(node.Text.LastIndexOf('/') + 1));
			}
			return string.Join(" ", rows.ToArray());
		}

		bool Enabled(string button)
		{
			return F<ToolStripButton>(control, button).Enabled;
		}

		/// <summary>
		/// Clicks a tool strip button and waits for the page to be read.
		/// </summary>
		void Click(string button)
		{
			ToolStrip strip = F<ToolStrip>(control, "toolStripButtons");
			// Raises the strip's ItemClicked for the button through the protected OnItemClicked,
			// so a handler on the strip sees the click.
			typeof(ToolStrip).GetMethod("OnItemClicked", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(strip, new object[] { new ToolStripItemClickedEventArgs(F<ToolStripButton>(control, button)) });
			// The page is ready once the status no longer ends with "reading results...".
			Pump(delegate { return !Status.EndsWith("reading results..."); });
		}

		void Reload(int pageSize)
		{
			// The page size is taken from the numeric box, so it is set there before Reload is
			// clicked.
			F<CommanderControlLib.Controls.ToolStripNumericUpDown>(control, "toolStripNumericUpDown").NumericUpDownControl.Value = pageSize;
			Click("toolStripButtonReload");
		}

		/// <summary>
		/// Runs a search for "keyword" in the nodes to its end and shows its results.
		/// </summary>
		SearchTask Show(int pageSize, INode node)
		{
			// The search runs to its end before the control is attached. This differs from the
			// live test, which attaches the control first.
			SearchTask task = new SearchStarter("keyword", new INode[] { node }).Start();
			Pump(delegate { return task.IsFinished; });
			control.SetSearchProcessor(task);
			Reload(pageSize);
			return task;
		}

		void Menu(string item)
		{
			F<ToolStripMenuItem>(control, item).PerformClick();
		}

		/// <summary>
		/// Runs act and hands each dialog it opens to answer after a tick; closes it after 30 s.
		/// </summary>
		static void Answer(Action act, Action<Form> answer)
		{
			// The timer ticks on the UI thread while act sits in a modal dialog. A dialog is
			// answered only on a tick after the one on which it was first seen, and a ProgressForm
			// is never answered. After 30 s any open modal is closed, so the test cannot hang.
			List<Form> seen = new List<Form>();
			DateTime end = DateTime.Now.AddSeconds(30);
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 200;
			timer.Tick += delegate
			{
				foreach (Form f in new ArrayList(Application.OpenForms))
				{
					if (f.Modal && DateTime.Now > end)
					{
						f.Close();
					}
					else if (f.Modal && seen.Contains(f) && !(f is ProgressForm))
					{
						answer(f);
					}
					seen.Add(f);
				}
			};
			timer.Start();
			act();
			timer.Stop();
		}

		static void ChooseFolder(Form f, BookmarkFolderNode folder)
		{
			TreeView tree = F<TreeView>(f, "treeViewFolders");
			// The first folder under the dialog's root has to be the folder the test just created,
			// which the Same assertion checks.
			tree.SelectedNode = tree.Nodes[0].Nodes[0];
			Assert.Same(folder, ((AddBookmarkForm)f).SelectedNode);
			F<Button>(f, "buttonOK").PerformClick();
		}

		#endregion

		[Fact]
		public void PagesThroughAllResultsAndExpandsAResult()
		{
			Show(3, root);
			// With three per page, the 8 results fill pages of 3, 3 and 2. The chat message comes
			// first, and Next is disabled on the last page.
			Assert.Equal("m1 f0.txt f1.txt", Rows());
			Assert.Equal("Page 1: results 1 to 3", Status);
			Assert.Equal("Hits: 15 in 8 results", F<Label>(control, "labelResultsValue").Text);
			Click("toolStripButtonNext");
			Assert.Equal("f2.txt f3.txt f4.txt", Rows());
			Click("toolStripButtonNext");
			Assert.Equal("f5.txt f6.txt", Rows());
			Assert.Equal("Page 3: results 7 to 8", Status);
			Assert.False(Enabled("toolStripButtonNext"));
			Click("toolStripButtonPrev");
			Assert.Equal("f2.txt f3.txt f4.txt", Rows());
			Click("toolStripButtonFirst");
			Assert.Equal("m1 f0.txt f1.txt", Rows());
			Click("toolStripButtonLast");
			Assert.Equal("f5.txt f6.txt", Rows());

			// A page size of 5 splits the 8 results into pages of 5 and 3, so page 2 shows results
			// 6 to 8.
			Reload(5);
			Assert.Equal("m1 f0.txt f1.txt f2.txt f3.txt", Rows());
			Click("toolStripButtonNext");
			Assert.Equal("f4.txt f5.txt f6.txt", Rows());
			Assert.Equal("Page 2: results 6 to 8", Status);

			// The first row of page 2, f4.txt, has one stream with its two hits at 0 and 9.
			GTLTreeNode result = Tree.Nodes[0];
			result.Expand();
			GTLTreeNode stream = Assert.Single(result.Nodes);
			Assert.Equal("binary_file (2 hits)", stream.Text);
			stream.Expand();
			Assert.Equal("Position 0, length 7", stream.Nodes[0].Text);
			Assert.Equal("Position 9, length 7", stream.Nodes[1].Text);
		}

		[Fact]
		public void LivePagesHoldThePageSizeAndLastGoesToThePagesRead()
		{
			// The search is created but not started, so the control sees it before any result
			// exists. Its toolbar stays disabled and the count reads "0" until results arrive.
			SearchTask task = new SearchTask(new SearchStarter("keyword", new INode[] { root }));
			control.ItemsOnPage = 3;
			control.SetSearchProcessor(task);
			Assert.False(F<ToolStrip>(control, "toolStripButtons").Enabled);
			Assert.Equal("0", F<Label>(control, "labelResultsValue").Text);

			Model.MainModel.TaskPool.Add(task);
			Pump(delegate { return task.IsFinished && Status == "Page 1: results 1 to 3"; });
			Assert.Equal("m1 f0.txt f1.txt", Rows());
			Assert.True(Enabled("toolStripButtonNext"));
			// While results were still coming in, Last stays disabled. Once pages have been read,
			// Last goes to the last page read so far (page 2), not to the final page 3.
			Assert.False(Enabled("toolStripButtonLast"));
			Click("toolStripButtonNext");
			Click("toolStripButtonFirst");
			Assert.True(Enabled("toolStripButtonLast"));
			Click("toolStripButtonLast");
			Assert.Equal("f2.txt f3.txt f4.txt", Rows());
			// Reloading starts paging over, so Last is disabled again.
			Reload(3);
			Assert.False(Enabled("toolStripButtonLast"));
		}

		[Fact]
		public void ViewAndNavigateOpenTheResultsNodeAndCopyUrlCopiesIt()
		{
			Show(3, root);
			string url = root.URL + "/docs/f0.txt";
			Tree.Nodes[1].Expand();
			Tree.Nodes[1].Nodes[0].Expand();
			// A selection is viewed after a pause, and View views it again.
			Tree.Nodes[1].Nodes[0].Nodes[1].Selected = true;
			Pump(delegate { return events.Count > 0; });
			Menu("miViewFile");
			Pump(delegate { return events.Count > 1; });
			Assert.Equal(new string[] { "view " + url + " binary_file", "view " + url + " binary_file" }, events.ToArray());
			Menu("miCopyURL");
			// The second hit of f0's stream is selected, so the copied URL carries its start 9 and
			// length 7.
			Assert.Equal(url + "?start=9&len=7&stream=binary_file", Clipboard.GetText());
			Menu("miNavigate");
			Assert.Equal("open " + url, events[2]);

			// For a chat message, both selecting and View raise the chat event instead of a file
			// view.
			Show(3, NodesTests.Child(root, "chat"));
			Tree.Nodes[0].Selected = true;
			Pump(delegate { return events.Count > 3; });
			Menu("miViewFile");
			Pump(delegate { return events.Count > 4; });
			Assert.Equal("chat " + root.URL + "/chat/m1", events[3]);
			Assert.Equal(events[3], events[4]);
		}

		[Fact]
		public void BookmarksGoToTheChosenFolder()
		{
			SearchTask task = Show(3, root);
			BookmarkFolderNode folder = Model.MainModel.ActiveCase.BookmarksRootNode.AddFolder("found");
			Tree.Nodes[1].Selected = true;
			// The selected row is f0.txt, so one file bookmark is added.
			Answer(delegate { Menu("miAddBookmark"); }, delegate(Form f) { ChooseFolder(f, folder); });
			// TrySelect adds row 2 to the selection, so two rows are bookmarked together.
			typeof(GlacialTreeList).GetMethod("TrySelect", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Tree, new object[] { Tree.Nodes[2] });
			Answer(delegate { Menu("miBookmarkSelection"); }, delegate(Form f) { ChooseFolder(f, folder); });
			Answer(delegate { Menu("miBookmarkResults"); }, delegate(Form f) { ChooseFolder(f, folder); });

			List<string> bookmarks = new List<string>();
			foreach (BookmarkData b in folder.Bookmarks)
			{
				bookmarks.Add(b.Name + "|" + b.URL.Substring(b.URL.LastIndexOf('/') + 1) + "|" + b.Source + "|" + b.Type);
			}
			// Selected rows become "2 search results(...)" bookmarks, and the whole-result
			// bookmark records the search id, page and page size in its URL.
			Assert.Equal(new string[] { "f0.txt|f0.txt|Search results|BDTFile",
				"2 search results(f0.txt)|f0.txt|Search results|BDTUnknown",
				"2 search results(f1.txt)|f1.txt|Search results|BDTUnknown",
				"|*search&id=" + task.Id + "&page=0&items=3|Search results|BDTSearchResults" }, bookmarks.ToArray());
			Assert.Empty(Model.MainModel.ActiveCase.BookmarksRootNode.Bookmarks);
		}

		[Fact]
		public void ExportRaisesTheSelectedOrAllResults()
		{
			Show(3, root);
			Tree.Nodes[2].Expand();
			// The stream under the f1.txt row is selected, and exporting the selection sends the
			// result that owns it.
			Tree.Nodes[2].Nodes[0].Selected = true;
			Menu("miExportSelection");
			Menu("miExportAll");
			Pump(delegate { return events.Count > 1; });
			Assert.Equal(new string[] { "export f1.txt", "export m1,f0.txt,f1.txt,f2.txt,f3.txt,f4.txt,f5.txt,f6.txt" }, events.ToArray());
		}

		[Fact]
		public void SaveWritesTheResultsAsXmlAndReportAsHtml()
		{
			Show(3, root);
			string xml = Path.Combine(dir, "results.xml");
			Answer(delegate { Menu("miSaveToFile"); }, delegate(Form f)
			{
				// The editable combo box is taken to be the file name field of the save dialog.
				ChatEvidenceTests.Find<ComboBox>(f, delegate(ComboBox c) { return c.DropDownStyle == ComboBoxStyle.DropDown; }).Text = xml;
				ChatEvidenceTests.Find<Button>(f, delegate(Button b) { return b.Text == "Save"; }).PerformClick();
			});
			XmlDocument doc = new XmlDocument();
			doc.Load(xml);
			XmlNodeList results = doc.SelectNodes("/Results/SearchResultData/Url");
			Assert.Equal(8, results.Count);
			Assert.Equal(root.URL + "/chat/m1", results[0].InnerText);

			string html = Path.Combine(dir, "report.html");
			Answer(delegate { Menu("miGenerateReport"); }, delegate(Form f)
			{
				((SearchReportForm)f).DestinationPath = html;
				// The report form gets its destination set directly before OK is clicked.
				F<Button>(f, "buttonOK").PerformClick();
			});
			// Waits for the closing tag so that a partly written report is not read.
			Pump(delegate { return File.Exists(html) && File.ReadAllText(html).EndsWith("</html>\n"); });
			Assert.Contains("Results: 8<br>Hits: 15", File.ReadAllText(html));
		}
	}
}
