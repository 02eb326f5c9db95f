namespace P2CModel.NodesLogic
{
	/// <summary>
	/// The reader of a node whose children are not read: it has none, or they are added as they
	/// are made.
	/// </summary>
	public class LeafNodeReader : BaseContainerNodeReader
	{
		public LeafNodeReader(BaseContainerNode node)
			: base(node)
		{
		}

		protected override void ReadNodes()
		{
		}
	}
}
