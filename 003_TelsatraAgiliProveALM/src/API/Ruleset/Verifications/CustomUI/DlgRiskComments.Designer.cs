namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.CustomUI
{
    partial class DlgRiskComments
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
            this.lblComments = new Telerik.WinControls.UI.RadLabel();
            this.btnClose = new System.Windows.Forms.Button();
            this.radScrollablePanel1 = new Telerik.WinControls.UI.RadScrollablePanel();
            ((System.ComponentModel.ISupportInitialize)(this.lblComments)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radScrollablePanel1)).BeginInit();
            this.radScrollablePanel1.PanelContainer.SuspendLayout();
            this.radScrollablePanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblComments
            // 
            this.lblComments.AutoScroll = true;
            this.lblComments.Location = new System.Drawing.Point(3, 3);
            this.lblComments.Name = "lblComments";
            this.lblComments.Size = new System.Drawing.Size(2, 2);
            this.lblComments.TabIndex = 0;
            // 
            // btnClose
            // 
            this.btnClose.Location = new System.Drawing.Point(215, 309);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(72, 26);
            this.btnClose.TabIndex = 1;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // radScrollablePanel1
            // 
            this.radScrollablePanel1.Location = new System.Drawing.Point(12, 12);
            this.radScrollablePanel1.Name = "radScrollablePanel1";
            // 
            // radScrollablePanel1.PanelContainer
            // 
            this.radScrollablePanel1.PanelContainer.Controls.Add(this.lblComments);
            this.radScrollablePanel1.PanelContainer.Size = new System.Drawing.Size(516, 289);
            this.radScrollablePanel1.Size = new System.Drawing.Size(518, 291);
            this.radScrollablePanel1.TabIndex = 2;
            // 
            // DlgRiskComments
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(548, 352);
            this.Controls.Add(this.radScrollablePanel1);
            this.Controls.Add(this.btnClose);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "DlgRiskComments";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "DlgRiskComments";
            ((System.ComponentModel.ISupportInitialize)(this.lblComments)).EndInit();
            this.radScrollablePanel1.PanelContainer.ResumeLayout(false);
            this.radScrollablePanel1.PanelContainer.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radScrollablePanel1)).EndInit();
            this.radScrollablePanel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        private Telerik.WinControls.UI.RadLabel lblComments;
        private System.Windows.Forms.Button btnClose;
        private Telerik.WinControls.UI.RadScrollablePanel radScrollablePanel1;
    }
}
