/*
 * Exercises the model's background work against throwaway cases: counter force-computing, the task
 * pool with failing tasks, keyword search with its paged and saved results, and opening chat
 * records by URL. Each test mounts evidence through the NodesTests helpers, starts work that runs
 * off the test thread, and polls or waits on an event before asserting. Every case lives under a
 * per-instance temp folder that Dispose removes. The xUnit "Model" collection keeps these tests
 * from running in parallel with others that share Model.MainModel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using cmn.Interfaces.CaseDB;
using P2CModel.CounterLogic;
using P2CModel.NativeWrappers;
using P2CModel.Nodes.Storage.Case;
using P2CModel.Nodes.Storage.Chat.Trillian;
using P2CModel.NodesLogic;
using P2CModel.Tasks;
using P2CModel.Tasks.Helpers;
using P2CModel.Tasks.Storage;
using UtilsLib.PropertyUtils;
using Xunit;
using Model = P2CModel.Model.Model;

namespace Tests
{
	[Collection("Model")]
	public class TasksTests : IDisposable
	{
		/// <summary>
		/// The "N" format gives 32 hex digits without hyphens; xUnit builds a new instance per
		/// test, so each test gets its own folder.
		/// </summary>
		private string dir = Path.Combine(Path.GetTempPath(), "tasks" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			// Opening another case, then disposing it, moves the main model off the test's case
			// before the recursive delete of the folder.
			Model.MainModel.OpenCase(Path.Combine(dir, "case2")).Dispose();
			Directory.Delete(dir, true);
		}

		private static void WaitFinished(ITask task)
		{
			// Polls at most 1000 times 10 ms, about ten seconds; the assert below fails the test
			// if the task is still waiting or running by then.
			for (int i = 0; i < 1000 && !TaskStates.IsFinished(task.TaskState); i++)
			{
				Thread.Sleep(10);
			}
			Assert.True(TaskStates.IsFinished(task.TaskState));
		}

		/// <summary>
		/// A node can carry several properties with one name, so every match is kept; an absent
		/// property gives an empty list.
		/// </summary>
		private static List<object> Properties(INode node, string header)
		{
			List<object> values = new List<object>();
			foreach (PropertySpec spec in node.PropertyBag.Properties)
			{
				if (spec.Name == header)
				{
					values.Add(spec.Value);
				}
			}
			return values;
		}

		/// <summary>
		/// docs/a.txt holds the keyword twice, docs/b.bin once across the first 64 KB block, msg in
		/// a value stream; docs/c.txt not at all.
		/// </summary>
		private MountPointNode MountSearchEvidence()
		{
			string ev = Path.Combine(dir, "ev");
			Directory.CreateDirectory(Path.Combine(ev, "docs"));
			// Hits at 0 and 13 ("Keyword one, " is 13 characters) show the match ignores case.
			File.WriteAllText(Path.Combine(ev, "docs", "a.txt"), "Keyword one, KEYWORD two");
			// 65530 filler characters put the 7-character keyword at 65530..65536, across the
			// 65536-byte block boundary.
			File.WriteAllText(Path.Combine(ev, "docs", "b.bin"), new string('x', 65530) + "keyword");
			// The space splits the word, so this file must yield no hit.
			File.WriteAllText(Path.Combine(ev, "docs", "c.txt"), "key word");
			// In "a keyword inside" the keyword starts at 2, the position asserted for the message
			// text stream.
			NodesTests.Put(Path.Combine(ev, "msg"), false, "type=chat/hello/message", "message text:string=a keyword inside");
			return NodesTests.Mount(Path.Combine(dir, "case"), ev);
		}

		[Fact]
		public void ForceComputingCountsTheFilesAndSizesBelowTheRoot()
		{
			INode root = NodesTests.Mount(Path.Combine(dir, "case"), NodesTests.MakeEvidence(dir)).Nodes[0];
			ICounterManager disk1 = (ICounterManager)NodesTests.Child(root, "disk1");
			Assert.False(disk1.ForceComputingRunning);
			disk1.StartForceCompute();
			// A second start while the first is running must not break the count or completion.
			disk1.StartForceCompute();
			for (int i = 0; i < 1000 && disk1.ForceComputingRunning; i++)
			{
				Thread.Sleep(10);
			}
			Assert.True(disk1.ForceComputingCompleted);
			Assert.False(disk1.ForceComputingRunning);
			// a.txt, the system hive and the HFS chunk; only a.txt has data.
			Assert.Equal(new object[] { 3 }, Properties((INode)disk1, "Files").ToArray());
			// 12 is the length in bytes of a.txt's data.
			Assert.Equal(new object[] { 12L }, Properties((INode)disk1, "Total size of files").ToArray());

			disk1.StopForceCompute();
			// Stopping clears the completed flag even after a finished run.
			Assert.False(disk1.ForceComputingCompleted);
			disk1.StartForceCompute();
			// Stopping straight after a start leaves the counter neither running nor completed.
			disk1.StopForceCompute();
			Assert.False(disk1.ForceComputingRunning);
			Assert.False(disk1.ForceComputingCompleted);
		}

		private class FailingTask : BaseTask
		{
			protected override void Execute()
			{
				throw new InvalidOperationException("failed");
			}
		}

		[Fact]
		public void TaskStatesAndThePoolKeepEachTaskUntilDeleted()
		{
			Assert.Equal(TaskState.Completed, TaskState.tsFinished);
			Assert.False(TaskStates.IsFinished(TaskState.Waiting));
			Assert.False(TaskStates.IsFinished(TaskState.Running));
			Assert.True(TaskStates.IsFinished(TaskState.Failed));
			Assert.True(TaskStates.IsFinished(TaskState.Stopped));

			Model.MainModel.OpenCase(Path.Combine(dir, "case"));
			List<Exception> reported = new List<Exception>();
			// Both tasks fail, and the event may be raised from the threads that run them, so the
			// list is locked.
			P2CModel.Model.ProcessExceptionDelegate handler = delegate(Exception ex) { lock (reported) { reported.Add(ex); } };
			Model.MainModel.ProcessException += handler;
			FailingTask failing = new FailingTask();
			FailingTask other = new FailingTask();
			Assert.NotEqual(failing.Id, other.Id);
			Model.MainModel.TaskPool.Add(new ITask[] { failing, other });
			WaitFinished(failing);
			WaitFinished(other);
			// Unsubscribing before asserting keeps later tests' failures out of this list.
			Model.MainModel.ProcessException -= handler;
			Assert.Equal(TaskState.Failed, failing.TaskState);
			Assert.Contains(reported, ex => ex.Message == "failed");
			// A finished task, failed or not, stays findable by id until Delete removes it.
			Assert.Same(failing, Model.MainModel.TaskPool.FindTaskByID(failing.Id));
			Model.MainModel.TaskPool.Delete(failing);
			Assert.Null(Model.MainModel.TaskPool.FindTaskByID(failing.Id));
			Assert.Same(other, Model.MainModel.TaskPool.FindTaskByID(other.Id));
		}

		[Fact]
		public void SearchFindsEachHitAndPagesThroughTheResults()
		{
			MountPointNode mountPoint = MountSearchEvidence();
			INode root = mountPoint.Nodes[0];
			SearchTask task = new SearchTask(new SearchStarter("keyword", new INode[] { root }));
			List<SearchResultData> added = new List<SearchResultData>();
			List<bool> states = new List<bool>();
			int restarted = 0;
			task.SearchResultsAdded += delegate(List<SearchResultData> results) { added.AddRange(results); results.Clear(); };
			task.Restarted += delegate(ISearchProcessor p) { restarted++; };
			task.StateChanged += delegate(ISearchProcessor p, bool finished) { states.Add(finished); };
			Assert.False(task.IsStarted);
			Model.MainModel.TaskPool.Add(task);
			WaitFinished(task);

			Assert.Equal(TaskState.Completed, task.TaskState);
			Assert.True(task.IsStarted && task.IsFinished);
			Assert.Equal(new string[] { root.URL }, new List<string>(task.PathsToSearchIn).ToArray());
			// One restart and a state change to unfinished, then finished, mark a single run.
			Assert.Equal(1, restarted);
			Assert.Equal(new bool[] { false, true }, states.ToArray());
			// Three items hold hits: a.txt with 2, b.bin with 1 and msg with 1, giving 4 hits.
			Assert.Equal(3, task.Count);
			Assert.Equal(4, task.HitsCount);
			Assert.Equal(3, added.Count);

			SearchResultData a = added[0];
			Assert.Equal(root.URL + "/docs/a.txt", a.Url);
			Assert.Equal("a.txt", a.Name);
			Assert.Equal("File", a.Type);
			Assert.Equal(Path.Combine(dir, "ev", "docs", "a.txt"), a.Path);
			SubUrlData subUrl = Assert.Single(a.SubUrls);
			Assert.Equal(a.Url, subUrl.SubUrl);
			Assert.Equal("binary_file", subUrl.StreamName);
			Assert.Equal(new long[] { 0, 13 }, subUrl.Positions.ConvertAll(p => p.Position).ToArray());
			Assert.Equal(7, subUrl.Positions[0].Length);
			Assert.Equal(65530, added[1].SubUrls[0].Positions[0].Position);
			Assert.Equal("msg", added[2].Name);
			Assert.Equal("message text", added[2].SubUrls[0].StreamName);
			Assert.Equal(2, added[2].SubUrls[0].Positions[0].Position);

			List<int> ids = new List<int>();
			TaskDataDelegate collect = delegate(object ob) { ids.Add(((TaskData)ob).Id); };
			// Start id 0 pages from the first result; a result's id pages from the one after it,
			// so from added[1] with count 2 only added[2] is left.
			task.GetResults(0, 2, collect);
			Assert.Equal(new int[] { added[0].Id, added[1].Id }, ids.ToArray());
			ids.Clear();
			task.GetResults(added[1].Id, 2, collect);
			Assert.Equal(new int[] { added[2].Id }, ids.ToArray());
			ids.Clear();
			task.GetResults(added[0].Id, 1, collect);
			Assert.Equal(new int[] { added[1].Id }, ids.ToArray());

			// Results read back by task id keep the order and the stream names of the ones raised
			// during the search.
			List<SearchResultData> all = SearchHelper.GetAllResults(task.Id);
			Assert.Equal(added.ConvertAll(r => r.Id).ToArray(), all.ConvertAll(r => r.Id).ToArray());
			Assert.Equal("message text", all[2].SubUrls[0].StreamName);
		}

		[Fact]
		public void SearchResultsStayWithTheCaseAndTheirSearchOnly()
		{
			INode root = MountSearchEvidence().Nodes[0];
			SearchTask first = new SearchStarter("keyword", new INode[] { root }).Start();
			SearchTask second = new SearchStarter("inside", new INode[] { NodesTests.Child(root, "docs") }).Start();
			SearchTask wholeCase = new SearchStarter("inside", new INode[] { Model.MainModel.ActiveCase.CaseNode }).Start();
			WaitFinished(first);
			WaitFinished(second);
			WaitFinished(wholeCase);
			// Only msg holds "inside", and msg is not under docs, so this search finds nothing.
			Assert.Equal(0, second.Count);
			Assert.Equal("msg", Assert.Single(SearchHelper.GetAllResults(wholeCase.Id)).Name);
			Model.MainModel.ActiveCase.Save();
			// Reopening the saved case shows that results are stored with the case and keyed by
			// their search's id.
			Model.MainModel.OpenCase(Path.Combine(dir, "case"));
			Assert.Equal(3, SearchHelper.GetAllResults(first.Id).Count);
			// A search with no hits stores nothing under its id.
			Assert.Empty(SearchHelper.GetAllResults(second.Id));
			// Ids keep rising after a reopen, so a new task cannot clash with a saved search.
			Assert.NotEqual(first.Id, new SearchTask(new SearchStarter("x", new INode[0])).Id);
		}

		private static INode Open(URLNavigator navigator, string url)
		{
			INode opened = null;
			ManualResetEvent done = new ManualResetEvent(false);
			// Subscribing before OpenURL means a navigation that completes at once is still seen;
			// the node may be null.
			navigator.NavigationComplete += delegate(URLNavigator n, INode node) { opened = node; done.Set(); };
			navigator.OpenURL(url);
			Assert.True(done.WaitOne(10000));
			return opened;
		}

		[Fact]
		public void OpeningARecordLandsOnItsParentUnlessASearchOpensIt()
		{
			INode root = NodesTests.Mount(Path.Combine(dir, "case"), NodesTests.MakeEvidence(dir)).Nodes[0];
			string url = root.URL + "/chat/trillian/m1";

			URLNavigator navigator = new URLNavigator();
			List<int> progress = new List<int>();
			navigator.ReportProgress += delegate(URLNavigator n, int percent, string message) { progress.Add(percent); };
			// Without a search parameter, a record's URL opens its parent database; the record
			// name goes to "item" and "start" is dropped.
			INode node = Open(navigator, url + "?start=2");
			Assert.IsType<Trillian_DatabaseNode>(node);
			Assert.Equal(root.URL + "/chat/trillian", node.URL);
			Assert.Equal("m1", navigator.Parameters["item"]);
			Assert.False(navigator.Parameters.ContainsKey("start"));
			Assert.NotEmpty(progress);

			URLNavigator search = new URLNavigator();
			// Self keeps the navigation on the record itself and passes its query values through.
			search.URLConvertorParameter = Search_URLParameter.Self;
			node = Open(search, url + "?start=3&len=2&stream=message text");
			Assert.IsType<Trillian_MessageNode>(node);
			Assert.Equal(url, node.URL);
			Assert.Equal("3", search.Parameters["start"]);
			Assert.Equal("message text", search.Parameters["stream"]);
			// A path that names no node completes with null.
			Assert.Null(Open(new URLNavigator(), root.URL + "/chat/none"));
		}

		[Fact]
		public void StoragesOpenedByURLMakeNodesThatKeepTheirTreeURL()
		{
			MountPointNode mountPoint = NodesTests.Mount(Path.Combine(dir, "case"), NodesTests.MakeEvidence(dir));
			string url = mountPoint.Nodes[0].URL + "/chat/trillian";
			List<IDisposable> objectsToDispose;
			// Objects opened on the way to the storage are handed back and must be released
			// through ClearObjectsToDispose.
			StorageWrapper storage = URLNavigator.OpenStorageByURL(url, out objectsToDispose);
			Assert.Equal("chat/trillian/database", storage.StorageType);
			Assert.Same(mountPoint.Connection, NodeUtils.GetConnectionByURL(url));

			List<StorageNode> chain = new List<StorageNode>();
			// The first node of the chain gets the mount's connection from its URL; the last one
			// ends up with the storage's URL, three nodes in all.
			Model.MainModel.StorageNodeFactory.CreateNodesChain(objectsToDispose, chain,
				delegate(StorageNode first, string firstUrl) { first.InjectionInit(NodeUtils.GetConnectionByURL(firstUrl), firstUrl); },
				storage, url);
			Assert.Equal(3, chain.Count);
			Assert.Same(chain[1], chain[2].Parent);
			Assert.Equal(url, chain[2].URL);
			Assert.Same(mountPoint.Connection, chain[2].Connection);

			StorageNode node = Model.MainModel.StorageNodeFactory.CreateNode(storage.StorageType, null, storage);
			node.InjectionInit(mountPoint.Connection, url, storage.Path);
			URLNavigator navigator = new URLNavigator();
			navigator.URLConvertorParameter = Search_URLParameter.Self;
			// The ending is resolved below the given node: "/m1" picks the record and "len" lands
			// in Parameters.
			INode target = navigator.NavigateURLEnding("/m1?len=2", node);
			Assert.Equal(url + "/m1", target.URL);
			Assert.Equal("2", navigator.Parameters["len"]);
			// A null ending returns the start node itself.
			Assert.Same(node, navigator.NavigateURLEnding(null, node));

			node.Dispose();
			foreach (StorageNode n in chain)
			{
				n.Dispose();
			}
			URLNavigator.ClearObjectsToDispose(objectsToDispose);
			Assert.Empty(objectsToDispose);
			// A null list is accepted without error.
			URLNavigator.ClearObjectsToDispose(null);
		}
	}
}
