/*
 * An ICQ message, made by its nested generator. ChatMessageNode takes time, text and sender; other
 * streams are headed under "Properties.ICQ.".
 */
using P2CModel.NativeWrappers;
using P2CModel.NodesLogic;

namespace P2CModel.Nodes.Storage.Chat.ICQ
{
	[NodeType("CHAT")]
	[NodeType("ContainsNoBinaryData")]
	public class ICQ_MessageNode : ChatMessageNode
	{
		public class ICQ_MessageNodeGenerator : IStorageNodeGenerator
		{
			public StorageNode CreateNode(INode parent, StorageWrapper storage)
			{
				return new ICQ_MessageNode(parent, storage);
			}
		}

		public ICQ_MessageNode(INode parent, StorageWrapper storage)
			: base(parent, storage)
		{
		}

		/// <summary>
		/// ICQold_MessageNode uses the same prefix, so both read the same headers.
		/// </summary>
		internal override string PropertyResourcePrefics
		{
			get { return "Properties.ICQ."; }
		}
	}
}
