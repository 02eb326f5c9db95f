/*
 * Builds the case's main window and keeps its panes in step: a tree of the active case's nodes, a
 * grid of the shown node's children or indexed files, that node's properties, and a search pane.
 * The tree is filled lazily, one level on each first expand, through placeholder children.
 * Selecting a node sends it to ShowNode, which reads the node, builds columns from it and its
 * children, and fills the grid; each row keeps its raw values in its Tag for sorting. Handlers for
 * ExplorerManager and MainModel events are attached in the constructor and detached on close;
 * those that can run on other threads pass their work to the UI thread with BeginInvoke. Exports
 * gather StorageWrapper objects, either from nodes or reopened from URLs, and pass them to the
 * engine with a folder the user picks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Windows.Forms;
using Common;
using CommanderControlLib.Controls.Search;
using CommanderControlLib.Controls.Search.Nodes;
using CommanderControlLib.Forms;
using CommanderControlLib.GridControls;
using CommanderControlLib.NodeControls.ContextMenus;
using CommanderControlLib.NodeControls.ContextMenus.Storage.NEMX;
using P2CModel.Model;
using P2CModel.NativeWrappers;
using P2CModel.Nodes.Storage.NEMX;
using P2CModel.Nodes.Types;
using P2CModel.NodesLogic;
using P2CModel.PluginContexts;
using P2CModel.Tasks;
using P2CModel.Tasks.Storage;
using UtilsLib.Generic;
using UtilsLib.PropertyUtils;

namespace Commander
{
	/// <summary>
	/// The main window: the case tree, the selected node's children in a grid, its properties,
	/// its context menu, and a search pane over the search that OnOpenSearch prepares. It handles
	/// every event of the ExplorerManager.
	/// </summary>
	public class MainForm : Form
	{
		private TreeView tree = new TreeView();
		private ListView grid = new ListView();
		private PropertyGrid properties = new PropertyGrid();
		private TextBox keyword = new TextBox();
		private Label searchIn = new Label();
		private Label hits = new Label();
		private SearchResultsControl searchResults = new SearchResultsControl();
		private ToolStripStatusLabel status = new ToolStripStatusLabel();
		/// <summary>
		/// Enabled by EnableExport events, and by ShowNode only when the shown node is a
		/// StorageNode.
		/// </summary>
		private ToolStripMenuItem menuItemExport;
		/// <summary>
		/// Replaced, not extended, by each OpenSearch call; search_Click refuses to start while it
		/// is empty.
		/// </summary>
		private INodeCollection searchNodes = new INodeCollection();
		/// <summary>
		/// The node whose children fill the grid. container_Changed uses it to redraw the grid and
		/// grid_ColumnClick uses it for sorting. It is null while the grid lists sorted files.
		/// </summary>
		private INode shownNode;
		/// <summary>
		/// The grid's header texts, with "Name" first; index i matches SubItems[i] and the i-th
		/// value in each row's Tag list.
		/// </summary>
		private List<string> columns = new List<string>();

		public MainForm()
		{
			// Reads the active case, so a case must already be open when the form is built.
			Text = "Security - " + Model.MainModel.ActiveCase.Folder;
			Size = new Size(1100, 760);

			MenuStrip menu = new MenuStrip();
			ToolStripMenuItem file = new ToolStripMenuItem("&File");
			file.DropDownItems.Add("Add &evidence...", null, new EventHandler(AddEvidence));
			file.DropDownItems.Add("Add &chat evidence...", null, new EventHandler(AddChatEvidence));
			// The outcome holder is created and thrown away; the result shows only in the status
			// bar or an error box.
			file.DropDownItems.Add("&Save case", null, delegate { SaveCaseAs(new ObjectRef<bool>(false)); });
			menuItemExport = new ToolStripMenuItem("&Export selected...", null, delegate { ExportSelected(); });
			menuItemExport.Enabled = false;
			file.DropDownItems.Add(menuItemExport);
			file.DropDownItems.Add("E&xit", null, delegate { Close(); });
			menu.Items.Add(file);

			tree.ImageList = ImageKeeper.SmallIconsList;
			tree.Dock = DockStyle.Fill;
			tree.HideSelection = false;
			tree.BeforeExpand += new TreeViewCancelEventHandler(tree_BeforeExpand);
			tree.AfterSelect += new TreeViewEventHandler(tree_AfterSelect);
			tree.NodeMouseClick += new TreeNodeMouseClickEventHandler(tree_NodeMouseClick);

			grid.View = View.Details;
			grid.FullRowSelect = true;
			grid.HideSelection = false;
			grid.Dock = DockStyle.Fill;
			grid.SmallImageList = ImageKeeper.SmallIconsList;
			grid.SelectedIndexChanged += new EventHandler(grid_SelectedIndexChanged);
			grid.DoubleClick += new EventHandler(grid_DoubleClick);
			grid.MouseUp += new MouseEventHandler(grid_MouseUp);
			grid.ColumnClick += new ColumnClickEventHandler(grid_ColumnClick);

			properties.Dock = DockStyle.Fill;
			properties.ToolbarVisible = false;

			Button search = new Button();
			search.Text = "Search";
			search.Dock = DockStyle.Right;
			search.Click += new EventHandler(search_Click);
			keyword.Dock = DockStyle.Fill;
			searchIn.Dock = DockStyle.Left;
			searchIn.AutoSize = true;
			searchIn.Text = "Search in: (add nodes to the search from their menu)  Keyword:";
			Panel searchBar = new Panel();
			searchBar.Height = 24;
			searchBar.Dock = DockStyle.Top;
			// The Fill control is added before the docked ones: WinForms lays out docking starting
			// from the last added control, so the Fill control gets the space left over. The same
			// order holds for main.Panel2 and the form itself.
			searchBar.Controls.Add(keyword);
			searchBar.Controls.Add(search);
			searchBar.Controls.Add(hits);
			searchBar.Controls.Add(searchIn);
			searchResults.Dock = DockStyle.Fill;
			searchResults.HitsCountChanged += delegate(object sender, SearchResultsControl.HitsCountChangedEventArgs e) { hits.Text = e.Text; };
			hits.Dock = DockStyle.Right;
			hits.AutoSize = true;

			SplitContainer right = new SplitContainer();
			right.Dock = DockStyle.Fill;
			right.Panel1.Controls.Add(grid);
			right.Panel2.Controls.Add(properties);
			SplitContainer top = new SplitContainer();
			top.Dock = DockStyle.Fill;
			top.Panel1.Controls.Add(tree);
			top.Panel2.Controls.Add(right);
			SplitContainer main = new SplitContainer();
			main.Orientation = Orientation.Horizontal;
			main.Dock = DockStyle.Fill;
			main.Panel1.Controls.Add(top);
			main.Panel2.Controls.Add(searchResults);
			main.Panel2.Controls.Add(searchBar);

			StatusStrip statusStrip = new StatusStrip();
			statusStrip.Items.Add(status);
			Controls.Add(main);
			Controls.Add(menu);
			Controls.Add(statusStrip);
			MainMenuStrip = menu;

			// Splitter distances are set on Load, once the containers have their real sizes;
			// right.Width - 300 leaves about 300 pixels for the properties.
			Load += delegate
			{
				top.SplitterDistance = 280;
				right.SplitterDistance = right.Width - 300;
				main.SplitterDistance = 430;
			};
			// Subscribes before the root is added, so events raised while nodes are read already
			// reach this form. Expanding the root fires BeforeExpand, which reads its first level
			// of children.
			Subscribe(true);
			tree.Nodes.Add(CreateTreeNode(Model.MainModel.ActiveCase.CaseNode));
			tree.Nodes[0].Expand();
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			// Detaches first so no model event reaches a closing form. The active case is disposed
			// here, so its lifetime ends with this window.
			Subscribe(false);
			searchResults.SetSearchProcessor(null);
			Model.MainModel.ActiveCase.Dispose();
			base.OnFormClosed(e);
		}

		#region ExplorerManager events

		/// <summary>
		/// Removing with a new delegate works because delegates compare equal when their target and
		/// method match. Every event added in the first branch must also be removed in the second.
		/// </summary>
		private void Subscribe(bool add)
		{
			if (add)
			{
				ExplorerManager.ProcessException += new ProcessExceptionDelegate(ProcessException);
				Model.MainModel.ProcessException += new ProcessExceptionDelegate(ProcessException);
				Model.MainModel.NativeImageAdded += new NativeImageAddedDelegate(NativeImageAdded);
				ExplorerManager.CanOpenSearch += new CanOpenSearchDelegate(CanOpenSearch);
				ExplorerManager.OpenSearch += new NodesDelegate(OpenSearch);
				ExplorerManager.SaveCaseAs += new SaveCaseAsDelegate(SaveCaseAs);
				ExplorerManager.StartIndexing += new StartIndexingDelegate(StartIndexing);
				// Clearing is handled entirely by IndexingTask's static method; no form code takes
				// part.
				ExplorerManager.ClearIndexing += new NodesDelegate(IndexingTask.ClearIndexing);
				ExplorerManager.ShowSortedFiles += new NodeDelegate(ShowSortedFiles);
				ExplorerManager.ExportData += new ExportDataDelegate(ExportData);
				ExplorerManager.Print += new EventHandler(Print);
				ExplorerManager.CreateListing += new EventHandler(CreateListing);
				ExplorerManager.EnableExport += new EnableExportDelegate(EnableExport);
				ExplorerManager.ExportSearchResults += new ExportSearchResultsDelegate(ExportSearchResults);
				ExplorerManager.OpenURL += new TextDelegate(OpenURL);
				ExplorerManager.ParseMailContentParametersWithSelect += new NodeParametersDelegate(SelectMailMessage);
				ExplorerManager.SelectChatMessage += new SelectChatMessageDelegate(SelectChatMessage);
				ExplorerManager.NodeNavigationFinished += new NodeNavigationFinishedDelegate(NodeNavigationFinished);
				ExplorerManager.PropertiesSelectExifItem += new PropertiesSelectExifItemDelegate(SelectProperty);
				ExplorerManager.PropertiesSelectItemByStreamName += new TextDelegate(SelectProperty);
			}
			else
			{
				ExplorerManager.ProcessException -= new ProcessExceptionDelegate(ProcessException);
				Model.MainModel.ProcessException -= new ProcessExceptionDelegate(ProcessException);
				Model.MainModel.NativeImageAdded -= new NativeImageAddedDelegate(NativeImageAdded);
				ExplorerManager.CanOpenSearch -= new CanOpenSearchDelegate(CanOpenSearch);
				ExplorerManager.OpenSearch -= new NodesDelegate(OpenSearch);
				ExplorerManager.SaveCaseAs -= new SaveCaseAsDelegate(SaveCaseAs);
				ExplorerManager.StartIndexing -= new StartIndexingDelegate(StartIndexing);
				ExplorerManager.ClearIndexing -= new NodesDelegate(IndexingTask.ClearIndexing);
				ExplorerManager.ShowSortedFiles -= new NodeDelegate(ShowSortedFiles);
				ExplorerManager.ExportData -= new ExportDataDelegate(ExportData);
				ExplorerManager.Print -= new EventHandler(Print);
				ExplorerManager.CreateListing -= new EventHandler(CreateListing);
				ExplorerManager.EnableExport -= new EnableExportDelegate(EnableExport);
				ExplorerManager.ExportSearchResults -= new ExportSearchResultsDelegate(ExportSearchResults);
				ExplorerManager.OpenURL -= new TextDelegate(OpenURL);
				ExplorerManager.ParseMailContentParametersWithSelect -= new NodeParametersDelegate(SelectMailMessage);
				ExplorerManager.SelectChatMessage -= new SelectChatMessageDelegate(SelectChatMessage);
				ExplorerManager.NodeNavigationFinished -= new NodeNavigationFinishedDelegate(NodeNavigationFinished);
				ExplorerManager.PropertiesSelectExifItem -= new PropertiesSelectExifItemDelegate(SelectProperty);
				ExplorerManager.PropertiesSelectItemByStreamName -= new TextDelegate(SelectProperty);
			}
		}

		/// <summary>
		/// Shows the error; called from any thread. The error of a waiting form's work is shown
		/// once the form is closed: a form closed beneath the error box never returns from its
		/// ShowDialog under Mono.
		/// </summary>
		private void ProcessException(Exception ex)
		{
			// Another thread calls again through the UI thread, and the message box shows from
			// there.
			if (InvokeRequired)
			{
				BeginInvoke(new ProcessExceptionDelegate(ProcessException), ex);
				return;
			}
			// Only the first open WaitingForm is checked. The error is posted once that form has
			// closed, so the box opens after the close has finished.
			foreach (Form form in Application.OpenForms)
			{
				if (form is WaitingForm)
				{
					form.FormClosed += delegate { BeginInvoke(new ProcessExceptionDelegate(ProcessException), ex); };
					return;
				}
			}
			MessageBox.Show(this, ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		/// <summary>
		/// An image of the evidence (a web page's icon) becomes the icon of its name; called from
		/// the thread that reads the node.
		/// </summary>
		private void NativeImageAdded(string virtualName, Image image)
		{
			// The icon list is shared by the tree and the grid, and reading threads add to it; the
			// lock keeps those adds from overlapping.
			lock (ImageKeeper.SmallIconsList)
			{
				ImageKeeper.SmallIconsList.Images.Add(virtualName, image);
			}
		}

		/// <summary>
		/// The case, its mount points and its storages can be searched.
		/// </summary>
		private void CanOpenSearch(INode node, ObjectRef<bool> result)
		{
			// A report result is excluded even where it is a container.
			result.Value = node is BaseContainerNode && !(node is IndexResultNode);
		}

		private void OpenSearch(INodeCollection nodes)
		{
			searchNodes = nodes;
			List<string> names = new List<string>();
			foreach (INode node in nodes)
			{
				names.Add(node.Name);
			}
			// For example, nodes "Disk1" and "Mail" give "Search in: Disk1, Mail  Keyword:".
			searchIn.Text = "Search in: " + string.Join(", ", names.ToArray()) + "  Keyword:";
			keyword.Focus();
		}

		private void search_Click(object sender, EventArgs e)
		{
			try
			{
				// Both a node set and a keyword are required; without them the user gets a hint
				// and no search starts.
				if (searchNodes.Count == 0 || keyword.Text.Length == 0)
				{
					MessageBox.Show(this, "Add nodes to the search from their menu and type a keyword.", "Search");
					return;
				}
				// SearchStarter builds the processor from the keyword and nodes; the pane shows
				// its hits and reports their count through HitsCountChanged.
				searchResults.SetSearchProcessor(new SearchStarter(keyword.Text, searchNodes).Start());
			}
			catch (Exception ex)
			{
				ExplorerManager.OnProcessException(ex);
			}
		}

		/// <summary>
		/// Saves the case in its folder, which it has from the start, so nothing is asked; result
		/// tells whether it was saved (indexing starts only then).
		/// </summary>
		private void SaveCaseAs(ObjectRef<bool> result)
		{
			try
			{
				Model.MainModel.ActiveCase.Save();
				status.Text = "Case saved";
				// Set only after Save returns; a failed save leaves false, so callers that check
				// it skip indexing.
				result.Value = true;
			}
			catch (Exception ex)
			{
				result.Value = false;
				ExplorerManager.OnProcessException(ex);
			}
		}

		private void StartIndexing(INodeCollection nodes, IndexingOptions options)
		{
			// The nodes are added to the options, and the task pool runs the indexing.
			options.Nodes.AddRange(nodes);
			Model.MainModel.TaskPool.Add(new IndexingTask(options));
		}

		/// <summary>
		/// The grid lists the node's indexed files by type; their menu is the report result menu.
		/// The grid no longer shows a node's children, so no node's sorting or changes apply.
		/// </summary>
		private void ShowSortedFiles(INode node)
		{
			// Clearing shownNode stops container_Changed from overwriting this list. It also
			// leaves sorting to each row's own creator.
			shownNode = null;
			grid.BeginUpdate();
			grid.Items.Clear();
			grid.Groups.Clear();
			// Columns become Name, MD5 and URL, so indices 1 and 2 below match MD5 and URL.
			SetColumns(new List<string>(new string[] { "MD5", "URL" }));
			foreach (KeyValuePair<string, List<IndexResult>> sorted in Model.MainModel.ActiveCase.Provider.GetSortedFiles(node.URL))
			{
				// Files with an empty type key are grouped under "(no type)".
				ListViewGroup group = new ListViewGroup(sorted.Key.Length == 0 ? "(no type)" : sorted.Key);
				grid.Groups.Add(group);
				foreach (IndexResult indexResult in sorted.Value)
				{
					// The node has no parent; it exists only to back this row and its menu.
					IndexResultNode resultNode = new IndexResultNode(null, indexResult, Model.MainModel.ActiveCase.Provider);
					ListViewItem item = CreateGridItem(resultNode);
					// Both the Tag value and the cell text are overwritten, so sorting, printing
					// and listing see the same MD5 and URL. CreateGridItem had looked these
					// columns up in the property bag.
					List<object> values = (List<object>)item.Tag;
					values[1] = item.SubItems[1].Text = indexResult.MD5;
					values[2] = item.SubItems[2].Text = resultNode.URLfromDB;
					item.Group = group;
					grid.Items.Add(item);
				}
			}
			grid.EndUpdate();
		}

		private void ExportData(INode node, INodeCollection nodes)
		{
			// The collection is used when it has items; otherwise the single node is exported.
			// ExportSelected passes a null node with the rows' nodes.
			INodeCollection exported = nodes != null && nodes.Count > 0 ? nodes : new INodeCollection(node);
			List<StorageWrapper> storages = new List<StorageWrapper>();
			List<string> urls = new List<string>();
			foreach (INode n in exported)
			{
				StorageNode storageNode = n as StorageNode;
				IndexResultNode resultNode = n as IndexResultNode;
				// Storage nodes give their open storage directly, and report results give a URL to
				// reopen; other node types are skipped.
				if (storageNode != null)
				{
					storages.Add(storageNode.Storage);
				}
				else if (resultNode != null)
				{
					urls.Add(resultNode.URLfromDB);
				}
			}
			Export(storages, urls);
		}

		/// <summary>
		/// Exports the results' storages; called from any thread (all results come from a pool thread).
		/// </summary>
		private void ExportSearchResults(List<SearchResultData> results)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new ExportSearchResultsDelegate(ExportSearchResults), results);
				return;
			}
			List<string> urls = new List<string>();
			foreach (SearchResultData result in results)
			{
				urls.Add(result.Url);
			}
			// Only URLs are passed; Export opens their storages.
			Export(new List<StorageWrapper>(), urls);
		}

		/// <summary>
		/// Exports the storages with those of the URLs, opened apart from the tree for the export.
		/// </summary>
		private void Export(List<StorageWrapper> storages, List<string> urls)
		{
			// Collects everything OpenStorageByURL opened, plus the storages it returned, so the
			// finally block releases them even after a failure. Storages passed in from tree nodes
			// are not added and stay open.
			List<IDisposable> objectsToDispose = new List<IDisposable>();
			try
			{
				foreach (string url in urls)
				{
					List<IDisposable> opened;
					StorageWrapper storage = URLNavigator.OpenStorageByURL(url, out opened);
					objectsToDispose.AddRange(opened);
					// A URL that yields no storage is skipped, but whatever it opened along the
					// way is still released.
					if (storage != null)
					{
						storages.Add(storage);
						objectsToDispose.Add(storage);
					}
				}
				Export(storages);
			}
			catch (Exception ex)
			{
				ExplorerManager.OnProcessException(ex);
			}
			finally
			{
				URLNavigator.ClearObjectsToDispose(objectsToDispose);
			}
		}

		/// <summary>
		/// Asks for a folder and exports the storages' content into it through the engine, each
		/// storage directly in the folder.
		/// </summary>
		private void Export(List<StorageWrapper> storages)
		{
			// With nothing to export, no folder dialog is shown.
			if (storages.Count == 0)
			{
				return;
			}
			using (FolderBrowserDialog dialog = new FolderBrowserDialog())
			{
				if (dialog.ShowDialog(this) != DialogResult.OK)
				{
					return;
				}
				try
				{
					// One empty path per storage keeps the paths list the same length as the
					// storages list.
					List<string> paths = new List<string>();
					foreach (StorageWrapper storage in storages)
					{
						paths.Add("");
					}
					using (UserContext context = new UserContext(Connection.Local))
					using (StorageContainer options = new StorageContainer())
					using (EnumObserver observer = new EnumObserver())
					{
						Connection.Local.ExportProcessor.ExportByPathDirect(context, "", storages, paths, options,
							dialog.SelectedPath, observer, new List<string>());
					}
					// For example, three storages produce "Exported 3 item(s) to" followed by the
					// chosen folder.
					status.Text = string.Format("Exported {0} item(s) to {1}", storages.Count, dialog.SelectedPath);
				}
				catch (Exception ex)
				{
					ExplorerManager.OnProcessException(ex);
				}
			}
		}

		private void EnableExport(bool enable)
		{
			menuItemExport.Enabled = enable;
		}

		/// <summary>
		/// Exports the selected search results when the search pane has the focus (it enables the
		/// item for them), else the selected rows, or the tree's node.
		/// </summary>
		private void ExportSelected()
		{
			// The focus check decides the source: search results first, then grid rows, then the
			// tree's node.
			if (searchResults.ContainsFocus)
			{
				List<SearchResultData> results = new List<SearchResultData>();
				foreach (SearchResultTreeNode result in searchResults.SelectedResultNodes)
				{
					results.Add(result.Data);
				}
				ExportSearchResults(results);
				return;
			}
			if (grid.SelectedItems.Count > 0)
			{
				// Exports the node collection that the first selected row provides.
				ExportData(null, ((BaseGridItem)grid.SelectedItems[0]).SelectedNodes);
			}
			else if (tree.SelectedNode != null)
			{
				ExportData((INode)tree.SelectedNode.Tag, null);
			}
		}

		/// <summary>
		/// Prints the rows of the grid, one line each.
		/// </summary>
		private void Print(object sender, EventArgs e)
		{
			using (PrintDocument document = new PrintDocument())
			using (PrintPreviewDialog preview = new PrintPreviewDialog())
			{
				// The lines are taken once when printing begins. next is captured by the handler,
				// so each PrintPage call resumes where the previous page stopped.
				string[] lines = GridLines();
				int next = 0;
				document.PrintPage += delegate(object s, PrintPageEventArgs page)
				{
					float y = page.MarginBounds.Top;
					while (next < lines.Length && y < page.MarginBounds.Bottom)
					{
						page.Graphics.DrawString(lines[next++], Font, Brushes.Black, page.MarginBounds.Left, y);
						y += Font.GetHeight(page.Graphics);
					}
					page.HasMorePages = next < lines.Length;
				};
				preview.Document = document;
				preview.ShowDialog(this);
			}
		}

		private void CreateListing(object sender, EventArgs e)
		{
			using (SaveFileDialog dialog = new SaveFileDialog())
			{
				dialog.Filter = "Text files|*.txt";
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					// Writes the same tab-separated lines that Print draws.
					File.WriteAllLines(dialog.FileName, GridLines());
				}
			}
		}

		/// <summary>
		/// The grid's header and rows, columns separated by tabs.
		/// </summary>
		private string[] GridLines()
		{
			List<string> lines = new List<string>();
			// Each row's cells line up with this header, because CreateGridItem adds one sub-item
			// for each column after Name.
			lines.Add(string.Join("\t", columns.ToArray()));
			foreach (ListViewItem item in grid.Items)
			{
				List<string> cells = new List<string>();
				foreach (ListViewItem.ListViewSubItem subItem in item.SubItems)
				{
					cells.Add(subItem.Text);
				}
				lines.Add(string.Join("\t", cells.ToArray()));
			}
			return lines.ToArray();
		}

		/// <summary>
		/// Opens the node of a URL of the case and selects it.
		/// </summary>
		private void OpenURL(string url)
		{
			URLNavigator navigator = new URLNavigator();
			// The handler posts its work to the UI thread, so it works whichever thread completes
			// the navigation.
			navigator.NavigationComplete += delegate(URLNavigator sender, INode node)
			{
				BeginInvoke(new MethodInvoker(delegate
				{
					// The node is selected first, so the grid and properties are filled before the
					// "item" and "stream" parameters are looked up in them.
					SelectNode(node);
					string item;
					if (sender.Parameters.TryGetValue("item", out item))
					{
						SelectGridItem(item);
					}
					string stream;
					if (sender.Parameters.TryGetValue("stream", out stream))
					{
						SelectProperty(stream);
					}
				}));
			};
			navigator.OpenURL(url);
		}

		/// <summary>
		/// Selects the grid's row of the node with this URL name (a record of the shown node); the
		/// grid's selection handler shows its properties.
		/// </summary>
		private void SelectGridItem(string urlName)
		{
			foreach (BaseGridItem item in grid.Items)
			{
				// URL names are compared ignoring case, and only the first matching row is
				// selected.
				if (string.Equals(item.Node.URLName, urlName, StringComparison.OrdinalIgnoreCase))
				{
					// Clearing first leaves this row as the only selection; setting Selected then
					// makes grid_SelectedIndexChanged show its properties.
					grid.SelectedItems.Clear();
					item.Selected = true;
					item.EnsureVisible();
					return;
				}
			}
		}

		/// <summary>
		/// All three navigation events end in SelectNode; their parameters are not used here.
		/// </summary>
		private void SelectChatMessage(IChatMessageNode node, Dictionary<string, string> param)
		{
			SelectNode((INode)node);
		}

		private void NodeNavigationFinished(object sender, INode node, Dictionary<string, string> param)
		{
			SelectNode(node);
		}

		private void SelectMailMessage(NEMX_MessageNode node, Dictionary<string, string> param)
		{
			SelectNode(node);
		}

		/// <summary>
		/// Selects the node in the tree where it is there, else shows it alone. The search pane
		/// selects the property of the URL's stream itself, after it.
		/// </summary>
		private void SelectNode(INode node)
		{
			if (node == null)
			{
				return;
			}
			// Searches with expand on, which opens each parent and, on a first expand, reads its
			// children through BeforeExpand.
			TreeNode treeNode = FindTreeNode(node);
			if (treeNode != null)
			{
				// Selecting the tree node raises AfterSelect, which shows the node through
				// ShowNode.
				tree.SelectedNode = treeNode;
			}
			else
			{
				// A node that is not in the tree, such as a grid record, is shown in the grid
				// without a tree selection.
				ShowNode(node);
			}
		}

		/// <summary>
		/// The category is ignored; the item is matched by its label alone.
		/// </summary>
		private void SelectProperty(string category, string name)
		{
			SelectProperty(name, false);
		}

		private void SelectProperty(string stream)
		{
			SelectProperty(stream, true);
		}

		/// <summary>
		/// Selects the property with this label, or made from the stream of this name.
		/// </summary>
		private void SelectProperty(string name, bool byStream)
		{
			// The top grid item is reached by walking up from the current selection; with nothing
			// selected there is no root, and nothing happens.
			GridItem root = properties.SelectedGridItem;
			while (root != null && root.Parent != null)
			{
				root = root.Parent;
			}
			if (root == null)
			{
				return;
			}
			// Looks two levels deep only, categories and then their items, so nested properties
			// are never matched.
			foreach (GridItem category in root.GridItems)
			{
				foreach (GridItem item in category.GridItems)
				{
					// Stream names are matched against the property descriptor's Name, other names
					// against the shown label.
					if (byStream ? item.PropertyDescriptor != null && item.PropertyDescriptor.Name == name : item.Label == name)
					{
						properties.SelectedGridItem = item;
						return;
					}
				}
			}
		}

		#endregion

		#region Tree, grid and properties

		private TreeNode CreateTreeNode(INode node)
		{
			TreeNode treeNode = new TreeNode(node.Name);
			treeNode.Tag = node;
			treeNode.ImageIndex = ImageKeeper.GetIconIndex(node.IconName);
			treeNode.SelectedImageIndex = treeNode.ImageIndex;
			StorageNode storageNode = node as StorageNode;
			// A blank child with a null Tag serves as a placeholder that gives the node an expand
			// arrow. Storages that are not containers get none; every other node does.
			if (storageNode == null || storageNode.IsContainer)
			{
				treeNode.Nodes.Add(new TreeNode());
			}
			BaseContainerNode container = node as BaseContainerNode;
			if (container != null)
			{
				// Each handler is removed before it is added, because FillTreeNode builds a new
				// tree node for the same INode on every refill; without this, handlers would pile
				// up.
				container.AddedChilds -= new NodesAddedDelegate(container_Changed);
				container.AddedChilds += new NodesAddedDelegate(container_Changed);
				container.Inserted -= new NodeInsertedDelegate(container_Inserted);
				container.Inserted += new NodeInsertedDelegate(container_Inserted);
				container.Progress -= new NodeProgressDelegate(container_Progress);
				container.Progress += new NodeProgressDelegate(container_Progress);
			}
			return treeNode;
		}

		/// <summary>
		/// Children are read when a node is first expanded.
		/// </summary>
		private void tree_BeforeExpand(object sender, TreeViewCancelEventArgs e)
		{
			// Reads only in the placeholder state. Once a node is filled, its children carry Tags;
			// a node read with no children has no children left, so it is not read again.
			if (e.Node.Nodes.Count == 1 && e.Node.Nodes[0].Tag == null)
			{
				FillTreeNode(e.Node);
			}
		}

		private void FillTreeNode(TreeNode treeNode)
		{
			try
			{
				Cursor = Cursors.WaitCursor;
				INode node = (INode)treeNode.Tag;
				// Read runs before the placeholder is cleared, so a failed read keeps it and the
				// next expand tries again.
				node.Read();
				tree.BeginUpdate();
				treeNode.Nodes.Clear();
				// Locks the child list because other threads add children, as the AddedChilds
				// handler shows.
				lock (node.Nodes)
				{
					foreach (INode child in node.Nodes)
					{
						treeNode.Nodes.Add(CreateTreeNode(child));
					}
				}
				tree.EndUpdate();
			}
			catch (Exception ex)
			{
				ExplorerManager.OnProcessException(ex);
			}
			finally
			{
				Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// A node's children changed on another thread (a mount, a re-read): its tree node is
		/// filled again where it was. A read on this thread fills the tree itself.
		/// </summary>
		private void container_Changed(INode node, INodeCollection childs)
		{
			// Changes on the UI thread come from a read that fills the tree itself, so they are
			// ignored here.
			if (!InvokeRequired)
			{
				return;
			}
			BeginInvoke(new MethodInvoker(delegate
			{
				// The search does not expand anything, so a collapsed branch is left alone. A node
				// still holding only its placeholder is also skipped; it will be read on its first
				// expand.
				TreeNode treeNode = FindTreeNode(node, false);
				if (treeNode != null && (treeNode.Nodes.Count != 1 || treeNode.Nodes[0].Tag != null))
				{
					FillTreeNode(treeNode);
					treeNode.Expand();
				}
				// The grid is redrawn only when it shows this node's children.
				if (node == shownNode)
				{
					ShowNode(node);
				}
			}));
		}

		private void container_Inserted(INode node, INode child)
		{
			// An insertion is treated like any change: the parent is refilled as a whole and the
			// child argument is ignored.
			container_Changed(node, null);
		}

		private void container_Progress(INode node, string[] progress)
		{
			// Always posted to the UI thread. For example, node "Disk" with progress {"12%",
			// "read"} shows "Disk: 12% read".
			BeginInvoke(new MethodInvoker(delegate { status.Text = node.Name + ": " + string.Join(" ", progress); }));
		}

		private TreeNode FindTreeNode(INode node)
		{
			return FindTreeNode(node, true);
		}

		/// <summary>
		/// The tree node of a node, found by its chain of parents, expanding them when asked.
		/// </summary>
		private TreeNode FindTreeNode(INode node, bool expand)
		{
			// Builds the path root first; for example, case, then mount, then storage.
			List<INode> chain = new List<INode>();
			for (INode n = node; n != null; n = n.Parent)
			{
				chain.Insert(0, n);
			}
			TreeNodeCollection level = tree.Nodes;
			TreeNode found = null;
			// Tree nodes are matched by reference to their Tag at each level. Expanding a found
			// parent before searching its children makes sure they have been read.
			foreach (INode n in chain)
			{
				if (found != null)
				{
					// Without expand, a collapsed parent ends the search with null.
					if (!expand && !found.IsExpanded)
					{
						return null;
					}
					found.Expand();
				}
				found = null;
				foreach (TreeNode treeNode in level)
				{
					if (treeNode.Tag == n)
					{
						found = treeNode;
						break;
					}
				}
				// A link missing from the tree, such as a node reached only through the grid,
				// returns null.
				if (found == null)
				{
					return null;
				}
				level = found.Nodes;
			}
			return found;
		}

		private void tree_AfterSelect(object sender, TreeViewEventArgs e)
		{
			ShowNode((INode)e.Node.Tag);
		}

		/// <summary>
		/// The node's children in the grid, with the columns of the node and of its rows, and its
		/// properties beside.
		/// </summary>
		private void ShowNode(INode node)
		{
			try
			{
				// shownNode and the properties are set before Read, so a failed read still leaves
				// the node's properties shown.
				shownNode = node;
				properties.SelectedObject = node.PropertyBag;
				node.Read();
				List<INode> childs = new List<INode>();
				// The children are copied under the lock, so threads adding children cannot break
				// the loops below.
				lock (node.Nodes)
				{
					childs.AddRange(node.Nodes);
				}
				// Collects column names in first-seen order, starting with the node's own. For
				// example, node [Size], child A [Size, Date] and child B [Owner] give Name, Size,
				// Date, Owner.
				List<string> names = new List<string>();
				AddColumns(names, node);
				foreach (INode child in childs)
				{
					AddColumns(names, child);
				}
				grid.BeginUpdate();
				grid.Items.Clear();
				grid.Groups.Clear();
				SetColumns(names);
				foreach (INode child in childs)
				{
					grid.Items.Add(CreateGridItem(child));
				}
				grid.EndUpdate();
				// Export is enabled only when the shown node is a StorageNode and disabled for
				// every other node.
				EnableExport(node is StorageNode);
			}
			catch (Exception ex)
			{
				ExplorerManager.OnProcessException(ex);
			}
		}

		private static void AddColumns(List<string> names, INode node)
		{
			IGridNode gridNode = node as IGridNode;
			// Nodes that are not IGridNode, or that list no column names, add nothing.
			if (gridNode != null && gridNode.PropertiesColumnsNames != null)
			{
				foreach (string name in gridNode.PropertiesColumnsNames)
				{
					if (!names.Contains(name))
					{
						names.Add(name);
					}
				}
			}
		}

		/// <summary>
		/// The grid's columns for rows shown afresh, unsorted.
		/// </summary>
		private void SetColumns(List<string> names)
		{
			// Removing the sorter keeps new rows in insertion order until a header is clicked.
			grid.ListViewItemSorter = null;
			columns = new List<string>();
			columns.Add("Name");
			columns.AddRange(names);
			grid.Columns.Clear();
			foreach (string column in columns)
			{
				grid.Columns.Add(column, column == "Name" ? 220 : 120);
			}
		}

		/// <summary>
		/// A row of the grid: the node's name and its properties under the grid's columns.
		/// </summary>
		private ListViewItem CreateGridItem(INode node)
		{
			BaseGridItem item = new BaseGridItem(node);
			item.ImageIndex = ImageKeeper.GetIconIndex(node.IconName);
			List<object> values = new List<object>();
			values.Add(node.Name);
			for (int i = 1; i < columns.Count; i++)
			{
				object value = null;
				// The first PropertySpec whose Name equals the column supplies the value. A
				// missing property leaves null, which shows as a blank cell.
				foreach (PropertySpec spec in node.PropertyBag.Properties)
				{
					if (spec.Name == columns[i])
					{
						value = spec.Value;
						break;
					}
				}
				values.Add(value);
				item.SubItems.Add(value == null ? "" : value.ToString());
			}
			// The Tag keeps the raw values, with the name at index 0, so sorting compares typed
			// values rather than text. For example, columns [Name, Size] with Size=1024 give Tag
			// [name, 1024] and cell "1024".
			item.Tag = values;
			return item;
		}

		/// <summary>
		/// Sorts the rows by a column through the SortingValueCreator of each row's node, or of
		/// the shown node, else by text.
		/// </summary>
		private void grid_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			// Assigning a sorter makes the ListView sort at once. Every click sorts in the same
			// direction again; there is no toggle.
			grid.ListViewItemSorter = new GridSorter(e.Column, shownNode as IGridNode);
		}

		private class GridSorter : IComparer
		{
			private int column;
			private IGridNode shown;

			public GridSorter(int column, IGridNode shown)
			{
				this.column = column;
				this.shown = shown;
			}

			public int Compare(object x, object y)
			{
				IComparable a = SortingValue((ListViewItem)x);
				IComparable b = SortingValue((ListViewItem)y);
				// CompareTo throws ArgumentException for values of different types, such as an
				// Int32 compared with a string. The text of both values is compared instead.
				try
				{
					return a.CompareTo(b);
				}
				catch (ArgumentException)
				{
					return string.Compare(a.ToString(), b.ToString());
				}
			}

			private IComparable SortingValue(ListViewItem item)
			{
				object value = ((List<object>)item.Tag)[column];
				IGridNode row = ((BaseGridItem)item).Node as IGridNode;
				// The row's own creator comes first, then the shown node's. With neither, the
				// value's text is used, and null becomes "". Sorted-file rows use only their own
				// creators, because shown is null there.
				ISortingValueCreator creator = row != null && row.SortingValueCreator != null ? row.SortingValueCreator :
					(shown != null ? shown.SortingValueCreator : null);
				if (creator != null)
				{
					return creator.CreateSortingValue(value);
				}
				return value == null ? "" : value.ToString();
			}
		}

		private void grid_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Only a single selection updates the properties; selecting several rows leaves the
			// last properties shown.
			if (grid.SelectedItems.Count == 1)
			{
				properties.SelectedObject = ((BaseGridItem)grid.SelectedItems[0]).Node.PropertyBag;
			}
		}

		private void grid_DoubleClick(object sender, EventArgs e)
		{
			if (grid.SelectedItems.Count == 1)
			{
				// Double-clicking navigates to the row's node: it is selected in the tree where it
				// appears, otherwise shown on its own.
				SelectNode(((BaseGridItem)grid.SelectedItems[0]).Node);
			}
		}

		#endregion

		#region Context menus and commands

		private void tree_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
			{
				// Right-clicking also selects the node, so the grid and properties show it while
				// the menu is open.
				tree.SelectedNode = e.Node;
				ShowContextMenu((INode)e.Node.Tag, e.Node, tree, e.Location);
			}
		}

		private void grid_MouseUp(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right && grid.SelectedItems.Count > 0)
			{
				// The menu acts on the first selected row, which is also its owner.
				BaseGridItem item = (BaseGridItem)grid.SelectedItems[0];
				ShowContextMenu(item.Node, item, grid, e.Location);
			}
		}

		/// <summary>
		/// The node's menu: report results, mail databases and containers, other storages.
		/// </summary>
		private void ShowContextMenu(INode node, object owner, Control control, Point location)
		{
			CsvExportableContextMenu menu = null;
			// The first matching type decides the menu; other node types get no menu at all.
			if (node is IndexResultNode)
			{
				menu = new ReportResultContextMenu(node);
			}
			else if (node is NEMX_DatabaseNode)
			{
				menu = new NEMX_DatabaseContextMenu(node);
			}
			else if (node is NEMX_ContainerNode)
			{
				menu = new NEMX_ContainerContextMenu(node);
			}
			else if (node is StorageNode)
			{
				menu = new StorageContextMenu(node);
			}
			if (menu != null)
			{
				// The owner is set before the menu is shown.
				menu.Owner = owner;
				menu.ContextMenu.Show(control, location);
			}
		}

		private void AddEvidence(object sender, EventArgs e)
		{
			using (NewEvidenceForm form = new NewEvidenceForm())
			{
				// Modal; the dialog is disposed once it closes.
				form.ShowDialog(this);
			}
		}

		private void AddChatEvidence(object sender, EventArgs e)
		{
			using (ChatNewEvidenceForm form = new ChatNewEvidenceForm())
			{
				form.ShowDialog(this);
			}
		}

		#endregion
	}
}
