namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.CustomUI
{
    partial class DlgRiskAssessment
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
            this.lblUser2 = new System.Windows.Forms.Label();
            this.cboUser2 = new System.Windows.Forms.ComboBox();
            this.cboUser1 = new System.Windows.Forms.ComboBox();
            this.lblUser1 = new System.Windows.Forms.Label();
            this.lblCalc1 = new System.Windows.Forms.Label();
            this.calc1 = new System.Windows.Forms.Label();
            this.cboUser3 = new System.Windows.Forms.ComboBox();
            this.lblUser3 = new System.Windows.Forms.Label();
            this.calc2 = new System.Windows.Forms.Label();
            this.lblCalc2 = new System.Windows.Forms.Label();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnUser1Comments = new System.Windows.Forms.Button();
            this.btnUser2Comments = new System.Windows.Forms.Button();
            this.btnUser3Comments = new System.Windows.Forms.Button();
            this.lblRiskComment = new System.Windows.Forms.Label();
            this.txtRiskComments = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // lblUser2
            // 
            this.lblUser2.Location = new System.Drawing.Point(3, 45);
            this.lblUser2.Name = "lblUser2";
            this.lblUser2.Size = new System.Drawing.Size(139, 13);
            this.lblUser2.TabIndex = 2;
            this.lblUser2.Text = "Risk Probability:";
            this.lblUser2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // cboUser2
            // 
            this.cboUser2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboUser2.FormattingEnabled = true;
            this.cboUser2.Location = new System.Drawing.Point(150, 42);
            this.cboUser2.Name = "cboUser2";
            this.cboUser2.Size = new System.Drawing.Size(121, 21);
            this.cboUser2.TabIndex = 3;
            this.cboUser2.SelectedIndexChanged += new System.EventHandler(this.cboUser2_SelectedIndexChanged);
            // 
            // cboUser1
            // 
            this.cboUser1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboUser1.FormattingEnabled = true;
            this.cboUser1.Location = new System.Drawing.Point(150, 13);
            this.cboUser1.Name = "cboUser1";
            this.cboUser1.Size = new System.Drawing.Size(121, 21);
            this.cboUser1.TabIndex = 1;
            this.cboUser1.SelectedIndexChanged += new System.EventHandler(this.cboUser1_SelectedIndexChanged);
            // 
            // lblUser1
            // 
            this.lblUser1.Location = new System.Drawing.Point(3, 16);
            this.lblUser1.Name = "lblUser1";
            this.lblUser1.Size = new System.Drawing.Size(139, 18);
            this.lblUser1.TabIndex = 0;
            this.lblUser1.Text = "Risk Severity:";
            this.lblUser1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblCalc1
            // 
            this.lblCalc1.Location = new System.Drawing.Point(3, 94);
            this.lblCalc1.Name = "lblCalc1";
            this.lblCalc1.Size = new System.Drawing.Size(139, 13);
            this.lblCalc1.TabIndex = 4;
            this.lblCalc1.Text = "Calculated: Risk Class:";
            this.lblCalc1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // calc1
            // 
            this.calc1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.calc1.Location = new System.Drawing.Point(150, 90);
            this.calc1.Name = "calc1";
            this.calc1.Size = new System.Drawing.Size(121, 21);
            this.calc1.TabIndex = 5;
            this.calc1.Text = "label4";
            this.calc1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // cboUser3
            // 
            this.cboUser3.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboUser3.FormattingEnabled = true;
            this.cboUser3.Location = new System.Drawing.Point(150, 138);
            this.cboUser3.Name = "cboUser3";
            this.cboUser3.Size = new System.Drawing.Size(121, 21);
            this.cboUser3.TabIndex = 7;
            this.cboUser3.SelectedIndexChanged += new System.EventHandler(this.cboUser3_SelectedIndexChanged);
            // 
            // lblUser3
            // 
            this.lblUser3.Location = new System.Drawing.Point(3, 141);
            this.lblUser3.Name = "lblUser3";
            this.lblUser3.Size = new System.Drawing.Size(139, 13);
            this.lblUser3.TabIndex = 6;
            this.lblUser3.Text = "Risk Detectability:";
            this.lblUser3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // calc2
            // 
            this.calc2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.calc2.Location = new System.Drawing.Point(150, 184);
            this.calc2.Name = "calc2";
            this.calc2.Size = new System.Drawing.Size(121, 21);
            this.calc2.TabIndex = 9;
            this.calc2.Text = "label4";
            this.calc2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblCalc2
            // 
            this.lblCalc2.Location = new System.Drawing.Point(3, 188);
            this.lblCalc2.Name = "lblCalc2";
            this.lblCalc2.Size = new System.Drawing.Size(139, 13);
            this.lblCalc2.TabIndex = 8;
            this.lblCalc2.Text = "Calculated: Risk Priority:";
            this.lblCalc2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // btnSave
            // 
            this.btnSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnSave.Location = new System.Drawing.Point(196, 420);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(75, 23);
            this.btnSave.TabIndex = 10;
            this.btnSave.Text = "Save";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnCancel.Location = new System.Drawing.Point(24, 420);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 11;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnUser1Comments
            // 
            this.btnUser1Comments.Location = new System.Drawing.Point(282, 12);
            this.btnUser1Comments.Name = "btnUser1Comments";
            this.btnUser1Comments.Size = new System.Drawing.Size(23, 22);
            this.btnUser1Comments.TabIndex = 12;
            this.btnUser1Comments.Text = "?";
            this.btnUser1Comments.UseVisualStyleBackColor = true;
            this.btnUser1Comments.Click += new System.EventHandler(this.btnUser1Comments_Click);
            // 
            // btnUser2Comments
            // 
            this.btnUser2Comments.Location = new System.Drawing.Point(282, 42);
            this.btnUser2Comments.Name = "btnUser2Comments";
            this.btnUser2Comments.Size = new System.Drawing.Size(23, 22);
            this.btnUser2Comments.TabIndex = 13;
            this.btnUser2Comments.Text = "?";
            this.btnUser2Comments.UseVisualStyleBackColor = true;
            this.btnUser2Comments.Click += new System.EventHandler(this.btnUser2Comments_Click);
            // 
            // btnUser3Comments
            // 
            this.btnUser3Comments.Location = new System.Drawing.Point(282, 138);
            this.btnUser3Comments.Name = "btnUser3Comments";
            this.btnUser3Comments.Size = new System.Drawing.Size(23, 22);
            this.btnUser3Comments.TabIndex = 14;
            this.btnUser3Comments.Text = "?";
            this.btnUser3Comments.UseVisualStyleBackColor = true;
            this.btnUser3Comments.Click += new System.EventHandler(this.btnUser3Comments_Click);
            // 
            // lblRiskComment
            // 
            this.lblRiskComment.AutoSize = true;
            this.lblRiskComment.Location = new System.Drawing.Point(21, 220);
            this.lblRiskComment.Name = "lblRiskComment";
            this.lblRiskComment.Size = new System.Drawing.Size(78, 13);
            this.lblRiskComment.TabIndex = 15;
            this.lblRiskComment.Text = "Risk Comment:";
            // 
            // txtRiskComments
            // 
            this.txtRiskComments.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtRiskComments.Location = new System.Drawing.Point(6, 242);
            this.txtRiskComments.Multiline = true;
            this.txtRiskComments.Name = "txtRiskComments";
            this.txtRiskComments.Size = new System.Drawing.Size(296, 165);
            this.txtRiskComments.TabIndex = 16;
            this.txtRiskComments.TextChanged += new System.EventHandler(this.txtRiskComments_TextChanged);
            // 
            // DlgRiskAssessment
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(314, 459);
            this.Controls.Add(this.txtRiskComments);
            this.Controls.Add(this.lblRiskComment);
            this.Controls.Add(this.btnUser3Comments);
            this.Controls.Add(this.btnUser2Comments);
            this.Controls.Add(this.btnUser1Comments);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.calc2);
            this.Controls.Add(this.lblCalc2);
            this.Controls.Add(this.cboUser3);
            this.Controls.Add(this.lblUser3);
            this.Controls.Add(this.calc1);
            this.Controls.Add(this.lblCalc1);
            this.Controls.Add(this.cboUser1);
            this.Controls.Add(this.lblUser1);
            this.Controls.Add(this.cboUser2);
            this.Controls.Add(this.lblUser2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(330, 310);
            this.Name = "DlgRiskAssessment";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Risk Assessment";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Label lblUser2;
        private System.Windows.Forms.ComboBox cboUser2;
        private System.Windows.Forms.ComboBox cboUser1;
        private System.Windows.Forms.Label lblUser1;
        private System.Windows.Forms.Label lblCalc1;
        private System.Windows.Forms.Label calc1;
        private System.Windows.Forms.ComboBox cboUser3;
        private System.Windows.Forms.Label lblUser3;
        private System.Windows.Forms.Label calc2;
        private System.Windows.Forms.Label lblCalc2;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnUser1Comments;
        private System.Windows.Forms.Button btnUser2Comments;
        private System.Windows.Forms.Button btnUser3Comments;
        private System.Windows.Forms.Label lblRiskComment;
        private System.Windows.Forms.TextBox txtRiskComments;
    }
}
