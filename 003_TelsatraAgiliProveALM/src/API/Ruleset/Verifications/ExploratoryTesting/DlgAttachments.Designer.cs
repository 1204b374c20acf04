namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.ExploratoryTesting
{
    partial class DlgAttachments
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
            this.lvAttachments = new System.Windows.Forms.ListView();
            this.colName = new System.Windows.Forms.ColumnHeader();
            this.colSize = new System.Windows.Forms.ColumnHeader();
            this.colModified = new System.Windows.Forms.ColumnHeader();
            this.btnAttachFile = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.btnAttachClipboard = new System.Windows.Forms.Button();
            this.OFD = new System.Windows.Forms.OpenFileDialog();
            this.btnDelete = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lvAttachments
            // 
            this.lvAttachments.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lvAttachments.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colName,
            this.colSize,
            this.colModified});
            this.lvAttachments.HideSelection = false;
            this.lvAttachments.Location = new System.Drawing.Point(12, 43);
            this.lvAttachments.Name = "lvAttachments";
            this.lvAttachments.Size = new System.Drawing.Size(608, 173);
            this.lvAttachments.TabIndex = 5;
            this.lvAttachments.UseCompatibleStateImageBehavior = false;
            this.lvAttachments.View = System.Windows.Forms.View.Details;
            this.lvAttachments.SelectedIndexChanged += new System.EventHandler(this.lvAttachments_SelectedIndexChanged);
            // 
            // colName
            // 
            this.colName.Text = "File Name";
            this.colName.Width = 282;
            // 
            // colSize
            // 
            this.colSize.Text = "Size";
            this.colSize.Width = 97;
            // 
            // colModified
            // 
            this.colModified.Text = "Modified";
            this.colModified.Width = 206;
            // 
            // btnAttachFile
            // 
            this.btnAttachFile.Image = global::Telsatra.AgiliProve.ALM.Data.Properties.Resources.Attachment;
            this.btnAttachFile.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnAttachFile.Location = new System.Drawing.Point(12, 7);
            this.btnAttachFile.Name = "btnAttachFile";
            this.btnAttachFile.Size = new System.Drawing.Size(81, 30);
            this.btnAttachFile.TabIndex = 6;
            this.btnAttachFile.Text = "Attach File";
            this.btnAttachFile.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnAttachFile.UseVisualStyleBackColor = true;
            this.btnAttachFile.Click += new System.EventHandler(this.btnAttachFile_Click);
            // 
            // btnClose
            // 
            this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClose.Location = new System.Drawing.Point(540, 227);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(80, 30);
            this.btnClose.TabIndex = 8;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // btnAttachClipboard
            // 
            this.btnAttachClipboard.Image = global::Telsatra.AgiliProve.ALM.Data.Properties.Resources.Clipboard;
            this.btnAttachClipboard.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnAttachClipboard.Location = new System.Drawing.Point(99, 7);
            this.btnAttachClipboard.Name = "btnAttachClipboard";
            this.btnAttachClipboard.Size = new System.Drawing.Size(114, 30);
            this.btnAttachClipboard.TabIndex = 7;
            this.btnAttachClipboard.Text = "Attach Clipboard";
            this.btnAttachClipboard.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnAttachClipboard.UseVisualStyleBackColor = true;
            this.btnAttachClipboard.Click += new System.EventHandler(this.btnAttachClipboard_Click);
            // 
            // OFD
            // 
            this.OFD.Filter = "Text Files  (*.txt)|*.txt|Image Files (*.png;*.bmp;*.jpg;*.jpeg)|*.png;*.bmp;*.jpg;*.jpeg|Word Files (*.doc;*.docx)|*.doc;*.docx|Excel Files (*.xls;*.xlsx)|*.xls;*.xlsx|All Files (*.*)|*.*";
            this.OFD.Title = "Attach File";
            // 
            // btnDelete
            // 
            this.btnDelete.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnDelete.Enabled = false;
            this.btnDelete.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnDelete.Location = new System.Drawing.Point(516, 7);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(104, 30);
            this.btnDelete.TabIndex = 9;
            this.btnDelete.Text = "Delete Attachment";
            this.btnDelete.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnDelete.UseVisualStyleBackColor = true;
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // DlgAttachments
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(632, 265);
            this.Controls.Add(this.lvAttachments);
            this.Controls.Add(this.btnAttachFile);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnAttachClipboard);
            this.Controls.Add(this.btnDelete);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DlgAttachments";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "DlgAttachments";
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.ListView lvAttachments;
        private System.Windows.Forms.ColumnHeader colName;
        private System.Windows.Forms.ColumnHeader colSize;
        private System.Windows.Forms.ColumnHeader colModified;
        private System.Windows.Forms.Button btnAttachFile;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.Button btnAttachClipboard;
        private System.Windows.Forms.OpenFileDialog OFD;
        private System.Windows.Forms.Button btnDelete;
    }
}
