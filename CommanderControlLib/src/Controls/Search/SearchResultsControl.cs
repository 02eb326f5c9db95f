/*
 * Displays a search processor's results as a paged tree and lets the user open, bookmark, export,
 * save and report on them. A page is filled in two ways. A worker thread reads stored results
 * after the page's starting id, and while the page is short, live results pushed by the processor
 * are queued and moved into the tree by a UI timer. Flags shared between these threads are guarded
 * by small lock objects, and the closed flag keeps workers from marshalling onto a disposed
 * control. Selecting a node starts a delayed navigation that opens the underlying storage off the
 * UI thread and hands the resulting node to the explorer.
 */
using System;
using System.Text;
using System.Drawing;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using GlacialComponents.Controls.GlacialTreeList;
using System.Xml;

using cmn.Interfaces;
using cmn.Interfaces.CaseDB;
using cmn.Interfaces.CaseDB.Bookmark;
using P2CModel.Tasks.Helpers;

using UtilsLib.Utills;

using P2CModel.Tasks;
using P2CModel.Tasks.Storage;
using P2CModel.Nodes;
using CommanderControlLib.Forms;


using P2CModel.Reports;



using ProgressForm = CommanderControlLib.Forms.ProgressForm;
using P2CModel.NodesLogic;
using P2CModel.Nodes.Storage.Chat;
using P2CModel.NativeWrappers;
using P2CModel.Nodes.Storage;
using P2CModel.Nodes.Storage.NEMX;
using P2CModel.Utils;

using UtilsLib.Generic;
using CommanderControlLib.Controls.Search.Nodes;
using P2CModel.Model;

namespace CommanderControlLib.Controls.Search
{
    /// <summary>
    /// Class for displaying search results.
    /// </summary>
    public class SearchResultsControl : UserControl
    {
        #region Events

        /// <summary>
        /// Event arguments for HitsCountChanged
        /// </summary>
        internal class HitsCountChangedEventArgs : EventArgs
        {
            /// <summary>
            /// Creates new HitsCountInfo
            /// </summary>
            /// <param name="text">hits numbers</param>
            public HitsCountChangedEventArgs(string text)
            {
                this.text = text;
            }
            string text;

            /// <summary>
            /// Gets hits count text
            /// </summary>
            public string Text
            {
                get
                {
                    return text;
                }
            }

        }

        /// <summary>
        /// Internal event indicating that hits count changed
        /// </summary>
        internal event EventHandler<HitsCountChangedEventArgs> HitsCountChanged;
        #endregion events

        #region Properties

        /// <summary>
        /// Gets or sets if export is enabled
        /// </summary>
        public bool ExportEnabled
        {
            get
            {
                return exportEnabled;
            }
            set
            {
                exportEnabled = value;
            }
        }

        /// <summary>
        /// Gets or sets number of items on page
        /// </summary>
        public int ItemsOnPage
        {
            get
            {
                return itemsOnPage;
            }
            set
            {
                itemsOnPage = value;
            }
        }

        /// <summary>
        /// Gets the collection of selected nodes
        /// </summary>
        public SelectedGTLTreeNodeCollection SelectedNodes
        {
            get
            {
                return treeViewResults.SelectedNodes;
            }
        }

        /// <summary>
        /// Returns only the selected nodes that are themselves search results. A selected child
        /// node is left out rather than mapped to its result, so the list can be shorter than
        /// SelectedNodes, or empty.
        /// </summary>
        public List<SearchResultTreeNode> SelectedResultNodes
        {
            get
            {
                List<SearchResultTreeNode> resultNodes = new List<SearchResultTreeNode>();
                foreach (GTLTreeNode n in treeViewResults.SelectedNodes)
                {
                    if (n is SearchResultTreeNode)
                    {
                        resultNodes.Add((SearchResultTreeNode)n);
                    }
                }
                return resultNodes;
            }
        }

        /// <summary>
        /// Write-only. The stored flag is passed to SearchReportForm when the user generates a
        /// report.
        /// </summary>
        public bool EmailExportEnabled
        {
            set
            {
                emailExportEnabled = value;
            }
        }

        /// <summary>
        /// Gets the list of search params types that were used for search
        /// </summary>
        public List<Type> UsedSearchParamsTypes
        {
            get
            {
                return usedSearchParamsTypes;
            }
            set
            {
                // Stores a copy, so later changes to the caller's list do not reach the report. A
                // null value makes the List constructor throw ArgumentNullException.
                usedSearchParamsTypes = new List<Type>(value);
            }
        }

        #endregion Properties

        #region MembersInit

        /// <summary>
        /// Object syncing timerEnabled & timerFullStop (ThreadAbortException-safe)
        /// </summary>
        object synTimer = new object();
        /// <summary>
        /// Page-size spinner added to the tool strip in InitControls. Its value is read only when
        /// Reload is pressed or Enter is released in it, and it is written back to the config when
        /// the processor is cleared.
        /// </summary>
        internal ToolStripNumericUpDown toolStripNumericUpDown = new ToolStripNumericUpDown();
        /// <summary>
        /// Queue of live results handed over by the processor's SearchResultsAdded event and
        /// drained by the timer on the UI thread. The list object itself is the lock for every
        /// access.
        /// </summary>
        private List<SearchResultData> searchResultsToAdd = new List<SearchResultData>();
        /// <summary>
        /// Set once the current page holds all it may show. It is a reference object, so the same
        /// instance can be locked and shared between the event thread, the loader thread and the UI
        /// thread. While it is true, incoming live results are dropped.
        /// </summary>
        ObjectRef<bool> pageCompleted = new ObjectRef<bool>(false);
        /// <summary>
        /// One entry per page visited so far, with the index equal to the page number. A page
        /// records where its results start, so going back re-reads from the same point.
        /// </summary>
        private List<SearchResultsPage> pages = new List<SearchResultsPage>();
        ISearchProcessor searchProcessor;
        URLNavigator currentNavigator;
        /// <summary>
        /// Held by the loader thread while it reads from the processor. StopInsertExisting takes it
        /// before aborting, so an abort can land only when the loader has released it.
        /// </summary>
        object syncAbortInsertExisting = new object();
        Label labelResultsValue = new Label();
        /// <summary>
        /// True while the UI timer is meant to keep running. It is read and written under synTimer.
        /// </summary>
        bool timerEnabled = false;
        bool finished;
        /// <summary>
        /// Incremented each time a page is shown. Batches stamped with an older value are ignored
        /// by Inv_InsertData.
        /// </summary>
        int insertSession;
        /// <summary>
        /// True while Shift is held in the tree. Together with multiSelectDepth it limits a range
        /// selection to nodes at one depth.
        /// </summary>
        bool multiSelecting;
        int multiSelectDepth;
        Thread threadInsertExisting;
        /// <summary>
        /// Cleared briefly while a right-click moves the selection, so AfterSelect does not start a
        /// navigation for that change.
        /// </summary>
        bool enableResultsSelection = true;
        object synResultsSelection = new object();
        /// <summary>
        /// Keeps the event thread from starting the timer after a page is full or the pages are
        /// cleared. ShowSearchResultsPage and a short page load reset it.
        /// </summary>
        bool timerFullStop = false;
        Thread threadPause;
        /// <summary>
        /// Index into pages of the page currently on screen.
        /// </summary>
        int currentPageNumber = 0;
        /// <summary>
        /// Id of the last result placed on the page, set by both the timer and the loader. A new
        /// page starts after it.
        /// </summary>
        int lastReceivedId = 0;
        int itemsOnPage = 0;
        /// <summary>
        /// Set once by the Disposed handler under syncClosed. Threads check it under the same lock
        /// before calling Invoke or BeginInvoke.
        /// </summary>
        bool closed;
        /// <summary>
        /// Storage types whose node must be built together with its parent chain. Filled in
        /// InitControls and read by NavigatedThreadRun.
        /// </summary>
        List<string> storagesNeedParents;
        /// <summary>
        /// Localized format strings. The result status takes the hit count and the total count, the
        /// page status takes the page number and the first and last item numbers, and the
        /// processing status takes only the page number.
        /// </summary>
        static string strResultStatus = Model.MainModel.ResourceManager.GetHeader("SearchControl.strResultStatus");
        static string strPageStatus = Model.MainModel.ResourceManager.GetHeader("SearchControl.strPageStatus");
        static string strPageStatusProcessing = Model.MainModel.ResourceManager.GetHeader("SearchControl.strPageStatusProcessing");
        object syncClosed = new object();

        /// <summary>
        /// Result type prefixes excluded from export
        /// </summary>
        private static string[] skipExportPrefixes = new string[] {"chat/", "Registry/", "Chrome/", "Firefox/Places/"};
        /// <summary>
        /// Set from CheckEvidencePresent when a processor is attached and cleared when it is
        /// removed. Every export menu item also requires it.
        /// </summary>
        bool exportEnabled;
        bool emailExportEnabled;
        List<Type> usedSearchParamsTypes = new List<Type>();

        /// <summary>
        /// Icon indexes for the Next button. The plain one is used when a following page already
        /// exists, the second one when Next will open a page not yet read.
        /// </summary>
        int buttonNextIndex = Common.ImageKeeper.GetIconIndex("button_next");
        int buttonNext2Index = Common.ImageKeeper.GetIconIndex("button_next2");

        #endregion Members

        #region Init

        /// <summary>
        /// InitializeComponent must run first, because InitControls and InitMenu configure the
        /// designer-created strip, tree and timer.
        /// </summary>
        public SearchResultsControl()
        {
            InitializeComponent();
            InitControls();
            InitMenu();
            Disposed += new EventHandler(SearchResultsControl_Disposed);
        }

        /// <summary>
        /// Unsubscribes from configuration events and sets closed once; a second call returns
        /// early. Worker threads that test closed under syncClosed then skip their UI calls.
        /// </summary>
        void SearchResultsControl_Disposed(object sender, EventArgs e)
        {
            try
            {
                Common.Config.ColorOptionsChanged -= new ColorOptionsChangedDelegate(ColorOptions_Changed);
                Common.Config.FontSizeOptionsChanged -= new FontSizeOptionsChangedDelegate(FontSizeOptions_Changed);
                lock (syncClosed)
                {
                    if (closed)
                    {
                        return;
                    }
                    closed = true;
                }
            }
            catch (Exception ex) { Common.ExplorerManager.OnProcessException(ex); }

        }

