namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.ExploratoryTesting {
    partial class DlgExploratoryRunSteps {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.btnDefectList = new System.Windows.Forms.Button();
            this.btnNewDefect = new System.Windows.Forms.Button();
            this.lblScaleFactor = new System.Windows.Forms.Label();
            this.btnEndObservations = new System.Windows.Forms.Button();
            this.btnSelectReq = new System.Windows.Forms.Button();
            this.txtReqLinkage = new System.Windows.Forms.TextBox();
            this.lblReqLinkage = new System.Windows.Forms.Label();
            this.btnViewTestInfo = new System.Windows.Forms.Button();
            this.btnAttachments = new System.Windows.Forms.Button();
            this.btnPassAndNext = new System.Windows.Forms.Button();
            this.btnFailObservation = new System.Windows.Forms.Button();
            this.btnPassObservation = new System.Windows.Forms.Button();
            this.btnCopyHTML = new System.Windows.Forms.Button();
            this.cboStatus = new System.Windows.Forms.ComboBox();
            this.lblStatus = new System.Windows.Forms.Label();
            this.txtScenarioName = new System.Windows.Forms.TextBox();
            this.lblScenarioName = new System.Windows.Forms.Label();
            this.btnAdd = new System.Windows.Forms.Button();
            this.splitter = new System.Windows.Forms.SplitContainer();
            this.lvSteps = new System.Windows.Forms.ListView();
            this.colImages = new System.Windows.Forms.ColumnHeader();
            this.colStep = new System.Windows.Forms.ColumnHeader();
            this.colStatus = new System.Windows.Forms.ColumnHeader();
            this.colScenario = new System.Windows.Forms.ColumnHeader();
            this.pnlStepInfo = new System.Windows.Forms.Panel();
            this.tcTabs = new System.Windows.Forms.TabControl();
            this.tpObservation = new System.Windows.Forms.TabPage();
            this.mcObservation = new Telsatra.AgiliProve.ALM.API.Ruleset.UI.RichTextEditor.ALMMemoControl();
            this.tpAddlFields = new System.Windows.Forms.TabPage();
            this.pnlFields = new Telsatra.AgiliProve.ALM.API.Ruleset.UI.PnlEditFieldsRuleset();
            ((System.ComponentModel.ISupportInitialize)(this.splitter)).BeginInit();
            this.splitter.Panel1.SuspendLayout();
            this.splitter.Panel2.SuspendLayout();
            this.splitter.SuspendLayout();
            this.pnlStepInfo.SuspendLayout();
            this.tcTabs.SuspendLayout();
            this.tpObservation.SuspendLayout();
            this.tpAddlFields.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnDefectList
            // 
            this.btnDefectList.Location = new System.Drawing.Point(667, 3);
            this.btnDefectList.Name = "btnDefectList";
            this.btnDefectList.Size = new System.Drawing.Size(78, 23);
            this.btnDefectList.TabIndex = 21;
            this.btnDefectList.Text = "Defect List";
            this.btnDefectList.UseVisualStyleBackColor = true;
            this.btnDefectList.Click += new System.EventHandler(this.btnDefectList_Click);
            // 
            // btnNewDefect
            // 
            this.btnNewDefect.Location = new System.Drawing.Point(794, 3);
            this.btnNewDefect.Name = "btnNewDefect";
            this.btnNewDefect.Size = new System.Drawing.Size(78, 23);
            this.btnNewDefect.TabIndex = 20;
            this.btnNewDefect.Text = "Add Defect";
            this.btnNewDefect.UseVisualStyleBackColor = true;
            this.btnNewDefect.Visible = false;
            this.btnNewDefect.Click += new System.EventHandler(this.btnNewDefect_Click);
            // 
            // lblScaleFactor
            // 
            this.lblScaleFactor.AutoSize = true;
            this.lblScaleFactor.Location = new System.Drawing.Point(751, 510);
            this.lblScaleFactor.Name = "lblScaleFactor";
            this.lblScaleFactor.Size = new System.Drawing.Size(80, 13);
            this.lblScaleFactor.TabIndex = 19;
            this.lblScaleFactor.Text = "Scale Factor: X";
            this.lblScaleFactor.Visible = false;
            // 
            // btnEndObservations
            // 
            this.btnEndObservations.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnEndObservations.Image = global::Telsatra.AgiliProve.ALM.Data.Properties.Resources.EndRun;
            this.btnEndObservations.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnEndObservations.Location = new System.Drawing.Point(837, 503);
            this.btnEndObservations.Name = "btnEndObservations";
            this.btnEndObservations.Size = new System.Drawing.Size(119, 28);
            this.btnEndObservations.TabIndex = 18;
            this.btnEndObservations.Text = "End Observations";
            this.btnEndObservations.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnEndObservations.UseVisualStyleBackColor = true;
            this.btnEndObservations.Click += new System.EventHandler(this.btnEndObservations_Click);
            // 
            // btnSelectReq
            // 
            this.btnSelectReq.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnSelectReq.Enabled = false;
            this.btnSelectReq.Location = new System.Drawing.Point(421, 506);
            this.btnSelectReq.Name = "btnSelectReq";
            this.btnSelectReq.Size = new System.Drawing.Size(27, 22);
            this.btnSelectReq.TabIndex = 17;
            this.btnSelectReq.Text = "...";
            this.btnSelectReq.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.btnSelectReq.UseVisualStyleBackColor = true;
            this.btnSelectReq.Click += new System.EventHandler(this.btnSelectReq_Click);
            // 
            // txtReqLinkage
            // 
            this.txtReqLinkage.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.txtReqLinkage.Enabled = false;
            this.txtReqLinkage.Location = new System.Drawing.Point(315, 508);
            this.txtReqLinkage.Name = "txtReqLinkage";
            this.txtReqLinkage.Size = new System.Drawing.Size(100, 20);
            this.txtReqLinkage.TabIndex = 16;
            // 
            // lblReqLinkage
            // 
            this.lblReqLinkage.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblReqLinkage.AutoSize = true;
            this.lblReqLinkage.Location = new System.Drawing.Point(243, 510);
            this.lblReqLinkage.Name = "lblReqLinkage";
            this.lblReqLinkage.Size = new System.Drawing.Size(71, 13);
            this.lblReqLinkage.TabIndex = 15;
            this.lblReqLinkage.Text = "Req Linkage:";
            // 
            // btnViewTestInfo
            // 
            this.btnViewTestInfo.Image = global::Telsatra.AgiliProve.ALM.Data.Properties.Resources.TestPlan;
            this.btnViewTestInfo.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnViewTestInfo.Location = new System.Drawing.Point(531, 3);
            this.btnViewTestInfo.Name = "btnViewTestInfo";
            this.btnViewTestInfo.Size = new System.Drawing.Size(102, 23);
            this.btnViewTestInfo.TabIndex = 14;
            this.btnViewTestInfo.Text = "View Test Info";
            this.btnViewTestInfo.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnViewTestInfo.UseVisualStyleBackColor = true;
            this.btnViewTestInfo.Click += new System.EventHandler(this.btnViewTestInfo_Click);
            // 
            // btnAttachments
            // 
            this.btnAttachments.Image = global::Telsatra.AgiliProve.ALM.Data.Properties.Resources.Attachment;
            this.btnAttachments.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnAttachments.Location = new System.Drawing.Point(416, 3);
            this.btnAttachments.Name = "btnAttachments";
            this.btnAttachments.Size = new System.Drawing.Size(88, 23);
            this.btnAttachments.TabIndex = 13;
            this.btnAttachments.Text = "Attachments";
            this.btnAttachments.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnAttachments.UseVisualStyleBackColor = true;
            this.btnAttachments.Click += new System.EventHandler(this.btnAttachments_Click);
            // 
            // btnPassAndNext
            // 
            this.btnPassAndNext.Image = global::Telsatra.AgiliProve.ALM.Data.Properties.Resources.PassStep;
            this.btnPassAndNext.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnPassAndNext.Location = new System.Drawing.Point(230, 3);
            this.btnPassAndNext.Name = "btnPassAndNext";
            this.btnPassAndNext.Size = new System.Drawing.Size(103, 23);
            this.btnPassAndNext.TabIndex = 12;
            this.btnPassAndNext.Text = "Pass and Next";
            this.btnPassAndNext.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnPassAndNext.UseVisualStyleBackColor = true;
            this.btnPassAndNext.Click += new System.EventHandler(this.btnPassAndNext_Click);
            // 
            // btnFailObservation
            // 
            this.btnFailObservation.Image = global::Telsatra.AgiliProve.ALM.Data.Properties.Resources.FailStep;
            this.btnFailObservation.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnFailObservation.Location = new System.Drawing.Point(339, 3);
            this.btnFailObservation.Name = "btnFailObservation";
            this.btnFailObservation.Size = new System.Drawing.Size(48, 23);
            this.btnFailObservation.TabIndex = 11;
            this.btnFailObservation.Text = "Fail";
            this.btnFailObservation.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnFailObservation.UseVisualStyleBackColor = true;
            this.btnFailObservation.Click += new System.EventHandler(this.btnFailObservation_Click);
            // 
            // btnPassObservation
            // 
            this.btnPassObservation.Image = global::Telsatra.AgiliProve.ALM.Data.Properties.Resources.PassStep;
            this.btnPassObservation.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnPassObservation.Location = new System.Drawing.Point(164, 3);
            this.btnPassObservation.Name = "btnPassObservation";
            this.btnPassObservation.Size = new System.Drawing.Size(56, 23);
            this.btnPassObservation.TabIndex = 10;
            this.btnPassObservation.Text = "Pass";
            this.btnPassObservation.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnPassObservation.UseVisualStyleBackColor = true;
            this.btnPassObservation.Click += new System.EventHandler(this.btnPassObservation_Click);
            // 
            // btnCopyHTML
            // 
            this.btnCopyHTML.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCopyHTML.Location = new System.Drawing.Point(632, 503);
            this.btnCopyHTML.Name = "btnCopyHTML";
            this.btnCopyHTML.Size = new System.Drawing.Size(113, 28);
            this.btnCopyHTML.TabIndex = 9;
            this.btnCopyHTML.Text = "Copy HTML";
            this.btnCopyHTML.UseVisualStyleBackColor = true;
            this.btnCopyHTML.Visible = false;
            this.btnCopyHTML.Click += new System.EventHandler(this.btnCopyHTML_Click);
            // 
            // cboStatus
            // 
            this.cboStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cboStatus.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboStatus.FormattingEnabled = true;
            this.cboStatus.Items.AddRange(new object[] {
            "Not Completed",
            "Passed",
            "Failed"});
            this.cboStatus.Location = new System.Drawing.Point(60, 507);
            this.cboStatus.Name = "cboStatus";
            this.cboStatus.Size = new System.Drawing.Size(167, 21);
            this.cboStatus.TabIndex = 5;
            this.cboStatus.SelectionChangeCommitted += new System.EventHandler(this.cboStatus_SelectionChangeCommitted);
            this.cboStatus.Validating += new System.ComponentModel.CancelEventHandler(this.cboStatus_Validating);
            // 
            // lblStatus
            // 
            this.lblStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblStatus.AutoSize = true;
            this.lblStatus.Location = new System.Drawing.Point(17, 510);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(37, 13);
            this.lblStatus.TabIndex = 4;
            this.lblStatus.Text = "Status";
            // 
            // txtScenarioName
            // 
            this.txtScenarioName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtScenarioName.Enabled = false;
            this.txtScenarioName.Location = new System.Drawing.Point(12, 61);
            this.txtScenarioName.Multiline = true;
            this.txtScenarioName.Name = "txtScenarioName";
            this.txtScenarioName.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtScenarioName.Size = new System.Drawing.Size(944, 56);
            this.txtScenarioName.TabIndex = 2;
            this.txtScenarioName.TextChanged += new System.EventHandler(this.txtScenarioName_TextChanged);
            // 
            // lblScenarioName
            // 
            this.lblScenarioName.AutoSize = true;
            this.lblScenarioName.Location = new System.Drawing.Point(12, 44);
            this.lblScenarioName.Name = "lblScenarioName";
            this.lblScenarioName.Size = new System.Drawing.Size(169, 13);
            this.lblScenarioName.TabIndex = 1;
            this.lblScenarioName.Text = "Scenario Name / Step Description";
            // 
            // btnAdd
            // 
            this.btnAdd.Location = new System.Drawing.Point(3, 3);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(129, 23);
            this.btnAdd.TabIndex = 0;
            this.btnAdd.Text = "Add New Observation";
            this.btnAdd.UseVisualStyleBackColor = true;
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // splitter
            // 
            this.splitter.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.splitter.Location = new System.Drawing.Point(5, 1);
            this.splitter.Name = "splitter";
            this.splitter.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitter.Panel1
            // 
            this.splitter.Panel1.Controls.Add(this.lvSteps);
            // 
            // splitter.Panel2
            // 
            this.splitter.Panel2.Controls.Add(this.pnlStepInfo);
            this.splitter.Size = new System.Drawing.Size(967, 707);
            this.splitter.SplitterDistance = 164;
            this.splitter.TabIndex = 2;
            // 
            // lvSteps
            // 
            this.lvSteps.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colImages,
            this.colStep,
            this.colStatus,
            this.colScenario});
            this.lvSteps.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvSteps.FullRowSelect = true;
            this.lvSteps.HideSelection = false;
            this.lvSteps.Location = new System.Drawing.Point(0, 0);
            this.lvSteps.Name = "lvSteps";
            this.lvSteps.Size = new System.Drawing.Size(967, 164);
            this.lvSteps.TabIndex = 0;
            this.lvSteps.UseCompatibleStateImageBehavior = false;
            this.lvSteps.View = System.Windows.Forms.View.Details;
            this.lvSteps.SelectedIndexChanged += new System.EventHandler(this.lvSteps_SelectedIndexChanged);
            // 
            // colImages
            // 
            this.colImages.Text = "";
            this.colImages.Width = 42;
            // 
            // colStep
            // 
            this.colStep.Text = "Step Name";
            this.colStep.Width = 350;
            // 
            // colStatus
            // 
            this.colStatus.Text = "Status";
            this.colStatus.Width = 136;
            // 
            // colScenario
            // 
            this.colScenario.Text = "Scenario Name / Step Description";
            this.colScenario.Width = 650;
            // 
            // pnlStepInfo
            // 
            this.pnlStepInfo.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlStepInfo.Controls.Add(this.tcTabs);
            this.pnlStepInfo.Controls.Add(this.btnDefectList);
            this.pnlStepInfo.Controls.Add(this.btnNewDefect);
            this.pnlStepInfo.Controls.Add(this.lblScaleFactor);
            this.pnlStepInfo.Controls.Add(this.btnEndObservations);
            this.pnlStepInfo.Controls.Add(this.btnSelectReq);
            this.pnlStepInfo.Controls.Add(this.txtReqLinkage);
            this.pnlStepInfo.Controls.Add(this.lblReqLinkage);
            this.pnlStepInfo.Controls.Add(this.btnViewTestInfo);
            this.pnlStepInfo.Controls.Add(this.btnAttachments);
            this.pnlStepInfo.Controls.Add(this.btnPassAndNext);
            this.pnlStepInfo.Controls.Add(this.btnFailObservation);
            this.pnlStepInfo.Controls.Add(this.btnPassObservation);
            this.pnlStepInfo.Controls.Add(this.btnCopyHTML);
            this.pnlStepInfo.Controls.Add(this.cboStatus);
            this.pnlStepInfo.Controls.Add(this.lblStatus);
            this.pnlStepInfo.Controls.Add(this.txtScenarioName);
            this.pnlStepInfo.Controls.Add(this.lblScenarioName);
            this.pnlStepInfo.Controls.Add(this.btnAdd);
            this.pnlStepInfo.Location = new System.Drawing.Point(0, 2);
            this.pnlStepInfo.Name = "pnlStepInfo";
            this.pnlStepInfo.Size = new System.Drawing.Size(967, 536);
            this.pnlStepInfo.TabIndex = 0;
            // 
            // tcTabs
            // 
            this.tcTabs.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tcTabs.Controls.Add(this.tpObservation);
            this.tcTabs.Controls.Add(this.tpAddlFields);
            this.tcTabs.Location = new System.Drawing.Point(7, 123);
            this.tcTabs.Name = "tcTabs";
            this.tcTabs.SelectedIndex = 0;
            this.tcTabs.Size = new System.Drawing.Size(949, 374);
            this.tcTabs.TabIndex = 24;
            // 
            // tpObservation
            // 
            this.tpObservation.Controls.Add(this.mcObservation);
            this.tpObservation.Location = new System.Drawing.Point(4, 22);
            this.tpObservation.Name = "tpObservation";
            this.tpObservation.Padding = new System.Windows.Forms.Padding(3);
            this.tpObservation.Size = new System.Drawing.Size(941, 348);
            this.tpObservation.TabIndex = 0;
            this.tpObservation.Text = "Observation";
            this.tpObservation.UseVisualStyleBackColor = true;
            // 
            // mcObservation
            // 
            this.mcObservation.IsReadOnly = false;
            this.mcObservation.Location = new System.Drawing.Point(3, 3);
            this.mcObservation.Name = "mcObservation";
            this.mcObservation.PageWidth = 4D;
            this.mcObservation.Size = new System.Drawing.Size(935, 345);
            this.mcObservation.TabIndex = 0;
            this.mcObservation.ToolbarExpanded = false;
            this.mcObservation.Leave += new System.EventHandler(this.mcObservation_Leave);
            // 
            // tpAddlFields
            // 
            this.tpAddlFields.Controls.Add(this.pnlFields);
            this.tpAddlFields.Location = new System.Drawing.Point(4, 22);
            this.tpAddlFields.Name = "tpAddlFields";
            this.tpAddlFields.Padding = new System.Windows.Forms.Padding(3);
            this.tpAddlFields.Size = new System.Drawing.Size(941, 348);
            this.tpAddlFields.TabIndex = 1;
            this.tpAddlFields.Text = "AddlFields";
            this.tpAddlFields.UseVisualStyleBackColor = true;
            // 
            // pnlFields
            // 
            this.pnlFields._fieldChange = "";
            this.pnlFields.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlFields.Location = new System.Drawing.Point(4, 6);
            this.pnlFields.Name = "pnlFields";
            this.pnlFields.Size = new System.Drawing.Size(931, 339);
            this.pnlFields.TabIndex = 18;
            this.pnlFields.ApplySetEnabled += new System.EventHandler<bool>(this.pnlFields_ApplySetEnabled);
            // 
            // DlgExploratoryRunSteps
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(976, 709);
            this.Controls.Add(this.splitter);
            this.Name = "DlgExploratoryRunSteps";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Run Observations";
            this.splitter.Panel1.ResumeLayout(false);
            this.splitter.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitter)).EndInit();
            this.splitter.ResumeLayout(false);
            this.pnlStepInfo.ResumeLayout(false);
            this.pnlStepInfo.PerformLayout();
            this.tcTabs.ResumeLayout(false);
            this.tpObservation.ResumeLayout(false);
            this.tpAddlFields.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.Button btnDefectList;
        private System.Windows.Forms.Button btnNewDefect;
        private System.Windows.Forms.Label lblScaleFactor;
        private System.Windows.Forms.Button btnEndObservations;
        private System.Windows.Forms.Button btnSelectReq;
        private System.Windows.Forms.TextBox txtReqLinkage;
        private System.Windows.Forms.Label lblReqLinkage;
        private System.Windows.Forms.Button btnViewTestInfo;
        private System.Windows.Forms.Button btnAttachments;
        private System.Windows.Forms.Button btnPassAndNext;
        private System.Windows.Forms.Button btnFailObservation;
        private System.Windows.Forms.Button btnPassObservation;
        private System.Windows.Forms.Button btnCopyHTML;
        private System.Windows.Forms.ComboBox cboStatus;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.TextBox txtScenarioName;
        private System.Windows.Forms.Label lblScenarioName;
        private System.Windows.Forms.Button btnAdd;
        private System.Windows.Forms.SplitContainer splitter;
        private System.Windows.Forms.ListView lvSteps;
        private System.Windows.Forms.ColumnHeader colImages;
        private System.Windows.Forms.ColumnHeader colStep;
        private System.Windows.Forms.ColumnHeader colStatus;
        private System.Windows.Forms.ColumnHeader colScenario;
        private System.Windows.Forms.Panel pnlStepInfo;
        private System.Windows.Forms.TabControl tcTabs;
        private System.Windows.Forms.TabPage tpObservation;
        private System.Windows.Forms.TabPage tpAddlFields;
        private UI.PnlEditFieldsRuleset pnlFields;
        private UI.RichTextEditor.ALMMemoControl mcObservation;
    }
}
