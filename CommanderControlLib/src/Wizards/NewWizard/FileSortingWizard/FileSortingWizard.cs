/*
 * Asks one question about sorting a storage node's files. The choice travels from the check box
 * through this form's own DeepEnumerateChanged event into IndexingOptions, which the caller reads
 * after OK. The controls flow in one panel, with breaks after the label and the check box, so OK
 * and Cancel share the last row.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Common;
using P2CModel.Nodes.Types;
using P2CModel.NodesLogic;

namespace CommanderControlLib.Wizards.NewWizard.FileSortingWizard
{
	/// <summary>
	/// Sorts (indexes) the files of a node: shows the node and asks whether the files of its
	/// sub-folders are sorted too; IndexingOptions holds the choice.
	/// </summary>
	public class FileSortingWizard : Form, IDeepEnumerateChangeNotifier
	{
		private IndexingOptions indexingOptions = new IndexingOptions();
		private FlowLayoutPanel panel = new FlowLayoutPanel();
		private Label labelNode = new Label();
		private CheckBox checkBoxDeepEnumerate = new CheckBox();
		private Button buttonOK = new Button();
		private Button buttonCancel = new Button();

		/// <summary>
		/// Public, so other code can follow the same choice.
		/// </summary>
		public event OptionChanged DeepEnumerateChanged;

		public FileSortingWizard(StorageNode node)
		{
			// Hooked before the check box handler and before Checked is set. Raising the event
			// with no subscriber would throw NullReferenceException, and the first change must
			// reach the options.
			this.DeepEnumerateChanged += delegate(bool deepEnumerate) { indexingOptions.DeepEnumerate = deepEnumerate; };
			checkBoxDeepEnumerate.CheckedChanged += delegate(object sender, EventArgs e)
			{
				DeepEnumerateChanged(checkBoxDeepEnumerate.Checked);
			};
			// Checked starts false, so setting it true raises CheckedChanged and DeepEnumerate
			// starts true through check box, event, options.
			checkBoxDeepEnumerate.Checked = true;

			// The node's name fills the placeholder in the localized format text.
			labelNode.Text = string.Format(ResourceManager.GetHeader("FileSortingWizard.labelNode"), node.Name);
			labelNode.AutoSize = true;
			checkBoxDeepEnumerate.Text = ResourceManager.GetHeader("FileSortingWizard.checkBoxDeepEnumerate");
			checkBoxDeepEnumerate.AutoSize = true;
			buttonOK.Text = ResourceManager.GetHeader("OK");
			buttonOK.DialogResult = DialogResult.OK;
			buttonCancel.Text = ResourceManager.GetHeader("Cancel");
			buttonCancel.DialogResult = DialogResult.Cancel;
			panel.Dock = DockStyle.Fill;
			panel.Padding = new Padding(8);
			panel.Controls.AddRange(new Control[] { labelNode, checkBoxDeepEnumerate, buttonOK, buttonCancel });
			panel.SetFlowBreak(labelNode, true);
			panel.SetFlowBreak(checkBoxDeepEnumerate, true);
			this.Controls.Add(panel);
			this.AcceptButton = buttonOK;
			this.CancelButton = buttonCancel;
			this.ClientSize = new Size(360, 110);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = ResourceManager.GetHeaderExt("FileSortingWizard.Title");
		}

		public IndexingOptions IndexingOptions
		{
			get { return indexingOptions; }
		}
	}
}
