namespace Telsatra.AgiliProve.ALM.API.Ruleset.UI
{
    partial class DlgCreateAndAssignRuns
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
            this.lvTsTests = new System.Windows.Forms.ListView();
            this.colAssignedTo = new System.Windows.Forms.ColumnHeader();
            this.colTestSetName = new System.Windows.Forms.ColumnHeader();
            this.colName = new System.Windows.Forms.ColumnHeader();
            this.colType = new System.Windows.Forms.ColumnHeader();
            this.colTestApprStatus = new System.Windows.Forms.ColumnHeader();
            this.colExStatus = new System.Windows.Forms.ColumnHeader();
            this.btnCreateRuns = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.cboUserList = new System.Windows.Forms.ComboBox();
            this.btnUpdateAssignedTo = new System.Windows.Forms.Button();
            this.lblStatus = new System.Windows.Forms.Label();
            this.chkSendEmail = new System.Windows.Forms.CheckBox();
            this.chkNewRunsSequential = new System.Windows.Forms.CheckBox();
            this.btnDown = new System.Windows.Forms.Button();
            this.btnUp = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lvTsTests
            // 
            this.lvTsTests.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lvTsTests.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colAssignedTo,
            this.colTestSetName,
            this.colName,
            this.colType,
            this.colTestApprStatus,
            this.colExStatus});
            this.lvTsTests.FullRowSelect = true;
            this.lvTsTests.HideSelection = false;
            this.lvTsTests.Location = new System.Drawing.Point(12, 12);
            this.lvTsTests.Name = "lvTsTests";
            this.lvTsTests.Size = new System.Drawing.Size(860, 382);
            this.lvTsTests.TabIndex = 0;
            this.lvTsTests.UseCompatibleStateImageBehavior = false;
            this.lvTsTests.View = System.Windows.Forms.View.Details;
            this.lvTsTests.SelectedIndexChanged += new System.EventHandler(this.lvTsTests_SelectedIndexChanged);
            // 
            // colAssignedTo
            // 
            this.colAssignedTo.Text = "Assigned To";
            this.colAssignedTo.Width = 94;
            // 
            // colTestSetName
            // 
            this.colTestSetName.Text = "Test Set Name";
            this.colTestSetName.Width = 107;
            // 
            // colName
            // 
            this.colName.Text = "Name";
            this.colName.Width = 178;
            // 
            // colType
            // 
            this.colType.Text = "Type";
            this.colType.Width = 72;
            // 
            // colTestApprStatus
            // 
            this.colTestApprStatus.Text = "Test Appr Status";
            this.colTestApprStatus.Width = 122;
            // 
            // colExStatus
            // 
            this.colExStatus.Text = "Execution Status";
            this.colExStatus.Width = 98;
            // 
            // btnCreateRuns
            // 
            this.btnCreateRuns.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCreateRuns.Location = new System.Drawing.Point(797, 434);
            this.btnCreateRuns.Name = "btnCreateRuns";
            this.btnCreateRuns.Size = new System.Drawing.Size(75, 35);
            this.btnCreateRuns.TabIndex = 1;
            this.btnCreateRuns.Text = "Create Runs";
            this.btnCreateRuns.UseVisualStyleBackColor = true;
            this.btnCreateRuns.Click += new System.EventHandler(this.btnCreateRuns_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.Location = new System.Drawing.Point(716, 434);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 35);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // cboUserList
            // 
            this.cboUserList.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cboUserList.FormattingEnabled = true;
            this.cboUserList.Location = new System.Drawing.Point(12, 442);
            this.cboUserList.Name = "cboUserList";
            this.cboUserList.Size = new System.Drawing.Size(148, 21);
            this.cboUserList.TabIndex = 3;
            this.cboUserList.SelectedIndexChanged += new System.EventHandler(this.cboUserList_SelectedIndexChanged);
            this.cboUserList.Leave += new System.EventHandler(this.cboUserList_Leave);
            // 
            // btnUpdateAssignedTo
            // 
            this.btnUpdateAssignedTo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnUpdateAssignedTo.Enabled = false;
            this.btnUpdateAssignedTo.Location = new System.Drawing.Point(166, 434);
            this.btnUpdateAssignedTo.Name = "btnUpdateAssignedTo";
            this.btnUpdateAssignedTo.Size = new System.Drawing.Size(133, 35);
            this.btnUpdateAssignedTo.TabIndex = 4;
            this.btnUpdateAssignedTo.Text = "Update Assigned To";
            this.btnUpdateAssignedTo.UseVisualStyleBackColor = true;
            this.btnUpdateAssignedTo.Click += new System.EventHandler(this.btnUpdateAssignedTo_Click);
            // 
            // lblStatus
            // 
            this.lblStatus.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblStatus.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblStatus.Location = new System.Drawing.Point(29, 123);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(831, 84);
            this.lblStatus.TabIndex = 6;
            this.lblStatus.Text = "Status...";
            this.lblStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblStatus.Visible = false;
            // 
            // chkSendEmail
            // 
            this.chkSendEmail.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.chkSendEmail.AutoSize = true;
            this.chkSendEmail.Checked = true;
            this.chkSendEmail.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkSendEmail.Location = new System.Drawing.Point(573, 444);
            this.chkSendEmail.Name = "chkSendEmail";
            this.chkSendEmail.Size = new System.Drawing.Size(137, 17);
            this.chkSendEmail.TabIndex = 7;
            this.chkSendEmail.Text = "Send Email to Assigned";
            this.chkSendEmail.UseVisualStyleBackColor = true;
            // 
            // chkNewRunsSequential
            // 
            this.chkNewRunsSequential.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.chkNewRunsSequential.AutoSize = true;
            this.chkNewRunsSequential.Location = new System.Drawing.Point(94, 400);
            this.chkNewRunsSequential.Name = "chkNewRunsSequential";
            this.chkNewRunsSequential.Size = new System.Drawing.Size(129, 17);
            this.chkNewRunsSequential.TabIndex = 8;
            this.chkNewRunsSequential.Text = "New Runs Sequential";
            this.chkNewRunsSequential.UseVisualStyleBackColor = true;
            // 
            // btnDown
            // 
            this.btnDown.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnDown.Location = new System.Drawing.Point(819, 396);
            this.btnDown.Name = "btnDown";
            this.btnDown.Size = new System.Drawing.Size(53, 23);
            this.btnDown.TabIndex = 9;
            this.btnDown.Text = "Down";
            this.btnDown.UseVisualStyleBackColor = true;
            this.btnDown.Click += new System.EventHandler(this.btnDown_Click);
            // 
            // btnUp
            // 
            this.btnUp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnUp.Location = new System.Drawing.Point(12, 396);
            this.btnUp.Name = "btnUp";
            this.btnUp.Size = new System.Drawing.Size(53, 23);
            this.btnUp.TabIndex = 10;
            this.btnUp.Text = "Up";
            this.btnUp.UseVisualStyleBackColor = true;
            this.btnUp.Click += new System.EventHandler(this.btnUp_Click);
            // 
            // DlgCreateAndAssignRuns
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(884, 481);
            this.Controls.Add(this.btnUp);
            this.Controls.Add(this.btnDown);
            this.Controls.Add(this.chkNewRunsSequential);
            this.Controls.Add(this.chkSendEmail);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.btnUpdateAssignedTo);
            this.Controls.Add(this.cboUserList);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnCreateRuns);
            this.Controls.Add(this.lvTsTests);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(640, 400);
            this.Name = "DlgCreateAndAssignRuns";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "AgiliProve - Create and Assign New Runs";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.ListView lvTsTests;
        private System.Windows.Forms.ColumnHeader colAssignedTo;
        private System.Windows.Forms.ColumnHeader colTestSetName;
        private System.Windows.Forms.ColumnHeader colName;
        private System.Windows.Forms.ColumnHeader colType;
        private System.Windows.Forms.ColumnHeader colTestApprStatus;
        private System.Windows.Forms.ColumnHeader colExStatus;
        private System.Windows.Forms.Button btnCreateRuns;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.ComboBox cboUserList;
        private System.Windows.Forms.Button btnUpdateAssignedTo;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.CheckBox chkSendEmail;
        private System.Windows.Forms.CheckBox chkNewRunsSequential;
        private System.Windows.Forms.Button btnDown;
        private System.Windows.Forms.Button btnUp;
    }
}