        /// <summary>
        /// Do basic init for control wdgets and events
        /// </summary>
        private void InitControls()
        {
            // insert ToolStripNumericUpDown
            toolStripButtons.Items.Insert(3, toolStripNumericUpDown);

            // NumUpDown
            toolStripNumericUpDown.NumericUpDownControl.Minimum = 1;
            toolStripNumericUpDown.NumericUpDownControl.Maximum = 1000000000;
            // The spinner starts at the saved page size. Minimum 1 keeps a page size read by
            // Reload positive.
            toolStripNumericUpDown.NumericUpDownControl.Value = Common.Config.SearchResultsItemsOnPage;
            toolStripNumericUpDown.NumericUpDownControl.KeyUp += new KeyEventHandler(NumericUpDownControl_KeyUp);

            // itemsOnPage is taken from the same config value, so the spinner and the page size
            // agree until the user changes the spinner.
            itemsOnPage = Common.Config.SearchResultsItemsOnPage;

            toolStripLabelProgress.Text = "";

            // images
            toolStripButtons.ImageList = Common.ImageKeeper.SmallIconsList;
            toolStripButtonFirst.ImageIndex = Common.ImageKeeper.GetIconIndex("button_first");
            toolStripButtonPrev.ImageIndex = Common.ImageKeeper.GetIconIndex("button_prev");
            toolStripButtonNext.ImageIndex = buttonNextIndex;
            toolStripButtonLast.ImageIndex = Common.ImageKeeper.GetIconIndex("button_last");
            toolStripButtonReload.ImageIndex = Common.ImageKeeper.GetIconIndex("refreshall");

            // langauges
            toolStripLabelItemsOnPage.Text = Model.MainModel.ResourceManager.GetHeader("IndexReportControl.toolStripLabelItemsOnPage");
            toolStripButtonReload.Text = Model.MainModel.ResourceManager.GetHeader("SearchControl.toolStripButtonReload");
            toolStripButtonFirst.Text = Model.MainModel.ResourceManager.GetHeader("IndexReportControl.toolStripButtonFirst");
            toolStripButtonPrev.Text = Model.MainModel.ResourceManager.GetHeader("IndexReportControl.toolStripButtonPrev");
            toolStripButtonNext.Text = Model.MainModel.ResourceManager.GetHeader("IndexReportControl.toolStripButtonNext");
            toolStripButtonLast.Text = Model.MainModel.ResourceManager.GetHeader("IndexReportControl.toolStripButtonLast");

            // treeView
            treeViewResults.ImageList = Common.ImageKeeper.SmallIconsList;

            // timer
            timerAddTreeItems.Tick += new EventHandler(timerAddTreeItems_Tick);
            // The timer interval sets how often queued live results are moved into the tree.
            timerAddTreeItems.Interval = Common.Config.SearchResultsRefreshInterval;

            // events
            toolStripButtons.ItemClicked += new ToolStripItemClickedEventHandler(toolStripButtons_ItemClicked);
            treeViewResults.BeforeSelect += new GTLBeforeSelectDelegate(treeViewResults_BeforeSelect);
            treeViewResults.AfterSelect += new TreeViewEventHandler(treeViewResults_AfterSelect);
            treeViewResults.MouseUp += new MouseEventHandler(treeViewResults_MouseUp);
            treeViewResults.KeyDown += new KeyEventHandler(treeViewResults_KeyDown);
            treeViewResults.KeyUp += new KeyEventHandler(treeViewResults_KeyUp);
            treeViewResults.NodeClicked += new GTLClickedEventHandler(treeViewResults_NodeClicked);
            treeViewResults.BeforeExpand += new GTLEventHandler(treeViewResults_BeforeExpand);
            treeViewResults.DoubleClick += new EventHandler(treeViewResults_DoubleClick);
            labelResultsValue.TextChanged += new EventHandler(labelResultsValue_TextChanged);
            // Storages of the listed types are built as a chain of nodes in NavigatedThreadRun.
            // Any other storage type gets a single node.
            storagesNeedParents = new List<string>(new string[] {"NEMX/Attachment",
                                                                 "chat/miranda/message_storage",
                                                                 "chat/icq03b/message_storage",
                                                                 "chat/hello/message_storage",
                                                                 "chat/icq99_03a/message",
                                                                 "chat/skype/message",
                                                                 "chat/msn/message",
                                                                 "chat/trillian/message_storage",
                                                                 "chat/yahoo/message",
                                                                 "Dump/ProcessStorage",
                                                                 "Dump/FileStorage",
                                                                 "Dump/KeyStorage"
            });
            // Applies the current colors and fonts now and follows later changes. The handlers are
            // removed again in the Disposed handler.
            ControlLibraryCommon.SetCommonColorOptions(this);
            ControlLibraryCommon.SetCommonFontSizeOptions(this);
            Common.Config.ColorOptionsChanged += new ColorOptionsChangedDelegate(ColorOptions_Changed);
            Common.Config.FontSizeOptionsChanged += new FontSizeOptionsChangedDelegate(FontSizeOptions_Changed);
        }

        /// <summary>
        /// Runs on the UI thread, reached either directly or through Invoke from
        /// FontSizeOptions_Changed.
        /// </summary>
        void Inv_FontSizeOptions_Changed()
        {
            try
            {
                ControlLibraryCommon.SetCommonFontSizeOptions(this);
            }
            catch (Exception ex) { Common.ExplorerManager.OnProcessException(ex); }

        }
        void Inv_ColorOptions_Changed()
        {
            try
            {
                ControlLibraryCommon.SetCommonColorOptions(this);
            }
            catch (Exception ex) { Common.ExplorerManager.OnProcessException(ex); }

        }

        /// <summary>
        /// Configuration events can fire on any thread, so the update is marshalled with a blocking
        /// Invoke when needed.
        /// </summary>
        void ColorOptions_Changed()
        {
            if (InvokeRequired)
            {
                Invoke(new ColorOptionsChangedDelegate(Inv_ColorOptions_Changed));
            }
            else
            {
                Inv_ColorOptions_Changed();
            }
        }

        void FontSizeOptions_Changed()
        {
            if (InvokeRequired)
            {
                Invoke(new FontSizeOptionsChangedDelegate(Inv_FontSizeOptions_Changed));
            }
            else
            {
                Inv_FontSizeOptions_Changed();
            }
        }


        /// <summary>
        /// Relays the label text to HitsCountChanged subscribers. The label serves as the holder of
        /// the status text and its count.
        /// </summary>
        void labelResultsValue_TextChanged(object sender, EventArgs e)
        {
            if (HitsCountChanged != null)
            {
                HitsCountChanged(this, new HitsCountChangedEventArgs(labelResultsValue.Text));
            }
        }

        private void SetLabelResultsValueText()
        {
            SetLabelResultsValueText(false);
        }

        /// <summary>
        /// With fClear the status shows 0. Otherwise it formats the processor's hit count and
        /// result count with digit grouping, which requires a processor to be set. Tag holds the
        /// plain count as an int.
        /// </summary>
        private void SetLabelResultsValueText(bool fClear)
        {
            if (fClear)
            {
                labelResultsValue.Text = "0";
                labelResultsValue.Tag = 0;
            }
            else
            {
                labelResultsValue.Text = string.Format(strResultStatus, NumberWithSeparator.Convert(searchProcessor.HitsCount), NumberWithSeparator.Convert(searchProcessor.Count));
                labelResultsValue.Tag = searchProcessor.Count;
            }

        }

        /// <summary>
        /// Sets progress bar value
        /// </summary>
        /// <param name="val">Value to set</param>
        public void SetProgressBarValue(int val)
        {
            SetProgressBarValue(val, true);
        }

        /// <summary>
        /// Sets progress bar value
        /// </summary>
        /// <param name="val">Value to set</param>
        public void SetProgressBarValue(int val, bool fVisible)
        {
            // ToolStripProgressBar throws ArgumentOutOfRangeException when val is outside
            // Minimum..Maximum, which stay at their defaults of 0..100 in this control. Visible is
            // assigned only when it changes.
            toolStripProgressBar.Value = val;
            if (toolStripProgressBar.Visible != fVisible)
            {
                toolStripProgressBar.Visible = fVisible;
            }
        }

        /// <summary>
        /// Sets progress bar value
        /// </summary>
        /// <param name="val">Value to set</param>
        public void SetProgressBarValue(int val, string text)
        {
            // A null text leaves the progress label unchanged. This overload does not touch
            // visibility.
            toolStripProgressBar.Value = val;
            if (text != null)
            {
                toolStripLabelProgress.Text = text;
            }
        }

        #endregion Init

        #region Search Processor Manipulation

        /// <summary>
        /// Called when size of control is changed
        /// </summary>
        private void SearchResultsControl_Resize(object sender, EventArgs e)
        {
            try
            {
                // The tree is docked to the top and the strip to the bottom, so the tree is sized
                // to fill what the strip leaves. Example: a 226-high control with a 25-high strip
                // gives a 201-high tree.
                treeViewResults.Height = Height - toolStripButtons.Height;
            }
            catch (Exception ex) { Common.ExplorerManager.OnProcessException(ex); }

        }

        /// <summary>
        /// Sets mode in control display
        /// </summary>
        /// <param name="searchProcessor">the model layer object that gets and processes search results</param>
        public void SetSearchProcessor(ISearchProcessor searchProcessor)
        {
            // Remembered so the null branch can notify the explorer only when the export state
            // actually changes.
            bool oldEnableExport = exportEnabled;

            if (searchProcessor != null)
            {
                // Passing the processor already attached does nothing. A new one first tears down
                // the old hooks, loader and timer, and only then is hooked.
                if (this.searchProcessor != searchProcessor)
                {
                    // stop current mode
                    ClearSearchProcessor();
                    // The loader is joined, so it can no longer touch the pages or the queue once
                    // the new processor is installed.
                    StopInsertExisting(true);
                    lock (synTimer)
                    {
                        // The timer flag, the timer and the queue are reset together under
                        // synTimer, so a live batch arriving now cannot restart the timer with
                        // stale results.
                        timerEnabled = false;
                        timerAddTreeItems.Stop();
                        lock (searchResultsToAdd)
                        {
                            searchResultsToAdd.Clear();
                        }
                    }

                    // run new mode
                    this.searchProcessor = searchProcessor;
                    if (this.searchProcessor != null)
                    {
                        this.searchProcessor.SearchResultsAdded +=
                            new SearchResultDelegate(activeSearchTask_SearchResultsAdded);
                        this.searchProcessor.Restarted +=
                            new SearchProcessorDelegate(activeSearchTask_Restarted);
                        this.searchProcessor.StateChanged +=
                            new SearchProcessorFlagDelegate(activeSearchTask_StateChanged);
                        this.searchProcessor.ResumedOnResultsLimit +=
                            new SearchProcessorDelegate(activeSearchTask_ResumedOnResultsLimit);
                    }

                    // clear pages
                    ClearAllPages();
                    SetLabelResultsValueText();

                    // A processor not yet started shows disabled buttons. A started one loads its
                    // first page right away.
                    if (!this.searchProcessor.IsStarted)
                    {
                        UpdateToolStripButtons();
                    }
                    else
                    {
                        ShowSearchResultsPage(0);
                        treeViewResults.CollapseAll();
                    }

                    // enable export
                    exportEnabled = CheckEvidencePresent(this.searchProcessor.PathsToSearchIn);


                }
            }
            else
            {
                // disable export
                exportEnabled = false;

                // stop working mode
                StopPauseThread();
                StopInsertExisting(false);
                lock (synTimer)
                {
                    timerEnabled = false;
                    timerAddTreeItems.Stop();
                    lock (searchResultsToAdd)
                    {
                        searchResultsToAdd.Clear();
                    }
                }
                if (currentNavigator != null)
                {
                    UnhookFromNavigator();
                    currentNavigator.StopNavigationAsynch();
                }
                // Disposes the node from the last background navigation and its helper objects.
                // The field is then cleared, so StartNavigation cannot reuse a disposed node.
                ClearNavigatedResults(navigatedNode, objectsToDispose);
                navigatedNode = null;
                // remove current mode
                ClearSearchProcessor();

                // save page size
                NumericUpDown numUpDown = toolStripNumericUpDown.NumericUpDownControl;
                if (numUpDown != null)
                {
                    numUpDown.KeyUp -= new KeyEventHandler(NumericUpDownControl_KeyUp);
                    Common.Config.SearchResultsItemsOnPage = (int)numUpDown.Value;
                }

                // clear nodes
                ClearTreeNodes();

                // Only this branch notifies the explorer. Attaching a processor updates
                // exportEnabled without notifying it.
                if (oldEnableExport != exportEnabled)
                {
                    Common.ExplorerManager.OnEnableExport(exportEnabled);
                }


            }

        }

        /// <summary>
        /// Clears the search processor and unhooks the current search processor events
        /// </summary>
        private void ClearSearchProcessor()
        {
            // Removal with new delegate instances works because delegates compare equal when their
            // target and method match.
            if (searchProcessor != null)
            {
                searchProcessor.SearchResultsAdded -= new SearchResultDelegate(activeSearchTask_SearchResultsAdded);
                searchProcessor.Restarted -= new SearchProcessorDelegate(activeSearchTask_Restarted);
                searchProcessor.StateChanged -= new SearchProcessorFlagDelegate(activeSearchTask_StateChanged);
                searchProcessor.ResumedOnResultsLimit -= new SearchProcessorDelegate(activeSearchTask_ResumedOnResultsLimit);
            }
            searchProcessor = null;
        }

        /// <summary>
        /// Invokes when search processor restarted (runs after addition)
        /// </summary>
        /// <param name="task">the runned search processor</param>
        private void activeSearchTask_Restarted(ISearchProcessor task)
        {
            // Blocks the processor's thread until the pages have been cleared on the UI thread.
            Invoke(new SearchProcessorDelegate(Inv_activeSearchTask_Restarted), task);
        }

        private void Inv_activeSearchTask_Restarted(ISearchProcessor task)
        {
            try
            {
                // A restart discards every page and shows page 0 again, so the loader starts from
                // the beginning.
                ClearAllPages();
                SetLabelResultsValueText(true);
                ShowSearchResultsPage(0);
            }
            catch (Exception ex) { Common.ExplorerManager.OnProcessException(ex); }

        }

        /// <summary>
        /// Additional thread function: invokes then
        /// state of search processor is changed
        /// (requires invoking by following reason
        /// (search processor is locked at these callings))
        /// </summary>
        /// <param name="searchProcessor">search processor</param>
        /// <param name="finished">finished flag</param>
        private void activeSearchTask_StateChanged(ISearchProcessor searchProcessor, bool finished)
        {
            // Uses BeginInvoke, so the processor's thread does not wait for the UI thread while
            // the processor is locked.
            BeginInvoke(new ThreadStart(Inv_activeSearchTask_StateChanged));
        }

        private void Inv_activeSearchTask_StateChanged()
        {
            try
            {
                // Reloads the page on screen, so the buttons and the finished state follow the
                // processor's new state.
                ShowSearchResultsPage(currentPageNumber);
            }
            catch (Exception ex) { Common.ExplorerManager.OnProcessException(ex); }

        }

