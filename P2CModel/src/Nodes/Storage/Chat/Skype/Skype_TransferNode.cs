/*
 * Leaf storage node for Skype transfer records, tagged CHAT and ContainsNoBinaryData. It is
 * excluded from indexing, reports no children, shows the chat_transfer icon and looks up property
 * labels under the Skype transfer resource prefix. The nested generator is the factory that builds
 * it from a parent and a storage wrapper.
 */
using UtilsLib;

using Native = P2CModel.NativeWrappers;
using Model = P2CModel.Model;
using Nodes = P2CModel.NodesLogic;
using P2CModel.NodesLogic;
using P2CModel.NativeWrappers;

namespace P2CModel.Nodes.Storage.Chat.Skype
{
	[NodeType("CHAT")]
	[NodeType("ContainsNoBinaryData")]
	public class Skype_TransferNode : StorageNode
	{
		public class Skype_TransferNodeGenerator : IStorageNodeGenerator
		{
			public StorageNode CreateNode(INode parent, Native.StorageWrapper storage)
			{
				return new Skype_TransferNode(parent, storage);
			}
		}

		public Skype_TransferNode(INode parent, Native.StorageWrapper storage)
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
				return "chat_transfer";
			}
		}

		internal override string PropertyResourcePrefics
		{
			get { return "Properties.Skype.transfer_"; }
		}

		public override bool IsContainer
		{
			get { return false; }
		}
	}
}
