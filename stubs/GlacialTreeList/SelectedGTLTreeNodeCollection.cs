// Stands in for the third-party GlacialTreeList control and holds only what the program calls.

using System.Collections;
using System.Collections.Generic;

namespace GlacialComponents.Controls.GlacialTreeList
{
	/// <summary>
	/// The selected nodes of a tree list, in the order they were selected. The list changes it;
	/// callers read it.
	/// </summary>
	public class SelectedGTLTreeNodeCollection : IEnumerable<GTLTreeNode>
	{
		private List<GTLTreeNode> list = new List<GTLTreeNode>();

		internal SelectedGTLTreeNodeCollection()
		{
		}

		public int Count
		{
			get { return list.Count; }
		}

		public GTLTreeNode this[int index]
		{
			get { return list[index]; }
		}

		public IEnumerator<GTLTreeNode> GetEnumerator()
		{
			return list.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return list.GetEnumerator();
		}

		internal void Add(GTLTreeNode node)
		{
			node.selected = true;
			list.Add(node);
		}

		internal void Remove(GTLTreeNode node)
		{
			node.selected = false;
			list.Remove(node);
		}

		internal void Clear()
		{
			foreach (GTLTreeNode node in list)
			{
				node.selected = false;
			}
			list.Clear();
		}
	}
}
