namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.CustomUI
{
  partial class DlgDocNewReq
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

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.panel1 = new System.Windows.Forms.Panel();
      this.pnlFields = new System.Windows.Forms.Panel();
      this.lblDocType = new System.Windows.Forms.Label();
      this.cboDocType = new System.Windows.Forms.ComboBox();
      this.txtReqName = new System.Windows.Forms.TextBox();
      this.label2 = new System.Windows.Forms.Label();
      this.cboReqType = new System.Windows.Forms.ComboBox();
      this.label1 = new System.Windows.Forms.Label();
      this.btnClose = new System.Windows.Forms.Button();
      this.btnCreate = new System.Windows.Forms.Button();
      this.lblReqCreated = new System.Windows.Forms.Label();
      this.tmrHideLabel = new System.Windows.Forms.Timer(this.components);
      this.panel1.SuspendLayout();
      this.SuspendLayout();
      // 
      // panel1
      // 
      this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
      this.panel1.Controls.Add(this.pnlFields);
      this.panel1.Controls.Add(this.lblDocType);
      this.panel1.Controls.Add(this.cboDocType);
      this.panel1.Controls.Add(this.txtReqName);
      this.panel1.Controls.Add(this.label2);
      this.panel1.Controls.Add(this.cboReqType);
      this.panel1.Controls.Add(this.label1);
      this.panel1.Location = new System.Drawing.Point(0, 0);
      this.panel1.Name = "panel1";
      this.panel1.Size = new System.Drawing.Size(960, 524);
      this.panel1.TabIndex = 0;
      // 
      // pnlFields
      // 
      this.pnlFields.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
      this.pnlFields.Location = new System.Drawing.Point(3, 81);
      this.pnlFields.Name = "pnlFields";
      this.pnlFields.Size = new System.Drawing.Size(954, 440);
      this.pnlFields.TabIndex = 7;
      // 
      // lblDocType
      // 
      this.lblDocType.AutoSize = true;
      this.lblDocType.Location = new System.Drawing.Point(117, 57);
      this.lblDocType.Name = "lblDocType";
      this.lblDocType.Size = new System.Drawing.Size(86, 13);
      this.lblDocType.TabIndex = 6;
      this.lblDocType.Text = "Document Type:";
      this.lblDocType.Visible = false;
      // 
      // cboDocType
      // 
      this.cboDocType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cboDocType.FormattingEnabled = true;
      this.cboDocType.Location = new System.Drawing.Point(209, 54);
      this.cboDocType.Name = "cboDocType";
      this.cboDocType.Size = new System.Drawing.Size(318, 21);
      this.cboDocType.TabIndex = 5;
      this.cboDocType.Visible = false;
      this.cboDocType.SelectedIndexChanged += new System.EventHandler(this.cboDocType_SelectedIndexChanged);
      // 
      // txtReqName
      // 
      this.txtReqName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.txtReqName.Location = new System.Drawing.Point(209, 28);
      this.txtReqName.Name = "txtReqName";
      this.txtReqName.Size = new System.Drawing.Size(742, 20);
      this.txtReqName.TabIndex = 3;
      // 
      // label2
      // 
      this.label2.AutoSize = true;
      this.label2.Location = new System.Drawing.Point(206, 12);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(98, 13);
      this.label2.TabIndex = 2;
      this.label2.Text = "Requirement Name";
      // 
      // cboReqType
      // 
      this.cboReqType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cboReqType.FormattingEnabled = true;
      this.cboReqType.Location = new System.Drawing.Point(23, 28);
      this.cboReqType.Name = "cboReqType";
      this.cboReqType.Size = new System.Drawing.Size(165, 21);
      this.cboReqType.TabIndex = 1;
      this.cboReqType.SelectedIndexChanged += new System.EventHandler(this.cboReqType_SelectedIndexChanged);
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(20, 12);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(94, 13);
      this.label1.TabIndex = 0;
      this.label1.Text = "Requirement Type";
      // 
      // btnClose
      // 
      this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.btnClose.Location = new System.Drawing.Point(876, 530);
      this.btnClose.Name = "btnClose";
      this.btnClose.Size = new System.Drawing.Size(75, 27);
      this.btnClose.TabIndex = 1;
      this.btnClose.Text = "Close";
      this.btnClose.UseVisualStyleBackColor = true;
      this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
      // 
      // btnCreate
      // 
      this.btnCreate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.btnCreate.Location = new System.Drawing.Point(795, 530);
      this.btnCreate.Name = "btnCreate";
      this.btnCreate.Size = new System.Drawing.Size(75, 27);
      this.btnCreate.TabIndex = 2;
      this.btnCreate.Text = "Create";
      this.btnCreate.UseVisualStyleBackColor = true;
      this.btnCreate.Click += new System.EventHandler(this.btnCreate_Click);
      // 
      // lblReqCreated
      // 
      this.lblReqCreated.AutoSize = true;
      this.lblReqCreated.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.lblReqCreated.ForeColor = System.Drawing.SystemColors.Highlight;
      this.lblReqCreated.Location = new System.Drawing.Point(23, 538);
      this.lblReqCreated.Name = "lblReqCreated";
      this.lblReqCreated.Size = new System.Drawing.Size(41, 13);
      this.lblReqCreated.TabIndex = 3;
      this.lblReqCreated.Text = "label3";
      this.lblReqCreated.Visible = false;
      // 
      // tmrHideLabel
      // 
      this.tmrHideLabel.Interval = 3000;
      this.tmrHideLabel.Tick += new System.EventHandler(this.tmrHideLabel_Tick);
      // 
      // DlgDocNewReq
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(963, 569);
      this.Controls.Add(this.lblReqCreated);
      this.Controls.Add(this.btnCreate);
      this.Controls.Add(this.btnClose);
      this.Controls.Add(this.panel1);
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "DlgDocNewReq";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "New Requirement";
      this.panel1.ResumeLayout(false);
      this.panel1.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();

    }

		#endregion

		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.TextBox txtReqName;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox cboReqType;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button btnClose;
		private System.Windows.Forms.Button btnCreate;
		private System.Windows.Forms.Label lblReqCreated;
		private System.Windows.Forms.Timer tmrHideLabel;
    private System.Windows.Forms.Label lblDocType;
    private System.Windows.Forms.ComboBox cboDocType;
    private System.Windows.Forms.Panel pnlFields;
  }
}
