namespace P2CModel.NodesLogic
{
	/// <summary>
	/// A node that can be checked, to take it into a report.
	/// </summary>
	public abstract class CheckableNode : BaseContainerNode
	{
		private bool isChecked;

		protected CheckableNode(INode parent)
			: base(parent)
		{
		}

		public override bool IsChecked
		{
			get { return isChecked; }
			set { isChecked = value; }
		}
	}
}
