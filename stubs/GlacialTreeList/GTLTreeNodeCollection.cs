// Stands in for the third-party GlacialTreeList control and holds only what the program calls.

using System;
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
			Attach(node);
			list.Add(node);
			Changed();
			return list.Count - 1;
		}

		public GTLTreeNode Add(string text)
		{
			GTLTreeNode node = new GTLTreeNode(text);
			Add(node);
			return node;
		}

		public void AddRange(GTLTreeNode[] nodes)
		{
			foreach (GTLTreeNode node in nodes)
			{
				Attach(node);
				list.Add(node);
			}
			Changed();
		}

		public void Insert(int index, GTLTreeNode node)
		{
			Attach(node);
			list.Insert(Math.Min(index, list.Count), node);
			Changed();
		}

		public void Remove(GTLTreeNode node)
		{
			int index = list.IndexOf(node);
			if (index >= 0)
			{
				RemoveAt(index);
			}
		}

		public void RemoveAt(int index)
		{
			GTLTreeNode node = list[index];
			Detach(node);
			list.RemoveAt(index);
			Changed();
		}

		public void Clear()
		{
			foreach (GTLTreeNode node in list)
			{
				Detach(node);
			}
			list.Clear();
			Changed();
		}

		public bool Contains(GTLTreeNode node)
		{
			return list.Contains(node);
		}

		public int IndexOf(GTLTreeNode node)
		{
			return list.IndexOf(node);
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

		private void Attach(GTLTreeNode node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			// A node lives in one collection: adding it here takes it out of the one it was in.
			if (node.container != null)
			{
				node.container.Remove(node);
			}
			node.container = this;
		}

		private void Detach(GTLTreeNode node)
		{
			GlacialTreeList tree = Tree;
			if (tree != null)
			{
				tree.OnNodeRemoving(node);
			}
			node.container = null;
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