        /// <summary>
        /// Invokes after search processor had been exceeded the results limit and resumed
        /// </summary>
        /// <param name="task">search processor</param>
        private void activeSearchTask_ResumedOnResultsLimit(ISearchProcessor task)
        {
            Invoke(new SearchProcessorDelegate(Inv_activeSearchTask_ResumedOnResultsLimit), task);
        }

        private void Inv_activeSearchTask_ResumedOnResultsLimit(ISearchProcessor task)
        {
            try
            {
                // The pages are cleared but no page is shown, and timerFullStop stays set, so the
                // tree stays empty until ShowSearchResultsPage runs again.
                ClearAllPages();
            }
            catch (Exception ex) { Common.ExplorerManager.OnProcessException(ex); }

        }

        /// <summary>
        /// Additional thread function: invokes then
        /// new results are found
        /// </summary>
        /// <param name="addedResults">search results added</param>
        private void activeSearchTask_SearchResultsAdded(List<SearchResultData> addedResults)
        {
            // Before the window handle exists, Invoke and BeginInvoke cannot be used, so the batch
            // is ignored.
            if (!IsHandleCreated)
            {
                return;
            }

            // The count label is updated for every batch, even when the page is already full.
            Invoke(new ThreadStart(Inv_UpdateCount));

            // A full page drops new live results. They are read from storage later, when the user
            // moves to the next page.
            lock (pageCompleted)
            {
                if (pageCompleted.Value)
                {
                    return;
                }
            }


            lock (searchResultsToAdd)
            {
                // The results are moved into the queue, and the caller's list is emptied.
                searchResultsToAdd.AddRange(addedResults);
                addedResults.Clear();
            }

            lock (synTimer)
            {
                // Only one BeginInvoke is posted per idle period. timerEnabled stays true until
                // the timer stops itself, and timerFullStop blocks starting while a page is
                // closed.
                if (!timerEnabled && !timerFullStop)
                {
                    timerEnabled = true;
                    BeginInvoke(new ThreadStart(Inv_StartTimer));
                }
            }
        }

        /// <summary>
        /// Stops pause thread
        /// </summary>
        private void StopPauseThread()
        {
            // Abort followed by Join waits until the delay thread has ended, so it cannot post
            // StartNavigation afterwards.
            if (threadPause != null && threadPause.IsAlive)
            {
                threadPause.Abort();
                threadPause.Join(); // waiting for thread to complete
            }
        }

        /// <summary>
        /// Starts pause thread
        /// </summary>
        private void StartPauseThread()
        {
            // stop current thread
            if (threadPause != null && threadPause.IsAlive)
            {
                // The previous delay thread is aborted without waiting, and a new one starts. Only
                // the last selection in a quick series reaches StartNavigation.
                threadPause.Abort();
            }

            threadPause = new Thread(PauseThreadRun);
            threadPause.Start();
        }

