using P2CModel.NativeWrappers;
using P2CModel.NodesLogic;

namespace P2CModel.Nodes.Storage.FS
{
	/// <summary>
	/// A partition of a drive; its child is the file system on it.
	/// </summary>
	[NodeType("FS")]
	public class FS_PartitionNode : StorageFolderNode
	{
		public class FS_PartitionNodeGenerator : IStorageNodeGenerator
		{
			public StorageNode CreateNode(INode parent, StorageWrapper storage)
			{
				return new FS_PartitionNode(parent, storage);
			}
		}

		public FS_PartitionNode(INode parent, StorageWrapper storage)
			: base(parent, storage)
		{
		}

		public override string IconName
		{
			get { return "partition"; }
		}

		public override bool AllowVFM
		{
			get { return false; }
		}
	}
}
