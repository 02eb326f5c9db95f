namespace P2CModel.NodesLogic
{
	/// <summary>
	/// A file system root that shows the smart analyser when it holds a system.
	/// </summary>
	public interface IHasSmartAnalyzerNode
	{
		bool HasSmartAnalyzer { get; }
	}
}
