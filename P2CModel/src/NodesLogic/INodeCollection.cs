using System.Collections.Generic;

namespace P2CModel.NodesLogic
{
	public class INodeCollection : List<INode>
	{
		public INodeCollection()
		{
		}

		/// <summary>
		/// A collection of the one node.
		/// </summary>
		public INodeCollection(INode node)
		{
			Add(node);
		}
	}
}
