/*
 * Runs case-level scenarios against the shared model. They cover bookmarks, hash lists, case info
 * and mount points saved and read back, skip lists sent to the agent, and evidence mounted through
 * plugins. Each test works in its own temporary folder, with evidence under ev and the case under
 * case. Helpers build evidence folders, wait for a folder's asynchronous re-read, and print
 * children as Type:Name so they can be compared in one string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using cmn.Interfaces.CaseDB.Bookmark;
using P2CModel.Model;
using P2CModel.NativeWrappers;
using P2CModel.Nodes;
using P2CModel.Nodes.Hashes;
using P2CModel.Nodes.Storage;
using P2CModel.Nodes.Storage.Case;
using P2CModel.Nodes.Storage.NEMX;
using P2CModel.NodesLogic;
using UtilsLib.Generic;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Tests in one xUnit collection never run in parallel, which matters because they all drive
	/// the one static Model.MainModel.
	/// </summary>
	[Collection("Model")]
	public class CaseServicesTests : IDisposable
	{
		/// <summary>
		/// A fresh name per test instance keeps runs apart, since xUnit makes a new instance for
		/// each test.
		/// </summary>
		private string dir = Path.Combine(Path.GetTempPath(), "services" + Guid.NewGuid().ToString("N"));

		private string CaseFolder
		{
			get { return Path.Combine(dir, "case"); }
		}

		public void Dispose()
		{
			// Opens and at once disposes a throwaway case under dir, so the tested case is no
			// longer the model's active case when dir is deleted.
			Model.MainModel.OpenCase(Path.Combine(dir, "other")).Dispose();
			Directory.Delete(dir, true);
		}

		/// <summary>
		/// An evidence folder holding the given sub-folders.
		/// </summary>
		private string Evidence(params string[] folders)
		{
			// Every call shares the one ev folder, and a name such as plain/sub creates the nested
			// folders too.
			string ev = Path.Combine(dir, "ev");
			foreach (string folder in folders)
			{
				Directory.CreateDirectory(Path.Combine(ev, folder));
			}
			return ev;
		}

		/// <summary>
		/// The children (sorted) of the folder's next read, once start has set it going.
		/// </summary>
		private static List<INode> ReadAfter(StorageFolderNode folder, ThreadStart start)
		{
			// The handler is subscribed before start runs, so an event raised at once is not
			// missed. It copies node.Nodes at event time, and the wait allows ten seconds before
			// the assertion fails.
			List<INode> read = null;
			using (ManualResetEvent done = new ManualResetEvent(false))
			{
				NodesAddedDelegate handler = delegate(INode node, INodeCollection childs)
				{
					read = new List<INode>(node.Nodes);
					done.Set();
				};
				folder.AddedChilds += handler;
				start();
				Assert.True(done.WaitOne(10000));
				folder.AddedChilds -= handler;
			}
			return read;
		}

		private static string Names(List<INode> nodes)
		{
			List<string> names = new List<string>();
			foreach (INode node in nodes)
			{
				// Type name and node name, such as NFSFolderNode:sub, so one string checks both
				// the kind and the order of the children.
				names.Add(node.GetType().Name + ":" + node.Name);
			}
			return string.Join(" ", names.ToArray());
		}

		private static void Skip(StorageFolderNode root, bool replace, params string[] names)
		{
			// The root is read first so that the named children exist for Child to find.
			root.Read();
			SkipInfoBuilder builder = new SkipInfoBuilder();
			foreach (string name in names)
			{
				builder.AddToSkipInfo((StorageNode)NodesTests.Child(root, name));
			}
			// With replace true the agent's skip list is swapped for this one; with false these
			// storages are added to it.
			root.MountPointNode.Connection.AgentInfoProcessor.SetSkipList(replace, builder.BuildSkipInfo());
		}

		[Fact]
		public void BookmarksInBothFormsComeBackAfterSaveAndReopen()
		{
			Case activeCase = Model.MainModel.OpenCase(CaseFolder);
			BookmarkFolderNode folder = activeCase.BookmarksRootNode.AddFolder("mail");
			KeyPair pair = new KeyPair();
			pair.Key = "sender";
			pair.Value = "bob";
			// The first bookmark sets every field. The second uses the shorter overload, and the
			// checks below show it comes back as BDTUnknown with no properties.
			folder.AddBookmark("one", "case:/a", "desc", "text", "Search result", BookmarkDataType.BDTEmail,
				new List<KeyPair>(new KeyPair[] { pair }));
			folder.AddBookmark("two", "case:/b", "desc2", "text2", "Search result");
			activeCase.Save();

			// Reopening the folder gives a case read back from what Save wrote. Assert.Single also
			// checks that the root holds just the one folder.
			BookmarkFolderNode reopened = (BookmarkFolderNode)Assert.Single(Model.MainModel.OpenCase(CaseFolder).BookmarksRootNode.Nodes);
			Assert.Equal("mail", reopened.Name);
			Assert.Equal(2, reopened.Bookmarks.Count);
			BookmarkData one = reopened.Bookmarks[0];
			Assert.Equal("one case:/a desc text Search result BDTEmail sender=bob",
				string.Join(" ", new string[] { one.Name, one.URL, one.Description, one.Data, one.Source, one.Type.ToString(),
				one.Properties[0].Key + "=" + one.Properties[0].Value }));
			Assert.Equal("case:/b", reopened.Bookmarks[1].URL);
			Assert.Equal(BookmarkDataType.BDTUnknown, reopened.Bookmarks[1].Type);
			Assert.Empty(reopened.Bookmarks[1].Properties);
		}

		[Fact]
		public void Md5sAddedOneOrAsAGroupAreInTheListWithItsLastModifiedUpdated()
		{
			DatabaseRootNode list = Model.MainModel.OpenCase(CaseFolder).HashesRootNode.CreateList("known");
			// Properties[2] of the list's bag is the last-modified time. The pause below lets the
			// later time differ from this one.
			DateTime before = (DateTime)list.PropertyBag.Properties[2].Value;
			Thread.Sleep(20);
			list.AddGroupMD5("bad", "aa", "one");
			Dictionary<string, string> dict = new Dictionary<string, string>();
			dict.Add("bb", "two");
			dict.Add("cc", "three");
			list.AddGroupMD5("bad", dict);
			list.UpdateLastModifiedProperty();

			List<string> hashes = new List<string>();
			foreach (cmn.Interfaces.CaseDB.HashData hash in list.Hashes)
			{
				hashes.Add(hash.Group + "/" + hash.MD5 + "/" + hash.Description);
			}
			Assert.Equal(new string[] { "bad/aa/one", "bad/bb/two", "bad/cc/three" }, hashes);
			Assert.Equal("Hashes", list.PropertyBag.Properties[1].Name);
			Assert.Equal(3, list.PropertyBag.Properties[1].Value);
			Assert.Equal("Last modified", list.PropertyBag.Properties[2].Name);
			Assert.True((DateTime)list.PropertyBag.Properties[2].Value > before);
		}

		[Fact]
		public void AnMd5TheGroupHoldsTakesTheNewDescriptionAndOtherGroupsKeepTheirOwn()
		{
			DatabaseRootNode list = Model.MainModel.OpenCase(CaseFolder).HashesRootNode.CreateList("known");
			list.AddGroupMD5("bad", "aa", "one");
			// For the same group and MD5 the entry is kept and only its description changes, so
			// the count stays at one here.
			list.AddGroupMD5("bad", "aa", "again");
			// The same MD5 under another group is a separate entry, added after the first.
			list.AddGroupMD5("good", "aa", "other");
			Assert.Equal(2, list.Hashes.Count);
			Assert.Equal("again", list.Hashes[0].Description);
			Assert.Equal("good", list.Hashes[1].Group);
		}

		[Fact]
		public void AFolderThatNoPluginDetectsMountsNoVirtualFolder()
		{
			MountPointNode mountPoint = NodesTests.Mount(CaseFolder, Evidence("plain/sub"));
			StorageFolderNode plain = (StorageFolderNode)NodesTests.Child(mountPoint.Nodes[0], "plain");
			plain.Read();
			// No plugin claims the folder, so mounting a virtual folder throws, and the check
			// below shows the folder's children are left as they were.
			Assert.Throws<NotSupportedNativeException>(delegate() { plain.MountVirtualFolder(); });
			Assert.Equal("NFSFolderNode:sub", Names(new List<INode>(plain.Nodes)));
		}

		[Fact]
		public void AReplacingSkipListDropsTheStoragesSkippedBeforeAndAnAddingOneKeepsThem()
		{
			StorageFolderNode root = (StorageFolderNode)NodesTests.Mount(CaseFolder, Evidence("a", "b", "c")).Nodes[0];
			// Adding a, then b, each re-read leaves out everything skipped so far; replacing the
			// list with c alone brings a and b back.
			Skip(root, false, "a");
			Assert.Equal("NFSFolderNode:b NFSFolderNode:c", Names(ReadAfter(root, root.BeginReRead)));
			Skip(root, false, "b");
			Assert.Equal("NFSFolderNode:c", Names(ReadAfter(root, root.BeginReRead)));
			Skip(root, true, "c");
			Assert.Equal("NFSFolderNode:a NFSFolderNode:b", Names(ReadAfter(root, root.BeginReRead)));
		}

		[Fact]
		public void CaseInfoHashListsAndMountPointsComeBackAfterSaveAndReopen()
		{
			string ev = Evidence("docs");
			NodesTests.Mount(CaseFolder, ev);
			Case activeCase = Model.MainModel.ActiveCase;
			activeCase.Info.InvestigatorName = "ann";
			// Sets one value of each kind the case file keeps: the investigator, a hash list and,
			// through the mount above, a mount point.
			activeCase.HashesRootNode.CreateList("known").AddGroupMD5("bad", "aa", "one");
			activeCase.Save();

			Case reopened = Model.MainModel.OpenCase(CaseFolder);
			Assert.Equal("ann", reopened.Info.InvestigatorName);
			DatabaseRootNode list = (DatabaseRootNode)Assert.Single(reopened.HashesRootNode.Nodes);
			Assert.Equal("known bad aa one", list.Name + " " + list.Hashes[0].Group + " " + list.Hashes[0].MD5 + " " + list.Hashes[0].Description);
			MountPointNode mountPoint = (MountPointNode)Assert.Single(reopened.CaseNode.Nodes);
			Assert.Equal(ev, mountPoint.Source);
			Assert.NotNull(NodesTests.Child(mountPoint.Nodes[0], "docs"));
			Assert.Single(reopened.Provider.MountPoints);
		}

		[Fact]
		public void EvidenceThatCannotBeMountedAgainIsReportedAndStaysInTheCase()
		{
			string ev = Evidence("docs");
			NodesTests.Mount(CaseFolder, ev);
			Model.MainModel.ActiveCase.Save();
			// Removing the evidence after saving makes the remount fail when the case is reopened.
			Directory.Delete(ev, true);

			List<Exception> reported = new List<Exception>();
			ProcessExceptionDelegate handler = delegate(Exception ex) { reported.Add(ex); };
			Model.MainModel.ProcessException += handler;
			Case reopened = Model.MainModel.OpenCase(CaseFolder);
			Model.MainModel.ProcessException -= handler;
			// The failure reaches ProcessException as one OpenFailedException rather than failing
			// OpenCase. The mount node is left out, but the saved mount point stays in the
			// provider.
			Assert.IsType<OpenFailedException>(Assert.Single(reported));
			Assert.Empty(reopened.CaseNode.Nodes);
			Assert.Equal(ev, Assert.Single(reopened.Provider.MountPoints).Source);
		}

		[Fact]
		public void MailStoragesGetTheNodesOfTheMailMenus()
		{
			string ev = Evidence("cur", "new", "tmp");
			// The cur folder is described as a NEMX container and m1 and m2 as NEMX messages, with
			// only m1 having has_attachments set true.
			NodesTests.Put(Path.Combine(ev, "cur"), true, "type=NEMX/Container");
			NodesTests.Put(Path.Combine(ev, "cur", "m1"), false, "type=NEMX/Message", "has_attachments:bool=true");
			NodesTests.Put(Path.Combine(ev, "cur", "m2"), false, "type=NEMX/Message");
			ObjectRef<MountPointNode> mountPoint = new ObjectRef<MountPointNode>(null);
			// The call fills mountPoint, which the test reads as soon as the call returns.
			Model.MainModel.OpenCase(CaseFolder).CaseNode.CreateMountPoint(ev, null, MountSourceType.Folder,
				Connection.Local.IpAddress, Connection.Local.Port, "maildir_plugin", mountPoint);

			Assert.IsType<NEMX_DatabaseNode>(mountPoint.Value.Nodes[0]);
			INode container = NodesTests.Child(mountPoint.Value.Nodes[0], "cur");
			Assert.IsType<NEMX_ContainerNode>(container);
			Assert.True(((NEMX_MessageNode)NodesTests.Child(container, "m1")).HasAttachments);
			Assert.False(((NEMX_MessageNode)NodesTests.Child(container, "m2")).HasAttachments);
		}
	}
}
