namespace CommanderControlLib.Forms
{
	partial class ChatNewEvidenceForm
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private System.Windows.Forms.TextBox textBoxInfo;
		private System.Windows.Forms.ListView listViewPlugins;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Label labelSourceType;
		private System.Windows.Forms.Button buttonChangeType;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tabPageRegistry;
		private System.Windows.Forms.TabPage tabPagePath;
		private System.Windows.Forms.Button buttonSearch;
		private System.Windows.Forms.Label labelPath;
		private System.Windows.Forms.TextBox textBoxDest;
		private System.Windows.Forms.DataGridView dataGridView;
		private System.Windows.Forms.DataGridViewTextBoxColumn ColumnName;
		private System.Windows.Forms.DataGridViewTextBoxColumn ColumnPath;
		private System.Windows.Forms.Button buttonBrowse;
		private System.Windows.Forms.DataGridView dataGridViewReg;
		private System.Windows.Forms.Button buttonStartReg;
		private System.Windows.Forms.DataGridViewTextBoxColumn ColumnNameReg;
		private System.Windows.Forms.DataGridViewTextBoxColumn ColumnPathReg;
		private System.Windows.Forms.Label labelStatusPath;
		private System.Windows.Forms.Label labelStatusReg;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.panel1 = new System.Windows.Forms.Panel();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tabPageRegistry = new System.Windows.Forms.TabPage();
			this.labelStatusReg = new System.Windows.Forms.Label();
			this.buttonStartReg = new System.Windows.Forms.Button();
			this.dataGridViewReg = new System.Windows.Forms.DataGridView();
			this.ColumnNameReg = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ColumnPathReg = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.tabPagePath = new System.Windows.Forms.TabPage();
			this.labelStatusPath = new System.Windows.Forms.Label();
			this.buttonSearch = new System.Windows.Forms.Button();
			this.labelPath = new System.Windows.Forms.Label();
			this.textBoxDest = new System.Windows.Forms.TextBox();
			this.dataGridView = new System.Windows.Forms.DataGridView();
			this.ColumnName = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ColumnPath = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.buttonBrowse = new System.Windows.Forms.Button();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.textBoxInfo = new System.Windows.Forms.TextBox();
			this.listViewPlugins = new System.Windows.Forms.ListView();
			this.labelSourceType = new System.Windows.Forms.Label();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonChangeType = new System.Windows.Forms.Button();
			this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
			this.panel1.SuspendLayout();
			this.tabControl1.SuspendLayout();
			this.tabPageRegistry.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.dataGridViewReg)).BeginInit();
			this.tabPagePath.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.dataGridView)).BeginInit();
			this.tableLayoutPanel1.SuspendLayout();
			this.tableLayoutPanel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
			| System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.panel1.BackColor = System.Drawing.Color.White;
			this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panel1.Controls.Add(this.tabControl1);
			this.panel1.Controls.Add(this.tableLayoutPanel1);
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(611, 485);
			this.panel1.TabIndex = 4;
			// 
			// tabControl1
			// 
			this.tabControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.tabControl1.Controls.Add(this.tabPageRegistry);
			this.tabControl1.Controls.Add(this.tabPagePath);
			this.tabControl1.Location = new System.Drawing.Point(6, 256);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(595, 212);
			this.tabControl1.TabIndex = 5;
			this.tabControl1.Enter += new System.EventHandler(this.tabControl1_Enter);
			// 
			// tabPageRegistry
			// 
			this.tabPageRegistry.Controls.Add(this.tableLayoutPanel2);
			this.tabPageRegistry.Location = new System.Drawing.Point(4, 22);
			this.tabPageRegistry.Margin = new System.Windows.Forms.Padding(0, 3, 3, 3);
			this.tabPageRegistry.Name = "tabPageRegistry";
			this.tabPageRegistry.Size = new System.Drawing.Size(587, 186);
			this.tabPageRegistry.TabIndex = 0;
			this.tabPageRegistry.Text = "tabPageRegistry";
			this.tabPageRegistry.UseVisualStyleBackColor = true;
			// 
			// labelStatusReg
			// 
			this.labelStatusReg.AutoSize = true;
			this.labelStatusReg.Dock = System.Windows.Forms.DockStyle.Fill;
			this.labelStatusReg.Location = new System.Drawing.Point(133, 0);
			this.labelStatusReg.Name = "labelStatusReg";
			this.labelStatusReg.Size = new System.Drawing.Size(451, 55);
			this.labelStatusReg.TabIndex = 6;
			this.labelStatusReg.Text = "labelStatusReg";
			this.labelStatusReg.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// buttonStartReg
			// 
			this.buttonStartReg.Location = new System.Drawing.Point(15, 15);
			this.buttonStartReg.Margin = new System.Windows.Forms.Padding(15);
			this.buttonStartReg.Name = "buttonStartReg";
			this.buttonStartReg.Size = new System.Drawing.Size(75, 25);
			this.buttonStartReg.TabIndex = 5;
			this.buttonStartReg.Text = "buttonStartReg";
			this.buttonStartReg.UseVisualStyleBackColor = true;
			this.buttonStartReg.Click += new System.EventHandler(this.buttonStartReg_Click);
			// 
			// dataGridViewReg
			// 
			this.dataGridViewReg.BackgroundColor = System.Drawing.SystemColors.Window;
			this.dataGridViewReg.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.dataGridViewReg.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dataGridViewReg.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
			this.ColumnNameReg,
			this.ColumnPathReg});
			this.tableLayoutPanel2.SetColumnSpan(this.dataGridViewReg, 2);
			this.dataGridViewReg.Location = new System.Drawing.Point(0, 58);
			this.dataGridViewReg.Margin = new System.Windows.Forms.Padding(0, 3, 3, 3);
			this.dataGridViewReg.MultiSelect = false;
			this.dataGridViewReg.Name = "dataGridViewReg";
			this.dataGridViewReg.ReadOnly = true;
			this.dataGridViewReg.RowHeadersVisible = false;
			this.dataGridViewReg.RowTemplate.Height = 18;
			this.dataGridViewReg.RowTemplate.Resizable = System.Windows.Forms.DataGridViewTriState.False;
			this.dataGridViewReg.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.dataGridViewReg.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.dataGridViewReg.Size = new System.Drawing.Size(584, 133);
			this.dataGridViewReg.TabIndex = 4;
			this.dataGridViewReg.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView1_CellDoubleClick);
			// 
			// ColumnNameReg
			// 
			this.ColumnNameReg.HeaderText = "ColumnNameReg";
			this.ColumnNameReg.Name = "ColumnNameReg";
			this.ColumnNameReg.ReadOnly = true;
			this.ColumnNameReg.Width = 120;
			// 
			// ColumnPathReg
			// 
			this.ColumnPathReg.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.ColumnPathReg.HeaderText = "ColumnPathReg";
			this.ColumnPathReg.Name = "ColumnPathReg";
			this.ColumnPathReg.ReadOnly = true;
			// 
			// tabPagePath
			// 
			this.tabPagePath.Controls.Add(this.labelStatusPath);
			this.tabPagePath.Controls.Add(this.buttonSearch);
			this.tabPagePath.Controls.Add(this.labelPath);
			this.tabPagePath.Controls.Add(this.textBoxDest);
			this.tabPagePath.Controls.Add(this.dataGridView);
			this.tabPagePath.Controls.Add(this.buttonBrowse);
			this.tabPagePath.Location = new System.Drawing.Point(4, 22);
			this.tabPagePath.Name = "tabPagePath";
			this.tabPagePath.Size = new System.Drawing.Size(587, 186);
			this.tabPagePath.TabIndex = 1;
			this.tabPagePath.Text = "tabPagePath";
			this.tabPagePath.UseVisualStyleBackColor = true;
			// 
			// labelStatusPath
			// 
			this.labelStatusPath.AutoSize = true;
			this.labelStatusPath.Location = new System.Drawing.Point(3, 37);
			this.labelStatusPath.Name = "labelStatusPath";
			this.labelStatusPath.Size = new System.Drawing.Size(0, 13);
			this.labelStatusPath.TabIndex = 5;
			// 
			// buttonSearch
			// 
			this.buttonSearch.Location = new System.Drawing.Point(501, 9);
			this.buttonSearch.Name = "buttonSearch";
			this.buttonSearch.Size = new System.Drawing.Size(75, 25);
			this.buttonSearch.TabIndex = 4;
			this.buttonSearch.Text = "buttonSearch";
			this.buttonSearch.UseVisualStyleBackColor = true;
			this.buttonSearch.Click += new System.EventHandler(this.buttonSearch_Click);
			// 
			// labelPath
			// 
			this.labelPath.AutoSize = true;
			this.labelPath.Location = new System.Drawing.Point(3, 12);
			this.labelPath.Name = "labelPath";
			this.labelPath.Size = new System.Drawing.Size(51, 13);
			this.labelPath.TabIndex = 2;
			this.labelPath.Text = "labelPath";
			// 
			// textBoxDest
			// 
			this.textBoxDest.Location = new System.Drawing.Point(87, 12);
			this.textBoxDest.Name = "textBoxDest";
			this.textBoxDest.Size = new System.Drawing.Size(321, 20);
			this.textBoxDest.TabIndex = 1;
			// 
			// dataGridView
			// 
			this.dataGridView.BackgroundColor = System.Drawing.SystemColors.Window;
			this.dataGridView.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.dataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
			this.ColumnName,
			this.ColumnPath});
			this.dataGridView.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.dataGridView.Location = new System.Drawing.Point(0, 53);
			this.dataGridView.MultiSelect = false;
			this.dataGridView.Name = "dataGridView";
			this.dataGridView.ReadOnly = true;
			this.dataGridView.RowHeadersVisible = false;
			this.dataGridView.RowTemplate.Height = 18;
			this.dataGridView.RowTemplate.Resizable = System.Windows.Forms.DataGridViewTriState.False;
			this.dataGridView.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.dataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.dataGridView.Size = new System.Drawing.Size(587, 133);
			this.dataGridView.TabIndex = 3;
			this.dataGridView.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView1_CellDoubleClick);
			// 
			// ColumnName
			// 
			this.ColumnName.HeaderText = "ColumnName";
			this.ColumnName.Name = "ColumnName";
			this.ColumnName.ReadOnly = true;
			this.ColumnName.Width = 120;
			// 
			// ColumnPath
			// 
			this.ColumnPath.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.ColumnPath.HeaderText = "ColumnPath";
			this.ColumnPath.Name = "ColumnPath";
			this.ColumnPath.ReadOnly = true;
			// 
			// buttonBrowse
			// 
			this.buttonBrowse.Location = new System.Drawing.Point(417, 9);
			this.buttonBrowse.Name = "buttonBrowse";
			this.buttonBrowse.Size = new System.Drawing.Size(75, 25);
			this.buttonBrowse.TabIndex = 0;
			this.buttonBrowse.Text = "buttonBrowse";
			this.buttonBrowse.UseVisualStyleBackColor = true;
			this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.tableLayoutPanel1.ColumnCount = 2;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 49.29972F));
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50.70028F));
			this.tableLayoutPanel1.Controls.Add(this.textBoxInfo, 1, 1);
			this.tableLayoutPanel1.Controls.Add(this.listViewPlugins, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this.labelSourceType, 0, 0);
			this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
			this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 2;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 24F));
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.Size = new System.Drawing.Size(609, 244);
			this.tableLayoutPanel1.TabIndex = 4;
			// 
			// textBoxInfo
			// 
			this.textBoxInfo.BackColor = System.Drawing.Color.White;
			this.textBoxInfo.Cursor = System.Windows.Forms.Cursors.Arrow;
			this.textBoxInfo.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textBoxInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.textBoxInfo.Location = new System.Drawing.Point(303, 24);
			this.textBoxInfo.Margin = new System.Windows.Forms.Padding(3, 0, 10, 0);
			this.textBoxInfo.Multiline = true;
			this.textBoxInfo.Name = "textBoxInfo";
			this.textBoxInfo.ReadOnly = true;
			this.textBoxInfo.Size = new System.Drawing.Size(296, 220);
			this.textBoxInfo.TabIndex = 0;
			// 
			// listViewPlugins
			// 
			this.listViewPlugins.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listViewPlugins.HideSelection = false;
			this.listViewPlugins.Location = new System.Drawing.Point(6, 24);
			this.listViewPlugins.Margin = new System.Windows.Forms.Padding(6, 0, 3, 0);
			this.listViewPlugins.MultiSelect = false;
			this.listViewPlugins.Name = "listViewPlugins";
			this.listViewPlugins.Scrollable = false;
			this.listViewPlugins.Size = new System.Drawing.Size(291, 220);
			this.listViewPlugins.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.listViewPlugins.TabIndex = 1;
			this.listViewPlugins.UseCompatibleStateImageBehavior = false;
			this.listViewPlugins.View = System.Windows.Forms.View.List;
			this.listViewPlugins.SelectedIndexChanged += new System.EventHandler(this.listViewPlugins_SelectedIndexChanged);
			this.listViewPlugins.DoubleClick += new System.EventHandler(this.listViewPlugins_DoubleClick);
			this.listViewPlugins.Enter += new System.EventHandler(this.listViewPlugins_Enter);
			// 
			// labelSourceType
			// 
			this.labelSourceType.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.labelSourceType.AutoSize = true;
			this.labelSourceType.Location = new System.Drawing.Point(3, 5);
			this.labelSourceType.Name = "labelSourceType";
			this.labelSourceType.Size = new System.Drawing.Size(87, 13);
			this.labelSourceType.TabIndex = 3;
			this.labelSourceType.Text = "labelSourceType";
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.buttonCancel.Location = new System.Drawing.Point(527, 494);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 25);
			this.buttonCancel.TabIndex = 6;
			this.buttonCancel.Text = "buttonCancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonOK.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.buttonOK.Location = new System.Drawing.Point(442, 494);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 25);
			this.buttonOK.TabIndex = 5;
			this.buttonOK.Text = "buttonOK";
			this.buttonOK.UseVisualStyleBackColor = true;
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonChangeType
			// 
			this.buttonChangeType.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonChangeType.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonChangeType.Location = new System.Drawing.Point(15, 494);
			this.buttonChangeType.Name = "buttonChangeType";
			this.buttonChangeType.Size = new System.Drawing.Size(110, 25);
			this.buttonChangeType.TabIndex = 7;
			this.buttonChangeType.Text = "buttonChangeType";
			this.buttonChangeType.UseVisualStyleBackColor = true;
			this.buttonChangeType.Click += new System.EventHandler(this.buttonChangeType_Click);
			// 
			// tableLayoutPanel2
			// 
			this.tableLayoutPanel2.ColumnCount = 2;
			this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 22.22222F));
			this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 77.77778F));
			this.tableLayoutPanel2.Controls.Add(this.dataGridViewReg, 0, 1);
			this.tableLayoutPanel2.Controls.Add(this.labelStatusReg, 1, 0);
			this.tableLayoutPanel2.Controls.Add(this.buttonStartReg, 0, 0);
			this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel2.Location = new System.Drawing.Point(0, 0);
			this.tableLayoutPanel2.Name = "tableLayoutPanel2";
			this.tableLayoutPanel2.RowCount = 2;
			this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel2.Size = new System.Drawing.Size(587, 186);
			this.tableLayoutPanel2.TabIndex = 7;
			// 
			// ChatNewEvidenceForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.WhiteSmoke;
			this.ClientSize = new System.Drawing.Size(611, 530);
			this.Controls.Add(this.buttonChangeType);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.panel1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.HelpButton = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ChatNewEvidenceForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "ChatNewEvidenceForm";
			this.Load += new System.EventHandler(this.AddNemxEvidenceForm_Load);
			this.HelpButtonClicked += new System.ComponentModel.CancelEventHandler(this.NewEvidenceForm_HelpButtonClicked);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.AddNemxEvidenceForm_FormClosing);
			this.panel1.ResumeLayout(false);
			this.tabControl1.ResumeLayout(false);
			this.tabPageRegistry.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.dataGridViewReg)).EndInit();
			this.tabPagePath.ResumeLayout(false);
			this.tabPagePath.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.dataGridView)).EndInit();
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.tableLayoutPanel2.ResumeLayout(false);
			this.tableLayoutPanel2.PerformLayout();
			this.ResumeLayout(false);
		}
	}
}
