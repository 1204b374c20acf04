namespace Telsatra.AgiliProve.ALM.API.ScriptParams
{
    partial class FrmShowFields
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
            this.components = new System.ComponentModel.Container();
            this.cboEntityType = new System.Windows.Forms.ComboBox();
            this.lvFields = new System.Windows.Forms.ListView();
            this.chColumnName = new System.Windows.Forms.ColumnHeader();
            this.chUserLabel = new System.Windows.Forms.ColumnHeader();
            this.mnuGridContext = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.copyFieldNameToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.copyFieldValueToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.copyFieldValueAsCStringToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.copyFieldValueAsVBScriptStringToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.lblValue = new System.Windows.Forms.Label();
            this.mnuGridContext.SuspendLayout();
            this.SuspendLayout();
            // 
            // cboEntityType
            // 
            this.cboEntityType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboEntityType.FormattingEnabled = true;
            this.cboEntityType.Location = new System.Drawing.Point(31, 13);
            this.cboEntityType.Name = "cboEntityType";
            this.cboEntityType.Size = new System.Drawing.Size(171, 21);
            this.cboEntityType.TabIndex = 0;
            this.cboEntityType.SelectedIndexChanged += new System.EventHandler(this.cboEntityType_SelectedIndexChanged);
            // 
            // lvFields
            // 
            this.lvFields.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lvFields.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.chColumnName,
            this.chUserLabel});
            this.lvFields.ContextMenuStrip = this.mnuGridContext;
            this.lvFields.FullRowSelect = true;
            this.lvFields.HideSelection = false;
            this.lvFields.Location = new System.Drawing.Point(12, 40);
            this.lvFields.Name = "lvFields";
            this.lvFields.Size = new System.Drawing.Size(482, 398);
            this.lvFields.TabIndex = 1;
            this.lvFields.UseCompatibleStateImageBehavior = false;
            this.lvFields.View = System.Windows.Forms.View.Details;
            this.lvFields.SelectedIndexChanged += new System.EventHandler(this.lvFields_SelectedIndexChanged);
            this.lvFields.DoubleClick += new System.EventHandler(this.lvFields_DoubleClick);
            // 
            // chColumnName
            // 
            this.chColumnName.Text = "Column Header";
            this.chColumnName.Width = 200;
            // 
            // chUserLabel
            // 
            this.chUserLabel.Text = "User Label";
            this.chUserLabel.Width = 250;
            // 
            // mnuGridContext
            // 
            this.mnuGridContext.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.copyFieldNameToolStripMenuItem,
            this.copyFieldValueToolStripMenuItem,
            this.copyFieldValueAsCStringToolStripMenuItem,
            this.copyFieldValueAsVBScriptStringToolStripMenuItem});
            this.mnuGridContext.Name = "mnuGridContext";
            this.mnuGridContext.Size = new System.Drawing.Size(260, 92);
            // 
            // copyFieldNameToolStripMenuItem
            // 
            this.copyFieldNameToolStripMenuItem.Name = "copyFieldNameToolStripMenuItem";
            this.copyFieldNameToolStripMenuItem.Size = new System.Drawing.Size(259, 22);
            this.copyFieldNameToolStripMenuItem.Text = "Copy Field Name";
            this.copyFieldNameToolStripMenuItem.Click += new System.EventHandler(this.copyFieldNameToolStripMenuItem_Click);
            // 
            // copyFieldValueToolStripMenuItem
            // 
            this.copyFieldValueToolStripMenuItem.Name = "copyFieldValueToolStripMenuItem";
            this.copyFieldValueToolStripMenuItem.Size = new System.Drawing.Size(259, 22);
            this.copyFieldValueToolStripMenuItem.Text = "Copy Field Value";
            this.copyFieldValueToolStripMenuItem.Click += new System.EventHandler(this.copyFieldValueToolStripMenuItem_Click);
            // 
            // copyFieldValueAsCStringToolStripMenuItem
            // 
            this.copyFieldValueAsCStringToolStripMenuItem.Name = "copyFieldValueAsCStringToolStripMenuItem";
            this.copyFieldValueAsCStringToolStripMenuItem.Size = new System.Drawing.Size(259, 22);
            this.copyFieldValueAsCStringToolStripMenuItem.Text = "Copy Field Value as C# String";
            this.copyFieldValueAsCStringToolStripMenuItem.Click += new System.EventHandler(this.copyFieldValueAsCStringToolStripMenuItem_Click);
            // 
            // copyFieldValueAsVBScriptStringToolStripMenuItem
            // 
            this.copyFieldValueAsVBScriptStringToolStripMenuItem.Name = "copyFieldValueAsVBScriptStringToolStripMenuItem";
            this.copyFieldValueAsVBScriptStringToolStripMenuItem.Size = new System.Drawing.Size(259, 22);
            this.copyFieldValueAsVBScriptStringToolStripMenuItem.Text = "Copy Field Value as VB Script String";
            this.copyFieldValueAsVBScriptStringToolStripMenuItem.Click += new System.EventHandler(this.copyFieldValueAsVBScriptStringToolStripMenuItem_Click);
            // 
            // lblValue
            // 
            this.lblValue.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblValue.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblValue.Location = new System.Drawing.Point(217, 13);
            this.lblValue.Name = "lblValue";
            this.lblValue.Size = new System.Drawing.Size(277, 22);
            this.lblValue.TabIndex = 2;
            // 
            // FrmShowFields
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(506, 450);
            this.Controls.Add(this.lblValue);
            this.Controls.Add(this.lvFields);
            this.Controls.Add(this.cboEntityType);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmShowFields";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Show Fields";
            this.mnuGridContext.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.ComboBox cboEntityType;
        private System.Windows.Forms.ListView lvFields;
        private System.Windows.Forms.ColumnHeader chColumnName;
        private System.Windows.Forms.ColumnHeader chUserLabel;
        private System.Windows.Forms.ContextMenuStrip mnuGridContext;
        private System.Windows.Forms.ToolStripMenuItem copyFieldNameToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem copyFieldValueToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem copyFieldValueAsCStringToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem copyFieldValueAsVBScriptStringToolStripMenuItem;
        private System.Windows.Forms.Label lblValue;
    }
}
