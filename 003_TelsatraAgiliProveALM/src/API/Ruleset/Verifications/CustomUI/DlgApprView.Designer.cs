namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.CustomUI
{
	partial class DlgApprView
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.cboAppViewType = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.lvItems = new System.Windows.Forms.ListView();
			this.colId = new System.Windows.Forms.ColumnHeader();
			this.colName = new System.Windows.Forms.ColumnHeader();
			this.colPath = new System.Windows.Forms.ColumnHeader();
			this.colStatus = new System.Windows.Forms.ColumnHeader();
			this.colPending = new System.Windows.Forms.ColumnHeader();
			this.label2 = new System.Windows.Forms.Label();
			this.btnApply = new System.Windows.Forms.Button();
			this.pnlSelect = new System.Windows.Forms.Panel();
			this.picFilter = new System.Windows.Forms.PictureBox();
			this.btnFilter = new System.Windows.Forms.Button();
			this.btnSelectFields = new System.Windows.Forms.Button();
			this.cboMaxRecords = new System.Windows.Forms.ComboBox();
			this.button1 = new System.Windows.Forms.Button();
			this.btnToggleSelAll = new System.Windows.Forms.Button();
			this.pnlLog = new System.Windows.Forms.Panel();
			this.pbStatus = new System.Windows.Forms.ProgressBar();
			this.lbResults = new System.Windows.Forms.ListBox();
			this.btnApplyMore = new System.Windows.Forms.Button();
			this.btnClose = new System.Windows.Forms.Button();
			this.pnlSelect.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.picFilter)).BeginInit();
			this.pnlLog.SuspendLayout();
			this.SuspendLayout();
			// 
			// cboAppViewType
			// 
			this.cboAppViewType.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.cboAppViewType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboAppViewType.FormattingEnabled = true;
			this.cboAppViewType.Location = new System.Drawing.Point(172, 17);
			this.cboAppViewType.Name = "cboAppViewType";
			this.cboAppViewType.Size = new System.Drawing.Size(425, 21);
			this.cboAppViewType.Sorted = true;
			this.cboAppViewType.TabIndex = 0;
			this.cboAppViewType.SelectedIndexChanged += new System.EventHandler(this.cboAppViewType_SelectedIndexChanged);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(92, 20);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(79, 13);
			this.label1.TabIndex = 1;
			this.label1.Text = "Approval Type:";
			// 
			// lvItems
			// 
			this.lvItems.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.lvItems.CheckBoxes = true;
			this.lvItems.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.colId,
			this.colName,
			this.colPath,
			this.colStatus,
			this.colPending});
			this.lvItems.FullRowSelect = true;
			this.lvItems.HideSelection = false;
			this.lvItems.Location = new System.Drawing.Point(12, 56);
			this.lvItems.MultiSelect = false;
			this.lvItems.Name = "lvItems";
			this.lvItems.Size = new System.Drawing.Size(960, 341);
			this.lvItems.TabIndex = 2;
			this.lvItems.UseCompatibleStateImageBehavior = false;
			this.lvItems.View = System.Windows.Forms.View.Details;
			this.lvItems.ColumnWidthChanged += new System.Windows.Forms.ColumnWidthChangedEventHandler(this.lvItems_ColumnWidthChanged);
			// 
			// colId
			// 
			this.colId.Text = "Id";
			// 
			// colName
			// 
			this.colName.Text = "Name";
			this.colName.Width = 173;
			// 
			// colPath
			// 
			this.colPath.Text = "Path";
			this.colPath.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.colPath.Width = 328;
			// 
			// colStatus
			// 
			this.colStatus.Text = "Status";
			this.colStatus.Width = 171;
			// 
			// colPending
			// 
			this.colPending.Text = "Pending";
			this.colPending.Width = 177;
			// 
			// label2
			// 
			this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(821, 25);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(70, 13);
			this.label2.TabIndex = 3;
			this.label2.Text = "Max Records";
			// 
			// btnApply
			// 
			this.btnApply.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnApply.Location = new System.Drawing.Point(37, 403);
			this.btnApply.Name = "btnApply";
			this.btnApply.Size = new System.Drawing.Size(96, 31);
			this.btnApply.TabIndex = 4;
			this.btnApply.Text = "Apply";
			this.btnApply.UseVisualStyleBackColor = true;
			this.btnApply.Click += new System.EventHandler(this.btnApply_Click);
			// 
			// pnlSelect
			// 
			this.pnlSelect.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.pnlSelect.Controls.Add(this.picFilter);
			this.pnlSelect.Controls.Add(this.btnFilter);
			this.pnlSelect.Controls.Add(this.btnSelectFields);
			this.pnlSelect.Controls.Add(this.cboMaxRecords);
			this.pnlSelect.Controls.Add(this.button1);
			this.pnlSelect.Controls.Add(this.btnToggleSelAll);
			this.pnlSelect.Controls.Add(this.btnApply);
			this.pnlSelect.Controls.Add(this.label2);
			this.pnlSelect.Controls.Add(this.lvItems);
			this.pnlSelect.Controls.Add(this.label1);
			this.pnlSelect.Controls.Add(this.cboAppViewType);
			this.pnlSelect.Location = new System.Drawing.Point(0, 0);
			this.pnlSelect.Name = "pnlSelect";
			this.pnlSelect.Size = new System.Drawing.Size(979, 452);
			this.pnlSelect.TabIndex = 5;
			// 
			// picFilter
			// 
			this.picFilter.ErrorImage = null;
			this.picFilter.Image = global::Telsatra.AgiliProve.ALM.Data.Properties.Resources.Filter;
			this.picFilter.InitialImage = null;
			this.picFilter.Location = new System.Drawing.Point(779, 12);
			this.picFilter.Name = "picFilter";
			this.picFilter.Size = new System.Drawing.Size(30, 30);
			this.picFilter.TabIndex = 10;
			this.picFilter.TabStop = false;
			this.picFilter.Visible = false;
			// 
			// btnFilter
			// 
			this.btnFilter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnFilter.Location = new System.Drawing.Point(705, 12);
			this.btnFilter.Name = "btnFilter";
			this.btnFilter.Size = new System.Drawing.Size(67, 31);
			this.btnFilter.TabIndex = 9;
			this.btnFilter.Text = "Filter";
			this.btnFilter.UseVisualStyleBackColor = true;
			this.btnFilter.Click += new System.EventHandler(this.btnFilter_Click);
			// 
			// btnSelectFields
			// 
			this.btnSelectFields.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnSelectFields.Location = new System.Drawing.Point(603, 11);
			this.btnSelectFields.Name = "btnSelectFields";
			this.btnSelectFields.Size = new System.Drawing.Size(96, 31);
			this.btnSelectFields.TabIndex = 8;
			this.btnSelectFields.Text = "Select Fields";
			this.btnSelectFields.UseVisualStyleBackColor = true;
			this.btnSelectFields.Click += new System.EventHandler(this.btnSelectFields_Click);
			// 
			// cboMaxRecords
			// 
			this.cboMaxRecords.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.cboMaxRecords.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboMaxRecords.FormattingEnabled = true;
			this.cboMaxRecords.Items.AddRange(new object[] {
			"10",
			"20",
			"50",
			"100",
			"250"});
			this.cboMaxRecords.Location = new System.Drawing.Point(898, 22);
			this.cboMaxRecords.Name = "cboMaxRecords";
			this.cboMaxRecords.Size = new System.Drawing.Size(74, 21);
			this.cboMaxRecords.TabIndex = 7;
			this.cboMaxRecords.SelectedIndexChanged += new System.EventHandler(this.cboMaxRecords_SelectedIndexChanged);
			// 
			// button1
			// 
			this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.button1.Location = new System.Drawing.Point(895, 404);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(77, 30);
			this.button1.TabIndex = 6;
			this.button1.Text = "Close";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// btnToggleSelAll
			// 
			this.btnToggleSelAll.Location = new System.Drawing.Point(12, 12);
			this.btnToggleSelAll.Name = "btnToggleSelAll";
			this.btnToggleSelAll.Size = new System.Drawing.Size(74, 31);
			this.btnToggleSelAll.TabIndex = 5;
			this.btnToggleSelAll.Text = "Toggle All";
			this.btnToggleSelAll.UseVisualStyleBackColor = true;
			this.btnToggleSelAll.Click += new System.EventHandler(this.btnToggleSelAll_Click);
			// 
			// pnlLog
			// 
			this.pnlLog.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.pnlLog.Controls.Add(this.pbStatus);
			this.pnlLog.Controls.Add(this.lbResults);
			this.pnlLog.Controls.Add(this.btnApplyMore);
			this.pnlLog.Controls.Add(this.btnClose);
			this.pnlLog.Location = new System.Drawing.Point(0, 0);
			this.pnlLog.Name = "pnlLog";
			this.pnlLog.Size = new System.Drawing.Size(979, 452);
			this.pnlLog.TabIndex = 6;
			this.pnlLog.Visible = false;
			// 
			// pbStatus
			// 
			this.pbStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.pbStatus.Location = new System.Drawing.Point(26, 409);
			this.pbStatus.Name = "pbStatus";
			this.pbStatus.Size = new System.Drawing.Size(510, 24);
			this.pbStatus.TabIndex = 4;
			// 
			// lbResults
			// 
			this.lbResults.FormattingEnabled = true;
			this.lbResults.Location = new System.Drawing.Point(12, 12);
			this.lbResults.Name = "lbResults";
			this.lbResults.Size = new System.Drawing.Size(955, 381);
			this.lbResults.TabIndex = 3;
			// 
			// btnApplyMore
			// 
			this.btnApplyMore.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnApplyMore.Location = new System.Drawing.Point(637, 411);
			this.btnApplyMore.Name = "btnApplyMore";
			this.btnApplyMore.Size = new System.Drawing.Size(171, 30);
			this.btnApplyMore.TabIndex = 2;
			this.btnApplyMore.Text = "Apply More";
			this.btnApplyMore.UseVisualStyleBackColor = true;
			this.btnApplyMore.Click += new System.EventHandler(this.btnApplyMore_Click);
			// 
			// btnClose
			// 
			this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnClose.Location = new System.Drawing.Point(890, 411);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(77, 30);
			this.btnClose.TabIndex = 1;
			this.btnClose.Text = "Close";
			this.btnClose.UseVisualStyleBackColor = true;
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// DlgApprView
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(979, 450);
			this.Controls.Add(this.pnlSelect);
			this.Controls.Add(this.pnlLog);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(800, 400);
			this.Name = "DlgApprView";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Approver View";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DlgApprView_FormClosing);
			this.pnlSelect.ResumeLayout(false);
			this.pnlSelect.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.picFilter)).EndInit();
			this.pnlLog.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		private System.Windows.Forms.ComboBox cboAppViewType;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ListView lvItems;
		private System.Windows.Forms.ColumnHeader colId;
		private System.Windows.Forms.ColumnHeader colName;
		private System.Windows.Forms.ColumnHeader colPath;
		private System.Windows.Forms.ColumnHeader colStatus;
		private System.Windows.Forms.ColumnHeader colPending;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button btnApply;
		private System.Windows.Forms.Panel pnlSelect;
		private System.Windows.Forms.Panel pnlLog;
		private System.Windows.Forms.ListBox lbResults;
		private System.Windows.Forms.Button btnApplyMore;
		private System.Windows.Forms.Button btnClose;
		private System.Windows.Forms.ProgressBar pbStatus;
		private System.Windows.Forms.Button btnToggleSelAll;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.ComboBox cboMaxRecords;
		private System.Windows.Forms.Button btnSelectFields;
		private System.Windows.Forms.Button btnFilter;
		private System.Windows.Forms.PictureBox picFilter;
	}
}
