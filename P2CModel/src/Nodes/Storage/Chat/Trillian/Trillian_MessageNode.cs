/*
 * A Trillian message, made by its nested generator. ChatMessageNode takes time, text and sender;
 * other streams go to RecordNode.
 */
using P2CModel.NativeWrappers;
using P2CModel.NodesLogic;

namespace P2CModel.Nodes.Storage.Chat.Trillian
{
	[NodeType("CHAT")]
	[NodeType("ContainsNoBinaryData")]
	public class Trillian_MessageNode : ChatMessageNode
	{
		public class Trillian_MessageNodeGenerator : IStorageNodeGenerator
		{
			public StorageNode CreateNode(INode parent, StorageWrapper storage)
			{
				return new Trillian_MessageNode(parent, storage);
			}
		}

		public Trillian_MessageNode(INode parent, StorageWrapper storage)
			: base(parent, storage)
		{
		}

		internal override string PropertyResourcePrefics
		{
			// Property headers of its other streams are looked up under this prefix.
			get { return "Properties.Trillian."; }
		}
	}
}
