/*
 * Indexes a mounted docs folder through the model's task pool, reads the per-file results back
 * through the nodes and the case's provider, and builds an HTML report over a finished search. Run
 * adds a task to the pool and Wait then requires it to end as Completed. MountDocs builds and
 * reads the folder that every test uses. Sorted renders the provider's grouping of results by type
 * so that a whole grouping can be compared as one string. Dispose opens another case before
 * deleting the folder, so the tested case is no longer the active one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using P2CModel.Model;
using P2CModel.Nodes.Types;
using P2CModel.NodesLogic;
using P2CModel.Reports;
using P2CModel.Tasks;
using P2CModel.Tasks.Helpers;
using P2CModel.Tasks.Storage;
using Xunit;

namespace Tests
{
	[Collection("Model")]
	public class IndexingReportTests : IDisposable
	{
		private string dir = Path.Combine(Path.GetTempPath(), "indexing" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			Model.MainModel.OpenCase(Path.Combine(dir, "other")).Dispose();
			Directory.Delete(dir, true);
		}

		private static void Run(ITask task)
		{
			Model.MainModel.TaskPool.Add(task);
			Wait(task);
		}

		private static void Wait(ITask task)
		{
			// Polls up to 1000 times at 10 ms, about 10 seconds. The assert fails both when the
			// task has not finished and when it finished in any state other than Completed.
			for (int i = 0; i < 1000 && !TaskStates.IsFinished(task.TaskState); i++)
			{
				Thread.Sleep(10);
			}
			Assert.Equal(TaskState.Completed, task.TaskState);
		}

		/// <summary>
		/// docs holds a.txt, a Hello history h.xml, an x.xml and sub/noext; read down to docs.
		/// </summary>
		private INode MountDocs()
		{
			string docs = Path.Combine(dir, "ev", "docs");
			Directory.CreateDirectory(Path.Combine(docs, "sub"));
			File.WriteAllText(Path.Combine(docs, "a.txt"), "alpha");
			File.WriteAllText(Path.Combine(docs, "h.xml"), "<HelloHistory/>");
			File.WriteAllText(Path.Combine(docs, "x.xml"), "<x/>");
			File.WriteAllText(Path.Combine(docs, "sub", "noext"), "");
			INode node = NodesTests.Child(NodesTests.Mount(Path.Combine(dir, "case"), Path.Combine(dir, "ev")).Nodes[0], "docs");
			node.Read();
			return node;
		}

		private static IndexingTask Indexing(INode node, bool deep)
		{
			IndexingOptions options = new IndexingOptions();
			options.Nodes.Add(node);
			options.DeepEnumerate = deep;
			return new IndexingTask(options);
		}

		private static string Sorted(INode node)
		{
			List<string> sorted = new List<string>();
			// Renders each group as "type:name,name", with groups separated by spaces. A file
			// without an extension falls under an empty type, for example ":noext".
			foreach (KeyValuePair<string, List<IndexResult>> pair in Model.MainModel.ActiveCase.Provider.GetSortedFiles(node.URL))
			{
				sorted.Add(pair.Key + ":" + string.Join(",", pair.Value.ConvertAll(r => r.Name).ToArray()));
			}
			return string.Join(" ", sorted.ToArray());
		}

		[Fact]
		public void IndexingGivesEachFileItsMd5AndTypeAndClearingRemovesThem()
		{
			INode docs = MountDocs();
			Run(Indexing(docs, true));

			IndexResult a = ((StorageNode)NodesTests.Child(docs, "a.txt")).IndexResult;
			Assert.Equal("a.txt 2C1743A391305FBF367DF8E4F069F9F9 txt " + docs.URL + "/a.txt", a.Name + " " + a.MD5 + " " + a.Type + " " + a.URL);
			// h.xml is typed hello_import, unlike x.xml, which stays xml.
			Assert.Equal("hello_import", ((StorageNode)NodesTests.Child(docs, "h.xml")).IndexResult.Type);
			// Folders get no index result of their own.
			Assert.Null(((StorageNode)NodesTests.Child(docs, "sub")).IndexResult);
			// sub is read after indexing: its file gets its result from the case.
			Assert.Equal("D41D8CD98F00B204E9800998ECF8427E", ((StorageNode)NodesTests.Child(docs, "sub/noext")).IndexResult.MD5);
			Assert.Equal(":noext hello_import:h.xml txt:a.txt xml:x.xml", Sorted(docs));

			// Clearing sub removes only noext's result. Clearing docs then removes the rest, so
			// the grouping becomes empty.
			IndexingTask.ClearIndexing(new INodeCollection { NodesTests.Child(docs, "sub") });
			Assert.Null(((StorageNode)NodesTests.Child(docs, "sub/noext")).IndexResult);
			Assert.Equal("hello_import:h.xml txt:a.txt xml:x.xml", Sorted(docs));
			IndexingTask.ClearIndexing(new INodeCollection { docs });
			Assert.Null(((StorageNode)NodesTests.Child(docs, "a.txt")).IndexResult);
			Assert.Equal("", Sorted(docs));
		}

		[Fact]
		public void IndexingNotDeepLeavesSubFoldersOutAndResultsStayWithTheSavedCase()
		{
			INode docs = MountDocs();
			// Without deep enumeration, sub/noext is left out of the grouping.
			Run(Indexing(docs, false));
			Assert.Equal("hello_import:h.xml txt:a.txt xml:x.xml", Sorted(docs));
			Model.MainModel.ActiveCase.Save();

			// Reopening the saved case checks that the MD5 is read back from the case.
			Case reopened = Model.MainModel.OpenCase(Path.Combine(dir, "case"));
			INode root = ((INode)Assert.Single(reopened.CaseNode.Nodes)).Nodes[0];
			Assert.Equal("2C1743A391305FBF367DF8E4F069F9F9", ((StorageNode)NodesTests.Child(root, "docs/a.txt")).IndexResult.MD5);
		}

		/// <summary>
		/// The HTML page of a report over a search for "alp" in docs, with 5 bytes before and 1
		/// after each hit.
		/// </summary>
		private string Report(INode docs, bool infoAndFiles, out SearchTask search)
		{
			// The angle brackets in the name let the test check that the report escapes HTML in
			// the investigator's name.
			Model.MainModel.ActiveCase.Info.InvestigatorName = "ann <a>";
			search = new SearchStarter("alp", new INode[] { docs }).Start();
			Wait(search);

			ExtendReportTask task = new ExtendReportTask(ReportType.HTMLSearchResult);
			HTMLSearchResultReport report = (HTMLSearchResultReport)task.Report;
			task.Report.FilePath = Path.Combine(dir, "report.html");
			report.SearchProcessor = search;
			report.IncludeInfo = infoAndFiles;
			report.InvestigatorInfo = Model.MainModel.ActiveCase.Info;
			report.ExportFiles = infoAndFiles;
			// The hit "alp" starts at offset 0 of "alpha", so there is nothing to show before it,
			// and one byte after gives "h". The row therefore reads "<b>alp</b>h".
			report.ContextBefore = 5;
			report.ContextAfter = 1;
			Run(task);
			return File.ReadAllText(report.FilePath);
		}

		[Fact]
		public void AReportTaskOverAFinishedSearchWritesItsResultsAsHtml()
		{
			INode docs = MountDocs();
			SearchTask search;
			string html = Report(docs, true, out search);
			Assert.Contains("Investigator: ann &lt;a&gt;", html);
			Assert.Contains("<h2>a.txt</h2>", html);
			Assert.Contains(docs.URL + "/a.txt", html);
			Assert.Contains("<tr><td>0</td><td><b>alp</b>h</td></tr>", html);
			// The search has one result, a.txt. Its id names the link in the page and the folder
			// that the exported file is copied into.
			int id = Assert.Single(SearchHelper.GetAllResults(search.Id)).Id;
			Assert.Contains("<a href=\"report_files/" + id + "\">", html);
			Assert.Equal("alpha", File.ReadAllText(Path.Combine(dir, "report_files", id.ToString(), "a.txt")));
		}

		[Fact]
		public void AReportWithoutInfoAndFilesNamesNoInvestigatorAndExportsNothing()
		{
			SearchTask search;
			string html = Report(MountDocs(), false, out search);
			Assert.DoesNotContain("ann", html);
			Assert.DoesNotContain("report_files", html);
			Assert.Contains("<b>alp</b>h", html);
			// With ExportFiles off, no report_files folder is created.
			Assert.False(Directory.Exists(Path.Combine(dir, "report_files")));
		}
	}
}
