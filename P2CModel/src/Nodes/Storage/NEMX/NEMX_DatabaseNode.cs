using P2CModel.NativeWrappers;
using P2CModel.NodesLogic;

namespace P2CModel.Nodes.Storage.NEMX
{
	/// <summary>
	/// A mounted mail database; its children are its mail folders and messages.
	/// </summary>
	[NodeType("NEMX")]
	[NodeType("Acquirable")]
	public class NEMX_DatabaseNode : StorageFolderNode
	{
		public class NEMX_DatabaseNodeGenerator : IStorageNodeGenerator
		{
			public StorageNode CreateNode(INode parent, StorageWrapper storage)
			{
				return new NEMX_DatabaseNode(parent, storage);
			}
		}

		public NEMX_DatabaseNode(INode parent, StorageWrapper storage)
			: base(parent, storage)
		{
		}

		public override string IconName
		{
			get { return "mail_database"; }
		}
	}
}
