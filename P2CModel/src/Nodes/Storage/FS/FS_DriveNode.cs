/*
 * A drive node, made by its nested generator. It has its own icon, and AllowVFM is off for it.
 */
using P2CModel.NativeWrappers;
using P2CModel.NodesLogic;

namespace P2CModel.Nodes.Storage.FS
{
	/// <summary>
	/// A physical drive; its children are its partitions.
	/// </summary>
	[NodeType("FS")]
	public class FS_DriveNode : StorageFolderNode
	{
		public class FS_DriveNodeGenerator : IStorageNodeGenerator
		{
			public StorageNode CreateNode(INode parent, StorageWrapper storage)
			{
				return new FS_DriveNode(parent, storage);
			}
		}

		public FS_DriveNode(INode parent, StorageWrapper storage)
			: base(parent, storage)
		{
		}

		public override string IconName
		{
			get { return "drive"; }
		}

		public override bool AllowVFM
		{
			// This is false here, as for partitions and the browser cache root.
			get { return false; }
		}
	}
}
