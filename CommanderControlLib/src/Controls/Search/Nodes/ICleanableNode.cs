namespace CommanderControlLib.Controls.Search.Nodes
{
	/// <summary>
	/// A tree node that holds something to release before it leaves the tree.
	/// </summary>
	public interface ICleanableNode
	{
		void ClearResources();
	}
}
