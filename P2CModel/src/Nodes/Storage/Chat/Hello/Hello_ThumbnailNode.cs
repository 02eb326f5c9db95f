/*
 * A thumbnail record, made by its nested generator. It keeps every stream as RecordNode handles it
 * and looks up its property headers under "Properties.Hello.".
 */
using P2CModel.NativeWrappers;
using P2CModel.NodesLogic;

namespace P2CModel.Nodes.Storage.Chat.Hello
{
	[NodeType("CHAT")]
	public class Hello_ThumbnailNode : RecordNode
	{
		public class Hello_ThumbnailNodeGenerator : IStorageNodeGenerator
		{
			public StorageNode CreateNode(INode parent, StorageWrapper storage)
			{
				return new Hello_ThumbnailNode(parent, storage);
			}
		}

		public Hello_ThumbnailNode(INode parent, StorageWrapper storage)
			: base(parent, storage)
		{
		}

		public override string IconName
		{
			get { return "chat_thumbnail"; }
		}

		internal override string PropertyResourcePrefics
		{
			// Only this prefix sets it apart from other records' headers.
			get { return "Properties.Hello."; }
		}
	}
}
