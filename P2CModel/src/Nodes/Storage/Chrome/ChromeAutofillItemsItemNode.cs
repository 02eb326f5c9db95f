/*
 * A Chrome autofill record, made by its nested generator. It shows the URL icon and leaves all its
 * streams to RecordNode.
 */
using P2CModel.NativeWrappers;
using P2CModel.NodesLogic;

namespace P2CModel.Nodes.Storage.Chrome
{
	[NodeType("Chrome")]
	public class ChromeAutofillItemsItemNode : RecordNode
	{
		public class ChromeAutofillItemsItemNodeGenerator : IStorageNodeGenerator
		{
			public StorageNode CreateNode(INode parent, StorageWrapper storage)
			{
				return new ChromeAutofillItemsItemNode(parent, storage);
			}
		}

		public ChromeAutofillItemsItemNode(INode parent, StorageWrapper storage)
			: base(parent, storage)
		{
		}

		public override string IconName
		{
			get { return "url_icon"; }
		}

		internal override string PropertyResourcePrefics
		{
			// The history and keyword records use this prefix too, so all three share headers.
			get { return "Properties.Chrome."; }
		}
	}
}
