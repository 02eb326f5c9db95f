using P2CModel.NativeWrappers;
using P2CModel.NodesLogic;

namespace P2CModel.CounterLogic
{
	/// <summary>
	/// A storage that counts the messages kept for it and shows the count as a property.
	/// </summary>
	public class CounterStorageNode : StorageNode
	{
		protected int messageCount;

		public CounterStorageNode(INode parent, StorageWrapper storage)
			: base(parent, storage)
		{
			PropertyBag.Properties.Add(CreatePropertySpec("ContactMessagesCounter", DefaultPropertyCategory, messageCount));
		}
	}
}
