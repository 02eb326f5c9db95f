/*
 * Builds a tree of the active case's bookmark folders, then lets the user fill in the bookmark and
 * pick a folder. Once the dialog closes, the caller reads the text properties, GetPropList and
 * SelectedNode. Each tree node's Tag holds its folder INode, and AfterSelect copies it into
 * selectedNode, so the choice survives the tree.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using cmn.Interfaces.CaseDB.Bookmark;
using P2CModel.Model;
using P2CModel.NodesLogic;

namespace CommanderControlLib.Forms
{
	/// <summary>
	/// Asks for a bookmark's name, URL, description and properties and the case's bookmark
	/// folder it goes to. Data and Source pass through unchanged.
	/// </summary>
	public class AddBookmarkForm : Form
	{
		private string data;
		private string source;
		private INode selectedNode;
		private TextBox textBoxName = new TextBox();
		private TextBox textBoxURL = new TextBox();
		private TextBox textBoxDescription = new TextBox();
		private TreeView treeViewFolders = new TreeView();
		private DataGridView dataGridViewProperties = new DataGridView();
		private Button buttonOK = new Button();
		private Button buttonCancel = new Button();

		public AddBookmarkForm()
		{
			InitializeComponent();
			// This needs an active case, because the tree is rooted at its BookmarksRootNode.
			TreeNode root = AddFolder(treeViewFolders.Nodes, Model.MainModel.ActiveCase.BookmarksRootNode);
			treeViewFolders.ExpandAll();
			// Setting the selection raises AfterSelect, which is already hooked by
			// InitializeComponent. So SelectedNode is the root folder unless the user picks
			// another.
			treeViewFolders.SelectedNode = root;
		}

		#region Properties

		public string BookmarkName
		{
			get { return textBoxName.Text; }
			set { textBoxName.Text = value; }
		}

		public string URL
		{
			get { return textBoxURL.Text; }
			set { textBoxURL.Text = value; }
		}

		public string Description
		{
			get { return textBoxDescription.Text; }
			set { textBoxDescription.Text = value; }
		}

		public string Data
		{
			get { return data; }
			set { data = value; }
		}

		public string Source
		{
			get { return source; }
			set { source = value; }
		}

		/// <summary>
		/// The bookmark folder chosen; kept on selecting, as Mono's TreeView forgets its selection
		/// once the dialog closes
		/// </summary>
		public INode SelectedNode
		{
			get { return selectedNode; }
		}

		public bool UrlInputDisabled
		{
			set { textBoxURL.ReadOnly = value; }
		}

		#endregion

		/// <summary>
		/// The properties entered, one for each row with a name
		/// </summary>
		public List<KeyPair> GetPropList()
		{
			List<KeyPair> list = new List<KeyPair>();
			foreach (DataGridViewRow row in dataGridViewProperties.Rows)
			{
				// Rows without a name are skipped, including the grid's empty new row. A missing
				// value becomes "", so a row with key "type" and no value yields ("type", "").
				if (row.Cells[0].Value != null && row.Cells[0].Value.ToString() != "")
				{
					KeyPair pair = new KeyPair();
					pair.Key = row.Cells[0].Value.ToString();
					pair.Value = row.Cells[1].Value == null ? "" : row.Cells[1].Value.ToString();
					list.Add(pair);
				}
			}
			return list;
		}

		private void treeViewFolders_AfterSelect(object sender, TreeViewEventArgs e)
		{
			selectedNode = (INode)e.Node.Tag;
		}

		/// <summary>
		/// Depth first, each child folder becomes a child tree node under its parent. The folder's
		/// Nodes collection is locked while it is walked, so code holding the same lock cannot
		/// change it meanwhile.
		/// </summary>
		private static TreeNode AddFolder(TreeNodeCollection treeNodes, INode folder)
		{
			TreeNode treeNode = treeNodes.Add(folder.Name);
			treeNode.Tag = folder;
			lock (folder.Nodes)
			{
				foreach (INode child in folder.Nodes)
				{
					AddFolder(treeNode.Nodes, child);
				}
			}
			return treeNode;
		}

		private void InitializeComponent()
		{
			string[] labels = new string[] { "Name", "URL", "Description", "Folder", "Properties" };
			Control[] inputs = new Control[] { textBoxName, textBoxURL, textBoxDescription, treeViewFolders, dataGridViewProperties };
			int[] heights = new int[] { 20, 60, 40, 100, 100 };
			int y = 12;
			for (int i = 0; i < labels.Length; i++)
			{
				Label label = new Label();
				label.Text = Common.ResourceManager.GetHeader("AddBookmarkForm." + labels[i]);
				label.SetBounds(12, y + 3, 90, 20);
				inputs[i].SetBounds(108, y, 360, heights[i]);
				Controls.Add(label);
				Controls.Add(inputs[i]);
				y += heights[i] + 8;
			}
			textBoxURL.Multiline = true;
			textBoxURL.ScrollBars = ScrollBars.Vertical;
			textBoxDescription.Multiline = true;
			treeViewFolders.HideSelection = false;
			treeViewFolders.AfterSelect += new TreeViewEventHandler(treeViewFolders_AfterSelect);
			dataGridViewProperties.Columns.Add("ColumnKey", Common.ResourceManager.GetHeader("AddBookmarkForm.ColumnKey"));
			dataGridViewProperties.Columns.Add("ColumnValue", Common.ResourceManager.GetHeader("AddBookmarkForm.ColumnValue"));
			buttonOK.SetBounds(312, y, 75, 23);
			buttonOK.Text = Common.ResourceManager.GetHeader("OK");
			buttonOK.DialogResult = DialogResult.OK;
			buttonCancel.SetBounds(393, y, 75, 23);
			buttonCancel.Text = Common.ResourceManager.GetHeader("Cancel");
			buttonCancel.DialogResult = DialogResult.Cancel;
			Controls.Add(buttonOK);
			Controls.Add(buttonCancel);
			AcceptButton = buttonOK;
			CancelButton = buttonCancel;
			ClientSize = new System.Drawing.Size(480, y + 35);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = Common.ResourceManager.GetHeaderExt("AddBookmarkForm.Title");
		}
	}
}
