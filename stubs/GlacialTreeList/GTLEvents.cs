// Stands in for the third-party GlacialTreeList control and holds only what the program calls.

using System;

namespace GlacialComponents.Controls.GlacialTreeList
{
	/// <summary>
	/// Arguments of an event about one node (BeforeExpand).
	/// </summary>
	public class GTLEventArgs : EventArgs
	{
		private GTLTreeNode treeNode;

		public GTLEventArgs(GTLTreeNode treeNode)
		{
			this.treeNode = treeNode;
		}

		/// <summary>
		/// Gets the node the event is about
		/// </summary>
		public GTLTreeNode TreeNode
		{
			get { return treeNode; }
		}
	}

	/// <summary>
	/// Arguments of BeforeSelect: setting Cancel keeps the node from being selected.
	/// </summary>
	public class GTLBeforeSelectEventArgs : GTLEventArgs
	{
		private bool cancel;

		public GTLBeforeSelectEventArgs(GTLTreeNode treeNode)
			: base(treeNode)
		{
		}

		/// <summary>
		/// Gets or sets if the selection of the node is cancelled
		/// </summary>
		public bool Cancel
		{
			get { return cancel; }
			set { cancel = value; }
		}
	}

	/// <summary>
	/// Arguments of NodeClicked.
	/// </summary>
	public class GTLClickedEventArgs : EventArgs
	{
		private GTLTreeNode node;

		public GTLClickedEventArgs(GTLTreeNode node)
		{
			this.node = node;
		}

		/// <summary>
		/// Gets the node that was clicked
		/// </summary>
		public GTLTreeNode Node
		{
			get { return node; }
		}
	}

	public delegate void GTLEventHandler(object source, GTLEventArgs args);

	public delegate void GTLBeforeSelectDelegate(object source, GTLBeforeSelectEventArgs args);

	public delegate void GTLClickedEventHandler(object source, GTLClickedEventArgs args);
}
