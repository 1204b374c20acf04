namespace Telsatra.AgiliProve.ALM.API.ScriptParams
{
    partial class FrmLoadProjParam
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
            this.btnLoad = new System.Windows.Forms.Button();
            this.txtFilter = new System.Windows.Forms.TextBox();
            this.lblFilter = new System.Windows.Forms.Label();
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
            this.lstProjParams.Size = new System.Drawing.Size(219, 303);
            this.lstProjParams.TabIndex = 0;
            this.lstProjParams.SelectedIndexChanged += new System.EventHandler(this.lstProjParams_SelectedIndexChanged);
            this.lstProjParams.DoubleClick += new System.EventHandler(this.lstProjParams_DoubleClick);
            // 
            // btnLoad
            // 
            this.btnLoad.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.btnLoad.Enabled = false;
            this.btnLoad.Location = new System.Drawing.Point(12, 357);
            this.btnLoad.Name = "btnLoad";
            this.btnLoad.Size = new System.Drawing.Size(219, 28);
            this.btnLoad.TabIndex = 1;
            this.btnLoad.Text = "Load";
            this.btnLoad.UseVisualStyleBackColor = true;
            this.btnLoad.Click += new System.EventHandler(this.btnLoad_Click);
            // 
            // txtFilter
            // 
            this.txtFilter.Location = new System.Drawing.Point(12, 26);
            this.txtFilter.Name = "txtFilter";
            this.txtFilter.Size = new System.Drawing.Size(219, 20);
            this.txtFilter.TabIndex = 2;
            this.txtFilter.TextChanged += new System.EventHandler(this.txtFilter_TextChanged);
            // 
            // lblFilter
            // 
            this.lblFilter.AutoSize = true;
            this.lblFilter.Location = new System.Drawing.Point(9, 9);
            this.lblFilter.Name = "lblFilter";
            this.lblFilter.Size = new System.Drawing.Size(29, 13);
            this.lblFilter.TabIndex = 3;
            this.lblFilter.Text = "Filter";
            // 
            // chkByVarName
            // 
            this.chkByVarName.AutoSize = true;
            this.chkByVarName.Location = new System.Drawing.Point(72, 9);
            this.chkByVarName.Name = "chkByVarName";
            this.chkByVarName.Size = new System.Drawing.Size(88, 17);
            this.chkByVarName.TabIndex = 4;
            this.chkByVarName.Text = "By Var Name";
            this.chkByVarName.UseVisualStyleBackColor = true;
            this.chkByVarName.CheckedChanged += new System.EventHandler(this.chkByVarName_CheckedChanged);
            // 
            // FrmLoadProjParam
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(243, 397);
            this.Controls.Add(this.chkByVarName);
            this.Controls.Add(this.lblFilter);
            this.Controls.Add(this.txtFilter);
            this.Controls.Add(this.btnLoad);
            this.Controls.Add(this.lstProjParams);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmLoadProjParam";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Load Project Parameter Script";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.ListBox lstProjParams;
        private System.Windows.Forms.Button btnLoad;
        private System.Windows.Forms.TextBox txtFilter;
        private System.Windows.Forms.Label lblFilter;
        private System.Windows.Forms.CheckBox chkByVarName;
    }
}
