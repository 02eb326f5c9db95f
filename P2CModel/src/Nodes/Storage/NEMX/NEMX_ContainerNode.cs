using P2CModel.NativeWrappers;
using P2CModel.NodesLogic;

namespace P2CModel.Nodes.Storage.NEMX
{
	/// <summary>
	/// A folder of a mail database; its children are its sub-folders and messages.
	/// </summary>
	[NodeType("NEMX")]
	[NodeType("Acquirable")]
	public class NEMX_ContainerNode : StorageFolderNode
	{
		public class NEMX_ContainerNodeGenerator : IStorageNodeGenerator
		{
			public StorageNode CreateNode(INode parent, StorageWrapper storage)
			{
				return new NEMX_ContainerNode(parent, storage);
			}
		}

		public NEMX_ContainerNode(INode parent, StorageWrapper storage)
			: base(parent, storage)
		{
		}

		public override string IconName
		{
			get { return "mail_folder"; }
		}
	}
}
