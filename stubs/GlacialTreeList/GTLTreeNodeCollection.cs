// Stands in for the third-party GlacialTreeList control and holds only what the program calls.

using System.Collections;
using System.Collections.Generic;

namespace GlacialComponents.Controls.GlacialTreeList
{
	/// <summary>
	/// The child nodes of a node, or the top-level nodes of a tree list.
	/// </summary>
	public class GTLTreeNodeCollection : IEnumerable<GTLTreeNode>
	{
		private List<GTLTreeNode> list = new List<GTLTreeNode>();
		private GTLTreeNode ownerNode;
		private GlacialTreeList ownerTree;

		internal GTLTreeNodeCollection(GTLTreeNode ownerNode)
		{
			this.ownerNode = ownerNode;
		}

		internal GTLTreeNodeCollection(GlacialTreeList ownerTree)
		{
			this.ownerTree = ownerTree;
		}

		#region Properties

		internal GTLTreeNode OwnerNode
		{
			get { return ownerNode; }
		}

		internal GlacialTreeList OwnerTree
		{
			get { return ownerTree; }
		}

		public int Count
		{
			get { return list.Count; }
		}

		public GTLTreeNode this[int index]
		{
			get { return list[index]; }
		}

		#endregion Properties

		#region Methods

		public int Add(GTLTreeNode node)
		{
			node.container = this;
			list.Add(node);
			Changed();
			return list.Count - 1;
		}

		public void AddRange(GTLTreeNode[] nodes)
		{
			foreach (GTLTreeNode node in nodes)
			{
				node.container = this;
				list.Add(node);
			}
			Changed();
		}

		/// <summary>
		/// Empties the collection; the nodes and their descendants stop being selected
		/// </summary>
		public void Clear()
		{
			GlacialTreeList tree = Tree;
			foreach (GTLTreeNode node in list)
			{
				if (tree != null)
				{
					tree.OnNodeRemoving(node);
				}
				node.container = null;
			}
			list.Clear();
			Changed();
		}

		public IEnumerator<GTLTreeNode> GetEnumerator()
		{
			return list.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return list.GetEnumerator();
		}

		private GlacialTreeList Tree
		{
			get
			{
				if (ownerTree != null)
				{
					return ownerTree;
				}
				return ownerNode.TreeList;
			}
		}

		private void Changed()
		{
			GlacialTreeList tree = Tree;
			if (tree != null)
			{
				tree.OnContentChanged(true);
			}
		}

		#endregion Methods
	}
}
