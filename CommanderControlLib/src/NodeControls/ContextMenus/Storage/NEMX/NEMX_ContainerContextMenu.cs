/*
 * Extends the storage node menu for NEMX containers with export, multi-export, print and listing
 * items, each forwarding its click to ExplorerManager and sending any exception to
 * OnProcessException. The single-node export item is the only one placed straight into
 * contextMenu; the rest go only into the inherited multiSelectItems list. CheckMenus runs the
 * storage-level checks first, then may reveal the listing item for a multi-selection.
 * NEMX_DatabaseContextMenu inherits all of this unchanged.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Common;
using P2CModel.Model;
using P2CModel.Nodes.Storage.NEMX;
using P2CModel.NodesLogic;

namespace CommanderControlLib.NodeControls.ContextMenus.Storage.NEMX
{
    public class NEMX_ContainerContextMenu : StorageContextMenu
    {
        protected ToolStripSeparator toolStripSeparator = new ToolStripSeparator();
        protected ToolStripMenuItem menuItemExport;
        protected ToolStripMenuItem menuItemMultiExport;
        protected ToolStripMenuItem menuItemPrint;
        protected ToolStripMenuItem menuItemCreateListing;

        public NEMX_ContainerContextMenu(INode node)
            : base(node)
        {
            this.menuItemExport = new ToolStripMenuItem(Common.ResourceManager.GetHeader("EmailExportWizard.menuItemExport"), Common.ImageKeeper.GetImage("export"), new EventHandler(this.ExportClick));
            // Shares the export header and icon with menuItemExport but passes the whole selection
            // rather than the clicked node alone.
            this.menuItemMultiExport = new ToolStripMenuItem(Common.ResourceManager.GetHeader("EmailExportWizard.menuItemExport"), Common.ImageKeeper.GetImage("export"), new EventHandler(this.MultiExportClick));
            this.menuItemPrint = new ToolStripMenuItem(Common.ResourceManager.GetHeader("menuItemPrint"), Common.ImageKeeper.GetImage("print"), new EventHandler(this.PrintClick));
            // Print and listing are registered only as multi-select items and are not added to
            // contextMenu here.
            this.multiSelectItems.Add(menuItemPrint);
            this.menuItemCreateListing = new ToolStripMenuItem(Common.ResourceManager.GetHeader("menuItemCreateListing"), Common.ImageKeeper.GetImage("md5"), new EventHandler(this.CreateListing));
            this.multiSelectItems.Add(this.menuItemCreateListing);

            this.multiSelectItems.Add(this.menuItemMultiExport);
            this.contextMenu.Items.AddRange(new ToolStripItem[] { this.menuItemExport });
        }
        /// <summary>
        /// The base check runs first so the report and acquire adjustments are in place before this
        /// one. The selection is scanned only when more than one node is selected, and the scan
        /// stops at the first NEMX_MessageNode with attachments. For example, with three selected
        /// nodes where the second is such a message, the listing item is made visible after two
        /// iterations. A single selected node leaves the item as it was.
        /// </summary>
        public override void CheckMenus()
        {
            base.CheckMenus();

            if (multiSelectProvider != null && multiSelectProvider.SelectedNodes.Count > 1)
            {
                foreach (INode n in multiSelectProvider.SelectedNodes)
                {
                    if (n is NEMX_MessageNode && ((NEMX_MessageNode)n).HasAttachments)
                    {
                        menuItemCreateListing.Visible = true;
                        break;
                    }
                }
            }
        }

        private void ExportClick(object sender, EventArgs e)
        {
            try
            {
                ExplorerManager.OnExportData(this.node);
            }
            catch (Exception ex)
            {
                Common.ExplorerManager.OnProcessException(ex);
            }
        }

        /// <summary>
        /// If multiSelectProvider is null, the dereference throws inside the try and the exception
        /// reaches OnProcessException.
        /// </summary>
        private void MultiExportClick(object sender, EventArgs e)
        {
            try
            {
                ExplorerManager.OnExportData(this.node, this.multiSelectProvider.SelectedNodes);
            }
            catch (Exception ex)
            {
                Common.ExplorerManager.OnProcessException(ex);
            }
        }

        private void PrintClick(object sender, EventArgs e)
        {
            try
            {
                // Forwards the menu item that raised the click as the sender, not a node.
                ExplorerManager.OnPrint(sender, e);
            }
            catch (Exception ex)
            {
                Common.ExplorerManager.OnProcessException(ex);
            }
        }
        private void CreateListing(object sender, EventArgs e)
        {
            try
            {
                // Passes this menu itself as the sender.
                ExplorerManager.OnCreateListing(this, e);
            }
            catch (Exception ex)
            {
                Common.ExplorerManager.OnProcessException(ex);
            }
        }
    }

    public class NEMX_DatabaseContextMenu : NEMX_ContainerContextMenu
    {
        protected ToolStripMenuItem menuItemGenerateReport;

        public NEMX_DatabaseContextMenu(INode node)
            : base(node)
        {

        }
    }
}
