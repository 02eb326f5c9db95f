using GlacialComponents.Controls.GlacialTreeList;
using P2CModel.Tasks;

namespace CommanderControlLib.Controls.Search.Nodes
{
	/// <summary>
	/// A stream with hits: shows its name and hit count; expanding it shows a PositionTreeNode
	/// for each hit.
	/// </summary>
	public class SubUrlTreeNode : GTLTreeNode
	{
		private SubUrlData subUrlData;

		public SubUrlTreeNode(SubUrlData subUrlData)
			: base(string.Format(Common.ResourceManager.GetHeader("SearchControl.SubUrlNode"), subUrlData.StreamName, subUrlData.Positions.Count))
		{
			this.subUrlData = subUrlData;
			ImageIndex = Common.ImageKeeper.GetIconIndex("stream");
			CanExpand = subUrlData.Positions.Count > 0;
		}

		public string SubUrl
		{
			get { return subUrlData.SubUrl; }
		}

		public string StreamName
		{
			get { return subUrlData.StreamName; }
		}

		/// <summary>
		/// Makes the child nodes once, when the node is first expanded.
		/// </summary>
		public void FillInChilds()
		{
			if (Nodes.Count == 0)
			{
				foreach (SearchPosition position in subUrlData.Positions)
				{
					Nodes.Add(new PositionTreeNode(subUrlData, position));
				}
			}
		}
	}
}
