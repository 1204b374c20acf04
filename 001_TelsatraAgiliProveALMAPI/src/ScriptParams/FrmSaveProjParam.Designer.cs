namespace Telsatra.AgiliProve.ALM.API.ScriptParams
{
    partial class FrmSaveProjParam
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
            this.lstProjParams = new System.Windows.Forms.ListBox();
            this.btnSave = new System.Windows.Forms.Button();
            this.lblFilter = new System.Windows.Forms.Label();
            this.txtFilter = new System.Windows.Forms.TextBox();
            this.chkByVarName = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // lstProjParams
            // 
            this.lstProjParams.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lstProjParams.FormattingEnabled = true;
            this.lstProjParams.Location = new System.Drawing.Point(12, 51);
            this.lstProjParams.Name = "lstProjParams";
            this.lstProjParams.Size = new System.Drawing.Size(219, 264);
            this.lstProjParams.TabIndex = 0;
            this.lstProjParams.SelectedIndexChanged += new System.EventHandler(this.lstProjParams_SelectedIndexChanged);
            this.lstProjParams.DoubleClick += new System.EventHandler(this.lstProjParams_DoubleClick);
            // 
            // btnSave
            // 
            this.btnSave.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSave.Enabled = false;
            this.btnSave.Location = new System.Drawing.Point(12, 327);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(219, 28);
            this.btnSave.TabIndex = 1;
            this.btnSave.Text = "Save";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // lblFilter
            // 
            this.lblFilter.AutoSize = true;
            this.lblFilter.Location = new System.Drawing.Point(9, 9);
            this.lblFilter.Name = "lblFilter";
            this.lblFilter.Size = new System.Drawing.Size(29, 13);
            this.lblFilter.TabIndex = 5;
            this.lblFilter.Text = "Filter";
            // 
            // txtFilter
            // 
            this.txtFilter.Location = new System.Drawing.Point(12, 26);
            this.txtFilter.Name = "txtFilter";
            this.txtFilter.Size = new System.Drawing.Size(219, 20);
            this.txtFilter.TabIndex = 4;
            this.txtFilter.TextChanged += new System.EventHandler(this.txtFilter_TextChanged);
            // 
            // chkByVarName
            // 
            this.chkByVarName.AutoSize = true;
            this.chkByVarName.Location = new System.Drawing.Point(75, 8);
            this.chkByVarName.Name = "chkByVarName";
            this.chkByVarName.Size = new System.Drawing.Size(88, 17);
            this.chkByVarName.TabIndex = 6;
            this.chkByVarName.Text = "By Var Name";
            this.chkByVarName.UseVisualStyleBackColor = true;
            this.chkByVarName.CheckedChanged += new System.EventHandler(this.chkByVarName_CheckedChanged);
            // 
            // FrmSaveProjParam
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(243, 367);
            this.Controls.Add(this.chkByVarName);
            this.Controls.Add(this.lblFilter);
            this.Controls.Add(this.txtFilter);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.lstProjParams);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmSaveProjParam";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Save Project Parameter Script";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.ListBox lstProjParams;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Label lblFilter;
        private System.Windows.Forms.TextBox txtFilter;
        private System.Windows.Forms.CheckBox chkByVarName;
    }
}
