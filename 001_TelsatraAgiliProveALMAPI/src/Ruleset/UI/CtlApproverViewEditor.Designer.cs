namespace Telsatra.AgiliProve.ALM.API.Ruleset.UI {
	partial class CtlApproverViewEditor {
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.txtApprovalSelection = new System.Windows.Forms.TextBox();
            this.cboStateMachine = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.cboCurrentPendingGroup = new System.Windows.Forms.ComboBox();
            this.cboActionName = new System.Windows.Forms.ComboBox();
            this.picActionName = new System.Windows.Forms.PictureBox();
            this.picApprovalSelection = new System.Windows.Forms.PictureBox();
            this.picStateMachine = new System.Windows.Forms.PictureBox();
            this.picCurrentApprovalStatus = new System.Windows.Forms.PictureBox();
            this.picCurrentPendingGroup = new System.Windows.Forms.PictureBox();
            this.txtCurrentApprovalStatus = new System.Windows.Forms.TextBox();
            this.picAddlFieldFilter = new System.Windows.Forms.PictureBox();
            this.label6 = new System.Windows.Forms.Label();
            this.txtAddlFieldFilter = new System.Windows.Forms.TextBox();
            this.picParallelGroups = new System.Windows.Forms.PictureBox();
            this.txtParallelGroups = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.picOverrideDisplay = new System.Windows.Forms.PictureBox();
            this.txtOverrideDisplay = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.picActionName)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picApprovalSelection)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picStateMachine)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picCurrentApprovalStatus)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picCurrentPendingGroup)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picAddlFieldFilter)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picParallelGroups)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picOverrideDisplay)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(47, 56);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(99, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Approval Selection:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(75, 27);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(71, 13);
            this.label2.TabIndex = 0;
            this.label2.Text = "Action Name:";
            // 
            // txtApprovalSelection
            // 
            this.txtApprovalSelection.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtApprovalSelection.Location = new System.Drawing.Point(152, 53);
            this.txtApprovalSelection.Name = "txtApprovalSelection";
            this.txtApprovalSelection.Size = new System.Drawing.Size(367, 20);
            this.txtApprovalSelection.TabIndex = 3;
            this.txtApprovalSelection.TextChanged += new System.EventHandler(this.txtApprovalSelection_TextChanged);
            // 
            // cboStateMachine
            // 
            this.cboStateMachine.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cboStateMachine.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboStateMachine.FormattingEnabled = true;
            this.cboStateMachine.Location = new System.Drawing.Point(152, 183);
            this.cboStateMachine.Name = "cboStateMachine";
            this.cboStateMachine.Size = new System.Drawing.Size(367, 21);
            this.cboStateMachine.Sorted = true;
            this.cboStateMachine.TabIndex = 9;
            this.cboStateMachine.SelectedIndexChanged += new System.EventHandler(this.cboStateMachine_SelectedIndexChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(67, 186);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(79, 13);
            this.label3.TabIndex = 8;
            this.label3.Text = "State Machine:";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(24, 213);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(122, 13);
            this.label4.TabIndex = 10;
            this.label4.Text = "Current Approval Status:";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(28, 240);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(118, 13);
            this.label5.TabIndex = 12;
            this.label5.Text = "Current Pending Group:";
            // 
            // cboCurrentPendingGroup
            // 
            this.cboCurrentPendingGroup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cboCurrentPendingGroup.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboCurrentPendingGroup.FormattingEnabled = true;
            this.cboCurrentPendingGroup.Location = new System.Drawing.Point(152, 237);
            this.cboCurrentPendingGroup.Name = "cboCurrentPendingGroup";
            this.cboCurrentPendingGroup.Size = new System.Drawing.Size(367, 21);
            this.cboCurrentPendingGroup.Sorted = true;
            this.cboCurrentPendingGroup.TabIndex = 13;
            this.cboCurrentPendingGroup.SelectedIndexChanged += new System.EventHandler(this.cboCurrentPendingGroup_SelectedIndexChanged);
            // 
            // cboActionName
            // 
            this.cboActionName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cboActionName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboActionName.FormattingEnabled = true;
            this.cboActionName.Location = new System.Drawing.Point(152, 24);
            this.cboActionName.Name = "cboActionName";
            this.cboActionName.Size = new System.Drawing.Size(367, 21);
            this.cboActionName.Sorted = true;
            this.cboActionName.TabIndex = 1;
            this.cboActionName.SelectedIndexChanged += new System.EventHandler(this.cboActionName_SelectedIndexChanged);
            // 
            // picActionName
            // 
            this.picActionName.Location = new System.Drawing.Point(3, 20);
            this.picActionName.Name = "picActionName";
            this.picActionName.Size = new System.Drawing.Size(20, 20);
            this.picActionName.TabIndex = 41;
            this.picActionName.TabStop = false;
            // 
            // picApprovalSelection
            // 
            this.picApprovalSelection.Location = new System.Drawing.Point(3, 53);
            this.picApprovalSelection.Name = "picApprovalSelection";
            this.picApprovalSelection.Size = new System.Drawing.Size(20, 20);
            this.picApprovalSelection.TabIndex = 42;
            this.picApprovalSelection.TabStop = false;
            // 
            // picStateMachine
            // 
            this.picStateMachine.Location = new System.Drawing.Point(3, 183);
            this.picStateMachine.Name = "picStateMachine";
            this.picStateMachine.Size = new System.Drawing.Size(20, 20);
            this.picStateMachine.TabIndex = 43;
            this.picStateMachine.TabStop = false;
            // 
            // picCurrentApprovalStatus
            // 
            this.picCurrentApprovalStatus.Location = new System.Drawing.Point(3, 209);
            this.picCurrentApprovalStatus.Name = "picCurrentApprovalStatus";
            this.picCurrentApprovalStatus.Size = new System.Drawing.Size(20, 20);
            this.picCurrentApprovalStatus.TabIndex = 44;
            this.picCurrentApprovalStatus.TabStop = false;
            // 
            // picCurrentPendingGroup
            // 
            this.picCurrentPendingGroup.Location = new System.Drawing.Point(3, 237);
            this.picCurrentPendingGroup.Name = "picCurrentPendingGroup";
            this.picCurrentPendingGroup.Size = new System.Drawing.Size(20, 20);
            this.picCurrentPendingGroup.TabIndex = 45;
            this.picCurrentPendingGroup.TabStop = false;
            // 
            // txtCurrentApprovalStatus
            // 
            this.txtCurrentApprovalStatus.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtCurrentApprovalStatus.Location = new System.Drawing.Point(152, 211);
            this.txtCurrentApprovalStatus.Name = "txtCurrentApprovalStatus";
            this.txtCurrentApprovalStatus.Size = new System.Drawing.Size(367, 20);
            this.txtCurrentApprovalStatus.TabIndex = 11;
            this.txtCurrentApprovalStatus.TextChanged += new System.EventHandler(this.txtCurrentApprovalStatus_TextChanged);
            // 
            // picAddlFieldFilter
            // 
            this.picAddlFieldFilter.Location = new System.Drawing.Point(3, 264);
            this.picAddlFieldFilter.Name = "picAddlFieldFilter";
            this.picAddlFieldFilter.Size = new System.Drawing.Size(20, 20);
            this.picAddlFieldFilter.TabIndex = 48;
            this.picAddlFieldFilter.TabStop = false;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(65, 267);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(81, 13);
            this.label6.TabIndex = 14;
            this.label6.Text = "Addl Field Filter:";
            // 
            // txtAddlFieldFilter
            // 
            this.txtAddlFieldFilter.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtAddlFieldFilter.Location = new System.Drawing.Point(152, 264);
            this.txtAddlFieldFilter.Name = "txtAddlFieldFilter";
            this.txtAddlFieldFilter.Size = new System.Drawing.Size(367, 20);
            this.txtAddlFieldFilter.TabIndex = 15;
            this.txtAddlFieldFilter.TextChanged += new System.EventHandler(this.txtAddlFieldFilter_TextChanged);
            // 
            // picParallelGroups
            // 
            this.picParallelGroups.Location = new System.Drawing.Point(3, 109);
            this.picParallelGroups.Name = "picParallelGroups";
            this.picParallelGroups.Size = new System.Drawing.Size(20, 20);
            this.picParallelGroups.TabIndex = 52;
            this.picParallelGroups.TabStop = false;
            // 
            // txtParallelGroups
            // 
            this.txtParallelGroups.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtParallelGroups.Location = new System.Drawing.Point(152, 109);
            this.txtParallelGroups.Name = "txtParallelGroups";
            this.txtParallelGroups.Size = new System.Drawing.Size(367, 20);
            this.txtParallelGroups.TabIndex = 7;
            this.txtParallelGroups.TextChanged += new System.EventHandler(this.txtParallelGroups_TextChanged);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(65, 112);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(81, 13);
            this.label7.TabIndex = 6;
            this.label7.Text = "Parallel Groups:";
            // 
            // picOverrideDisplay
            // 
            this.picOverrideDisplay.Location = new System.Drawing.Point(3, 79);
            this.picOverrideDisplay.Name = "picOverrideDisplay";
            this.picOverrideDisplay.Size = new System.Drawing.Size(20, 20);
            this.picOverrideDisplay.TabIndex = 55;
            this.picOverrideDisplay.TabStop = false;
            // 
            // txtOverrideDisplay
            // 
            this.txtOverrideDisplay.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtOverrideDisplay.Location = new System.Drawing.Point(152, 79);
            this.txtOverrideDisplay.Name = "txtOverrideDisplay";
            this.txtOverrideDisplay.Size = new System.Drawing.Size(367, 20);
            this.txtOverrideDisplay.TabIndex = 5;
            this.txtOverrideDisplay.TextChanged += new System.EventHandler(this.txtOverrideDisplay_TextChanged);
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(59, 82);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(87, 13);
            this.label8.TabIndex = 4;
            this.label8.Text = "Override Display:";
            // 
            // CtlApproverViewEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.picOverrideDisplay);
            this.Controls.Add(this.txtOverrideDisplay);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.picParallelGroups);
            this.Controls.Add(this.txtParallelGroups);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.txtAddlFieldFilter);
            this.Controls.Add(this.picAddlFieldFilter);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.picCurrentPendingGroup);
            this.Controls.Add(this.picCurrentApprovalStatus);
            this.Controls.Add(this.picStateMachine);
            this.Controls.Add(this.picApprovalSelection);
            this.Controls.Add(this.picActionName);
            this.Controls.Add(this.cboActionName);
            this.Controls.Add(this.cboCurrentPendingGroup);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.cboStateMachine);
            this.Controls.Add(this.txtApprovalSelection);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.txtCurrentApprovalStatus);
            this.Name = "CtlApproverViewEditor";
            this.Size = new System.Drawing.Size(557, 415);
            ((System.ComponentModel.ISupportInitialize)(this.picActionName)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picApprovalSelection)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picStateMachine)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picCurrentApprovalStatus)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picCurrentPendingGroup)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picAddlFieldFilter)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picParallelGroups)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picOverrideDisplay)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		#endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txtApprovalSelection;
        private System.Windows.Forms.ComboBox cboStateMachine;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.ComboBox cboCurrentPendingGroup;
        private System.Windows.Forms.ComboBox cboActionName;
        private System.Windows.Forms.PictureBox picActionName;
        private System.Windows.Forms.PictureBox picApprovalSelection;
        private System.Windows.Forms.PictureBox picStateMachine;
        private System.Windows.Forms.PictureBox picCurrentApprovalStatus;
        private System.Windows.Forms.PictureBox picCurrentPendingGroup;
        private System.Windows.Forms.TextBox txtCurrentApprovalStatus;
        private System.Windows.Forms.PictureBox picAddlFieldFilter;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox txtAddlFieldFilter;
        private System.Windows.Forms.PictureBox picParallelGroups;
        private System.Windows.Forms.TextBox txtParallelGroups;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.PictureBox picOverrideDisplay;
        private System.Windows.Forms.TextBox txtOverrideDisplay;
        private System.Windows.Forms.Label label8;
	}
}
