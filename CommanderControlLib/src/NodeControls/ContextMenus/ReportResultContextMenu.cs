/*
 * A context menu for report result nodes that offers two actions on the clicked node or the
 * current selection. Acquire passes the nodes to ExplorerManager for export. Add MD5 opens
 * IndexedMD5Form to pick a hash group, then adds the MD5 of each selected IndexResultNode with a
 * generated description. CheckMenus enables the MD5 item only while the active case has at least
 * one hash list, and every failure goes to ExplorerManager.OnProcessException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Common;
using UtilsLib;
using P2CModel.NodesLogic;
using P2CModel.Nodes.Types;
using P2CModel.Model;
using CommanderControlLib.Forms;
using P2CModel.Nodes.Hashes;
using System.Windows.Forms.VisualStyles;

namespace CommanderControlLib.NodeControls.ContextMenus
{
    /// <summary>
    /// Menu for report results: acquire the selection and add its MD5 hashes to a hash list.
    /// </summary>
    public class ReportResultContextMenu : CsvExportableContextMenu
    {
        private System.Windows.Forms.ToolStripMenuItem menuItemAcquireSelection;
        /// <summary>
        /// Unlike the acquire item, this one is put only in multiSelectItems and never in
        /// contextMenu.Items.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem menuItemAddMD5;

        public ReportResultContextMenu(INode node)
            : base(node)
        {
            this.menuItemAcquireSelection = new ToolStripMenuItem(
                Common.ResourceManager.GetHeader("Acquiring.AcquireStream"),
                Common.ImageKeeper.GetImage("export"),
                new EventHandler(this.AcquireIndexResult));
            multiSelectItems.Add(menuItemAcquireSelection);
            this.contextMenu.Items.Add(this.menuItemAcquireSelection);
            this.menuItemAddMD5 = new ToolStripMenuItem(
                Common.ResourceManager.GetHeader("IndexResultContextMenu.AddMd5File"),
                Common.ImageKeeper.GetImage("addmd5"),
                new EventHandler(this.AddMd5));
            multiSelectItems.Add(this.menuItemAddMD5);
            // Two leading grid columns are left out of the CSV export.
            columnOffset = 2;
        }

        /// <summary>
        /// No try/catch here, so an exception from the selection or the export call goes to the
        /// event caller rather than to OnProcessException.
        /// </summary>
        protected void AcquireIndexResult(object sender, EventArgs e)
        {
            INodeCollection searchResults = null;
            // Without a multi-select provider only the clicked node is acquired; an empty
            // selection acquires nothing.
            if (this.multiSelectProvider == null)
            {
                searchResults = new INodeCollection(this.node);
            }
            else
            {
                searchResults = this.multiSelectProvider.SelectedNodes;
            }
            if (searchResults != null && searchResults.Count > 0)
            {
                // The export gets the whole collection in one call; the first argument is passed
                // as null.
                Common.ExplorerManager.OnExportData(null, searchResults);
            }
        }

        public void AddMd5(object sender, EventArgs e)
        {
            try
            {
                // Needs a multi-select provider; without one this throws and is reported.
                INodeCollection indexNodeCollection = multiSelectProvider.SelectedNodes;
                // The same collection is given to the dialog and then walked below, so the dialog
                // and the hashes added refer to the same nodes.
                IndexedMD5Form dialog = new IndexedMD5Form(indexNodeCollection);
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    string group = dialog.Group;
                    Dictionary<string, string> dict = new Dictionary<string, string>();
                    foreach (INode n in indexNodeCollection)
                    {
                        // Selected nodes of any other type are skipped and add no hash.
                        IndexResultNode node = n as IndexResultNode;
                        if (node != null)
                        {
                            StringBuilder strBuilder = new StringBuilder();
                            strBuilder.Append(node.IndexResult.Name);
                            strBuilder.Append(" from folder ");
                            // A URL with fewer than two segments makes the index below out of
                            // range, and the catch reports it.
                            string[] folderpath = node.URLfromDB.Split('/');
                            // Folder name is the next-to-last URL segment, cut at its last
                            // underscore: "x/mail_3/m.eml" gives "mail".
                            string folderName = folderpath[folderpath.GetLength(0) - 2];
                            int index = folderName.LastIndexOf('_');
                            if (index > -1)
                                folderName = folderName.Remove(folderName.LastIndexOf('_'));
                            strBuilder.Append(folderName);

                            // An empty investigator name leaves the description as "name from
                            // folder X" with no "was added by" part.
                            string investigator = Model.MainModel.ActiveCase.Info.InvestigatorName;
                            if (investigator.Length != 0)
                            {
                                strBuilder.Append(" was added by ");
                                strBuilder.Append(investigator);
                            }
                            // A file whose MD5 is already in the group keeps the first description.
                            if (!dict.ContainsKey(node.IndexResult.MD5))
                                dict.Add(node.IndexResult.MD5, strBuilder.ToString());
                        }
                    }
                    // All collected hashes go to the chosen group in one call; if nothing
                    // qualified, the dictionary passed is empty.
                    dialog.tablenode.AddGroupMD5(group, dict);
                    // Runs only after OK, so a cancelled dialog changes nothing.
                    dialog.tablenode.UpdateLastModifiedProperty();
                }
            }
            catch (Exception ex)
            {
                Common.ExplorerManager.OnProcessException(ex);
            }
        }

        public override void CheckMenus()
        {
            try
            {
                // The base checks run first; the MD5 item's state is set afterwards, so this line
                // decides it.
                base.CheckMenus();
                // Adding hashes needs at least one hash list in the active case.
                menuItemAddMD5.Enabled = Model.MainModel.ActiveCase.HashesRootNode.Nodes.Count > 0;
            }
            catch (Exception ex)
            {
                Common.ExplorerManager.OnProcessException(ex);
            }
        }
    }
}
