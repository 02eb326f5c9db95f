// Stands in for the third-party GlacialTreeList control and holds only what the program calls.

namespace GlacialComponents.Controls.GlacialTreeList
{
	/// <summary>
	/// A row of the tree list: a text in the tree column, an image, child nodes, and its expanded
	/// and selected state. Program nodes derive from it.
	/// </summary>
	public class GTLTreeNode
	{
		#region Members

		private string text;
		private GTLTreeNodeCollection nodes;
		private int imageIndex = -1;
		private bool canExpand;
		internal bool expanded;
		internal bool selected;
		/// <summary>
		/// The collection that holds this node, null while the node is in none
		/// </summary>
		internal GTLTreeNodeCollection container;

		#endregion Members

		#region Init

		public GTLTreeNode(string text)
		{
			this.text = text;
			nodes = new GTLTreeNodeCollection(this);
		}

		#endregion Init

		#region Properties

		/// <summary>
		/// Gets the text of the tree column
		/// </summary>
		public string Text
		{
			get { return text; }
		}

		/// <summary>
		/// Gets or sets the index of the node's image in the list's ImageList; -1 for none
		/// </summary>
		public int ImageIndex
		{
			get { return imageIndex; }
			set
			{
				imageIndex = value;
				OnChanged(false);
			}
		}

		/// <summary>
		/// Gets the child nodes
		/// </summary>
		public GTLTreeNodeCollection Nodes
		{
			get { return nodes; }
		}

		/// <summary>
		/// Gets the parent node; null for a top-level node or a node in no list
		/// </summary>
		public GTLTreeNode ParentNode
		{
			get
			{
				if (container == null)
				{
					return null;
				}
				return container.OwnerNode;
			}
		}

		/// <summary>
		/// Gets the tree list that shows this node, or null
		/// </summary>
		public GlacialTreeList TreeList
		{
			get
			{
				GTLTreeNode root = this;
				while (root.ParentNode != null)
				{
					root = root.ParentNode;
				}
				if (root.container == null)
				{
					return null;
				}
				return root.container.OwnerTree;
			}
		}

		/// <summary>
		/// Gets or sets if the node shows the expand glyph before it has children. Nodes that
		/// fill in their children on BeforeExpand set it, so they can be expanded at all.
		/// </summary>
		public bool CanExpand
		{
			get { return canExpand; }
			set
			{
				canExpand = value;
				OnChanged(false);
			}
		}

		/// <summary>
		/// Gets if the node has children or can be expanded to get them
		/// </summary>
		internal bool HasExpandGlyph
		{
			get { return canExpand || nodes.Count > 0; }
		}

		/// <summary>
		/// Gets or sets if the node is selected. Setting true makes it the only selected node of
		/// its list, as a plain click does (BeforeSelect can cancel it); false unselects it.
		/// </summary>
		public bool Selected
		{
			get { return selected; }
			set
			{
				GlacialTreeList tree = TreeList;
				if (tree != null)
				{
					tree.SetNodeSelected(this, value);
				}
				else
				{
					selected = value;
				}
			}
		}

		#endregion Properties

		#region Methods

		/// <summary>
		/// Shows the node's children; the list raises BeforeExpand first
		/// </summary>
		public void Expand()
		{
			GlacialTreeList tree = TreeList;
			if (tree != null)
			{
				tree.ExpandNode(this);
			}
			else
			{
				expanded = true;
			}
		}

		/// <summary>
		/// Hides the node's children
		/// </summary>
		public void Collapse()
		{
			if (expanded)
			{
				expanded = false;
				OnChanged(true);
			}
		}

		/// <summary>
		/// Gets the depth of the node: 0 for a top-level node, 1 for its children and so on
		/// </summary>
		public int GetNodeDepth()
		{
			int depth = 0;
			GTLTreeNode parent = ParentNode;
			while (parent != null)
			{
				depth++;
				parent = parent.ParentNode;
			}
			return depth;
		}

		/// <summary>
		/// Tells the list that shows the node to repaint, and with layout to rebuild its rows
		/// </summary>
		internal void OnChanged(bool layout)
		{
			GlacialTreeList tree = TreeList;
			if (tree != null)
			{
				tree.OnContentChanged(layout);
			}
		}

		#endregion Methods
	}
}
