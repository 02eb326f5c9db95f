/*
 * Collects the settings for a search report in a fixed dialog, and the caller reads them through
 * the read-only properties once it closes with OK. exportTypes and the combo box are filled side
 * by side, so the selected index maps the text on screen to a plugin id. The combo box is enabled
 * only while the export check box is ticked.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using P2CModel.Reports;

namespace CommanderControlLib.Forms
{
	/// <summary>
	/// Asks where the search report goes, the bytes of context around each hit, whether the
	/// investigator is named and whether the results' files are exported beside it, plainly or,
	/// when mail export is enabled, as mail messages.
	/// </summary>
	public class SearchReportForm : Form
	{
		/// <summary>
		/// Plugin ids in the same order as comboBoxExportType's items. AddExportType appends to
		/// both, so index i of one matches index i of the other.
		/// </summary>
		private List<string> exportTypes = new List<string>();
		private TextBox textBoxPath = new TextBox();
		private Button buttonBrowse = new Button();
		private NumericUpDown numericUpDownBefore = new NumericUpDown();
		private NumericUpDown numericUpDownAfter = new NumericUpDown();
		private CheckBox checkBoxIncludeInfo = new CheckBox();
		private CheckBox checkBoxExportData = new CheckBox();
		private ComboBox comboBoxExportType = new ComboBox();
		private Button buttonOK = new Button();
		private Button buttonCancel = new Button();

		public SearchReportForm(bool emailExportEnabled)
		{
			InitializeComponent();
			// The plain copy goes in first, so index 0 is always the plain copy with an empty id.
			AddExportType("", "SearchReportForm.PlainCopy");
			if (emailExportEnabled)
			{
				AddExportType("eml_plugin", "EvidenceType.eml_plugin");
			}
			// Selecting index 0 keeps ExportType from reading index -1 if the user never opens the
			// list.
			comboBoxExportType.SelectedIndex = 0;
		}

		#region Properties

		public ReportType ReportType
		{
			// Fixed: the dialog offers no choice of report type.
			get { return ReportType.HTMLSearchResult; }
		}

		public string DestinationPath
		{
			get { return textBoxPath.Text; }
			set { textBoxPath.Text = value; }
		}

		public bool ExportData
		{
			get { return checkBoxExportData.Checked; }
		}

		public bool IncludeInfo
		{
			get { return checkBoxIncludeInfo.Checked; }
		}

		/// <summary>
		/// The export plugin of the files; empty for a plain copy
		/// </summary>
		public string ExportType
		{
			// With mail export enabled, index 1 gives "eml_plugin". This returns the selection
			// even while ExportData is false.
			get { return exportTypes[comboBoxExportType.SelectedIndex]; }
		}

		public int ContextBefore
		{
			// NumericUpDown gives a decimal with no decimal places, limited to 0 through 10000, so
			// the cast to int loses nothing.
			get { return (int)numericUpDownBefore.Value; }
		}

		public int ContextAfter
		{
			get { return (int)numericUpDownAfter.Value; }
		}

		#endregion

		private void AddExportType(string pluginId, string header)
		{
			exportTypes.Add(pluginId);
			comboBoxExportType.Items.Add(Common.ResourceManager.GetHeader(header));
		}

		private void buttonBrowse_Click(object sender, EventArgs e)
		{
			try
			{
				SaveFileDialog sfd = new SaveFileDialog();
				sfd.InitialDirectory = Common.Config.AcquiringFolder;
				sfd.Filter = "HTML files (*.html)|*.html|Any files|*.*";
				if (sfd.ShowDialog(this) == DialogResult.OK)
				{
					textBoxPath.Text = sfd.FileName;
				}
			}
			catch (Exception ex) { Common.ExplorerManager.OnProcessException(ex); }
		}

		private void checkBoxExportData_CheckedChanged(object sender, EventArgs e)
		{
			// The combo box starts disabled to match the unticked check box, and this keeps the
			// two in step.
			comboBoxExportType.Enabled = checkBoxExportData.Checked;
		}

		/// <summary>
		/// Rows are 28 pixels apart, with each label 3 pixels below its input. For example, row 2
		/// (ContextAfter) has its label at y=71 and its input at y=68. The path input is 240 wide
		/// and the number inputs are 80.
		/// </summary>
		private void InitializeComponent()
		{
			string[] labels = new string[] { "Path", "ContextBefore", "ContextAfter" };
			Control[] inputs = new Control[] { textBoxPath, numericUpDownBefore, numericUpDownAfter };
			for (int i = 0; i < labels.Length; i++)
			{
				Label label = new Label();
				label.Text = Common.ResourceManager.GetHeader("SearchReportForm." + labels[i]);
				label.SetBounds(12, 15 + i * 28, 120, 20);
				inputs[i].SetBounds(138, 12 + i * 28, i == 0 ? 240 : 80, 20);
				Controls.Add(label);
				Controls.Add(inputs[i]);
			}
			numericUpDownBefore.Maximum = 10000;
			numericUpDownBefore.Value = 20;
			numericUpDownAfter.Maximum = 10000;
			numericUpDownAfter.Value = 20;
			buttonBrowse.SetBounds(384, 11, 75, 23);
			buttonBrowse.Text = Common.ResourceManager.GetHeader("SearchControl.buttonBrowse");
			buttonBrowse.Click += new EventHandler(buttonBrowse_Click);
			checkBoxIncludeInfo.SetBounds(12, 96, 440, 20);
			checkBoxIncludeInfo.Text = Common.ResourceManager.GetHeader("SearchReportForm.IncludeInfo");
			checkBoxExportData.SetBounds(12, 122, 200, 20);
			checkBoxExportData.Text = Common.ResourceManager.GetHeader("SearchReportForm.ExportData");
			checkBoxExportData.CheckedChanged += new EventHandler(checkBoxExportData_CheckedChanged);
			comboBoxExportType.SetBounds(218, 121, 240, 20);
			comboBoxExportType.DropDownStyle = ComboBoxStyle.DropDownList;
			comboBoxExportType.Enabled = false;
			buttonOK.SetBounds(303, 156, 75, 23);
			buttonOK.Text = Common.ResourceManager.GetHeader("OK");
			buttonOK.DialogResult = DialogResult.OK;
			buttonCancel.SetBounds(384, 156, 75, 23);
			buttonCancel.Text = Common.ResourceManager.GetHeader("Cancel");
			buttonCancel.DialogResult = DialogResult.Cancel;
			Controls.AddRange(new Control[] { buttonBrowse, checkBoxIncludeInfo, checkBoxExportData, comboBoxExportType, buttonOK, buttonCancel });
			AcceptButton = buttonOK;
			CancelButton = buttonCancel;
			ClientSize = new System.Drawing.Size(471, 191);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = Common.ResourceManager.GetHeaderExt("SearchReportForm.Title");
		}
	}
}
