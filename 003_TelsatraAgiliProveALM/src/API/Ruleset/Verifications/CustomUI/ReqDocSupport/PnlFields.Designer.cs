using System.ComponentModel;
using System.Windows.Forms;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.CustomUI.ReqDocSupport
{
    partial class PnlFields
    {
        private SplitContainer scFields;
        private Panel pnlControls;
        private TabControl tabMemos;
        private IContainer components = null;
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
            this.scFields = new System.Windows.Forms.SplitContainer();
            this.tabMemos = new System.Windows.Forms.TabControl();
            this.pnlControls = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this.scFields)).BeginInit();
            this.scFields.Panel1.SuspendLayout();
            this.scFields.Panel2.SuspendLayout();
            this.scFields.SuspendLayout();
            this.SuspendLayout();
            // 
            // scFields
            // 
            this.scFields.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.scFields.Location = new System.Drawing.Point(3, 3);
            this.scFields.Name = "scFields";
            this.scFields.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // scFields.Panel1
            // 
            this.scFields.Panel1.Controls.Add(this.pnlControls);
            // 
            // scFields.Panel2
            // 
            this.scFields.Panel2.Controls.Add(this.tabMemos);
            this.scFields.Size = new System.Drawing.Size(987, 494);
            this.scFields.SplitterDistance = 242;
            this.scFields.TabIndex = 5;
            // 
            // tabMemos
            // 
            this.tabMemos.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabMemos.Location = new System.Drawing.Point(3, 3);
            this.tabMemos.Name = "tabMemos";
            this.tabMemos.SelectedIndex = 0;
            this.tabMemos.Size = new System.Drawing.Size(981, 245);
            this.tabMemos.TabIndex = 0;
            // 
            // pnlControls
            // 
            this.pnlControls.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlControls.AutoScroll = true;
            this.pnlControls.Location = new System.Drawing.Point(3, 3);
            this.pnlControls.Name = "pnlControls";
            this.pnlControls.Size = new System.Drawing.Size(981, 236);
            this.pnlControls.TabIndex = 0;
            this.pnlControls.Resize += new System.EventHandler(this.pnlControls_Resize);
            // 
            // PnlFields
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.scFields);
            this.Name = "PnlFields";
            this.Size = new System.Drawing.Size(993, 500);
            this.Resize += new System.EventHandler(this.PnlFields_Resize);
            this.scFields.Panel1.ResumeLayout(false);
            this.scFields.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.scFields)).EndInit();
            this.scFields.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