        /// <summary>
        /// Pause thread
        /// </summary>
        private void PauseThreadRun()
        {
            try
            {
                // Waits the configured selection delay. An abort during the sleep ends the thread
                // quietly through the ThreadAbortException catch.
                Thread.Sleep(Common.Config.SelectionDelay);
                lock (syncClosed)
                {
                    if (closed)
                    {
                        return;
                    }
                    // Posting under syncClosed means the Disposed handler cannot set closed
                    // between the check and the post.
                    BeginInvoke(new ThreadStart(StartNavigation));
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex) { Common.ExplorerManager.OnProcessException(ex); }

        }

        /// <summary>
        /// Called by timer (critical section)
        /// </summary>
        private void timerAddTreeItems_Tick(object sender, EventArgs e)
        {

            // Each tick disables the timer first, so ticks never overlap while results are added.
            // The finally block starts the timer again only if timerEnabled is still true.
            try
            {

                // get results
                lock (synTimer)
                {
                    timerAddTreeItems.Enabled = false;
                    if (!timerEnabled)
                    {
                        return;
                    }
                }

                SearchResultData[] src = null;
                lock (searchResultsToAdd)
                {
                    int addedCount = searchResultsToAdd.Count;
                    if (addedCount > 0)
                    {

                        // Only the room left on the page is taken. Example: with 100 items per
                        // page, 95 nodes and 12 queued results, 5 are added. The other 7 are
                        // cleared with the queue and are reached by reading from storage on the
                        // next page.
                        int needAdd = Math.Min(itemsOnPage - treeViewResults.Nodes.Count, addedCount);
                        if (needAdd > 0)
                        {
                            src = new SearchResultData[needAdd];
                            searchResultsToAdd.CopyTo(0, src, 0, needAdd);
                        }
                    }

                    searchResultsToAdd.Clear();
                }
                if (src != null)
                {
                    try
                    {
                        treeViewResults.BeginUpdate();
                        AddResultsToTree(src);
                    }
                    finally
                    {
                        treeViewResults.EndUpdate();
                    }
                    // The id of the last added result marks where the following page begins.
                    lastReceivedId = src[src.Length - 1].Id;
                    src = null;
                }

                // format current page and prepare new page
                if (treeViewResults.Nodes.Count >= itemsOnPage)
                {
                    lock (synTimer)
                    {
                        timerEnabled = false;
                        timerFullStop = true;
                    }
                    lock (pageCompleted)
                    {
                        pageCompleted.Value = true;
                    }

                    lock (searchResultsToAdd)
                    {
                        searchResultsToAdd.Clear();
                    }

                    // Posted rather than called directly, so the refresh runs after this tick has
                    // finished.
                    BeginInvoke(new ThreadStart(Inv_SetPageCompleted));
                }

            }
            catch (Exception ex) { Common.ExplorerManager.OnProcessException(ex); }

            finally
            {
                lock (synTimer)
                {
                    // A full page, a processor change or a reload clears timerEnabled, which
                    // leaves the timer stopped.
                    if (timerEnabled) // timerEnabled reset outside
                    {
                        timerAddTreeItems.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Adds search results to tree view
        /// </summary>
        /// <param name="addedResults">search results added</param>
        private void AddResultsToTree(IEnumerable<SearchResultData> addedResults)
        {
            // Results arriving after the control is closed are ignored. Each result becomes one
            // top-level SearchResultTreeNode, and all are added in a single AddRange. The tool
            // strip is enabled because the page now has content.
            try
            {
                lock (syncClosed)
                {
                    if (closed)
                    {
                        return;
                    }
                }
                List<GTLTreeNode> nodesToAdd = new List<GTLTreeNode>();
                foreach (SearchResultData srd in addedResults)
                {
                    nodesToAdd.Add(new SearchResultTreeNode(srd));
                }

                treeViewResults.Nodes.AddRange(nodesToAdd.ToArray());
                toolStripButtons.Enabled = true;
            }
            catch (Exception ex) { Common.ExplorerManager.OnProcessException(ex); }

        }

        private bool CheckEvidencePresent(IList<string> urls)
        {
            // A search over just the case root counts as evidence present.
            if (urls.Count == 1 && (urls[0] == Model.MainModel.ActiveCase.CaseNode.URL))
            {
                return true;
            }

            foreach (string url in urls)
            {
                // Otherwise the second segment of each path is compared, case-insensitively, with
                // the URL names of the case root's children. Example: the path a/Ev1/x gives ev1,
                // which matches a child named Ev1. Paths with fewer than two segments are skipped,
                // and the first match returns true.
                string[] parts = url.Split(new char[] { '/' });

                if (parts.Length >= 2)
                {
                    string name = parts[1].ToLower();
                    INode rootNode = Model.MainModel.ActiveCase.CaseNode;
                    // The case root is read again for each path that has a second segment, before
                    // its children are listed.
                    rootNode.Read();
                    foreach (INode node in rootNode.Nodes)
                    {
                        if (node.URLName.ToLower() == name)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Starts timerAddTreeItems (UI thread)
        /// </summary>
        private void Inv_StartTimer()
        {
            try
            {
                timerAddTreeItems.Start();
            }
            catch (Exception ex) { Common.ExplorerManager.OnProcessException(ex); }

        }

        /// <summary>
        /// Updates hit count (UI thread)
        /// </summary>
        private void Inv_UpdateCount()
        {
            try
            {
                SetLabelResultsValueText();
            }
            catch (Exception ex) { Common.ExplorerManager.OnProcessException(ex); }

        }
        #endregion Search Processor Manipulation



        #region Context Menus

        private ToolStripMenuItem miCopyURL = new ToolStripMenuItem();
        private ToolStripMenuItem miViewFile = new ToolStripMenuItem();
        private ToolStripMenuItem miAddBookmark = new ToolStripMenuItem();
        private ToolStripMenuItem miNavigate = new ToolStripMenuItem();
        private ToolStripMenuItem miSaveToFile = new ToolStripMenuItem();
        private ToolStripMenuItem miGenerateReport = new ToolStripMenuItem();
        private ToolStripMenuItem miBookmarkResults = new ToolStripMenuItem();
        private ToolStripMenuItem miBookmarkSelection = new ToolStripMenuItem();
        private ToolStripMenuItem miExport = new ToolStripMenuItem();
        private ToolStripMenuItem miExportSelection = new ToolStripMenuItem();
        private ToolStripMenuItem miExportAll = new ToolStripMenuItem();

        /// <summary>
        /// Builds two menus: contextMenuTree for a single selected node and contextMenuMultiSelect
        /// for several. Both are added to components, so they are disposed together with the
        /// control.
        /// </summary>
        private void InitMenu()
        {
            contextMenuMultiSelect = new ContextMenuStrip(components);
            contextMenuTree = new ContextMenuStrip(components);

            // copy URL
            miCopyURL.Click += new EventHandler(miCopyURL_Click);
            miCopyURL.Text = Common.ResourceManager.GetHeader("SearchControl.miCopyURL");
            miCopyURL.Image = Common.ImageKeeper.GetImage("copy");

            // view file
            miViewFile.Click += new EventHandler(miViewFile_Click);
            miViewFile.Text = Common.ResourceManager.GetHeader("SearchControl.miViewFile");

            // add bookmark
            miAddBookmark.Click += new EventHandler(miAddBookmark_Click);
            miAddBookmark.Text = Common.ResourceManager.GetHeader("DefaultContextMenu.CreateBookmark");
            miAddBookmark.Image = Common.ImageKeeper.GetImage("addbookmark");

            // navigate
            miNavigate.Click += new EventHandler(miNavigate_Click);
            miNavigate.Text = Common.ResourceManager.GetHeader("DefaultContextMenu.miNavigate");
            miNavigate.Image = Common.ImageKeeper.GetImage("blank");

            // save to file
            miSaveToFile.Click += new EventHandler(miSaveToFile_Click);
            miSaveToFile.Text = Common.ResourceManager.GetHeader("SearchControl.miSaveToFile");
            miSaveToFile.Image = Common.ImageKeeper.GetImage("save");


            miGenerateReport.Click += new EventHandler(miGenerateReportToolStripMenuItem_Click);
            miGenerateReport.Text = Common.ResourceManager.GetHeader("SearchControl.miGenerateReport");
            miGenerateReport.Image = Common.ImageKeeper.GetImage("reports");

            // add bookmark for results
            miBookmarkResults.Click += new EventHandler(miBookmarkResults_Click);
            miBookmarkResults.Text = Common.ResourceManager.GetHeader("SearchControl.miBookmarkResults"); 
            miBookmarkResults.Image = Common.ImageKeeper.GetImage("addbookmark");

            // add bookmark for selection
            miBookmarkSelection.Click += new EventHandler(miBookmarkSelection_Click);
            miBookmarkSelection.Text = Common.ResourceManager.GetHeader("menuItemBookmarkSelection");
            miBookmarkSelection.Image = Common.ImageKeeper.GetImage("addbookmark");

            // Export
            miExport.Click += new EventHandler(miExport_Click);
            miExport.Text = Common.ResourceManager.GetHeader("Export");
            miExport.Image = Common.ImageKeeper.GetImage("export");

            // Export selection
            miExportSelection.Click += new EventHandler(miExport_Click);
            miExportSelection.Text = Common.ResourceManager.GetHeader("Export");
            miExportSelection.Image = Common.ImageKeeper.GetImage("export");

            // Export all
            miExportAll.Click += new EventHandler(miExportAll_Click);
            miExportAll.Text = Common.ResourceManager.GetHeader("ExportAllSearchResults");
            miExportAll.Image = Common.ImageKeeper.GetImage("export");

            // init contexts
            contextMenuTree.Items.AddRange(new ToolStripItem[] { miNavigate, miViewFile, miCopyURL, miAddBookmark, miBookmarkResults, miSaveToFile, miGenerateReport, miExport, miExportAll });
            contextMenuMultiSelect.Items.AddRange(new ToolStripItem[] { miBookmarkSelection, miExportSelection });

            // attach methods
            contextMenuTree.Opening += new CancelEventHandler(contextMenuTree_Opening);
            contextMenuMultiSelect.Opening += new CancelEventHandler(contextMenuMultiSelect_Opening);
        }

        /// <summary>
        /// Checks the items to export
        /// </summary>
        /// <returns></returns>
        public bool AreNodesExportable(SelectedGTLTreeNodeCollection nodes)
        {
            // Walks the tree's current selection and traces each node up to its search result. A
            // result is exportable when no segment of its URL is Data_Triage and its type has no
            // skipped prefix. One exportable result makes the whole selection exportable; an empty
            // selection returns false.
            bool exportable = false;

            foreach (GTLTreeNode n in treeViewResults.SelectedNodes)
            {
                GTLTreeNode curNode = n;
                SearchResultTreeNode stn = curNode as SearchResultTreeNode;
                while (stn == null)
                {
                    curNode = curNode.ParentNode;
                    if (curNode == null)
                    {
                        break;
                    }
                    stn = curNode as SearchResultTreeNode;
                }
                if (stn != null)
                {
                    string[] urlShortNames = stn.Data.Url.Split(new char[] { '/' });
                    if (Array.IndexOf(urlShortNames, "Data_Triage") == -1 && !IsSkipExport(stn.Data.Type))
                    {
                        exportable = true;
                    }
                }
            }


            return exportable;
        }

        /// <summary>
        /// Case-sensitive prefix test against skipExportPrefixes. A null or empty type is never
        /// skipped. Example: a type beginning with chat/ is skipped.
        /// </summary>
        static bool IsSkipExport(string type)
        {
            if (string.IsNullOrEmpty(type))
            {
                return false;
            }
            foreach (string start in skipExportPrefixes)
            {
                if (type.StartsWith(start))
                {
                    return true;
                }
            }
            return false;
        }
        #region Event Handlers
        private void miCopyURL_Click(object sender, EventArgs e)
        {
            try
            {
                // Copies only for a single selection. The URL is the node's own, including the
                // position suffix for a position node.
                if (treeViewResults.SelectedNodes.Count == 1)
                {
                    string url = BuildURLFromTreeNode(treeViewResults.SelectedNodes[0]);
                    Clipboard.SetDataObject(url);
                }
            }
            catch (Exception ex) { Common.ExplorerManager.OnProcessException(ex); }

        }

        private void miAddBookmark_Click(object sender, EventArgs e)
        {
            try
            {
                ObjectRef<string> nodeData = new ObjectRef<string>("");
                ObjectRef<SearchResultData> searchResultData = new ObjectRef<SearchResultData>(null);
                // Fills nodeData with the node text and searchResultData with the result at the
                // root of the selected branch. The URL is null unless exactly one node is
                // selected.
                string url = BuildURLFromTree(nodeData, searchResultData, null, null);
                if (url != null)
                {
                    AddBookmarkForm frm = new CommanderControlLib.Forms.AddBookmarkForm();
                    frm.URL = url;
                    frm.Data = nodeData.Value;
                    frm.Source = Common.ResourceManager.GetHeader("Bookmark.SourceSearchResult");
                    if (searchResultData.Value != null)
                    {
                        frm.BookmarkName = searchResultData.Value.Name;
                    }
                    if (frm.ShowDialog() == DialogResult.OK)
                    {
                        // The target chosen in the form is cast to a bookmark folder before the
                        // bookmark is added.
                        BookmarkFolderNode folder = (BookmarkFolderNode)frm.SelectedNode;
                        BookmarkDataType type = BookmarkDataType.BDTUnknown;
                        // The first match wins. "NEMX/Message" must be tested before "NEMX", which
                        // it also contains. If no test matches, the type stays BDTUnknown.
                        if (searchResultData.Value.Type.Contains("NEMX/Message"))
                        {
                            type = BookmarkDataType.BDTEmail;
                        }
                        else if (searchResultData.Value.Type.Contains("NEMX"))
                        {
                            type = BookmarkDataType.BDTEvidenceFile;
                        }
                        else if (searchResultData.Value.Type.Contains("File"))
                        {
                            type = BookmarkDataType.BDTFile;
                        }
                        else if (searchResultData.Value.Type.Contains("Folder"))
                        {
                            type = BookmarkDataType.BDTFolder;
                        }

                        folder.AddBookmark(frm.BookmarkName, frm.URL, frm.Description, frm.Data, frm.Source, type, frm.GetPropList());
                    }
                }
            }
            catch (Exception ex) { Common.ExplorerManager.OnProcessException(ex); }

        }

        private void miExport_Click(object sender, EventArgs e)
        {
            try
            {
                // Each selected node is traced to its root search result. A result equal to the
                // one just added is skipped, so several children of one result selected in a row
                // export it once.
                SearchResultTreeNode prevNode = null;
                List<SearchResultData> exportedData = new List<SearchResultData>();
                foreach (GTLTreeNode n in treeViewResults.SelectedNodes)
                {
                    GTLTreeNode curNode = n;
                    SearchResultTreeNode stn = curNode as SearchResultTreeNode;
                    while (stn == null)
                    {
                        curNode = curNode.ParentNode;
                        if (curNode == null)
                        {
                            break;
                        }
                        stn = curNode as SearchResultTreeNode;
                    }
                    if (stn != null)
                    {
                        if (prevNode == null || prevNode != stn)
                        {
                            exportedData.Add(stn.Data);
                            prevNode = stn;
                        }
                    }


                }

                // Hands the collected data to the explorer, even when the list is empty.
                Common.ExplorerManager.OnExportSearchResults(exportedData);
            }
            catch (Exception ex) { Common.ExplorerManager.OnProcessException(ex); }

        }

        private void miExportAll_Click(object sender, EventArgs e)
        {
            try
            {
                
                // The id is captured before the work item is queued, so the background lookup uses
                // this processor even if another one is attached meanwhile. Reading Id requires a
                // processor to be set.
                int searchId = searchProcessor.Id;
                WaitCallback callback = delegate(object arg)
                { 
                    try
                    {
                        Common.ExplorerManager.OnExportSearchResults(SearchHelper.GetAllResults(searchId));
                    }
                    catch (Exception ex)
                    {
                        Common.ExplorerManager.OnProcessException(ex);
                    }
                };
                // Fetching every result can take long, so it runs on a thread-pool thread, and its
                // exceptions are reported from there.
                ThreadPool.QueueUserWorkItem(callback);
                
            }
            catch (Exception ex) { Common.ExplorerManager.OnProcessException(ex); }

        }

        private void miNavigate_Click(object sender, EventArgs e)
        {
            try
            {
                ObjectRef<bool> openInExternalWindow = new ObjectRef<bool>(false);
                ObjectRef<string> urlEndingOutput = new ObjectRef<string>(null);
                // Asking for the URL ending splits the URL, so Navigate opens the search result's
                // base URL. A node that opens externally keeps its full URL.
                string url = BuildURLFromTree(null, null, openInExternalWindow, urlEndingOutput);
                if (url != null)
                {
                    Common.ExplorerManager.OnOpenURL(url);
                }
            }
            catch (Exception ex)
            {
                Common.ExplorerManager.OnProcessException(ex);
            }
                
        }

        private void miViewFile_Click(object sender, EventArgs e)
        {
            try
            {
                StartNavigation();
            }
            catch (Exception ex) { Common.ExplorerManager.OnProcessException(ex); }

        }

        private void miBookmarkResults_Click(object sender, EventArgs e)
        {
            // Requires a processor with a real id; an id of -1 returns without showing the form.
            if (searchProcessor == null || searchProcessor.Id == -1)
            {
                return;
            }

            try
            {
                ObjectRef<string> nodeData = new ObjectRef<string>("");
                ObjectRef<SearchResultData> searchResultData = new ObjectRef<SearchResultData>(null);
                string url = "chatx://*search" +
                            "&id=" + searchProcessor.Id.ToString() +
                            "&page=" + currentPageNumber.ToString() +
                            "&items=" + itemsOnPage.ToString();
                if (url != null)
                {
                    AddBookmarkForm frm = new AddBookmarkForm();
                    frm.URL = url;
                    frm.Data = nodeData.Value;
                    frm.Source = Common.ResourceManager.GetHeader("Bookmark.SourceSearchResult");
                    if (searchResultData.Value != null)
                    {
                        frm.BookmarkName = searchResultData.Value.Name;
                    }
                    if (frm.ShowDialog() == DialogResult.OK)
                    {
                        BookmarkFolderNode folder = (BookmarkFolderNode)frm.SelectedNode;
                        // Stored with the BDTSearchResults type and an empty property list.
                        folder.AddBookmark(frm.BookmarkName, frm.URL, frm.Description, frm.Data, frm.Source, BookmarkDataType.BDTSearchResults, new List<KeyPair>());
                    }
                }
            }
            catch (Exception ex) { Common.ExplorerManager.OnProcessException(ex); }

        }

        private void treeViewResults_MouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                if (e.Button == MouseButtons.Right)
                {
                    // With one node selected, right-clicking another node first moves the
                    // selection to it, then shows the single-node menu. enableResultsSelection is
                    // off during the move, so this change does not start a navigation.
                    if (treeViewResults.SelectedNodes.Count == 1)
                    {
                        GTLTreeNode curNode = treeViewResults.GetNodeAt(e.Location.X, e.Location.Y);
                        if (curNode != null)
                        {
                            if (curNode != treeViewResults.SelectedNodes[0])
                            {
                                try
                                {
                                    lock (synResultsSelection)
                                    {
                                        enableResultsSelection = false;
                                    }

                                    curNode.Selected = true;
                                }
                                finally
                                {
                                    lock (synResultsSelection)
                                    {
                                        enableResultsSelection = true;
                                    }
                                }
                            }
                            contextMenuTree.Show(treeViewResults, e.Location);
                        }
                    }
                    else if (treeViewResults.SelectedNodes.Count > 0)
                    {
                        // With several nodes selected, the selection is kept and the
                        // multi-selection menu opens.
                        contextMenuMultiSelect.Show(treeViewResults, e.Location);
                    }
                }
                else if (e.Button == MouseButtons.Left)
                {
                    // A left click refreshes the explorer's export state from the new selection.
                    Common.ExplorerManager.OnEnableExport(exportEnabled && AreNodesExportable(treeViewResults.SelectedNodes));
                }
            }
            catch (Exception ex) { Common.ExplorerManager.OnProcessException(ex); }

        }

        private void treeViewResults_BeforeExpand(object source, GTLEventArgs args)
        {
            try
            {
                // Children are filled just before a node expands. Both result nodes and sub-URL
                // nodes load their own children.
                if (args.TreeNode is SearchResultTreeNode)
                {
                    SearchResultTreeNode n = args.TreeNode as SearchResultTreeNode;
                    n.FillInChilds();
                }
                if (args.TreeNode is SubUrlTreeNode)
                {
                    SubUrlTreeNode n = args.TreeNode as SubUrlTreeNode;
                    n.FillInChilds();
                }

            }
            catch (Exception ex) { Common.ExplorerManager.OnProcessException(ex); }

        }

        private void treeViewResults_DoubleClick(object sender, EventArgs e)
        {
            try
            {
                StartNavigation();
            }
            catch (Exception ex) { Common.ExplorerManager.OnProcessException(ex); }

        }

        ContextMenuStrip contextMenuMultiSelect;
        ContextMenuStrip contextMenuTree;

        #endregion event

        #endregion Context Menus


        #region Navigate Events

        private void treeViewResults_AfterSelect(object sender, TreeViewEventArgs e)
        {
            try
            {
                // Selections made by the right-click handler are ignored here.
                lock (synResultsSelection)
                {
                    if (!enableResultsSelection)
                    {
                        return;
                    }
                }
                // Navigation is not started directly. The delay thread posts StartNavigation after
                // SelectionDelay.
                StartPauseThread();
            }
            catch (Exception ex) { Common.ExplorerManager.OnProcessException(ex); }

        }

        private void treeViewResults_BeforeSelect(object source, GTLBeforeSelectEventArgs args)
        {
            try
            {
                // During a Shift range selection, nodes at a depth other than the clicked anchor
                // are refused. This keeps a range from mixing results with their sub-nodes.
                if (multiSelecting)
                {
                    if (multiSelectDepth != args.TreeNode.GetNodeDepth())
                    {
                        args.Cancel = true;
                        return;
                    }
                }
            }
            catch (Exception ex) { Common.ExplorerManager.OnProcessException(ex); }

        }

        private void treeViewResults_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.KeyCode == Keys.ShiftKey)
                {
                    multiSelecting = true;
                }
            }
            catch (Exception ex) { Common.ExplorerManager.OnProcessException(ex); }

        }

        private void treeViewResults_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.KeyCode == Keys.ShiftKey)
                {
                    multiSelecting = false;
                }
            }
            catch (Exception ex) { Common.ExplorerManager.OnProcessException(ex); }

        }

        private void treeViewResults_NodeClicked(object source, GTLClickedEventArgs args)
        {
            try
            {
                if (!multiSelecting)
                {
                    // A plain click records the depth that the next Shift range must stay at.
                    multiSelectDepth = args.Node.GetNodeDepth();
                }
            }
            catch (Exception ex) { Common.ExplorerManager.OnProcessException(ex); }

        }
        #endregion events

        #region Pages Manipulation

        /// <summary>
        /// clears tree nodes
        /// </summary>
        private void ClearTreeNodes()
        {
            // Nodes that hold resources release them before the tree is cleared.
            foreach (GTLTreeNode node in treeViewResults.Nodes)
            {
                ICleanableNode c = node as ICleanableNode;
                if (c != null)
                {
                    c.ClearResources();
                }
            }
            treeViewResults.Nodes.Clear();
        }
        /// <summary>
        /// Sets page completed result
        /// </summary>
        public void Inv_SetPageCompleted()
        {

            try
            {
                // Runs on the UI thread after a page fills. It resets the spinner to the page size
                // in use, discarding any edit not yet applied, and refreshes the buttons.
                NumericUpDown numUpDown = toolStripNumericUpDown.NumericUpDownControl;
                numUpDown.Value = itemsOnPage;
                UpdateToolStripButtons();
            }
            catch (Exception ex) { Common.ExplorerManager.OnProcessException(ex); }

        }

        /// <summary>
        /// Clears all pages
        /// </summary>
        private void ClearAllPages()
        {

            // Keeps the timer from restarting and empties the queue. It then resets paging to an
            // unread state: page 0, no last id, no pages and an empty tree.
            lock (synTimer)
            {
                timerFullStop = true;
            }

            lock (searchResultsToAdd)
            {
                searchResultsToAdd.Clear();
            }

            // finished is reset, so the Next button depends on pageCompleted again.
            finished = false;
            currentPageNumber = 0;
            lastReceivedId = 0;
            pageCompleted.Value = false;
            pages.Clear();
            ClearTreeNodes();
        }

        /// <summary>
        /// Updates toolStripButtons and related widgets
        /// </summary>
        private void UpdateToolStripButtons()
        {
            // Before the search starts, the strip is disabled and the counters show zero.
            if (!searchProcessor.IsStarted)
            {
                toolStripButtons.Enabled = false;
                toolStripLabelProgress.Text = "";
                SetLabelResultsValueText(true);
            }
            else
            {
                toolStripButtons.Enabled = true;
                toolStripButtonFirst.Enabled = currentPageNumber > 0;
                toolStripButtonPrev.Enabled = currentPageNumber > 0;

                // When every result has been read, Next is enabled only if a later page is already
                // known. While results may still arrive, Next is enabled when the page is full,
                // and the second icon shows that Next opens a page not yet read.
                if (finished)
                {
                    toolStripButtonNext.Enabled = currentPageNumber < pages.Count - 1;
                    toolStripButtonNext.ImageIndex = buttonNextIndex;
                }
                else
                {
                    toolStripButtonNext.Enabled = pageCompleted.Value;
                    if (currentPageNumber >= pages.Count - 1)
                    {
                        toolStripButtonNext.ImageIndex = buttonNext2Index;
                    }
                    else
                    {
                        toolStripButtonNext.ImageIndex = buttonNextIndex;
                    }
                }

                // Last jumps to the last page read so far, not to the end of the results.
                toolStripButtonLast.Enabled = currentPageNumber < pages.Count - 1;
                if (pageCompleted.Value)
                {
                    // Example: 50 items per page on page index 2 with 50 nodes shows page 3, items
                    // 101 to 150.
                    int pageStartID = itemsOnPage * currentPageNumber;
                    toolStripLabelProgress.Text = String.Format(strPageStatus, currentPageNumber + 1, pageStartID + 1, pageStartID + treeViewResults.Nodes.Count);
                }
                else
                {
                    toolStripLabelProgress.Text = string.Format(strPageStatusProcessing, currentPageNumber + 1);
                }
                SetLabelResultsValueText();
            }
        }



        /// <summary>
        /// Shows page in addition thread
        /// </summary>
        public void ShowSearchResultsPage(int pageNumber)
        {

            // Any running async navigation is unhooked and stopped before the tree it came from is
            // cleared.
            if (currentNavigator != null )
            {
                UnhookFromNavigator();
                currentNavigator.StopNavigationAsynch();
                currentNavigator = null;
            }

            // stop current thread with source reading
            toolStripProgressBar.Visible = false;
            // The previous loader is aborted and joined, so its batches cannot reach the new page.
            StopInsertExisting(true);

            // adds page and resolves lastResultIdread
            int pageCount = pages.Count;

            SearchResultsPage sp = null;
            // A page number at or past the end always appends exactly one page at index
            // pages.Count, starting from lastReceivedId, or from 0 for the first page. Example:
            // with 2 pages, asking for page 5 creates page 2. A known page is reused with the
            // start it recorded.
            if (pageNumber >= pageCount)
            {
                if (pageCount == 0)
                {
                    sp = new SearchResultsPage(0, 0);
                    pages.Add(sp);
                }
                else
                {
                    sp = new SearchResultsPage(lastReceivedId, pageCount);
                    pages.Add(sp);
                }
            }
            else
            {
                sp = pages[pageNumber];
            }

            // The page's own number is used rather than the requested one, because of the clamping
            // above.
            currentPageNumber = sp.PageNumber;

            // format page
            ClearTreeNodes();

            // prepare search results container
            lock (pageCompleted)
            {
                pageCompleted.Value = false;
            }

            lock (searchResultsToAdd)
            {
                searchResultsToAdd.Clear();
            }

            lock (synTimer)
            {
                timerFullStop = false;
            }

            UpdateToolStripButtons();

            // The session changes before the loader starts, so any batch still in flight from the
            // old loader is ignored.
            insertSession++;
            // starts thread
            StartInsertExisting(sp.PrevLastResultId);
        }

        #endregion Pages Manipulation


        #region Handle Events

        /// <summary>
        /// Handles clicking on tool strip
        /// </summary>
        private void toolStripButtons_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            try
            {
                // Reload applies the spinner value as the page size and rebuilds the pages from
                // page 0.
                if (e.ClickedItem == toolStripButtonReload)
                {
                    // changes page size
                    NumericUpDown numUpDown = toolStripNumericUpDown.NumericUpDownControl;
                    itemsOnPage = (int)numUpDown.Value;
                    ClearAllPages();
                    ShowSearchResultsPage(0);
                }
                else if (e.ClickedItem == toolStripButtonFirst)
                {
                    ShowSearchResultsPage(0);
                }
                else if (e.ClickedItem == toolStripButtonPrev)
                {
                    // First and Prev are enabled only above page 0, which keeps the requested
                    // number in range.
                    ShowSearchResultsPage(currentPageNumber - 1);
                }
                else if (e.ClickedItem == toolStripButtonNext)
                {
                    ShowSearchResultsPage(currentPageNumber + 1);
                }
                else if (e.ClickedItem == toolStripButtonLast)
                {
                    // Last shows the last page already read.
                    ShowSearchResultsPage(pages.Count - 1);
                }
            }
            catch (Exception ex) { Common.ExplorerManager.OnProcessException(ex); }

        }

