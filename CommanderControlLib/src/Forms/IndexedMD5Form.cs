using System;
using System.Drawing;
using System.Windows.Forms;
using Common;
using P2CModel.Model;
using P2CModel.Nodes.Hashes;
using P2CModel.NodesLogic;

namespace CommanderControlLib.Forms
{
	/// <summary>
	/// Asks for the hash list, the group and, for a single hash, the description under which the
	/// MD5s of index results are added.
	/// </summary>
	public class IndexedMD5Form : Form
	{
		/// <summary>
		/// The hash list chosen, or made from the name typed, set on OK.
		/// </summary>
		public DatabaseRootNode tablenode;

		private TableLayoutPanel table = new TableLayoutPanel();
		private Label labelList = new Label();
		private Label labelGroup = new Label();
		private Label labelDescription = new Label();
		private ComboBox comboBoxList = new ComboBox();
		private TextBox textBoxGroup = new TextBox();
		private TextBox textBoxDescription = new TextBox();
		private Button buttonOK = new Button();
		private Button buttonCancel = new Button();

		public IndexedMD5Form(INode node)
			: this(new INodeCollection(node))
		{
		}

		/// <summary>
		/// The description is asked for only when the collection holds one node.
		/// </summary>
		public IndexedMD5Form(INodeCollection nodes)
		{
			foreach (INode list in Model.MainModel.ActiveCase.HashesRootNode.Nodes)
			{
				comboBoxList.Items.Add(list);
			}
			comboBoxList.DisplayMember = "Name";
			comboBoxList.DropDownStyle = ComboBoxStyle.DropDown;
			if (comboBoxList.Items.Count > 0)
			{
				comboBoxList.SelectedIndex = 0;
			}
			textBoxDescription.Enabled = nodes.Count == 1;

			table.Dock = DockStyle.Fill;
			table.ColumnCount = 2;
			table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
			Control[] controls = new Control[] { labelList, comboBoxList, labelGroup, textBoxGroup, labelDescription, textBoxDescription, buttonOK, buttonCancel };
			foreach (Control control in controls)
			{
				control.Anchor = control is Button ? AnchorStyles.Left : AnchorStyles.Left | AnchorStyles.Right;
				table.Controls.Add(control);
			}
			labelList.Text = ResourceManager.GetHeader("IndexedMD5Form.labelList");
			labelGroup.Text = ResourceManager.GetHeader("IndexedMD5Form.labelGroup");
			labelDescription.Text = ResourceManager.GetHeader("IndexedMD5Form.labelDescription");
			buttonOK.Text = ResourceManager.GetHeader("OK");
			buttonCancel.Text = ResourceManager.GetHeader("Cancel");
			buttonCancel.DialogResult = DialogResult.Cancel;
			buttonOK.Click += new EventHandler(buttonOK_Click);
			this.AcceptButton = buttonOK;
			this.CancelButton = buttonCancel;
			this.Controls.Add(table);
			this.ClientSize = new Size(360, 120);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = ResourceManager.GetHeaderExt("IndexedMD5Form.Title");
		}

		public string Group
		{
			get { return textBoxGroup.Text; }
		}

		public string Description
		{
			get { return textBoxDescription.Text; }
		}

		private void buttonOK_Click(object sender, EventArgs e)
		{
			// A name that is no list's makes a new list; no name and no list keeps the dialog open.
			int index = comboBoxList.FindStringExact(comboBoxList.Text);
			if (index >= 0)
			{
				tablenode = (DatabaseRootNode)comboBoxList.Items[index];
			}
			else if (comboBoxList.Text.Length > 0)
			{
				tablenode = Model.MainModel.ActiveCase.HashesRootNode.CreateList(comboBoxList.Text);
			}
			if (tablenode != null)
			{
				this.DialogResult = DialogResult.OK;
			}
		}
	}
}
