using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows.Forms;
using CommanderControlLib.GridControls;
using P2CModel.Model;
using P2CModel.NodesLogic;

namespace CommanderControlLib.NodeControls.ContextMenus
{
    /// <summary>
    /// A node's context menu. Shown for a grid row (Owner a BaseGridItem) with several rows
    /// selected, it holds the multi-select items for the selection in place of its own; in a
    /// grid it can write the grid to a CSV file, and it adds nodes to the report or removes them.
    /// </summary>
    public class CsvExportableContextMenu
    {
        protected INode node;
        protected ContextMenuStrip contextMenu = new ContextMenuStrip();
        protected List<ToolStripItem> multiSelectItems = new List<ToolStripItem>();
        /// <summary>
        /// The grid row the menu is shown for, which gives the selection; null for a tree node.
        /// </summary>
        protected BaseGridItem multiSelectProvider;
        protected ToolStripMenuItem menuItemExportInfo;
        protected ToolStripMenuItem menuItemAddToReport;
        protected ToolStripMenuItem menuItemRemoveFromReport;
        /// <summary>
        /// The leading grid columns left out of the CSV file.
        /// </summary>
        protected int columnOffset = 0;
        private object owner;

        public CsvExportableContextMenu(INode node)
        {
            this.node = node;
            this.menuItemExportInfo = new ToolStripMenuItem(
                Common.ResourceManager.GetHeader("CsvExportableContextMenu.menuItemExportInfo"),
                Common.ImageKeeper.GetImage("csv"),
                new EventHandler(this.ExportInfo));
            this.menuItemAddToReport = new ToolStripMenuItem(
                Common.ResourceManager.GetHeader("CsvExportableContextMenu.menuItemAddToReport"),
                Common.ImageKeeper.GetImage("check"),
                new EventHandler(this.CheckNodes));
            this.menuItemRemoveFromReport = new ToolStripMenuItem(
                Common.ResourceManager.GetHeader("CsvExportableContextMenu.menuItemRemoveFromReport"),
                Common.ImageKeeper.GetImage("uncheck"),
                new EventHandler(this.CheckNodes));
            this.contextMenu.Opening += new CancelEventHandler(this.OpeningContextMenu);
        }

        public ContextMenuStrip ContextMenu
        {
            get { return contextMenu; }
        }

        /// <summary>
        /// What the menu is shown for: a grid row (BaseGridItem) or a tree node.
        /// </summary>
        public object Owner
        {
            get { return owner; }
            set
            {
                owner = value;
                multiSelectProvider = value as BaseGridItem;
            }
        }

        /// <summary>
        /// With several nodes selected the menu holds the multi-select items, as CheckMenus
        /// leaves them; for one grid row it holds the CSV export too.
        /// </summary>
        protected virtual void OpeningContextMenu(object sender, CancelEventArgs e)
        {
            if (multiSelectProvider != null && multiSelectProvider.SelectedNodes.Count > 1)
            {
                CheckMenus();
                this.contextMenu.Items.Clear();
                this.contextMenu.Items.AddRange(this.multiSelectItems.ToArray());
            }
            else if (multiSelectProvider != null && !this.contextMenu.Items.Contains(this.menuItemExportInfo))
            {
                this.contextMenu.Items.Add(this.menuItemExportInfo);
            }
        }

        /// <summary>
        /// Sets the multi-select items for the selection.
        /// </summary>
        public virtual void CheckMenus()
        {
        }

        /// <summary>
        /// Add to report checks the selected nodes, remove from report unchecks them.
        /// </summary>
        private void CheckNodes(object sender, EventArgs e)
        {
            try
            {
                INodeCollection nodes = multiSelectProvider != null ? multiSelectProvider.SelectedNodes : new INodeCollection(node);
                foreach (INode n in nodes)
                {
                    n.IsChecked = sender == menuItemAddToReport;
                }
            }
            catch (Exception ex)
            {
                Common.ExplorerManager.OnProcessException(ex);
            }
        }

        /// <summary>
        /// Bookmarks each selected node, or the clicked one, in the case's bookmarks.
        /// </summary>
        protected void BookmarkSelection(object sender, EventArgs e)
        {
            try
            {
                INodeCollection nodes = multiSelectProvider != null ? multiSelectProvider.SelectedNodes : new INodeCollection(node);
                foreach (INode n in nodes)
                {
                    Model.MainModel.ActiveCase.BookmarksRootNode.AddBookmark(n.Name, n.URL, "", "",
                        Common.ResourceManager.GetHeader("Bookmark.SourceStorage"));
                }
            }
            catch (Exception ex)
            {
                Common.ExplorerManager.OnProcessException(ex);
            }
        }

        /// <summary>
        /// Writes the grid of the row the menu is shown for to a CSV file chosen by the user:
        /// the column headers, then each row, from columnOffset on, each value quoted.
        /// </summary>
        private void ExportInfo(object sender, EventArgs e)
        {
            try
            {
                ListView grid = ((BaseGridItem)Owner).ListView;
                SaveFileDialog dialog = new SaveFileDialog();
                dialog.Filter = Common.ResourceManager.GetHeader("CsvExportableContextMenu.Filter");
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    using (StreamWriter writer = new StreamWriter(dialog.FileName, false, Encoding.UTF8))
                    {
                        for (int row = -1; row < grid.Items.Count; row++)
                        {
                            StringBuilder line = new StringBuilder();
                            for (int column = columnOffset; column < grid.Columns.Count; column++)
                            {
                                string text = "";
                                if (row < 0)
                                    text = grid.Columns[column].Text;
                                else if (column < grid.Items[row].SubItems.Count)
                                    text = grid.Items[row].SubItems[column].Text;
                                line.Append(column > columnOffset ? ",\"" : "\"").Append(text.Replace("\"", "\"\"")).Append("\"");
                            }
                            writer.WriteLine(line.ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.ExplorerManager.OnProcessException(ex);
            }
        }
    }
}
