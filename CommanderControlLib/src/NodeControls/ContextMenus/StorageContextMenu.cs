/*
 * Builds the context menu for storage nodes. The constructor chooses which items exist from what
 * the node supports: a counter manager, an acquirable node type, indexing, a mount-point plugin in
 * the skip set, or virtual folders. It also chooses which of those items join multiSelectItems.
 * OpeningContextMenu refreshes item state each time the menu opens. Click handlers take their
 * targets from the multiSelectProvider selection, falling back to the clicked node, and pass the
 * work to ExplorerManager, a wizard or a dialog; failures go to OnProcessException. Virtual folder
 * mounting runs behind a WaitingForm, which the UI thread and the worker share through
 * waitingFormActive under a lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using CommanderControlLib.Forms;
using CommanderControlLib.Wizards.NewWizard.FileSortingWizard;
using P2CModel.CounterLogic;
using P2CModel.Model;
using P2CModel.Nodes.Storage;
using P2CModel.Nodes.Storage.FS;
using P2CModel.Nodes.Storage.IECache;
using P2CModel.Nodes.Types;
using P2CModel.NativeWrappers;
using P2CModel.NodesLogic;
using Common;
using UtilsLib.Generic;
using P2CModel.Nodes.Hashes;

namespace CommanderControlLib.NodeControls.ContextMenus
{
    public class StorageContextMenu : CsvExportableContextMenu
    {
        protected ToolStripMenuItem menuItemBookmarkSelection;
        protected ToolStripMenuItem menuItemForceComputing;
        protected ToolStripSeparator menuItemSeparator1 = new ToolStripSeparator();
        protected ToolStripSeparator menuItemSeparatorAq = new ToolStripSeparator();

        protected StorageFolderNode storageFolderNode = null;
        protected ICounterManager counterManager;
        protected ToolStripMenuItem menuItemAddToSearch;
        /// <summary>
        /// Type names that the constructor passes to NodeTypeAttribute.ContainsNodeTypes to decide
        /// whether the acquire item is offered.
        /// </summary>
        private static List<string> acquirableTypes = new List<string>(new string[] { "FS", "Acquirable", "IECache" });
        protected ToolStripMenuItem menuItemAcquire;

        /// <summary>
        /// Plugin ids whose mount points get the "Add to skip list" item; they are copied into
        /// SkipablePlugins when the type is initialised.
        /// </summary>
        static readonly string[] SkipListPlugins = new string[]
        {
            "aol_import",
            "edb_import",
            "gw_import",
            "nsf_import",
            "pst_import",
            "eml_plugin",
            "emx_plugin",
            "maildir_plugin",
            "windows_mail_plugin"
        };

        /// <summary>
        /// Keyed and valued by the same id and used only for ContainsKey. Add throws on a repeated
        /// id, so a duplicate in SkipListPlugins would make type initialisation fail.
        /// </summary>
        private static Dictionary<string, string> SkipablePlugins = new Dictionary<string, string>();


        /// <summary>
        /// Holds the WaitingForm currently shown for mounting and also serves as the lock object.
        /// MountVirtualFolder sets and clears it, and the worker's finally block reads it.
        /// </summary>
        ObjectRef<WaitingForm> waitingFormActive = new ObjectRef<WaitingForm>(null);

        static StorageContextMenu()
        {
            foreach (string skiped in SkipListPlugins)
            {
                SkipablePlugins.Add(skiped, skiped);
            }
        }

        public StorageContextMenu(INode node)
            : base(node)
        {
            this.menuItemAcquire = new ToolStripMenuItem(
                Common.ResourceManager.GetHeader("Acquiring.AcquireStream"),
                Common.ImageKeeper.GetImage("export"),
                new EventHandler(this.DataAcquiring));
            this.menuItemAddToSearch = new ToolStripMenuItem(
                Common.ResourceManager.GetHeader("toolStripButtonAddToSearch"),
                Common.ImageKeeper.GetImage("addtosearch"),
                new EventHandler(this.AddToSearch));
            // Stays null unless the node implements ICounterManager. While it is null the
            // force-computing item is never added, and OpeningContextMenu returns before touching
            // it.
            this.counterManager = node as ICounterManager;

            this.menuItemBookmarkSelection = new ToolStripMenuItem(
                Common.ResourceManager.GetHeader("menuItemBookmarkSelection"),
                Common.ImageKeeper.GetImage("addbookmark"),
                new EventHandler(this.BookmarkSelection));
            // Created with no text or image; OpeningContextMenu sets both on every opening to
            // match whether computing is running.
            this.menuItemForceComputing = new ToolStripMenuItem("", null, new EventHandler(this.ForceComputingClick));

            this.contextMenu.Items.Add(this.menuItemAddToSearch);

            this.multiSelectItems.Add(this.menuItemBookmarkSelection);
            this.multiSelectItems.Add(this.menuItemAddToSearch);
            this.contextMenu.Items.Add(this.menuItemSeparator1);
            // The export-info item and its separator are always added here, but OpeningContextMenu
            // removes them when the owner is not a BaseGridItem.
            this.contextMenu.Items.Add(this.menuItemExportInfo);

            // Prevents two separators in a row: when the force-computing group was added, the
            // acquire item follows it under the same separator.
            bool separatorAdded = false;
            if (counterManager != null)
            {
                ContextMenu.Items.Add(new ToolStripSeparator());
                this.contextMenu.Items.Add(this.menuItemForceComputing);
                separatorAdded = true;
            }
            if (NodeTypeAttribute.ContainsNodeTypes(this.node, acquirableTypes))
            {
                // The acquire item is shown directly only under a StorageNode parent or on a drive
                // node, but any acquirable node still registers it for multi-selection.
                if (this.node.Parent is StorageNode || this.node is FS_DriveNode)
                {
                    if (!separatorAdded)
                    {
                        this.contextMenu.Items.Add(this.menuItemSeparatorAq);
                    }
                    this.contextMenu.Items.Add(this.menuItemAcquire);
                }
                this.multiSelectItems.Add(this.menuItemAcquire);
            }

            // Indexing, hash lists, the skip list and virtual folders, each for the nodes it serves.
            this.storageFolderNode = node as StorageFolderNode;
            StorageNode storageNode = node as StorageNode;
            if (storageNode != null && storageNode.CanBeIndexed)
            {
                this.contextMenu.Items.Add(new ToolStripSeparator());
                AddItem("StorageContextMenu.StartIndexing", "indexing", new EventHandler(this.StartIndexing), true);
                AddItem("StorageContextMenu.ClearIndexing", "clearindexing", new EventHandler(this.ClearIndexing), true);
                if (storageNode.IsContainer)
                    AddItem("StorageContextMenu.ShowSortedFiles", "sortedfiles", new EventHandler(this.ShowSortedFiles), false);
                // Adding MD5s is offered when the node has its own index result, or when it is a
                // container whose children may have one.
                if (storageNode.IndexResult != null || storageNode.IsContainer)
                    AddItem("IndexResultContextMenu.AddMd5File", "addmd5", new EventHandler(this.AddMd5), true);
            }
            // For example, a mount point with plugin id "pst_import" gets the skip-list item; a
            // null plugin id, or an id not in the set, gets none.
            if (storageNode != null && storageNode.MountPointNode != null && storageNode.MountPointNode.PluginId != null
                && SkipablePlugins.ContainsKey(storageNode.MountPointNode.PluginId))
                AddItem("StorageContextMenu.AddToSkipList", "skiplist", new EventHandler(this.AddToSkipListClick), true);
            if (this.storageFolderNode != null && this.storageFolderNode.AllowVFM)
            {
                AddItem("StorageContextMenu.MountVirtualFolder", "mount", new EventHandler(this.MountVirtualFolder), false);
                AddItem("StorageContextMenu.RemoveVirtualFolder", "unmount", new EventHandler(this.RemoveVirtualFolder), false);
            }
        }

        /// <summary>
        /// Looks up the header and image by resource key, always appends the item to contextMenu,
        /// and also registers it for multi-selection when multiSelect is true.
        /// </summary>
        private void AddItem(string header, string image, EventHandler handler, bool multiSelect)
        {
            ToolStripMenuItem item = new ToolStripMenuItem(Common.ResourceManager.GetHeader(header), Common.ImageKeeper.GetImage(image), handler);
            this.contextMenu.Items.Add(item);
            if (multiSelect)
                this.multiSelectItems.Add(item);
        }

        protected override void OpeningContextMenu(object sender, System.ComponentModel.CancelEventArgs e)
        {
            base.OpeningContextMenu(sender, e);

            // Starts false. Each selected StorageNode is asked in turn through OnCanOpenSearch
            // until one answers true. The clicked node is asked only if none did, so the item is
            // enabled when either a selected storage node or the clicked node can open a search.
            ObjectRef<bool> res = new ObjectRef<bool>(false);

            INodeCollection nodeCollection = null;
            if (multiSelectProvider != null)
            {
                nodeCollection = multiSelectProvider.SelectedNodes;
                if (nodeCollection != null)
                {
                    foreach (INode n in nodeCollection)
                    {
                        if (n is StorageNode)
                        {
                            Common.ExplorerManager.OnCanOpenSearch(n, res);
                            if (res.Value)
                                break;
                        }
                    }
                }
            }
            if (!res.Value)
                Common.ExplorerManager.OnCanOpenSearch(node, res);
            this.menuItemAddToSearch.Enabled = res.Value;

            // The export-info item and its separator stay only when the menu belongs to a grid
            // item.
            if (!(Owner is GridControls.BaseGridItem))
            {
                this.contextMenu.Items.Remove(this.menuItemExportInfo);
                this.contextMenu.Items.Remove(this.menuItemSeparator1);
            }

            if (counterManager == null)
            {
                return;
            }
            else if (counterManager.ForceComputingRunning)
            {
                this.menuItemForceComputing.Text = Common.ResourceManager.GetHeader("NEMX_DatabaseContextMenu.StopForceComputing");
                this.menuItemForceComputing.Image = Common.ImageKeeper.GetImage("taskstop");
            }
            else
            {
                this.menuItemForceComputing.Text = Common.ResourceManager.GetHeader("NEMX_DatabaseContextMenu.StartForceComputing");
                this.menuItemForceComputing.Image = Common.ImageKeeper.GetImage("counting");
            }
        }

        /// <summary>
        /// Collects every selected StorageNode that can open a search. If none qualifies, the
        /// search opens on the clicked node instead, and that cast throws for a node that is not a
        /// StorageNode; the exception is reported below.
        /// </summary>
        private void AddToSearch(object sender, EventArgs e)
        {
            try
            {
                INodeCollection searchNodes = new INodeCollection();
                if (this.multiSelectProvider != null)
                {
                    foreach (INode n in this.multiSelectProvider.SelectedNodes)
                    {
                        if (n is StorageNode)
                        {
                            ObjectRef<bool> res = new ObjectRef<bool>(false);
                            Common.ExplorerManager.OnCanOpenSearch(n, res);
                            if (res.Value)
                                searchNodes.Add(n);
                        }
                    }
                }
                if (searchNodes.Count > 0)
                {
                    Common.ExplorerManager.OnOpenSearch(searchNodes);
                }
                else
                {
                    Common.ExplorerManager.OnOpenSearch((StorageNode)this.node);
                }
            }
            catch (Exception ex)
            {
                Common.ExplorerManager.OnProcessException(ex);
            }
        }

        private void StartIndexing(object sender, EventArgs e)
        {
            try
            {
                // Starts true and is tested as a bool after OnSaveCaseAs. A false result ends
                // indexing before any target is chosen or the wizard is shown.
                ObjectRef<bool> res = new ObjectRef<bool>(true);
                Common.ExplorerManager.OnSaveCaseAs(res);
                if (!res)
                {
                    return;
                }

                INodeCollection nodes = null;
                if (this.multiSelectProvider != null)
                    nodes = this.multiSelectProvider.SelectedNodes;
                // Falls back to the clicked node when there is no provider or the selection is
                // empty.
                if (nodes == null || nodes.Count <= 0)
                    nodes = new INodeCollection(this.node);

                // With several nodes, the wizard is built from the first node's parent; with one
                // node, from that node itself. For example, two files in folder F give F, and a
                // single selected folder F also gives F. A result that is not a StorageNode raises
                // the exception below, which is reported.
                StorageNode parentNode = (nodes.Count > 1) ? (nodes[0].Parent) as StorageNode : nodes[0] as StorageNode;
                if (parentNode == null)
                    throw new Exception("Wrong parent node type.");

                FileSortingWizard wizard = new FileSortingWizard(parentNode);
                if (wizard.ShowDialog() == DialogResult.OK)
                {
                    // Indexing starts only on OK, applying the wizard's options to every node in
                    // the collection.
                    Common.ExplorerManager.OnStartIndexing(nodes, wizard.IndexingOptions);
                }
            }
            catch (Exception ex)
            {
                Common.ExplorerManager.OnProcessException(ex);
            }
        }

        /// <summary>
        /// Uses the same selection fallback as StartIndexing but asks for no confirmation and no
        /// case save.
        /// </summary>
        public void ClearIndexing(object sender, EventArgs e)
        {
            try
            {
                INodeCollection nodes = null;
                if (this.multiSelectProvider != null)
                    nodes = this.multiSelectProvider.SelectedNodes;
                if (nodes == null || nodes.Count <= 0)
                    nodes = new INodeCollection(this.node);
                Common.ExplorerManager.OnClearIndexing(nodes);
            }
            catch (Exception ex)
            {
                Common.ExplorerManager.OnProcessException(ex);
            }
        }

        public void ShowSortedFiles(object sender, EventArgs e)
        {
            try
            {
                Common.ExplorerManager.OnShowSortedFiles(this.node);
            }
            catch (Exception ex)
            {
                Common.ExplorerManager.OnProcessException(ex);
            }
        }

        /// <summary>
        /// Does not call the base check. It walks the selection and registers the
        /// remove-from-report item at the first checked node and the add-to-report item at the
        /// first unchecked node, stopping once both are found. For example, [checked, checked,
        /// unchecked] adds the remove item at the first node and the add item at the third. An
        /// empty selection adds neither.
        /// </summary>
        public override void CheckMenus()
        {
            if (multiSelectProvider != null)
            {
                bool hasChecked = false;
                bool hasUnchecked = false;
                foreach (INode node in this.multiSelectProvider.SelectedNodes)
                {
                    if (node.IsChecked)
                    {
                        if (!hasChecked)
                        {
                            hasChecked = true;
                            this.multiSelectItems.Add(this.menuItemRemoveFromReport);
                        }
                    }
                    else
                    {
                        if (!hasUnchecked)
                        {
                            hasUnchecked = true;
                            this.multiSelectItems.Add(this.menuItemAddToReport);
                        }
                    }
                    if (hasUnchecked && hasChecked)
                        break;
                }
            }

            // the IE cache root cannot be acquired
            if (this.node is IECacheRootNode)
            {
                this.multiSelectItems.Remove(this.menuItemAcquire);
            }
        }

        private void ForceComputingClick(object sender, EventArgs e)
        {
            try
            {
                // Reads the same running flag that OpeningContextMenu uses for the caption, so the
                // click always does what the caption showed.
                if (counterManager.ForceComputingRunning)
                {
                    counterManager.StopForceCompute();
                }
                else
                {
                    counterManager.StartForceCompute();
                }
            }
            catch (Exception ex)
            {
                Common.ExplorerManager.OnProcessException(ex);
            }
        }

        private void AddToSkipListClick(object sender, EventArgs e)
        {
            try
            {
                // Only OK proceeds; Cancel leaves the skip list untouched.
                if (MessageBox.Show(ResourceManager.GetMessage("AddToSkipListMessage"),
                    ResourceManager.GetHeader("Warning"), MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation) == DialogResult.OK)
                {
                    SkipInfoBuilder skipInfoBuilder = new SkipInfoBuilder();
                    if (this.multiSelectProvider != null)
                    {
                        // Each selected node is cast to StorageNode by the foreach. A node of
                        // another type throws, the exception is reported, and no skip list is
                        // sent.
                        foreach (StorageNode sn in this.multiSelectProvider.SelectedNodes)
                        {
                            skipInfoBuilder.AddToSkipInfo(sn);
                        }
                    }
                    else
                    {
                        StorageNode snode = this.node as StorageNode;
                        if (snode != null)
                        {
                            skipInfoBuilder.AddToSkipInfo(snode);
                        }
                    }
                    // The skip info for every node is sent through the clicked node's mount point
                    // connection, not through each node's own mount point.
                    StorageNode clickedNode = this.node as StorageNode;
                    if (clickedNode != null && clickedNode.MountPointNode != null)
                    {
                        clickedNode.MountPointNode.Connection.AgentInfoProcessor.SetSkipList(false, skipInfoBuilder.BuildSkipInfo());
                    }
                }
            }
            catch (Exception ex)
            {
                Common.ExplorerManager.OnProcessException(ex);
            }
        }

        /// <summary>
        /// Builds a collection of IndexResultNodes. From a selection, it wraps each StorageNode's
        /// IndexResult and takes IndexResultNode entries as they are. Without a provider, it wraps
        /// the clicked node's own result plus those of its direct children. The dialog built over
        /// the single node is replaced by one over the whole collection when any child is indexed.
        /// With no dialog, nothing is shown.
        /// </summary>
        public void AddMd5(object sender, EventArgs e)
        {
            try
            {
                INodeCollection indexNodeCollection = new INodeCollection();
                IndexedMD5Form dialog = null;

                

                if (this.multiSelectProvider != null && this.multiSelectProvider.SelectedNodes != null)
                {
                    foreach (INode node in this.multiSelectProvider.SelectedNodes)
                    {
                        StorageNode snode = node as StorageNode;
                        if (snode != null && snode.IndexResult != null)
                        {
                            IndexResultNode newNode = new IndexResultNode(null, snode.IndexResult, Model.MainModel.ActiveCase.Provider);
                            indexNodeCollection.Add(newNode);
                        }
                        if (node is IndexResultNode)
                        {
                            indexNodeCollection.Add(node);
                        }
                    }
                    dialog = new IndexedMD5Form(indexNodeCollection);
                }
                else
                {
                    StorageNode snode = this.node as StorageNode;
                    if (snode != null && snode.IndexResult != null)
                    {
                        IndexResultNode newNode = new IndexResultNode(null, snode.IndexResult, Model.MainModel.ActiveCase.Provider);
                        dialog = new IndexedMD5Form(newNode);
                        indexNodeCollection.Add(newNode);
                    }
                    
                    bool hasIndexedChildren = false;

                    foreach (INode n in snode.Nodes)
                    {
                        StorageNode childSNode = n as StorageNode;
                        if (childSNode != null && childSNode.IndexResult != null)
                        {
                            IndexResultNode newChildNode = new IndexResultNode(null, childSNode.IndexResult, Model.MainModel.ActiveCase.Provider);
                            indexNodeCollection.Add(newChildNode);
                            hasIndexedChildren = true;
                        }
                    }
                    if(hasIndexedChildren)
                        dialog = new IndexedMD5Form(indexNodeCollection);
                }

                if (dialog != null)
                {
                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        string group = dialog.Group;
                        // With several results each MD5 gets a generated description, and
                        // dialog.Description is not used; a single result uses the description
                        // typed into the dialog.
                        if (indexNodeCollection.Count > 1)
                        {
                            Dictionary<string, string> dict = new Dictionary<string, string>();
                            foreach (INode node in indexNodeCollection)
                            {
                                IndexResultNode iresNode = node as IndexResultNode;
                                if (node != null)
                                {
                                    StringBuilder strBuilder = new StringBuilder();
                                    strBuilder.Append(iresNode.IndexResult.Name);
                                    strBuilder.Append(" from folder ");
                                    // The folder name is the second-to-last '/' segment with
                                    // everything from its last '_' removed. For example,
                                    // "x/Photos_3/img.jpg" gives "Photos_3", then "Photos",
                                    // producing "img.jpg from folder Photos". A URL without '/'
                                    // gives index -1, and the exception is reported.
                                    string[] folderpath = iresNode.URLfromDB.Split('/');
                                    string folderName = folderpath[folderpath.GetLength(0) - 2];
                                    int index = folderName.LastIndexOf('_');
                                    if (index > -1)
                                        folderName = folderName.Remove(folderName.LastIndexOf('_'));
                                    strBuilder.Append(folderName);

                                    string investigator = Model.MainModel.ActiveCase.Info.InvestigatorName;
                                    // An empty investigator name leaves the "was added by" clause
                                    // out.
                                    if (investigator.Length != 0)
                                    {
                                        strBuilder.Append(" was added by ");
                                        strBuilder.Append(investigator);
                                    }
                                    // A file whose MD5 is already in the group keeps the first
                                    // description.
                                    if (!dict.ContainsKey(iresNode.IndexResult.MD5))
                                        dict.Add(iresNode.IndexResult.MD5, strBuilder.ToString());
                                }
                            }
                            dialog.tablenode.AddGroupMD5(group, dict);
                        }
                        else if (indexNodeCollection.Count == 1)
                        {
                            dialog.tablenode.AddGroupMD5(dialog.Group, ((IndexResultNode)indexNodeCollection[0]).IndexResult.MD5, dialog.Description);
                        }
                        // Runs after every OK, even when the collection was empty and nothing was
                        // added.
                        dialog.tablenode.UpdateLastModifiedProperty();
                    }
                }
            }
            catch (Exception ex)
            {
                Common.ExplorerManager.OnProcessException(ex);
            }
        }


        /// <summary>
        /// Has no try/catch, so an exception from OnExportData reaches the caller. Unlike the NEMX
        /// export, it passes null as the first argument.
        /// </summary>
        protected virtual void DataAcquiring(object sender, EventArgs e)
        {
            INodeCollection itemsToExport = null;
            if (this.multiSelectProvider != null)
                itemsToExport = this.multiSelectProvider.SelectedNodes;
            if (itemsToExport == null || itemsToExport.Count <= 0)
                itemsToExport = new INodeCollection(this.node);
            Common.ExplorerManager.OnExportData(null, itemsToExport);
        }

        private void MountVirtualFolder(object sender, EventArgs e)
        {
            try
            {
                // The form is registered under the lock before ShowDialog blocks, so the worker's
                // finally can find it and close it. It is cleared afterwards so a late close finds
                // nothing.
                WaitingForm waitingForm = new WaitingForm(this.MountVirtualFolderThreadRun);
                waitingForm.Message = ResourceManager.GetMessage("TryMountVirtualFolder");
                lock (waitingFormActive)
                {
                    waitingFormActive.Value = waitingForm;
                }
                waitingForm.ShowDialog();
                lock (waitingFormActive)
                {
                    waitingFormActive.Value = null;
                }
            }
            catch (Exception ex)
            {
                Common.ExplorerManager.OnProcessException(ex);
            }
        }

        /// <summary>
        /// A ThreadAbortException counts as a stopped mount and is not reported; other errors are.
        /// The finally block closes the waiting form whether mounting succeeds, fails or is
        /// aborted.
        /// </summary>
        private void MountVirtualFolderThreadRun()
        {
            try
            {
                storageFolderNode.MountVirtualFolder();
            }
            catch (System.Threading.ThreadAbortException)
            {
                //mounting stoped
            }
            catch (Exception ex)
            {
                Common.ExplorerManager.OnProcessException(ex);
            }

            finally
            {
                lock (waitingFormActive)
                {
                    if (waitingFormActive.Value != null)
                    {
                        waitingFormActive.Value.SafeClose();
                    }
                }
            }
        }

        private void RemoveVirtualFolder(object sender, EventArgs e)
        {
            try
            {
                storageFolderNode.RemoveVirtualFolder();
                // The re-read follows the removal so the folder view reflects it; if
                // RemoveVirtualFolder throws, no re-read happens.
                storageFolderNode.BeginReRead();
            }
            catch (Exception ex)
            {
                Common.ExplorerManager.OnProcessException(ex);
            }
        }
    }
}
