using P2CModel.NativeWrappers;
using P2CModel.NodesLogic;

namespace P2CModel.Nodes.Storage.IECache
{
	/// <summary>
	/// The cache of a web browser; its children are the cached records.
	/// </summary>
	[NodeType("IECache")]
	public class IECacheRootNode : StorageFolderNode
	{
		public class IECacheRootNodeGenerator : IStorageNodeGenerator
		{
			public StorageNode CreateNode(INode parent, StorageWrapper storage)
			{
				return new IECacheRootNode(parent, storage);
			}
		}

		public IECacheRootNode(INode parent, StorageWrapper storage)
			: base(parent, storage)
		{
		}

		public override string IconName
		{
			get { return "iecache"; }
		}

		public override bool AllowVFM
		{
			get { return false; }
		}
	}
}
