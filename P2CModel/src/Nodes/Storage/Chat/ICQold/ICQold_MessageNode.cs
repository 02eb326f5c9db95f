/*
 * An ICQold message, made by its nested generator. ChatMessageNode takes time, text and sender;
 * other streams go to RecordNode.
 */
using P2CModel.NativeWrappers;
using P2CModel.NodesLogic;

namespace P2CModel.Nodes.Storage.Chat.ICQold
{
	[NodeType("CHAT")]
	[NodeType("ContainsNoBinaryData")]
	public class ICQold_MessageNode : ChatMessageNode
	{
		public class ICQold_MessageNodeGenerator : IStorageNodeGenerator
		{
			public StorageNode CreateNode(INode parent, StorageWrapper storage)
			{
				return new ICQold_MessageNode(parent, storage);
			}
		}

		public ICQold_MessageNode(INode parent, StorageWrapper storage)
			: base(parent, storage)
		{
		}

		internal override string PropertyResourcePrefics
		{
			// This is the ICQ prefix, shared with ICQ_MessageNode, so both show the same headers.
			get { return "Properties.ICQ."; }
		}
	}
}
