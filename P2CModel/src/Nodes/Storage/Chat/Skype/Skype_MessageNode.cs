/*
 * A Skype message, made by its nested generator. ChatMessageNode takes time, text and sender;
 * other streams go to RecordNode.
 */
using P2CModel.NativeWrappers;
using P2CModel.NodesLogic;

namespace P2CModel.Nodes.Storage.Chat.Skype
{
	[NodeType("CHAT")]
	[NodeType("ContainsNoBinaryData")]
	public class Skype_MessageNode : ChatMessageNode
	{
		public class Skype_MessageNodeGenerator : IStorageNodeGenerator
		{
			public StorageNode CreateNode(INode parent, StorageWrapper storage)
			{
				return new Skype_MessageNode(parent, storage);
			}
		}

		public Skype_MessageNode(INode parent, StorageWrapper storage)
			: base(parent, storage)
		{
		}

		internal override string PropertyResourcePrefics
		{
			// Property headers of its other streams are looked up under this prefix.
			get { return "Properties.Skype."; }
		}
	}
}
