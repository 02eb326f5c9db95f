/*
 * A browser cache record, made by its nested generator. It shows the URL icon and leaves all its
 * streams to RecordNode.
 */
using P2CModel.NativeWrappers;
using P2CModel.NodesLogic;

namespace P2CModel.Nodes.Storage.IECache
{
	[NodeType("IECache")]
	public class IECacheRecordNode : RecordNode
	{
		public class IECacheRecordNodeGenerator : IStorageNodeGenerator
		{
			public StorageNode CreateNode(INode parent, StorageWrapper storage)
			{
				return new IECacheRecordNode(parent, storage);
			}
		}

		public IECacheRecordNode(INode parent, StorageWrapper storage)
			: base(parent, storage)
		{
		}

		public override string IconName
		{
			get { return "url_icon"; }
		}

		internal override string PropertyResourcePrefics
		{
			// Property headers of its streams are looked up under this prefix.
			get { return "Properties.IECache."; }
		}
	}
}
