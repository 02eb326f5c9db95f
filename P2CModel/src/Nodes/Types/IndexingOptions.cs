using P2CModel.NodesLogic;

namespace P2CModel.Nodes.Types
{
	/// <summary>
	/// What the file sorting wizard chose: the nodes to index and whether the files of their
	/// sub-folders are indexed too.
	/// </summary>
	public class IndexingOptions
	{
		public INodeCollection Nodes = new INodeCollection();
		public bool DeepEnumerate;
	}
}
