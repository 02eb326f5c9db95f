using System.Windows.Forms;
using P2CModel.NodesLogic;

namespace CommanderControlLib.GridControls
{
	/// <summary>
	/// A row of a grid of nodes (a ListView in details view) carrying its node; it gives the
	/// nodes of the rows selected in its grid.
	/// </summary>
	public class BaseGridItem : ListViewItem
	{
		private INode node;

		public BaseGridItem(INode node)
			: base(node.Name)
		{
			this.node = node;
		}

		public INode Node
		{
			get { return node; }
		}

		public INodeCollection SelectedNodes
		{
			get
			{
				INodeCollection nodes = new INodeCollection();
				foreach (ListViewItem item in ListView.SelectedItems)
				{
					BaseGridItem gridItem = item as BaseGridItem;
					if (gridItem != null)
					{
						nodes.Add(gridItem.Node);
					}
				}
				return nodes;
			}
		}
	}
}
