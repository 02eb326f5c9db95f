using P2CModel.NativeWrappers;
using P2CModel.NodesLogic;

namespace P2CModel.Nodes.Storage.NFS
{
	/// <summary>
	/// A file of this machine's own file system.
	/// </summary>
	[NodeType("NFS")]
	[NodeType("FS")]
	public class NFSFileNode : DetectingFileNode
	{
		public class NFSFileNodeGenerator : IStorageNodeGenerator
		{
			public StorageNode CreateNode(INode parent, StorageWrapper storage)
			{
				return new NFSFileNode(parent, storage);
			}
		}

		public NFSFileNode(INode parent, StorageWrapper storage)
			: base(parent, storage)
		{
		}

		/// <summary>
		/// The file's path on this machine.
		/// </summary>
		public string FilePath
		{
			get { return Storage.Path; }
		}
	}
}
