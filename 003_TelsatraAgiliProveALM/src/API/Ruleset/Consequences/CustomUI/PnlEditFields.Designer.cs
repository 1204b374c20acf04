using System.Collections.Generic;
using System.Linq;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Consequences.CustomUI
{
    partial class PnlEditFields
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.scFields = new System.Windows.Forms.SplitContainer();
            this.tlpFields = new System.Windows.Forms.TableLayoutPanel();
            this.tabMemos = new System.Windows.Forms.TabControl();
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
            this.scFields.Location = new System.Drawing.Point(1, 3);
            this.scFields.Name = "scFields";
            this.scFields.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // scFields.Panel1
            // 
            this.scFields.Panel1.Controls.Add(this.tlpFields);
            // 
            // scFields.Panel2
            // 
            this.scFields.Panel2.Controls.Add(this.tabMemos);
            this.scFields.Size = new System.Drawing.Size(987, 542);
            this.scFields.SplitterDistance = 265;
            this.scFields.TabIndex = 6;
            this.scFields.TabStop = false;
            // 
            // tlpFields
            // 
            this.tlpFields.ColumnCount = 4;
            this.tlpFields.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.tlpFields.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 30F));
            this.tlpFields.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.tlpFields.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 30F));
            this.tlpFields.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tlpFields.Location = new System.Drawing.Point(0, 0);
            this.tlpFields.Name = "tlpFields";
            this.tlpFields.RowCount = 5;
            this.tlpFields.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.tlpFields.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.tlpFields.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.tlpFields.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.tlpFields.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.tlpFields.Size = new System.Drawing.Size(987, 265);
            this.tlpFields.TabIndex = 0;
            // 
            // tabMemos
            // 
            this.tabMemos.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabMemos.Location = new System.Drawing.Point(3, 3);
            this.tabMemos.Name = "tabMemos";
            this.tabMemos.SelectedIndex = 0;
            this.tabMemos.Size = new System.Drawing.Size(981, 270);
            this.tabMemos.TabIndex = 0;
            // 
            // PnlEditFields
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.scFields);
            this.Name = "PnlEditFields";
            this.Size = new System.Drawing.Size(988, 548);
            this.scFields.Panel1.ResumeLayout(false);
            this.scFields.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.scFields)).EndInit();
            this.scFields.ResumeLayout(false);
            this.ResumeLayout(false);

        }


        public class FieldInfo
        {
            public string Name { get; set; }
            public bool IsVisible { get; set; } = true;
            public bool IsRequired { get; set; } = false;
            public string ListValues { get; set; } = "";

            public void Setup(List<Telsatra.AgiliProve.ALM.API.Interfaces.IALMSchemaField> almSchema)
            {
                this.almSchemaField = almSchema.FirstOrDefault(o => o.ALMFldName.Equals(this.Name));
            }


            
                public string OverrideType { get; set; }

            public Telsatra.AgiliProve.ALM.API.Interfaces.IALMSchemaField almSchemaField = null;
            public string OriginalValue { get; set; }
            public System.Windows.Forms.Control labelControl = null;
            public System.Windows.Forms.Control control = null;
        }

        private System.Windows.Forms.SplitContainer scFields;
        private System.Windows.Forms.TableLayoutPanel tlpFields;

        private System.Windows.Forms.TabControl tabMemos;

        #endregion
    }
}
