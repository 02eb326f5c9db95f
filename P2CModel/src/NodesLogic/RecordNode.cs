using P2CModel.NativeWrappers;

namespace P2CModel.NodesLogic
{
	/// <summary>
	/// One record of a database (a message, a history entry, a registry value): a leaf whose
	/// streams are its properties and which is not indexed.
	/// </summary>
	public abstract class RecordNode : StorageNode
	{
		protected RecordNode(INode parent, StorageWrapper storage)
			: base(parent, storage)
		{
		}

		public override bool IsContainer
		{
			get { return false; }
		}

		public override bool CanBeIndexed
		{
			get { return false; }
		}
	}
}
