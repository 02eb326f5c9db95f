using cmn.Interfaces.CaseDB;
using P2CModel.NodesLogic;

namespace P2CModel.Nodes.Types
{
	/// <summary>
	/// An index result as a node, of the case data that holds it; made without a parent to hand
	/// an indexed storage node's result on.
	/// </summary>
	public class IndexResultNode : BaseContainerNode
	{
		private IndexResult indexResult;

		public IndexResultNode(INode parent, IndexResult indexResult, CaseDBProvider provider)
			: base(parent)
		{
			this.indexResult = indexResult;
		}

		public override string Name
		{
			get { return indexResult.Name; }
		}

		public override string IconName
		{
			get { return "file"; }
		}

		public IndexResult IndexResult
		{
			get { return indexResult; }
		}

		/// <summary>
		/// The URL of the indexed file's node as the case data holds it.
		/// </summary>
		public string URLfromDB
		{
			get { return indexResult.URL; }
		}

		protected override IReader CreateReader()
		{
			return new LeafNodeReader(this);
		}
	}
}
