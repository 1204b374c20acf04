namespace BravoTia.AgiliProve.ExcelAddin.UI {
    partial class ucImportType {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.rbRequirement = new System.Windows.Forms.RadioButton();
            this.rbTests = new System.Windows.Forms.RadioButton();
            this.label1 = new System.Windows.Forms.Label();
            this.txtFieldLabelRow = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.btnGetInfo = new System.Windows.Forms.Button();
            this.chkFixListCase = new System.Windows.Forms.CheckBox();
            this.pnlCollectInfo = new System.Windows.Forms.Panel();
            this.lblCollectInfo = new System.Windows.Forms.Label();
            this.cboType = new System.Windows.Forms.ComboBox();
            this.pnlCollectInfo.SuspendLayout();
            this.SuspendLayout();
            // 
            // rbRequirement
            // 
            this.rbRequirement.AutoSize = true;
            this.rbRequirement.Checked = true;
            this.rbRequirement.Location = new System.Drawing.Point(196, 66);
            this.rbRequirement.Name = "rbRequirement";
            this.rbRequirement.Size = new System.Drawing.Size(90, 17);
            this.rbRequirement.TabIndex = 0;
            this.rbRequirement.TabStop = true;
            this.rbRequirement.Text = "Requirements";
            this.rbRequirement.UseVisualStyleBackColor = true;
            // 
            // rbTests
            // 
            this.rbTests.AutoSize = true;
            this.rbTests.Location = new System.Drawing.Point(196, 89);
            this.rbTests.Name = "rbTests";
            this.rbTests.Size = new System.Drawing.Size(51, 17);
            this.rbTests.TabIndex = 1;
            this.rbTests.Text = "Tests";
            this.rbTests.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(94, 40);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(236, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Specify the type of data you would like to export:";
            // 
            // txtFieldLabelRow
            // 
            this.txtFieldLabelRow.Location = new System.Drawing.Point(194, 125);
            this.txtFieldLabelRow.Name = "txtFieldLabelRow";
            this.txtFieldLabelRow.Size = new System.Drawing.Size(54, 20);
            this.txtFieldLabelRow.TabIndex = 3;
            this.txtFieldLabelRow.Text = "1";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(254, 128);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(83, 13);
            this.label2.TabIndex = 4;
            this.label2.Text = "Field Label Row";
            // 
            // btnGetInfo
            // 
            this.btnGetInfo.Location = new System.Drawing.Point(21, 173);
            this.btnGetInfo.Name = "btnGetInfo";
            this.btnGetInfo.Size = new System.Drawing.Size(92, 30);
            this.btnGetInfo.TabIndex = 5;
            this.btnGetInfo.Text = "Get Info";
            this.btnGetInfo.UseVisualStyleBackColor = true;
            this.btnGetInfo.Visible = false;
            this.btnGetInfo.Click += new System.EventHandler(this.btnGetInfo_Click);
            // 
            // chkFixListCase
            // 
            this.chkFixListCase.AutoSize = true;
            this.chkFixListCase.Checked = true;
            this.chkFixListCase.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkFixListCase.Location = new System.Drawing.Point(194, 186);
            this.chkFixListCase.Name = "chkFixListCase";
            this.chkFixListCase.Size = new System.Drawing.Size(174, 17);
            this.chkFixListCase.TabIndex = 6;
            this.chkFixListCase.Text = "Fix List Item Upper/Lower Case";
            this.chkFixListCase.UseVisualStyleBackColor = true;
            // 
            // pnlCollectInfo
            // 
            this.pnlCollectInfo.Controls.Add(this.lblCollectInfo);
            this.pnlCollectInfo.Location = new System.Drawing.Point(446, 19);
            this.pnlCollectInfo.Name = "pnlCollectInfo";
            this.pnlCollectInfo.Size = new System.Drawing.Size(530, 184);
            this.pnlCollectInfo.TabIndex = 7;
            this.pnlCollectInfo.Visible = false;
            // 
            // lblCollectInfo
            // 
            this.lblCollectInfo.AutoSize = true;
            this.lblCollectInfo.Location = new System.Drawing.Point(42, 49);
            this.lblCollectInfo.Name = "lblCollectInfo";
            this.lblCollectInfo.Size = new System.Drawing.Size(60, 13);
            this.lblCollectInfo.TabIndex = 0;
            this.lblCollectInfo.Text = "Collect Info";
            // 
            // cboType
            // 
            this.cboType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboType.FormattingEnabled = true;
            this.cboType.Items.AddRange(new object[] {
            "Sheet Selection",
            "Range Selection"});
            this.cboType.Location = new System.Drawing.Point(195, 152);
            this.cboType.Name = "cboType";
            this.cboType.Size = new System.Drawing.Size(135, 21);
            this.cboType.TabIndex = 8;
            // 
            // ucImportType
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pnlCollectInfo);
            this.Controls.Add(this.cboType);
            this.Controls.Add(this.chkFixListCase);
            this.Controls.Add(this.btnGetInfo);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txtFieldLabelRow);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.rbTests);
            this.Controls.Add(this.rbRequirement);
            this.Name = "ucImportType";
            this.Size = new System.Drawing.Size(580, 230);
            this.Click += new System.EventHandler(this.ucImportType_Click);
            this.pnlCollectInfo.ResumeLayout(false);
            this.pnlCollectInfo.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.RadioButton rbRequirement;
        private System.Windows.Forms.RadioButton rbTests;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtFieldLabelRow;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button btnGetInfo;
        private System.Windows.Forms.CheckBox chkFixListCase;
        private System.Windows.Forms.Panel pnlCollectInfo;
        private System.Windows.Forms.Label lblCollectInfo;
        private System.Windows.Forms.ComboBox cboType;
    }
}
