/*
 * Root storage node for a file system provided by a plugin, tagged NFS and FS, that only overrides
 * the icon to plugin. The nested generator creates it from a parent and a storage wrapper.
 */
using Nodes = P2CModel.NodesLogic;
using Native = P2CModel.NativeWrappers;
using P2CModel.NodesLogic;
using P2CModel.NativeWrappers;

namespace P2CModel.Nodes.Storage.NFS
{
	[NodeType("NFS")]
	[NodeType("FS")]
	public class NFSPluginRootNode : StorageNode
	{
		
		public class NFSPluginRootNodeGenerator : IStorageNodeGenerator
		{
			public StorageNode CreateNode(INode parent, Native.StorageWrapper storage)
			{
				return new NFSPluginRootNode(parent, storage);
			}
		}

		public NFSPluginRootNode(INode parent, Native.StorageWrapper storage)
			:
			base(parent, storage)
		{ }

		public override string IconName
		{
			get 
			{ 
				return "plugin";
			}
		}
	}
}
