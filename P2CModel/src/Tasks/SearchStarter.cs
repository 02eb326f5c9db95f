using System.Collections.Generic;
using P2CModel.NodesLogic;
using P2CModel.Tasks.Storage;

namespace P2CModel.Tasks
{
	/// <summary>
	/// What a search looks for and where: a keyword and the nodes to search in, with the node
	/// types of those nodes.
	/// </summary>
	public class SearchStarter
	{
		private string keyword;
		private List<INode> nodes;
		private List<string> baseNodeTypes = new List<string>();

		public SearchStarter(string keyword, IEnumerable<INode> nodes)
		{
			this.keyword = keyword;
			this.nodes = new List<INode>(nodes);
			foreach (INode node in this.nodes)
			{
				foreach (string nodeType in NodeTypeAttribute.GetNodeTypes(node))
				{
					if (!baseNodeTypes.Contains(nodeType))
					{
						baseNodeTypes.Add(nodeType);
					}
				}
			}
		}

		public string Keyword
		{
			get { return keyword; }
		}

		public List<INode> Nodes
		{
			get { return nodes; }
		}

		public List<string> BaseNodeTypes
		{
			get { return baseNodeTypes; }
		}

		/// <summary>
		/// Starts the search in the model's TaskPool.
		/// </summary>
		public SearchTask Start()
		{
			SearchTask task = new SearchTask(this);
			Model.Model.MainModel.TaskPool.Add(task);
			return task;
		}
	}
}
