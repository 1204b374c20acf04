namespace BravoTia.AgiliProve.ExcelAddin.UI
{
    partial class ucAnalyzeResults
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
			this.lvResults = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.chkHideSuccessful = new System.Windows.Forms.CheckBox();
			this.lblSuccessCount = new System.Windows.Forms.Label();
			this.btnCopy = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lvResults
			// 
			this.lvResults.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
			this.lvResults.FullRowSelect = true;
			this.lvResults.HideSelection = false;
			this.lvResults.Location = new System.Drawing.Point(18, 17);
			this.lvResults.Name = "lvResults";
			this.lvResults.Size = new System.Drawing.Size(542, 175);
			this.lvResults.TabIndex = 0;
			this.lvResults.UseCompatibleStateImageBehavior = false;
			this.lvResults.View = System.Windows.Forms.View.Details;
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Excel Row";
			this.columnHeader1.Width = 115;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Details";
			this.columnHeader2.Width = 400;
			// 
			// chkHideSuccessful
			// 
			this.chkHideSuccessful.AutoSize = true;
			this.chkHideSuccessful.Location = new System.Drawing.Point(18, 198);
			this.chkHideSuccessful.Name = "chkHideSuccessful";
			this.chkHideSuccessful.Size = new System.Drawing.Size(103, 17);
			this.chkHideSuccessful.TabIndex = 1;
			this.chkHideSuccessful.Text = "Hide Successful";
			this.chkHideSuccessful.UseVisualStyleBackColor = true;
			this.chkHideSuccessful.CheckedChanged += new System.EventHandler(this.chkHideSuccessful_CheckedChanged);
			// 
			// lblSuccessCount
			// 
			this.lblSuccessCount.AutoSize = true;
			this.lblSuccessCount.Location = new System.Drawing.Point(133, 198);
			this.lblSuccessCount.Name = "lblSuccessCount";
			this.lblSuccessCount.Size = new System.Drawing.Size(81, 13);
			this.lblSuccessCount.TabIndex = 2;
			this.lblSuccessCount.Text = "12 items hidden";
			// 
			// btnCopy
			// 
			this.btnCopy.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCopy.Location = new System.Drawing.Point(434, 198);
			this.btnCopy.Name = "btnCopy";
			this.btnCopy.Size = new System.Drawing.Size(126, 24);
			this.btnCopy.TabIndex = 3;
			this.btnCopy.Text = "Copy to ClipBoard";
			this.btnCopy.UseVisualStyleBackColor = true;
			this.btnCopy.Click += new System.EventHandler(this.btnCopy_Click);
			// 
			// ucAnalyzeResults
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.btnCopy);
			this.Controls.Add(this.lblSuccessCount);
			this.Controls.Add(this.chkHideSuccessful);
			this.Controls.Add(this.lvResults);
			this.Name = "ucAnalyzeResults";
			this.Size = new System.Drawing.Size(580, 230);
			this.ResumeLayout(false);
			this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ListView lvResults;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.CheckBox chkHideSuccessful;
        private System.Windows.Forms.Label lblSuccessCount;
        private System.Windows.Forms.Button btnCopy;

	}
}
