/*
 * A leaf of the search results tree, made one per hit by SubUrlTreeNode.FillInChilds. It keeps the
 * hit together with the stream data it came from.
 */
using GlacialComponents.Controls.GlacialTreeList;
using P2CModel.Tasks;

namespace CommanderControlLib.Controls.Search.Nodes
{
	/// <summary>
	/// A hit: its offset and length in the stream of its SubUrlData.
	/// </summary>
	public class PositionTreeNode : GTLTreeNode
	{
		private SubUrlData subUrlData;
		private SearchPosition searchPosition;

		public PositionTreeNode(SubUrlData subUrlData, SearchPosition searchPosition)
			: base(string.Format(Common.ResourceManager.GetHeader("SearchControl.PositionNode"), searchPosition.Position, searchPosition.Length))
		{
			this.subUrlData = subUrlData;
			this.searchPosition = searchPosition;
			// ImageKeeper gives this name's index in the shared list, first adding a blank
			// placeholder if the list lacks it.
			ImageIndex = Common.ImageKeeper.GetIconIndex("search_position");
		}

		public SubUrlData SubUrlData
		{
			get { return subUrlData; }
		}

		public SearchPosition SearchPosition
		{
			get { return searchPosition; }
		}
	}
}
