/*
 * Attachments folder node for NEMX storage, marked acquirable, with the attach icon and VFM
 * disallowed. The generator offers two ways to build it. The plain path reads the node's contents
 * at once in the constructor. The chain path passes forChain as true, which skips that read.
 */
using Nodes = P2CModel.NodesLogic;
using Native = P2CModel.NativeWrappers;
using P2CModel.NodesLogic;
using P2CModel.NativeWrappers;

namespace P2CModel.Nodes.Storage.NEMX
{
	[NodeType("NEMX")]
	[NodeType("Acquirable")]
	public class NEMX_AttachmentsNode : StorageFolderNode
	{
		public class NEMX_AttachmentsNodeGenerator : IStorageNodeGenerator, IStorageNodeGeneratorForChain
		{
			public StorageNode CreateNode(INode parent, Native.StorageWrapper storage)
			{
				return new NEMX_AttachmentsNode(parent, storage, false);
			}

			public StorageNode CreateNodeForChain(INode parent, StorageWrapper storage)
			{
				return new NEMX_AttachmentsNode(parent, storage, true);
			}
		}

		public NEMX_AttachmentsNode(INode parent, Native.StorageWrapper storage, bool forChain)
			:
			base(parent, storage)
		{
			if (!forChain)
			{
				Read();
			}
		}

		public override string IconName
		{
			get 
			{ 
				return "attach";
			}
		}

		public override bool AllowVFM
		{
			get { return false; }
		}
	}
}
