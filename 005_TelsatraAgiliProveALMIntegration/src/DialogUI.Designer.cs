using System;
using Telsatra.Analyzer.Log;

namespace Telsatra.AgiliProve.ALM.Integration.ClientDialog
{
	partial class DialogUI
	{

		private System.Windows.Forms.Button btnAccept;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Label horizontalLine;
		private System.Windows.Forms.Panel pnlControls;
		private System.Windows.Forms.Label lblErrorMessage;
		private System.Windows.Forms.Panel pnlErrorInfo;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.Timer tmrFocusHack;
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
			this.btnAccept = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.horizontalLine = new System.Windows.Forms.Label();
			this.pnlControls = new System.Windows.Forms.Panel();
			this.lblErrorMessage = new System.Windows.Forms.Label();
			this.pnlErrorInfo = new System.Windows.Forms.Panel();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.tmrFocusHack = new System.Windows.Forms.Timer(this.components);
			this.pnlErrorInfo.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnAccept
			// 
			this.btnAccept.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnAccept.Location = new System.Drawing.Point(156, 323);
			this.btnAccept.Name = "btnAccept";
			this.btnAccept.Size = new System.Drawing.Size(105, 27);
			this.btnAccept.TabIndex = 1000;
			this.btnAccept.Text = "btnAccept";
			this.btnAccept.UseVisualStyleBackColor = true;
			this.btnAccept.Click += new System.EventHandler(this.btnAccept_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(267, 323);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(105, 27);
			this.btnCancel.TabIndex = 0;
			this.btnCancel.Text = "btnCancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// horizontalLine
			// 
			this.horizontalLine.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.horizontalLine.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.horizontalLine.Location = new System.Drawing.Point(3, 311);
			this.horizontalLine.Name = "horizontalLine";
			this.horizontalLine.Size = new System.Drawing.Size(380, 2);
			this.horizontalLine.TabIndex = 2;
			// 
			// pnlControls
			// 
			this.pnlControls.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.pnlControls.AutoScroll = true;
			this.pnlControls.Location = new System.Drawing.Point(3, 1);
			this.pnlControls.Name = "pnlControls";
			this.pnlControls.Size = new System.Drawing.Size(380, 307);
			this.pnlControls.TabIndex = 3;
			// 
			// lblErrorMessage
			// 
			this.lblErrorMessage.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.lblErrorMessage.AutoSize = true;
			this.lblErrorMessage.Location = new System.Drawing.Point(3, 7);
			this.lblErrorMessage.Name = "lblErrorMessage";
			this.lblErrorMessage.Size = new System.Drawing.Size(0, 13);
			this.lblErrorMessage.TabIndex = 10002;
			// 
			// pnlErrorInfo
			// 
			this.pnlErrorInfo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.pnlErrorInfo.Controls.Add(this.lblErrorMessage);
			this.pnlErrorInfo.Location = new System.Drawing.Point(3, 323);
			this.pnlErrorInfo.Name = "pnlErrorInfo";
			this.pnlErrorInfo.Size = new System.Drawing.Size(147, 27);
			this.pnlErrorInfo.TabIndex = 10003;
			// 
			// tmrFocusHack
			// 
			this.tmrFocusHack.Enabled = true;
			this.tmrFocusHack.Tick += new System.EventHandler(this.tmrFocusHack_Tick);
			// 
			// DialogUI
			// 
			this.AcceptButton = this.btnAccept;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(384, 362);
			this.ControlBox = false;
			this.Controls.Add(this.pnlErrorInfo);
			this.Controls.Add(this.pnlControls);
			this.Controls.Add(this.horizontalLine);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnAccept);
			this.MinimumSize = new System.Drawing.Size(360, 180);
			this.Name = "DialogUI";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Form1";
			this.pnlErrorInfo.ResumeLayout(false);
			this.pnlErrorInfo.PerformLayout();
			this.ResumeLayout(false);
		}

        #endregion

        private void btnCancel_Click(object sender, EventArgs e)
        {
           _logger.Trace($"btnCancel_Click::sender({sender.LogParam()})  e({e.LogParam()})");
			this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.Close();
		}
		private void btnAccept_Click(object sender, EventArgs e)
        {
           _logger.Trace($"btnAccept_Click::sender({sender.LogParam()})  e({e.LogParam()})");
			this.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.Close();
		}
		private void tmrFocusHack_Tick(object sender, EventArgs e)
        {
           _logger.Trace($"tmrFocusHack_Tick::sender({sender.LogParam()})  e({e.LogParam()})");
			this.tmrFocusHack.Enabled = false;
			System.Windows.Forms.SendKeys.Send("{TAB}");
		}
	}
}
