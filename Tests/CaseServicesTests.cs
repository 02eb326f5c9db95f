using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using P2CModel.Model;
using P2CModel.NativeWrappers;
using P2CModel.Nodes.Storage;
using P2CModel.Nodes.Storage.Case;
using P2CModel.Nodes.Storage.NEMX;
using P2CModel.NodesLogic;
using UtilsLib.Generic;
using Xunit;

namespace Tests
{
	[Collection("Model")]
	public class CaseServicesTests : IDisposable
	{
		private string dir = Path.Combine(Path.GetTempPath(), "services" + Guid.NewGuid().ToString("N"));

		private string CaseFolder
		{
			get { return Path.Combine(dir, "case"); }
		}

		public void Dispose()
		{
			Model.MainModel.OpenCase(Path.Combine(dir, "other")).Dispose();
			Directory.Delete(dir, true);
		}

		/// <summary>
		/// An evidence folder holding the given sub-folders.
		/// </summary>
		private string Evidence(params string[] folders)
		{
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
				names.Add(node.GetType().Name + ":" + node.Name);
			}
			return string.Join(" ", names.ToArray());
		}

		private static void Skip(StorageFolderNode root, bool replace, params string[] names)
		{
			root.Read();
			SkipInfoBuilder builder = new SkipInfoBuilder();
			foreach (string name in names)
			{
				builder.AddToSkipInfo((StorageNode)NodesTests.Child(root, name));
			}
			root.MountPointNode.Connection.AgentInfoProcessor.SetSkipList(replace, builder.BuildSkipInfo());
		}

		[Fact]
		public void AVirtualFolderAppearsAmongTheChildrenAfterAReReadAndIsGoneAfterRemoval()
		{
			MountPointNode mountPoint = NodesTests.Mount(CaseFolder, Evidence("mbox/cur", "mbox/new", "mbox/tmp"));
			StorageFolderNode mbox = (StorageFolderNode)NodesTests.Child(mountPoint.Nodes[0], "mbox");

			Assert.Equal("NFSFolderNode:cur NEMX_DatabaseNode:mbox NFSFolderNode:new NFSFolderNode:tmp",
				Names(ReadAfter(mbox, mbox.MountVirtualFolder)));
			Assert.Equal("NFSFolderNode:cur NFSFolderNode:new NFSFolderNode:tmp",
				Names(ReadAfter(mbox, delegate() { mbox.RemoveVirtualFolder(); mbox.BeginReRead(); })));
		}

		[Fact]
		public void AFolderThatNoPluginDetectsMountsNoVirtualFolder()
		{
			MountPointNode mountPoint = NodesTests.Mount(CaseFolder, Evidence("plain/sub"));
			StorageFolderNode plain = (StorageFolderNode)NodesTests.Child(mountPoint.Nodes[0], "plain");
			plain.Read();
			Assert.Throws<NotSupportedNativeException>(delegate() { plain.MountVirtualFolder(); });
			Assert.Equal("NFSFolderNode:sub", Names(new List<INode>(plain.Nodes)));
		}

		[Fact]
		public void TheSkipListSetThroughTheAgentLeavesTheSkippedStoragesOut()
		{
			StorageFolderNode root = (StorageFolderNode)NodesTests.Mount(CaseFolder, Evidence("a", "b", "c")).Nodes[0];
			Skip(root, false, "a", "b");
			Assert.Equal("NFSFolderNode:c", Names(ReadAfter(root, root.BeginReRead)));
		}

		[Fact]
		public void AReplacingSkipListDropsTheStoragesSkippedBeforeAndAnAddingOneKeepsThem()
		{
			StorageFolderNode root = (StorageFolderNode)NodesTests.Mount(CaseFolder, Evidence("a", "b", "c")).Nodes[0];
			Skip(root, false, "a");
			Assert.Equal("NFSFolderNode:b NFSFolderNode:c", Names(ReadAfter(root, root.BeginReRead)));
			Skip(root, false, "b");
			Assert.Equal("NFSFolderNode:c", Names(ReadAfter(root, root.BeginReRead)));
			Skip(root, true, "c");
			Assert.Equal("NFSFolderNode:a NFSFolderNode:b", Names(ReadAfter(root, root.BeginReRead)));
		}

		[Fact]
		public void MailStoragesGetTheNodesOfTheMailMenus()
		{
			string ev = Evidence("cur", "new", "tmp");
			NodesTests.Put(Path.Combine(ev, "cur"), true, "type=NEMX/Container");
			NodesTests.Put(Path.Combine(ev, "cur", "m1"), false, "type=NEMX/Message", "has_attachments:bool=true");
			NodesTests.Put(Path.Combine(ev, "cur", "m2"), false, "type=NEMX/Message");
			ObjectRef<MountPointNode> mountPoint = new ObjectRef<MountPointNode>(null);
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