        private void NumericUpDownControl_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                // Pressing Enter in the spinner acts like Reload.
                if (e.KeyCode == Keys.Return)
                {
                    toolStripButtons_ItemClicked(this, new ToolStripItemClickedEventArgs(toolStripButtonReload));
                }
            }
            catch (Exception ex) { Common.ExplorerManager.OnProcessException(ex); }

        }

        /// <summary>
        /// Adds existings results by page
        /// </summary>
        public void StartInsertExisting(int lastId)
        {

            // Each call starts a fresh thread. Callers stop the previous one first, as
            // ShowSearchResultsPage does.
            threadInsertExisting = new Thread(InsertExistingRun);
            threadInsertExisting.Start(lastId);
        }

        private void StopInsertExisting(bool needJoin)
        {
            // The abort is issued while holding syncAbortInsertExisting, which the loader releases
            // only between results, so the abort arrives outside the processor's reading code.
            // needJoin waits for the thread to finish.
            if (threadInsertExisting != null && threadInsertExisting.IsAlive)
            {
                lock (syncAbortInsertExisting)
                {
                    threadInsertExisting.Abort();
                }
                if (needJoin)
                {
                    threadInsertExisting.Join();
                }
            }

        }

        private delegate void InsertDataDelegate(List<SearchResultData> toAdd, int insertSession);
        /// <summary>
        /// Asks the processor for one result after id. The callback runs only if such a result
        /// exists, so true means nothing follows. A failure is traced and also yields true.
        /// </summary>
        private bool IsLast(int id)
        {
            bool res = true;
            try
            {

                searchProcessor.GetResults(id, 1, delegate(object ob)
                {
                    res = false;
                });
            }
            catch (Exception ex)
            {
                try
                {
                    System.Diagnostics.Trace.WriteLine(ex);
                }
                catch (Exception) { }
            }
            return res;
        }

        /// <summary>
        /// Loader thread. It reads up to itemsOnPage results after lastId and inserts them in
        /// batches of SearchInsertResultsToAdd through the UI thread. The lock is held while the
        /// processor reads and is released inside the callback around each insert, which is the
        /// only window in which StopInsertExisting can abort it.
        /// </summary>
        private void InsertExistingRun(object obj)
        {
            bool aborted = false;
            int counter = 0;
            int lastId = 0;
            try
            {
                lastId = (int)obj;
                List<SearchResultData> toAdd = new List<SearchResultData>();

                try
                {
                    Monitor.Enter(syncAbortInsertExisting);

                    searchProcessor.GetResults(lastId,
                                               itemsOnPage,
                                               delegate(object ob)
                                               {
                                                   TaskData res = (TaskData)ob;
                                                   // Each result's id is written into its data, so the
                                                   // timer and the page bookkeeping can compare ids.
                                                   SearchResultData data = SearchResultData.Deserialize(res.Data);
                                                   lastId = res.Id;
                                                   data.Id = lastId;
                                                   toAdd.Add(data);
                                                   counter++;
                                                   Monitor.Exit(syncAbortInsertExisting);
                                                   if (toAdd.Count >= Common.Config.SearchInsertResultsToAdd)
                                                   {
                                                       // InsertData returns false once the control is
                                                       // closed. Returning here skips re-entering the lock,
                                                       // so the next Monitor.Exit, either in a later
                                                       // callback or in the finally below, throws
                                                       // SynchronizationLockException, which the catch
                                                       // records as an abort.
                                                       if (!InsertData(toAdd))
                                                       {
                                                           aborted = true;
                                                           return;
                                                       }
                                                       toAdd.Clear();
                                                   }
                                                   Monitor.Enter(syncAbortInsertExisting);

                                               });
                }
                finally
                {
                    Monitor.Exit(syncAbortInsertExisting);
                }
                // The remainder, smaller than a batch, is inserted after reading ends.
                if (toAdd.Count > 0)
                {
                    InsertData(toAdd);
                }
            }

            catch (SynchronizationLockException)
            {
                // An Exit without holding the lock is treated as an abort. This happens after the
                // closed-control return, or when an abort lands between Exit and Enter.
                aborted = true;
            }

            catch (ThreadAbortException)
            {
                aborted = true;
            }

            catch (Exception ex) { Common.ExplorerManager.OnProcessException(ex); }

            finally
            {
                try
                {
                    lock (syncClosed)
                    {
                        if (!closed)
                        {

                            // Even an aborted loader records how far it got, unless the control is
                            // closed.
                            lastReceivedId = lastId;

                            if (!aborted)
                            {
                                // There are three outcomes. The search is finished and nothing
                                // follows, so this is the last page. The page received itemsOnPage
                                // results and is full. Or the page is short, and live results must
                                // fill it.
                                if (searchProcessor.IsFinished && IsLast(lastReceivedId))
                                {
                                    lock (pageCompleted)
                                    {
                                        pageCompleted.Value = true;
                                        finished = true;
                                    }

                                    lock (searchResultsToAdd)
                                    {
                                        searchResultsToAdd.Clear();
                                    }

                                    BeginInvoke(new ThreadStart(Inv_SetPageCompleted));
                                }
                                else if (counter >= itemsOnPage)
                                {
                                    lock (pageCompleted)
                                    {
                                        pageCompleted.Value = true;
                                    }

                                    lock (searchResultsToAdd)
                                    {
                                        searchResultsToAdd.Clear();
                                    }

                                    BeginInvoke(new ThreadStart(Inv_SetPageCompleted));
                                } else
                                {
                                    // Queued live results with ids up to lastId were already read
                                    // from storage and are removed. Removing the first count
                                    // entries relies on the queue being in ascending id order.
                                    // Example: a queue of 98, 99, 101 with lastId 100 gives count
                                    // 2, leaving 101.
                                    lock (searchResultsToAdd)
                                    {
                                        int count = 0;
                                        // remove added results
                                        foreach (SearchResultData srd in searchResultsToAdd)
                                        {
                                            if (srd.Id <= lastId)
                                            {
                                                count++;
                                            }
                                        }
                                        if (count > 0)
                                        {
                                            if (count == searchResultsToAdd.Count)
                                            {
                                                searchResultsToAdd.Clear();
                                            }
                                            else
                                            {
                                                searchResultsToAdd.RemoveRange(0, count);
                                            }
                                        }
                                        lock (synTimer)
                                        {
                                            timerFullStop = false;
                                        }



                                        // If live results remain, the timer is started to add
                                        // them.
                                        if (searchResultsToAdd.Count > 0)
                                        {
                                            timerEnabled = true;
                                            BeginInvoke(new ThreadStart(Inv_StartTimer));
                                        }
                                    }
                                }

                            }

                        }

                    }
                }
                catch (Exception ex)
                {
                    try
                    {
                        System.Diagnostics.Trace.WriteLine(ex);
                    }
                    catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// Returns false only when the control is closed. The batch is inserted synchronously on
        /// the UI thread and stamped with the session current when it is posted, so the loader can
        /// reuse its list once this returns.
        /// </summary>
        private bool InsertData(List<SearchResultData> toAdd)
        {
            lock (syncClosed)
            {
                if (closed)
                {
                    return false;
                }
            }
            if (InvokeRequired)
            {
                Invoke(new InsertDataDelegate(Inv_InsertData), toAdd, insertSession);
            }
            else
            {
                Inv_InsertData(toAdd, insertSession);
            }
            return true;
        }

        /// <summary>
        /// Runs entire in UI thread
        /// </summary>
        private void Inv_InsertData(List<SearchResultData> toAdd, int insertSession)
        {
            try
            {
                // A batch from an older session belongs to a page no longer shown and is dropped.
                // The list is cleared after insertion.
                if (toAdd!=null && this.insertSession == insertSession)
                {

                    try
                    {
                        treeViewResults.BeginUpdate();
                        AddResultsToTree(toAdd);
                    }
                    finally
                    {
                        treeViewResults.EndUpdate();
                        toAdd.Clear();
                    }
                }
            }
            catch (Exception ex) { Common.ExplorerManager.OnProcessException(ex); }
        }
        #endregion Handle Events

        private void contextMenuMultiSelect_Opening(object sender, CancelEventArgs e)
        {
            try
            {
                // Export selection requires export to be allowed and at least one exportable
                // selected result.
                miExportSelection.Enabled = exportEnabled && AreNodesExportable(treeViewResults.SelectedNodes);
            }
            catch (Exception ex) { Common.ExplorerManager.OnProcessException(ex); }

        }

        private void contextMenuTree_Opening(object sender, EventArgs e)
        {
            try
            {
                // Report generation appears only for a finished search. Export all appears only
                // while the search task is still in the task pool and has neither completed nor
                // failed.
                miGenerateReport.Visible = searchProcessor.IsFinished;
                miExport.Visible = exportEnabled && AreNodesExportable(treeViewResults.SelectedNodes);
                ITask task = Model.MainModel.TaskPool.FindTaskByID(searchProcessor.Id);
                miExportAll.Visible = exportEnabled && task != null && task.TaskState != TaskState.Completed && task.TaskState != TaskState.Failed && AreNodesExportable(treeViewResults.SelectedNodes);
            }
            catch (Exception ex) { Common.ExplorerManager.OnProcessException(ex); }

        }

        private void miSaveToFile_Click(object sender, EventArgs e)
        {
            try
            {
                if (searchProcessor != null)
                {
                    // Saves every result of the processor as XML under a Results element, inside
                    // the progress form's delegate. The file stream stays open until ShowDialog
                    // returns.
                    SaveFileDialog sfd = new SaveFileDialog();
                    sfd.InitialDirectory = Common.Config.AcquiringFolder;
                    sfd.Filter = "XML files (*.xml)|*.xml|Any files|*.*";
                    if (sfd.ShowDialog(this) == DialogResult.OK)
                    {

                        using (FileStream fs = File.Create(sfd.FileName))
                        {
                            ProgressForm progressForm = null;
                            progressForm = new ProgressForm(delegate
                            {
                                try
                                {
                                    XmlWriterSettings settings = new XmlWriterSettings();
                                    settings.Indent = true;
                                    settings.IndentChars = "    ";
                                    using (XmlWriter writer = XmlWriter.Create(fs, settings))
                                    {
                                        writer.WriteStartElement("Results");
                                        try
                                        {
                                            DateTime lastAdded = DateTime.Now;
                                            int counter = 0;
                                            // The provider's task data lock is held for the whole
                                            // enumeration, which starts from id 0.
                                            lock (searchProcessor.Provider.SyncTaskData)
                                            {
                                                searchProcessor.GetResults(0, int.MaxValue,
                                                                           delegate(object ob)
                                                                           {
                                                                               TaskData res = (TaskData)ob;
                                                                               SearchResultData data =
                                                                                   SearchResultData.Deserialize(res.Data);

                                                                               string str = "";
                                                                               // Each record is serialized and written under the
                                                                               // form's ThreadAbortingSync lock. The text before
                                                                               // <SearchResultData is cut so each record nests
                                                                               // inside Results.
                                                                               lock (progressForm.ThreadAbortingSync)
                                                                               {
                                                                                   str = Serializer<SearchResultData>.Serialize(data);
                                                                                   // without date
                                                                                   int index = str.IndexOf("<SearchResultData");
                                                                                   if (index != -1)
                                                                                   {
                                                                                       str = str.Substring(index);
                                                                                   }
                                                                                   writer.WriteRaw(str);
                                                                                   writer.Flush();
                                                                               }
                                                                               counter++;
                                                                               // Progress is reported at most every 2 seconds.
                                                                               // Example: 250 of 1000 records gives 25 percent.
                                                                               if ((DateTime.Now - lastAdded).TotalMilliseconds > 2000)
                                                                               {
                                                                                   int progress =(int)(100.0*counter/searchProcessor.Count);
                                                                                   progressForm.SafeProgress(progress,
                                                                                                         String.Format(
                                                                                                             "Saving records {0}/{1}",
                                                                                                             counter, searchProcessor.Count));
                                                                                   lastAdded = DateTime.Now;
                                                                               }
                                                                           });
                                            }
                                        }
                                        finally
                                        {
                                            // The closing element is written even after a failure,
                                            // so the file ends with a closed Results element.
                                            writer.WriteEndElement();
                                            writer.Flush();
                                        }
                                    }
                                }
                                catch (ThreadAbortException) { }
                                catch (Exception ex)
                                {
                                    Common.ExplorerManager.OnProcessException(ex);
                                }
                                finally
                                {
                                    // The progress form is closed in every case.
                                    progressForm.SafeClose();
                                }
                            });
                            progressForm.ShowDialog();
                        }
                    }
                }
            }
            catch (Exception ex) { Common.ExplorerManager.OnProcessException(ex); }

        }

        private void miBookmarkSelection_Click(object sender, EventArgs e)
        {
            try
            {
                // Bookmarks each distinct URL among the selected nodes once, and skips nodes
                // without a URL. The form shows all URLs, one per line, with URL editing turned
                // off.
                Dictionary<string, GTLTreeNode> bookmarkedUrls = new Dictionary<string, GTLTreeNode>();
                StringBuilder sb = new StringBuilder();
                foreach (GTLTreeNode node in treeViewResults.SelectedNodes)
                {
                    string url = BuildURLFromTreeNode(node);
                    if (url != null && !bookmarkedUrls.ContainsKey(url))
                    {
                        sb.AppendLine(url);
                        bookmarkedUrls.Add(url, node);
                    }
                }

                AddBookmarkForm frm = new AddBookmarkForm();
                frm.URL = sb.ToString();
                // The suggested name counts all selected nodes, including those whose URL
                // duplicated another.
                frm.BookmarkName = string.Format(Common.ResourceManager.GetHeader("Bookmarks.MultipleSearchResults"), treeViewResults.SelectedNodes.Count);
                frm.Data = Common.ResourceManager.GetHeader("Bookmarks.MultipleSelection");
                frm.Source = Common.ResourceManager.GetHeader("Bookmark.SourceSearchResult");
                frm.UrlInputDisabled = true;
                if (frm.ShowDialog() == DialogResult.OK)
                {
                    BookmarkFolderNode folder = (BookmarkFolderNode)frm.SelectedNode;
                    foreach (KeyValuePair<string, GTLTreeNode> kvp in bookmarkedUrls)
                    {
                        ObjectRef<string> nodeData = new ObjectRef<string>("");
                        ObjectRef<SearchResultData> searchResultData = new ObjectRef<SearchResultData>(null);
                        GetNodeData(kvp.Value, nodeData, searchResultData, null);
                        StringBuilder name = new StringBuilder();
                        name.Append(frm.BookmarkName);
                        name.Append("(");
                        // Each bookmark is named after the form's name with the result's name in
                        // brackets, or the URL when that name is empty. Example: the name Hits and
                        // the result a.doc give Hits(a.doc).
                        name.Append((searchResultData.Value.Name.Length > 0 ? searchResultData.Value.Name : kvp.Key));
                        name.Append(")");

                        folder.AddBookmark(name.ToString(), kvp.Key, frm.Description, (string)nodeData, frm.Source);
                    }
                }
            }
            catch (Exception ex) { Common.ExplorerManager.OnProcessException(ex); }

        }

        private void miGenerateReportToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // The report task takes the processor and the options chosen in the form and is
                // added to the task pool. The cast expects the report created for the chosen type
                // to be an HTMLSearchResultReport.
                SearchReportForm srf = new SearchReportForm(this.emailExportEnabled);
                if (srf.ShowDialog(this) == DialogResult.OK)
                {
                    ExtendReportTask task = new ExtendReportTask(srf.ReportType);
                    HTMLSearchResultReport report = (HTMLSearchResultReport) task.Report;
                    task.Report.FilePath = srf.DestinationPath;
                    report.SearchProcessor = searchProcessor;
                    report.ExportFiles = srf.ExportData;
                    report.IncludeInfo = srf.IncludeInfo;
                    report.InvestigatorInfo = Model.MainModel.ActiveCase.Info;
                    report.ExportType = srf.ExportType;
                    report.ContextBefore = srf.ContextBefore;
                    report.ContextAfter = srf.ContextAfter;
                    report.UsedSearchParamsTypes = usedSearchParamsTypes;
                    Model.MainModel.TaskPool.Add(task);
                }
            }
            catch (Exception ex) { Common.ExplorerManager.OnProcessException(ex); }

        }

        #region URLNavigator

        private void HookToNavigator()
        {
            if (currentNavigator != null)
            {
                // Hooks only currentNavigator. Every replacement unhooks the old navigator first.
                currentNavigator.ReportProgress += new URLNavigator.ReportProgressDelegate(currentNavigator_ReportProgress);
                currentNavigator.NavigationComplete += new URLNavigator.NavigationCompleteDelegate(currentNavigator_NavigationComplete);
            }
        }

        private void UnhookFromNavigator()
        {
            if (currentNavigator != null)
            {
                currentNavigator.ReportProgress -= new URLNavigator.ReportProgressDelegate(currentNavigator_ReportProgress);
                currentNavigator.NavigationComplete -= new URLNavigator.NavigationCompleteDelegate(currentNavigator_NavigationComplete);
            }
        }

        /// <summary>
        /// Disposes the node first, then the helper objects through URLNavigator. Setting node to
        /// null affects only the local copy, so callers clear their own fields.
        /// </summary>
        private void ClearNavigatedResults(INode node, List<IDisposable> objectsToDispose)
        {
            if (node != null)
            {
                node.Dispose();
                node = null;
            }
            URLNavigator.ClearObjectsToDispose(objectsToDispose);
        }

        #endregion

        #region Prepare and Navigate

        /// <summary>
        /// not a good way to store the current abort handler
        /// </summary>
        ObjectRef<bool> currentAbortHandler;
        /// <summary>
        /// Background thread that opens the storage for the last navigation.
        /// </summary>
        Thread navigatedThread;
        /// <summary>
        /// Node produced by the last background navigation. This control owns it, together with
        /// objectsToDispose, until ClearNavigatedResults disposes them.
        /// </summary>
        StorageNode navigatedNode;
        List<IDisposable> objectsToDispose;


        /// <summary>
        /// Builds URL from tree and starts navigator or open URL with ExplorerManager
        /// </summary>
        private void StartNavigation()
        {
            // Handles one selected node. A node that opens externally sends its full URL to the
            // explorer. For chat and registry searches, an async URLNavigator opens the full URL.
            // Otherwise the storage is opened on a worker thread, reusing the last opened node
            // when it covers the same result.
            try
            {
                ObjectRef<bool> openInExternalWindow = new ObjectRef<bool>(false);
                ObjectRef<string> urlEndingOutput = new ObjectRef<string>(null);
                string url = BuildURLFromTree(null, null, openInExternalWindow, urlEndingOutput);
                // The path comes from the node's search result and is passed to the worker for
                // node initialization.
                string path = BuildPathFromTree(null, null, openInExternalWindow, urlEndingOutput);
                if (url != null)
                {
                    if (openInExternalWindow.Value)
                    {
                        // some masked stream
                        Common.ExplorerManager.OnOpenURL(url);
                    }
                    else if (searchProcessor.SearchStarter.BaseNodeTypes.Contains("CHAT") || searchProcessor.SearchStarter.BaseNodeTypes.Contains("Registry"))
                    {
                        // chats and registry
                        if (currentNavigator != null)
                        {
                            UnhookFromNavigator();
                            currentNavigator.StopNavigationAsynch();   
                        }
                        currentNavigator = new URLNavigator();
                        currentNavigator.URLConvertorParameter = Search_URLParameter.Self;
                        HookToNavigator();
                        SetProgressBarValue(0, true);
                        // The ending is added back, so the navigator opens the exact sub-item.
                        url += urlEndingOutput.Value;
                        currentNavigator.OpenURL(url);
                    }
                    else
                    {
                        // logs, registry, attachments
                        if (navigatedNode != null && navigatedNode.URL.StartsWith(url))
                        {
                            // try to take this node as storage
                            INode selNode = navigatedNode;
                            while (selNode != null)
                            {
                                if (selNode.URL == url)
                                {
                                    break;
                                }
                                selNode = selNode.Parent;
                            }

                            if (selNode != null && selNode.URL == url)
                            {
                                URLNavigator currentNavigatorTemp = new URLNavigator();
                                currentNavigatorTemp.URLConvertorParameter = Search_URLParameter.Self;
                                INode nodeTarget = currentNavigatorTemp.NavigateURLEnding(urlEndingOutput.Value, selNode);
                                OnNavigationComplete(nodeTarget, currentNavigatorTemp.Parameters);
                                return;
                            }
                        }

                        // abort current navigated node
                        if (currentAbortHandler != null)
                        {
                            // Flags the previous worker to stop. It checks the flag after opening
                            // its storage and then disposes what it opened.
                            lock (currentAbortHandler)
                            {
                                currentAbortHandler.Value = true;
                            }
                        }

                        // The previous navigation's node and helpers are disposed before a new
                        // navigation starts.
                        ClearNavigatedResults(navigatedNode, objectsToDispose);
                        navigatedNode = null;
                        objectsToDispose = null;

                        // preparing to navigate to new node
                        SetProgressBarValue(0, true);
                        currentAbortHandler = new ObjectRef<bool>(false);
                        navigatedThread = new Thread(new ParameterizedThreadStart(NavigatedThreadRun));
                        
                        // The arguments are passed in the order NavigatedThreadRun unpacks them:
                        // full URL, path, abort flag and URL ending.
                        navigatedThread.Start(new object[] { url, path, currentAbortHandler, urlEndingOutput.Value });
                    }
                }
            }
            catch (Exception ex) { Common.ExplorerManager.OnProcessException(ex); }

        }

        /// <summary>
        /// Thread function for opening URL
        /// </summary>
        /// <param name="obj">should contain url, path, currentAbortHandler and urlEndingOutput</param>
        private void NavigatedThreadRun(object obj)
        {
            // Opens the storage for the URL, builds a node for it, navigates the ending and posts
            // the result to the UI thread. Everything it creates is disposed in finally unless
            // ownership passes on. The node takes the wrapper, which clears storageWrapper, and
            // the UI thread takes the rest, which clears the two locals.
            StorageNode navigatedNode_ = null;
            List<IDisposable> objectsToDispose_ = null;
            StorageWrapper storageWrapper = null;
            try
            {
                object[] objs = (object[])obj;
                string urlFull = (string)objs[0];
                string urlPath = (string)objs[1];
                ObjectRef<bool> currentAbortHandler_ = (ObjectRef<bool>)objs[2];
                string urlEndingOutput_ = (string)objs[3];

                // open storage
                storageWrapper = URLNavigator.OpenStorageByURL(urlFull,out objectsToDispose_);



                // exit if force quit
                lock (currentAbortHandler_)
                {
                    if (currentAbortHandler_.Value)
                    {
                        return;
                    }
                }

                // create storage node

                // produce a node for Connection,Process,File,Storage
                if (storageWrapper != null)
                {
                    // The listed types get a node chain built from the URL. Only the last node is
                    // kept, and the others join the disposal list.
                    if (storagesNeedParents.Contains(storageWrapper.StorageType))
                    {
                        List<StorageNode> nodesChain = new List<StorageNode>();
                        Model.MainModel.StorageNodeFactory.CreateNodesChain(objectsToDispose_, nodesChain, InitFirst, storageWrapper, urlFull);

                        // dispose all but last
                        navigatedNode_ = nodesChain[nodesChain.Count - 1];
                        nodesChain.Remove(navigatedNode_);
                        foreach (StorageNode nn in nodesChain)
                        {
                            objectsToDispose_.Add(nn);
                        }
                    }
                    else
                    {
                        navigatedNode_ = Model.MainModel.StorageNodeFactory.CreateNode(storageWrapper.StorageType, null, storageWrapper);
                        Connection connection = NodeUtils.GetConnectionByURL(urlFull);
                        // need special init
                        navigatedNode_.InjectionInit(connection, urlFull, urlPath);
                        // The node now owns the wrapper, so the wrapper must not be disposed in
                        // finally.
                        storageWrapper = null;
                    }
                }

                // navigate taking into account last part of url
                URLNavigator navigator = new URLNavigator();
                navigator.URLConvertorParameter = Search_URLParameter.Self;
                INode nodeNavTarget = navigator.NavigateURLEnding(urlEndingOutput_, navigatedNode_);
                // When navigation lands on a different node, the storage node is kept only so it
                // can be disposed.
                if (nodeNavTarget != navigatedNode_)
                {
                    // navigator doesn't touch original node
                    objectsToDispose_.Add(navigatedNode_);
                }

                // Posted under syncClosed, so the control cannot close between the check and the
                // post. On a closed control the objects are disposed in finally.
                lock (syncClosed)
                {
                    if (closed)
                    {
                        return;
                    }
                    BeginInvoke(new NavigationFinishedDelegate(Inv_NavigationFinished), nodeNavTarget, objectsToDispose_, navigator.Parameters);
                }
                // The UI thread now owns these, and clearing the locals keeps finally from
                // disposing them.
                navigatedNode_ = null;
                objectsToDispose_ = null;
            }
            catch (ThreadAbortException) { }
            catch (Exception ex) { Common.ExplorerManager.OnProcessException(ex); }

            finally
            {
                if (storageWrapper != null)
                {
                    storageWrapper.Dispose();
                }
                ClearNavigatedResults(navigatedNode_, objectsToDispose_);
            }
        }

        delegate void NavigationFinishedDelegate(StorageNode navigatedNode, List<IDisposable> objectsToDispose, Dictionary<string, string> param);
        private void Inv_NavigationFinished(StorageNode navigatedNode_, List<IDisposable> objectsToDispose_, Dictionary<string, string> param)
        {
            try
            {
                // The new node and helpers become the control's, to be reused or disposed by the
                // next navigation or by teardown.
                navigatedNode = navigatedNode_;
                objectsToDispose = objectsToDispose_;
                OnNavigationComplete(navigatedNode, param);
            }
            catch (Exception ex) { Common.ExplorerManager.OnProcessException(ex); }

        }

        /// <summary>
        /// Progress from the async navigator is shown through a blocking Invoke. A closed control
        /// drops it.
        /// </summary>
        private void currentNavigator_ReportProgress(URLNavigator navigator, int percent, string message)
        {
            lock (syncClosed)
            {
                if (closed)
                {
                    return;
                }
            }
            Invoke(new URLNavigator.ReportProgressDelegate(Inv_currentNavigator_ReportProgress), navigator, percent, message);
        }

        private void currentNavigator_NavigationComplete(URLNavigator navigator, INode node)
        {
            lock (syncClosed)
            {
                if (closed)
                {
                    return;
                }
            }
            Invoke(new URLNavigator.NavigationCompleteDelegate(Inv_currentNavigator_NavigationComplete), navigator, node);
        }

        private void Inv_currentNavigator_ReportProgress(URLNavigator navigator, int percent, string message)
        {
            try
            {
                lock (syncClosed)
                {
                    if (closed)
                    {
                        return;
                    }
                }
                SetProgressBarValue(percent, message);
            }
            catch (Exception ex) { Common.ExplorerManager.OnProcessException(ex); }

        }

        private void Inv_currentNavigator_NavigationComplete(URLNavigator navigator, INode node)
        {
            OnNavigationComplete(node, navigator.Parameters);
        }

        /// <summary>
        /// Hides the progress bar, reports success or failure, then passes the node to the
        /// explorer. Mail messages and chat messages get their own handlers, and any other node
        /// goes to the general one.
        /// </summary>
        private void OnNavigationComplete(INode node, Dictionary<string,string> param)
        {
            try
            {
                lock (syncClosed)
                {
                    if (closed)
                    {
                        return;
                    }
                }
                SetProgressBarValue(0, false);

                if (node == null)
                {
                    SetProgressBarValue(0, Common.ResourceManager.GetHeader("SearchControl.NavigationFailed"));
                }
                else
                {
                    SetProgressBarValue(0, Common.ResourceManager.GetHeader("SearchControl.NavigationSuccess"));

                    NEMX_MessageNode mailMessageNode = node as NEMX_MessageNode;
                    if(mailMessageNode != null)
                    {
                        Common.ExplorerManager.OnParseMailContentParametersWithSelect(mailMessageNode, param);
                    } else
                    {
                    IChatMessageNode chatMessageNode = node as IChatMessageNode;
                    if(chatMessageNode != null )
                    {
                        Common.ExplorerManager.OnSelectChatMessage(chatMessageNode, param);
                    } else 
                        {
                            Common.ExplorerManager.OnNodeNavigationFinished(this, node, param);
                        }
                   }
   

                    // A stream parameter selects an item in the properties view. A stream starting
                    // with exift. selects an EXIF item by localized category and name, except for
                    // mail messages; without exifCategory an exception is thrown and reported by
                    // the catch. Any other stream is selected by its name.
                    string stream;
                    if (param.TryGetValue("stream", out stream))
                {
                        if (stream.StartsWith("exift."))
                        {
                            if (mailMessageNode == null )
                            {
                                string category; 
                                if (param.TryGetValue("exifCategory", out category))
                                {
                                    category = Model.MainModel.ResourceManager.GetHeader("SearchControl.Results." + category);
                                    string nodeName = Model.MainModel.ResourceManager.GetHeader("SearchControl.Results." + stream);
                                    Common.ExplorerManager.OnPropertiesSelectExifItem(category, nodeName);
                                } else
                                {
                                    throw new Exception("EXIF category is absent.");
                                }
                            }
                        } else
                        {
                        Common.ExplorerManager.OnPropertiesSelectItemByStreamName(stream);
                        }
                    }

                }
            }
            catch (Exception ex) { Common.ExplorerManager.OnProcessException(ex); }

        }

        /// <summary>
        /// Initializer passed to CreateNodesChain. It sets up each node with the connection found
        /// for its URL.
        /// </summary>
        private void InitFirst(StorageNode node, string url)
        {
            Connection connection = NodeUtils.GetConnectionByURL(url);
            node.InjectionInit(connection, url);
        }

        /// <summary>
        /// Returns the path of the single selected node's search result, or null when the selection
        /// is not exactly one node. It fills the requested node data the same way BuildURLFromTree
        /// does.
        /// </summary>
        public string BuildPathFromTree(ObjectRef<string> nodeData, ObjectRef<SearchResultData> searchResultData, ObjectRef<bool> openInExternalWindow, ObjectRef<string> urlEndingOutput)
        {
            string url = null;
            if (treeViewResults.SelectedNodes.Count == 1)
            {
                GTLTreeNode curNode = treeViewResults.SelectedNodes[0];
                GetNodeData(curNode, nodeData, searchResultData, openInExternalWindow);
                url = BuildPathFromTreeNode(curNode);
            }
            return url;
        }
        /// <summary>
        /// Returns null unless exactly one node is selected. When an ending output is given and the
        /// node does not open externally, the URL is split: the result's base URL is returned and
        /// the rest goes to urlEndingOutput.
        /// </summary>
        public string BuildURLFromTree(ObjectRef<string> nodeData, ObjectRef<SearchResultData> searchResultData, ObjectRef<bool> openInExternalWindow, ObjectRef<string> urlEndingOutput)
        {
            string url = null;
            if (treeViewResults.SelectedNodes.Count == 1)
            {
                GTLTreeNode curNode = treeViewResults.SelectedNodes[0];
                GetNodeData(curNode, nodeData, searchResultData, openInExternalWindow);
                url = BuildURLFromTreeNode(curNode, ((openInExternalWindow != null && openInExternalWindow.Value) ? null : urlEndingOutput));
            }
            return url;
        }

        /// <summary>
        /// Fills only the outputs that are not null: the node text, the data of the branch's root
        /// result, and the external-window flag for a sub-URL node with the p2c_gui_node stream.
        /// </summary>
        private void GetNodeData(GTLTreeNode selectedNode, ObjectRef<string> nodeData, ObjectRef<SearchResultData> searchResultData, ObjectRef<bool> openInExternalWindow)
        {
            if (nodeData != null)
            {
                nodeData.Value = selectedNode.Text;
            }
            if (searchResultData != null)
            {
                GTLTreeNode parentNode = selectedNode;
                while (parentNode.ParentNode != null)
                {
                    parentNode = parentNode.ParentNode;
                }
                if (parentNode is SearchResultTreeNode)
                {
                    searchResultData.Value = ((SearchResultTreeNode)parentNode).Data;
                }
            }
            if (selectedNode is SubUrlTreeNode)
            {
                SubUrlTreeNode subUrlNode = (SubUrlTreeNode)selectedNode;
                if (subUrlNode != null && openInExternalWindow != null)
                {
                    if (subUrlNode.StreamName == "p2c_gui_node")
                    {
                        openInExternalWindow.Value = true;
                    }
                }
            }
        }

        private string BuildURLFromTreeNode(GTLTreeNode selectedNode)
        {
            return BuildURLFromTreeNode(selectedNode, null);
        }

        /// <summary>
        /// Finds the result for each node kind by fixed depth: a sub-URL node's parent and a
        /// position node's grandparent. Any other node kind gives null.
        /// </summary>
        private string BuildPathFromTreeNode(GTLTreeNode selectedNode)
        {
            string url = null;
            SearchResultTreeNode rootNode = null;
            if (selectedNode is SearchResultTreeNode)
            {
                rootNode = (SearchResultTreeNode)selectedNode;
            }
            else if (selectedNode is SubUrlTreeNode)
            {
                rootNode = (SearchResultTreeNode)selectedNode.ParentNode;
            }
            else if (selectedNode is PositionTreeNode)
            {
                rootNode = (SearchResultTreeNode)selectedNode.ParentNode.ParentNode;
            }
            if (rootNode != null)
            {
                url = rootNode.Data.Path;
            }

            return url;
        }

        private string BuildURLFromTreeNode(GTLTreeNode selectedNode, ObjectRef<string> urlEndingOutput)
        {
            string url = null;
            if (selectedNode is SearchResultTreeNode)
            {
                SearchResultTreeNode searchResultNode = (SearchResultTreeNode)selectedNode;
                url = searchResultNode.Data.Url;
            }
            else if (selectedNode is SubUrlTreeNode)
            {
                SubUrlTreeNode subUrlNode = (SubUrlTreeNode)selectedNode;
                url = subUrlNode.SubUrl;
            }
            else if (selectedNode is PositionTreeNode)
            {
                PositionTreeNode positionNode = (PositionTreeNode)selectedNode;
                // A position node extends its sub-URL with start and length, plus the stream when
                // it has one, using ? or & depending on whether a query already exists. Example:
                // x?a=1 with position 10, length 5 and stream s gives
                // x?a=1&start=10&len=5&stream=s.
                StringBuilder sb = new StringBuilder(positionNode.SubUrlData.SubUrl);
                if (positionNode.SubUrlData.SubUrl.Contains("?"))
                {
                    sb.Append("&");
                }
                else
                {
                    sb.Append("?");
                }
                sb.Append("start=");
                sb.Append(positionNode.SearchPosition.Position.ToString());
                sb.Append("&len=");
                sb.Append(positionNode.SearchPosition.Length.ToString());
                if (positionNode.SubUrlData.StreamName != null && positionNode.SubUrlData.StreamName !="" )
                {
                    sb.Append("&stream=");
                    sb.Append(positionNode.SubUrlData.StreamName);
                }
                url = sb.ToString();
            }
            // Splitting requires a search result above the node and a URL that starts with the
            // result's URL; either failure throws ArgumentException. Example: result R and node
            // URL R/sub?start=10 give base R and ending /sub?start=10.
            if (urlEndingOutput != null)
            {
                GTLTreeNode parentNode = selectedNode;
                while (parentNode != null)
                {
                    if (parentNode is SearchResultTreeNode)
                    {
                        break;
                    }
                    parentNode = parentNode.ParentNode;
                }
                if (parentNode == null)
                {
                    throw new ArgumentException("Bad tree node");
                }
                SearchResultTreeNode searchResultNode = (SearchResultTreeNode)parentNode;
                string accepted = searchResultNode.Data.Url;
                if (!url.StartsWith(accepted))
                {
                    throw new ArgumentException(string.Format("Invalid child URL={0} for parent URL={1}", url, accepted));
                }
                urlEndingOutput.Value = url.Substring(accepted.Length);
                url = accepted;
            }
            return url;
        }

        #endregion

        #region Component Designer generated code

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        internal System.Windows.Forms.ToolStrip toolStripButtons;
        internal System.Windows.Forms.ToolStripButton toolStripButtonReload;
        internal System.Windows.Forms.ToolStripLabel toolStripLabelItemsOnPage;
        internal System.Windows.Forms.ToolStripButton toolStripButtonFirst;
        internal System.Windows.Forms.ToolStripButton toolStripButtonPrev;
        internal System.Windows.Forms.ToolStripButton toolStripButtonNext;
        internal System.Windows.Forms.ToolStripButton toolStripButtonLast;
        internal System.Windows.Forms.ToolStripLabel toolStripLabelProgress;
        internal System.Windows.Forms.ToolStripProgressBar toolStripProgressBar;
        /// <summary>
        /// Moves queued live results into the tree. It is started and stopped by the paging code.
        /// </summary>
        internal System.Windows.Forms.Timer timerAddTreeItems;
        internal GlacialComponents.Controls.GlacialTreeList.GlacialTreeList treeViewResults;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // components also holds the two context menus and the timer, so they are disposed here
            // as well.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            GlacialComponents.Controls.GlacialTreeList.GTLColumn columnMain = new GlacialComponents.Controls.GlacialTreeList.GTLColumn();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SearchResultsControl));
            this.treeViewResults = new GlacialComponents.Controls.GlacialTreeList.GlacialTreeList();
            this.toolStripButtons = new System.Windows.Forms.ToolStrip();
            this.toolStripButtonReload = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripLabelItemsOnPage = new System.Windows.Forms.ToolStripLabel();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonFirst = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonPrev = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonNext = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonLast = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripLabelProgress = new System.Windows.Forms.ToolStripLabel();
            this.toolStripProgressBar = new System.Windows.Forms.ToolStripProgressBar();
            this.timerAddTreeItems = new System.Windows.Forms.Timer(this.components);
            this.toolStripButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // treeViewResults
            // 
            columnMain.ImageIndex = -1;
            columnMain.Name = "columnMain";
            columnMain.Width = 556;
            this.treeViewResults.Columns.AddRange(new GlacialComponents.Controls.GlacialTreeList.GTLColumn[] {
            columnMain});
            this.treeViewResults.Dock = System.Windows.Forms.DockStyle.Top;
            this.treeViewResults.GridColor = this.treeViewResults.BackColor;
            this.treeViewResults.HeaderHeight = 0;
            this.treeViewResults.HeaderVisible = false;
            this.treeViewResults.HotTrackingColor = System.Drawing.SystemColors.HotTrack;
            this.treeViewResults.Location = new System.Drawing.Point(0, 0);
            this.treeViewResults.MultiSelect = true;
            this.treeViewResults.Name = "treeViewResults";
            this.treeViewResults.SelectedTextColor = System.Drawing.SystemColors.HighlightText;
            this.treeViewResults.SelectionColor = System.Drawing.SystemColors.Highlight;
            this.treeViewResults.ShadedColumnMode = GlacialComponents.Controls.GlacialTreeList.GTLShadedColumnModes.None;
            this.treeViewResults.Size = new System.Drawing.Size(561, 145);
            this.treeViewResults.SnapLastColumn = true;
            this.treeViewResults.TabIndex = 0;
            this.treeViewResults.UnfocusedSelectionColor = System.Drawing.SystemColors.Control;
            this.treeViewResults.UnfocusedSelectionTextColor = System.Drawing.SystemColors.ControlText;
            // 
            // toolStripButtons
            // 
            this.toolStripButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.toolStripButtons.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonReload,
            this.toolStripSeparator1,
            this.toolStripLabelItemsOnPage,
            this.toolStripSeparator2,
            this.toolStripButtonFirst,
            this.toolStripButtonPrev,
            this.toolStripButtonNext,
            this.toolStripButtonLast,
            this.toolStripSeparator3,
            this.toolStripLabelProgress,
            this.toolStripProgressBar});
            this.toolStripButtons.Location = new System.Drawing.Point(0, 201);
            this.toolStripButtons.Name = "toolStripButtons";
            this.toolStripButtons.Size = new System.Drawing.Size(561, 25);
            this.toolStripButtons.TabIndex = 1;
            this.toolStripButtons.Text = "toolStrip1";
            // 
            // toolStripButtonReload
            // 
            this.toolStripButtonReload.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonReload.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonReload.Image")));
            this.toolStripButtonReload.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonReload.Name = "toolStripButtonReload";
            this.toolStripButtonReload.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonReload.Text = "toolStripButton1";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripLabelItemsOnPage
            // 
            this.toolStripLabelItemsOnPage.Name = "toolStripLabelItemsOnPage";
            this.toolStripLabelItemsOnPage.Size = new System.Drawing.Size(137, 22);
            this.toolStripLabelItemsOnPage.Text = "toolStripLabelItemsOnPage";
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripButtonFirst
            // 
            this.toolStripButtonFirst.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonFirst.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonFirst.Image")));
            this.toolStripButtonFirst.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonFirst.Name = "toolStripButtonFirst";
            this.toolStripButtonFirst.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonFirst.Text = "toolStripButtonFirst";
            // 
            // toolStripButtonPrev
            // 
            this.toolStripButtonPrev.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonPrev.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonPrev.Image")));
            this.toolStripButtonPrev.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonPrev.Name = "toolStripButtonPrev";
            this.toolStripButtonPrev.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonPrev.Text = "toolStripButtonPrev";
            // 
            // toolStripButtonNext
            // 
            this.toolStripButtonNext.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonNext.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonNext.Image")));
            this.toolStripButtonNext.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonNext.Name = "toolStripButtonNext";
            this.toolStripButtonNext.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonNext.Text = "toolStripButtonNext";
            // 
            // toolStripButtonLast
            // 
            this.toolStripButtonLast.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonLast.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonLast.Image")));
            this.toolStripButtonLast.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonLast.Name = "toolStripButtonLast";
            this.toolStripButtonLast.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonLast.Text = "toolStripButtonLast";
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripLabelProgress
            // 
            this.toolStripLabelProgress.Name = "toolStripLabelProgress";
            this.toolStripLabelProgress.Size = new System.Drawing.Size(114, 22);
            this.toolStripLabelProgress.Text = "toolStripLabelProgress";
            // 
            // toolStripProgressBar
            // 
            this.toolStripProgressBar.Name = "toolStripProgressBar";
            this.toolStripProgressBar.Size = new System.Drawing.Size(100, 22);
            // 
            // SearchResultsControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.toolStripButtons);
            this.Controls.Add(this.treeViewResults);
            this.Name = "SearchResultsControl";
            this.Size = new System.Drawing.Size(561, 226);
            this.Resize += new System.EventHandler(this.SearchResultsControl_Resize);
            this.toolStripButtons.ResumeLayout(false);
            this.toolStripButtons.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
