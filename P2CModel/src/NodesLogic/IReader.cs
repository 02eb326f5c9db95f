namespace P2CModel.NodesLogic
{
	/// <summary>
	/// Reads the children of one node.
	/// </summary>
	public interface IReader
	{
		void Read();
	}
}
