namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.ExploratoryTesting
{
    partial class DlgDefectList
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

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.lvDefects = new System.Windows.Forms.ListView();
            this.colDefectId = new System.Windows.Forms.ColumnHeader();
            this.colSummary = new System.Windows.Forms.ColumnHeader();
            this.btnRemoveSelected = new System.Windows.Forms.Button();
            this.btnAddById = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.btnAddDefect = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lvDefects
            // 
            this.lvDefects.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lvDefects.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colDefectId,
            this.colSummary});
            this.lvDefects.FullRowSelect = true;
            this.lvDefects.HideSelection = false;
            this.lvDefects.Location = new System.Drawing.Point(12, 10);
            this.lvDefects.Name = "lvDefects";
            this.lvDefects.Size = new System.Drawing.Size(555, 239);
            this.lvDefects.TabIndex = 5;
            this.lvDefects.UseCompatibleStateImageBehavior = false;
            this.lvDefects.View = System.Windows.Forms.View.Details;
            this.lvDefects.SelectedIndexChanged += new System.EventHandler(this.lvDefects_SelectedIndexChanged);
            // 
            // colDefectId
            // 
            this.colDefectId.Text = "Defect Id";
            // 
            // colSummary
            // 
            this.colSummary.Text = "Summary";
            this.colSummary.Width = 460;
            // 
            // btnRemoveSelected
            // 
            this.btnRemoveSelected.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnRemoveSelected.Enabled = false;
            this.btnRemoveSelected.Location = new System.Drawing.Point(200, 255);
            this.btnRemoveSelected.MinimumSize = new System.Drawing.Size(70, 30);
            this.btnRemoveSelected.Name = "btnRemoveSelected";
            this.btnRemoveSelected.Size = new System.Drawing.Size(78, 31);
            this.btnRemoveSelected.TabIndex = 9;
            this.btnRemoveSelected.Text = "Remove";
            this.btnRemoveSelected.UseVisualStyleBackColor = true;
            this.btnRemoveSelected.Click += new System.EventHandler(this.btnRemoveSelected_Click);
            // 
            // btnAddById
            // 
            this.btnAddById.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnAddById.Location = new System.Drawing.Point(116, 255);
            this.btnAddById.Name = "btnAddById";
            this.btnAddById.Size = new System.Drawing.Size(78, 31);
            this.btnAddById.TabIndex = 8;
            this.btnAddById.Text = "Add by ID";
            this.btnAddById.UseVisualStyleBackColor = true;
            this.btnAddById.Click += new System.EventHandler(this.btnAddById_Click);
            // 
            // btnClose
            // 
            this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClose.Location = new System.Drawing.Point(440, 255);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(127, 31);
            this.btnClose.TabIndex = 7;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click_1);
            // 
            // btnAddDefect
            // 
            this.btnAddDefect.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnAddDefect.Location = new System.Drawing.Point(12, 255);
            this.btnAddDefect.Name = "btnAddDefect";
            this.btnAddDefect.Size = new System.Drawing.Size(98, 31);
            this.btnAddDefect.TabIndex = 6;
            this.btnAddDefect.Text = "Add New Defect";
            this.btnAddDefect.UseVisualStyleBackColor = true;
            this.btnAddDefect.Click += new System.EventHandler(this.btnAddDefect_Click);
            // 
            // DlgDefectList
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(579, 296);
            this.Controls.Add(this.lvDefects);
            this.Controls.Add(this.btnRemoveSelected);
            this.Controls.Add(this.btnAddById);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnAddDefect);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "DlgDefectList";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Defect List";
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.ListView lvDefects;
        private System.Windows.Forms.ColumnHeader colDefectId;
        private System.Windows.Forms.ColumnHeader colSummary;
        private System.Windows.Forms.Button btnRemoveSelected;
        private System.Windows.Forms.Button btnAddById;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.Button btnAddDefect;
    }
}
