using System.Collections.Generic;

namespace P2CModel.NodesLogic
{
	public class INodeCollection : List<INode>
	{
	}
}
