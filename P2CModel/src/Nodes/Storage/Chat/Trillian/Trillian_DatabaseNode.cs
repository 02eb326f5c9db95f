/*
 * Storage node for a Trillian chat database, tagged as chat with no binary data and with reports
 * leaving out its properties. It is excluded from indexing and shows the chat_trillian icon; the
 * nested generator builds it from a parent and a storage wrapper.
 */
using Nodes = P2CModel.NodesLogic;
using Native = P2CModel.NativeWrappers;
using P2CModel.NodesLogic;
using P2CModel.NativeWrappers;

namespace P2CModel.Nodes.Storage.Chat.Trillian
{
 
	[NodeType("ContainsNoBinaryData")]
	[NodeType("CHAT")]
	[NodeType("Reports_NotIncludeProperties")]
	public class Trillian_DatabaseNode : StorageNode
	{
		public class Trillian_DatabaseNodeGenerator : IStorageNodeGenerator
		{
			public StorageNode CreateNode(INode parent, Native.StorageWrapper storage)
			{
				return new Trillian_DatabaseNode(parent, storage);
			}
		}

		public Trillian_DatabaseNode(INode parent, Native.StorageWrapper storage)
			:
			base(parent, storage)
		{ }

		public override bool CanBeIndexed
		{
			get
			{
				return false;
			}
		}

		public override string IconName
		{
			get
			{
				return "chat_trillian";
			}
		}		
	}
}
