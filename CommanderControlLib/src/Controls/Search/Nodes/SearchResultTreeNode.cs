using GlacialComponents.Controls.GlacialTreeList;
using P2CModel.Tasks;

namespace CommanderControlLib.Controls.Search.Nodes
{
	/// <summary>
	/// A search result: shows its URL; expanding it shows a SubUrlTreeNode for each stream with hits.
	/// </summary>
	public class SearchResultTreeNode : GTLTreeNode, ICleanableNode
	{
		private SearchResultData data;

		public SearchResultTreeNode(SearchResultData data)
			: base(data.Url)
		{
			this.data = data;
			ImageIndex = Common.ImageKeeper.GetIconIndex("search_result");
			CanExpand = data.SubUrls.Count > 0;
		}

		public SearchResultData Data
		{
			get { return data; }
		}

		/// <summary>
		/// Makes the child nodes once, when the node is first expanded.
		/// </summary>
		public void FillInChilds()
		{
			if (Nodes.Count == 0)
			{
				foreach (SubUrlData subUrl in data.SubUrls)
				{
					Nodes.Add(new SubUrlTreeNode(subUrl));
				}
			}
		}

		/// <summary>
		/// Drops the child nodes made on expanding.
		/// </summary>
		public void ClearResources()
		{
			if (Nodes.Count > 0)
			{
				Nodes.Clear();
			}
		}
	}
}
