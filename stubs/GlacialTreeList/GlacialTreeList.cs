// Stands in for the third-party GlacialTreeList control and holds only what the program calls.

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace GlacialComponents.Controls.GlacialTreeList
{
	/// <summary>
	/// A tree of rows with columns: each node shows its image and text in the first column,
	/// indented by its depth behind a +/- glyph.
	/// Nodes are selected by click, Ctrl+click and Shift+click; a vertical scroll bar scrolls
	/// the rows.
	/// </summary>
	public class GlacialTreeList : Control
	{
		#region Events

		/// <summary>
		/// Raised before a node is selected; the handler can cancel it
		/// </summary>
		public event GTLBeforeSelectDelegate BeforeSelect;

		/// <summary>
		/// Raised after a node has been selected
		/// </summary>
		public event TreeViewEventHandler AfterSelect;

		/// <summary>
		/// Raised before a node's children are shown, so the handler can fill them in
		/// </summary>
		public event GTLEventHandler BeforeExpand;

		/// <summary>
		/// Raised when a node is clicked, after the selection has changed
		/// </summary>
		public event GTLClickedEventHandler NodeClicked;

		#endregion Events

		#region Members

		/// <summary>
		/// Pixels a level of depth indents the first column; the +/- glyph sits in that space
		/// </summary>
		const int Indent = 16;
		const int GlyphSize = 8;
		const int TextMargin = 3;

		GTLTreeNodeCollection nodes;
		GTLColumnCollection columns;
		SelectedGTLTreeNodeCollection selectedNodes = new SelectedGTLTreeNodeCollection();
		ImageList imageList;
		VScrollBar vScrollBar = new VScrollBar();

		/// <summary>
		/// The rows shown: the nodes whose ancestors are all expanded, top to bottom
		/// </summary>
		List<GTLTreeNode> rows = new List<GTLTreeNode>();
		bool rowsDirty;
		int updateCount;
		int topRow;
		/// <summary>
		/// The node a Shift+click range starts from: the last node clicked without Shift
		/// </summary>
		GTLTreeNode anchorNode;
		GTLTreeNode hotNode;

		bool multiSelect;
		bool headerVisible = true;
		int headerHeight = 20;
		bool snapLastColumn;
		GTLShadedColumnModes shadedColumnMode = GTLShadedColumnModes.None;
		Color gridColor = SystemColors.Control;
		Color hotTrackingColor = SystemColors.HotTrack;
		Color selectionColor = SystemColors.Highlight;
		Color selectedTextColor = SystemColors.HighlightText;
		Color unfocusedSelectionColor = SystemColors.Control;
		Color unfocusedSelectionTextColor = SystemColors.ControlText;

		#endregion Members

		#region Init

		public GlacialTreeList()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer |
				ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
			nodes = new GTLTreeNodeCollection(this);
			columns = new GTLColumnCollection(this);
			BackColor = SystemColors.Window;
			ForeColor = SystemColors.WindowText;

			vScrollBar.Dock = DockStyle.Right;
			vScrollBar.Visible = false;
			vScrollBar.TabStop = false;
			vScrollBar.ValueChanged += new EventHandler(vScrollBar_ValueChanged);
			Controls.Add(vScrollBar);
		}

		#endregion Init

		#region Properties

		/// <summary>
		/// Gets the top-level nodes
		/// </summary>
		public GTLTreeNodeCollection Nodes
		{
			get { return nodes; }
		}

		/// <summary>
		/// Gets the columns
		/// </summary>
		public GTLColumnCollection Columns
		{
			get { return columns; }
		}

		/// <summary>
		/// Gets the selected nodes in the order they were selected
		/// </summary>
		public SelectedGTLTreeNodeCollection SelectedNodes
		{
			get { return selectedNodes; }
		}

		/// <summary>
		/// Gets or sets the images that nodes name by index
		/// </summary>
		public ImageList ImageList
		{
			get { return imageList; }
			set
			{
				imageList = value;
				OnContentChanged(true);
			}
		}

		/// <summary>
		/// Gets or sets if Ctrl+click and Shift+click select several nodes
		/// </summary>
		public bool MultiSelect
		{
			get { return multiSelect; }
			set { multiSelect = value; }
		}

		/// <summary>
		/// The program hides the header, so the stand-in paints none and only keeps this
		/// </summary>
		public bool HeaderVisible
		{
			get { return headerVisible; }
			set { headerVisible = value; }
		}

		public int HeaderHeight
		{
			get { return headerHeight; }
			set { headerHeight = value; }
		}

		/// <summary>
		/// Gets or sets if the last column takes all the width the others leave
		/// </summary>
		public bool SnapLastColumn
		{
			get { return snapLastColumn; }
			set
			{
				snapLastColumn = value;
				OnContentChanged(false);
			}
		}

		public GTLShadedColumnModes ShadedColumnMode
		{
			get { return shadedColumnMode; }
			set { shadedColumnMode = value; }
		}

		/// <summary>
		/// Gets or sets the colour of the lines between columns
		/// </summary>
		public Color GridColor
		{
			get { return gridColor; }
			set
			{
				gridColor = value;
				OnContentChanged(false);
			}
		}

		/// <summary>
		/// Gets or sets the text colour of the unselected row under the mouse
		/// </summary>
		public Color HotTrackingColor
		{
			get { return hotTrackingColor; }
			set
			{
				hotTrackingColor = value;
				OnContentChanged(false);
			}
		}

		/// <summary>
		/// Gets or sets the background of selected rows while the list has the focus
		/// </summary>
		public Color SelectionColor
		{
			get { return selectionColor; }
			set
			{
				selectionColor = value;
				OnContentChanged(false);
			}
		}

		/// <summary>
		/// Gets or sets the text colour of selected rows while the list has the focus
		/// </summary>
		public Color SelectedTextColor
		{
			get { return selectedTextColor; }
			set
			{
				selectedTextColor = value;
				OnContentChanged(false);
			}
		}

		/// <summary>
		/// Gets or sets the background of selected rows while the list has no focus
		/// </summary>
		public Color UnfocusedSelectionColor
		{
			get { return unfocusedSelectionColor; }
			set
			{
				unfocusedSelectionColor = value;
				OnContentChanged(false);
			}
		}

		/// <summary>
		/// Gets or sets the text colour of selected rows while the list has no focus
		/// </summary>
		public Color UnfocusedSelectionTextColor
		{
			get { return unfocusedSelectionTextColor; }
			set
			{
				unfocusedSelectionTextColor = value;
				OnContentChanged(false);
			}
		}

		int RowHeight
		{
			get
			{
				int height = Font.Height;
				if (imageList != null)
				{
					height = Math.Max(height, imageList.ImageSize.Height);
				}
				return height + 4;
			}
		}

		/// <summary>
		/// Gets the width left of the scroll bar
		/// </summary>
		int ContentWidth
		{
			get { return ClientSize.Width - (vScrollBar.Visible ? vScrollBar.Width : 0); }
		}

		/// <summary>
		/// Gets the number of whole rows that fit
		/// </summary>
		int VisibleRowCount
		{
			get { return Math.Max(1, ClientSize.Height / RowHeight); }
		}

		#endregion Properties

		#region Methods

		/// <summary>
		/// Stops repainting until EndUpdate, for adding many nodes
		/// </summary>
		public void BeginUpdate()
		{
			updateCount++;
		}

		public void EndUpdate()
		{
			if (updateCount > 0)
			{
				updateCount--;
			}
			if (updateCount == 0)
			{
				OnContentChanged(rowsDirty);
			}
		}

		/// <summary>
		/// Hides the children of every node
		/// </summary>
		public void CollapseAll()
		{
			CollapseAll(nodes);
			OnContentChanged(true);
		}

		void CollapseAll(GTLTreeNodeCollection collection)
		{
			foreach (GTLTreeNode node in collection)
			{
				node.expanded = false;
				CollapseAll(node.Nodes);
			}
		}

		/// <summary>
		/// Gets the node of the row at a point of the control, or null
		/// </summary>
		public GTLTreeNode GetNodeAt(int x, int y)
		{
			if (x < 0 || x >= ContentWidth)
			{
				return null;
			}
			int row = RowAt(y);
			if (row < 0)
			{
				return null;
			}
			return rows[row];
		}

		/// <summary>
		/// Shows a node's children, raising BeforeExpand first
		/// </summary>
		internal void ExpandNode(GTLTreeNode node)
		{
			if (node.expanded)
			{
				return;
			}
			OnBeforeExpand(new GTLEventArgs(node));
			node.expanded = true;
			OnContentChanged(true);
		}

		internal void SetNodeSelected(GTLTreeNode node, bool value)
		{
			if (value)
			{
				SelectOnly(node);
				anchorNode = node;
			}
			else if (node.selected)
			{
				selectedNodes.Remove(node);
			}
			OnContentChanged(false);
		}

		/// <summary>
		/// Called by the collections before a node leaves the list: it and its descendants stop
		/// being selected, hot or the Shift anchor
		/// </summary>
		internal void OnNodeRemoving(GTLTreeNode node)
		{
			if (node.selected)
			{
				selectedNodes.Remove(node);
			}
			if (node == anchorNode)
			{
				anchorNode = null;
			}
			if (node == hotNode)
			{
				hotNode = null;
			}
			foreach (GTLTreeNode child in node.Nodes)
			{
				OnNodeRemoving(child);
			}
		}

		/// <summary>
		/// Called when nodes, columns or looks change: with layout the rows are rebuilt. Nothing
		/// is done between BeginUpdate and EndUpdate.
		/// </summary>
		internal void OnContentChanged(bool layout)
		{
			if (layout)
			{
				rowsDirty = true;
			}
			if (updateCount > 0)
			{
				return;
			}
			if (rowsDirty)
			{
				UpdateRows();
			}
			Invalidate();
		}

		void EnsureRows()
		{
			if (rowsDirty)
			{
				UpdateRows();
			}
		}

		void UpdateRows()
		{
			rows.Clear();
			AddRows(nodes);
			rowsDirty = false;
			UpdateScrollBar();
		}

		void AddRows(GTLTreeNodeCollection collection)
		{
			foreach (GTLTreeNode node in collection)
			{
				rows.Add(node);
				if (node.expanded)
				{
					AddRows(node.Nodes);
				}
			}
		}

		void UpdateScrollBar()
		{
			int visible = VisibleRowCount;
			if (rows.Count > visible)
			{
				topRow = Math.Max(0, Math.Min(topRow, rows.Count - visible));
				vScrollBar.Minimum = 0;
				vScrollBar.Maximum = rows.Count - 1;
				vScrollBar.LargeChange = visible;
				vScrollBar.SmallChange = 1;
				vScrollBar.Value = topRow;
				vScrollBar.Visible = true;
			}
			else
			{
				topRow = 0;
				vScrollBar.Visible = false;
			}
		}

		void ScrollTo(int row)
		{
			int max = Math.Max(0, rows.Count - VisibleRowCount);
			row = Math.Max(0, Math.Min(row, max));
			if (row != topRow)
			{
				topRow = row;
				if (vScrollBar.Visible)
				{
					vScrollBar.Value = row;
				}
				Invalidate();
			}
		}

		/// <summary>
		/// Gets the index in rows of the row at y, or -1
		/// </summary>
		int RowAt(int y)
		{
			EnsureRows();
			if (y < 0)
			{
				return -1;
			}
			int row = topRow + y / RowHeight;
			if (row >= rows.Count)
			{
				return -1;
			}
			return row;
		}

		/// <summary>
		/// Gets the widths of the columns; with no columns the tree column takes the whole width
		/// </summary>
		int[] GetColumnWidths()
		{
			int width = ContentWidth;
			if (columns.Count == 0)
			{
				return new int[] { width };
			}
			int[] widths = new int[columns.Count];
			int used = 0;
			for (int i = 0; i < columns.Count; i++)
			{
				widths[i] = columns[i].Width;
				if (i < columns.Count - 1)
				{
					used += widths[i];
				}
			}
			if (snapLastColumn && width - used > 0)
			{
				widths[columns.Count - 1] = width - used;
			}
			return widths;
		}

		/// <summary>
		/// Gets the left edge of a node's +/- glyph slot in the tree column
		/// </summary>
		int GlyphLeft(GTLTreeNode node)
		{
			return node.GetNodeDepth() * Indent;
		}

		/// <summary>
		/// Changes the selection as a click with the given modifier keys does
		/// </summary>
		void ClickSelect(GTLTreeNode node, Keys modifiers)
		{
			bool control = multiSelect && (modifiers & Keys.Control) == Keys.Control;
			bool shift = multiSelect && (modifiers & Keys.Shift) == Keys.Shift;
			int anchorRow = anchorNode == null ? -1 : rows.IndexOf(anchorNode);
			if (shift && anchorRow >= 0)
			{
				// The range runs from the anchor to the clicked node, selected in that order.
				int clickedRow = rows.IndexOf(node);
				if (!control)
				{
					selectedNodes.Clear();
				}
				int step = anchorRow <= clickedRow ? 1 : -1;
				for (int i = anchorRow; ; i += step)
				{
					TrySelect(rows[i]);
					if (i == clickedRow)
					{
						break;
					}
				}
			}
			else if (control)
			{
				if (node.selected)
				{
					selectedNodes.Remove(node);
				}
				else
				{
					TrySelect(node);
				}
				anchorNode = node;
			}
			else
			{
				SelectOnly(node);
				anchorNode = node;
			}
			Invalidate();
		}

		/// <summary>
		/// Adds a node to the selection unless BeforeSelect cancels it
		/// </summary>
		bool TrySelect(GTLTreeNode node)
		{
			if (node.selected)
			{
				return true;
			}
			GTLBeforeSelectEventArgs args = new GTLBeforeSelectEventArgs(node);
			OnBeforeSelect(args);
			if (args.Cancel)
			{
				return false;
			}
			selectedNodes.Add(node);
			OnAfterSelect(new TreeViewEventArgs(null));
			return true;
		}

		/// <summary>
		/// Makes a node the only selected one unless BeforeSelect cancels it
		/// </summary>
		void SelectOnly(GTLTreeNode node)
		{
			if (node.selected && selectedNodes.Count == 1)
			{
				return;
			}
			GTLBeforeSelectEventArgs args = new GTLBeforeSelectEventArgs(node);
			OnBeforeSelect(args);
			if (args.Cancel)
			{
				return;
			}
			selectedNodes.Clear();
			selectedNodes.Add(node);
			OnAfterSelect(new TreeViewEventArgs(null));
		}

		void ToggleExpand(GTLTreeNode node)
		{
			if (node.expanded)
			{
				node.Collapse();
			}
			else
			{
				ExpandNode(node);
			}
		}

		protected virtual void OnBeforeSelect(GTLBeforeSelectEventArgs args)
		{
			if (BeforeSelect != null)
			{
				BeforeSelect(this, args);
			}
		}

		protected virtual void OnAfterSelect(TreeViewEventArgs args)
		{
			if (AfterSelect != null)
			{
				AfterSelect(this, args);
			}
		}

		protected virtual void OnBeforeExpand(GTLEventArgs args)
		{
			if (BeforeExpand != null)
			{
				BeforeExpand(this, args);
			}
		}

		protected virtual void OnNodeClicked(GTLClickedEventArgs args)
		{
			if (NodeClicked != null)
			{
				NodeClicked(this, args);
			}
		}

		#endregion Methods

		#region Input

		/// <summary>
		/// A left click on the +/- glyph expands or collapses; elsewhere on a row it selects and
		/// raises NodeClicked. Other buttons only take the focus and leave the selection.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (CanFocus && !Focused)
			{
				Focus();
			}
			if (e.Button == MouseButtons.Left)
			{
				GTLTreeNode node = GetNodeAt(e.X, e.Y);
				if (node != null)
				{
					int glyphLeft = GlyphLeft(node);
					int[] widths = GetColumnWidths();
					if (node.HasExpandGlyph && e.X >= glyphLeft && e.X < glyphLeft + Indent && e.X < widths[0])
					{
						ToggleExpand(node);
					}
					else
					{
						ClickSelect(node, Control.ModifierKeys);
						OnNodeClicked(new GTLClickedEventArgs(node));
					}
				}
			}
			base.OnMouseDown(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			GTLTreeNode node = GetNodeAt(e.X, e.Y);
			if (node != hotNode)
			{
				hotNode = node;
				Invalidate();
			}
			base.OnMouseMove(e);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			if (hotNode != null)
			{
				hotNode = null;
				Invalidate();
			}
			base.OnMouseLeave(e);
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			EnsureRows();
			ScrollTo(topRow - e.Delta / 120 * SystemInformation.MouseWheelScrollLines);
			base.OnMouseWheel(e);
		}

		void vScrollBar_ValueChanged(object sender, EventArgs e)
		{
			if (vScrollBar.Value != topRow)
			{
				topRow = vScrollBar.Value;
				Invalidate();
			}
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			EnsureRows();
			UpdateScrollBar();
		}

		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged(e);
			OnContentChanged(true);
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			Invalidate();
		}

		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus(e);
			Invalidate();
		}

		#endregion Input

		#region Painting

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			EnsureRows();
			g.Clear(BackColor);

			int width = ContentWidth;
			int rowHeight = RowHeight;
			int[] widths = GetColumnWidths();

			// lines between columns, under the rows so that selected rows cover them
			using (Pen gridPen = new Pen(gridColor))
			{
				int x = 0;
				for (int c = 0; c < widths.Length - 1; c++)
				{
					x += widths[c];
					g.DrawLine(gridPen, x - 1, 0, x - 1, ClientSize.Height);
				}
			}

			for (int i = topRow; i < rows.Count; i++)
			{
				int y = (i - topRow) * rowHeight;
				if (y >= ClientSize.Height)
				{
					break;
				}
				PaintRow(g, rows[i], new Rectangle(0, y, width, rowHeight), widths[0]);
			}
			base.OnPaint(e);
		}

		/// <summary>
		/// Paints a row's background and its tree column: the +/- glyph and image behind the
		/// depth's indent, then the text. Nodes have no texts in the other columns.
		/// </summary>
		void PaintRow(Graphics g, GTLTreeNode node, Rectangle bounds, int treeColumnWidth)
		{
			Color textColor = ForeColor;
			if (node.selected)
			{
				using (Brush brush = new SolidBrush(Focused ? selectionColor : unfocusedSelectionColor))
				{
					g.FillRectangle(brush, bounds);
				}
				textColor = Focused ? selectedTextColor : unfocusedSelectionTextColor;
			}
			else if (node == hotNode)
			{
				textColor = hotTrackingColor;
			}

			Rectangle cell = new Rectangle(bounds.X, bounds.Y, treeColumnWidth, bounds.Height);
			if (cell.Width > 0)
			{
				g.SetClip(cell);
				int x = cell.X + GlyphLeft(node);
				if (node.HasExpandGlyph)
				{
					PaintGlyph(g, node.expanded, new Rectangle(x + (Indent - GlyphSize) / 2, cell.Y + (cell.Height - GlyphSize) / 2, GlyphSize, GlyphSize));
				}
				x += Indent;
				if (imageList != null && node.ImageIndex >= 0 && node.ImageIndex < imageList.Images.Count)
				{
					Size imageSize = imageList.ImageSize;
					imageList.Draw(g, x, cell.Y + (cell.Height - imageSize.Height) / 2, node.ImageIndex);
					x += imageSize.Width;
				}
				PaintText(g, node.Text, new Rectangle(x, cell.Y, cell.Right - x, cell.Height), textColor);
				g.ResetClip();
			}

			if (Focused && node == anchorNode)
			{
				ControlPaint.DrawFocusRectangle(g, bounds);
			}
		}

		void PaintGlyph(Graphics g, bool expanded, Rectangle box)
		{
			using (Brush brush = new SolidBrush(SystemColors.Window))
			{
				g.FillRectangle(brush, box);
			}
			using (Pen pen = new Pen(SystemColors.GrayText))
			{
				g.DrawRectangle(pen, box);
			}
			using (Pen pen = new Pen(SystemColors.WindowText))
			{
				int middleY = box.Y + box.Height / 2;
				int middleX = box.X + box.Width / 2;
				g.DrawLine(pen, box.X + 2, middleY, box.Right - 2, middleY);
				if (!expanded)
				{
					g.DrawLine(pen, middleX, box.Y + 2, middleX, box.Bottom - 2);
				}
			}
		}

		void PaintText(Graphics g, string text, Rectangle bounds, Color color)
		{
			if (string.IsNullOrEmpty(text) || bounds.Width <= TextMargin)
			{
				return;
			}
			Rectangle textBounds = new Rectangle(bounds.X + TextMargin, bounds.Y, bounds.Width - TextMargin, bounds.Height);
			TextRenderer.DrawText(g, text, Font, textBounds, color,
				TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine |
				TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
		}

		#endregion Painting
	}
}
