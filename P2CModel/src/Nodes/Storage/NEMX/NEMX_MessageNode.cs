using P2CModel.NativeWrappers;
using P2CModel.NodesLogic;

namespace P2CModel.Nodes.Storage.NEMX
{
	/// <summary>
	/// A mail message; its attachments are a child NEMX_AttachmentsNode, and its stream
	/// "has_attachments" tells whether it has any.
	/// </summary>
	[NodeType("NEMX")]
	[NodeType("Acquirable")]
	public class NEMX_MessageNode : StorageFolderNode
	{
		public class NEMX_MessageNodeGenerator : IStorageNodeGenerator
		{
			public StorageNode CreateNode(INode parent, StorageWrapper storage)
			{
				return new NEMX_MessageNode(parent, storage);
			}
		}

		private bool hasAttachments;

		public NEMX_MessageNode(INode parent, StorageWrapper storage)
			: base(parent, storage)
		{
		}

		public override string IconName
		{
			get { return "mail_message"; }
		}

		public bool HasAttachments
		{
			get { return hasAttachments; }
		}

		protected override void ProcessStream(IStreamValue stream)
		{
			if (stream.Name == "has_attachments")
			{
				hasAttachments = (bool)stream.Value;
				return;
			}
			base.ProcessStream(stream);
		}
	}
}
