/*
 * A Chrome history record, made by its nested generator. It shows the URL icon and leaves all its
 * streams to RecordNode.
 */
using P2CModel.NativeWrappers;
using P2CModel.NodesLogic;

namespace P2CModel.Nodes.Storage.Chrome
{
	[NodeType("Chrome")]
	public class ChromeHistoryItemNode : RecordNode
	{
		public class ChromeHistoryItemNodeGenerator : IStorageNodeGenerator
		{
			public StorageNode CreateNode(INode parent, StorageWrapper storage)
			{
				return new ChromeHistoryItemNode(parent, storage);
			}
		}

		public ChromeHistoryItemNode(INode parent, StorageWrapper storage)
			: base(parent, storage)
		{
		}

		public override string IconName
		{
			get { return "url_icon"; }
		}

		internal override string PropertyResourcePrefics
		{
			// Headers are shared with the autofill and keyword records, which use the same prefix.
			get { return "Properties.Chrome."; }
		}
	}
}
