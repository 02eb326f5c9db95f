using P2CModel.NativeWrappers;
using P2CModel.NodesLogic;

namespace P2CModel.Nodes.Storage.NFS
{
	/// <summary>
	/// A folder of this machine's own file system, read through the connection it was opened
	/// with.
	/// </summary>
	[NodeType("NFS")]
	[NodeType("FS")]
	public class NFSFolderNode : StorageFolderNode
	{
		public class NFSFolderNodeGenerator : IStorageNodeGenerator
		{
			public StorageNode CreateNode(INode parent, StorageWrapper storage)
			{
				StorageNode parentStorage = parent as StorageNode;
				return new NFSFolderNode(parent, storage, parentStorage == null ? null : parentStorage.Connection);
			}
		}

		private Connection connection;

		public NFSFolderNode(INode parent, StorageWrapper storage, Connection connection)
			: base(parent, storage)
		{
			this.connection = connection;
		}

		/// <summary>
		/// The folder's path on this machine.
		/// </summary>
		public string FilePath
		{
			get { return Storage.Path; }
		}

		/// <summary>
		/// The connection given, else the mount point's.
		/// </summary>
		public override Connection Connection
		{
			get { return connection != null ? connection : base.Connection; }
		}
	}
}
