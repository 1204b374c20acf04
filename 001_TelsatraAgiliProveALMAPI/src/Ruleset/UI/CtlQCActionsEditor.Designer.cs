namespace Telsatra.AgiliProve.ALM.API.Ruleset.UI
{
    partial class CtlQCActionsEditor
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
            this.mnuResetColors = new System.Windows.Forms.ToolStripMenuItem();
            this.previousHighlightedToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuNextHighlighted = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuFindText = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuFindCond = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuFindCsq = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuCollapseAll = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuExpandAll = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuRemove = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuPaste = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuCopy = new System.Windows.Forms.ToolStripMenuItem();
            this.mnupopCopyPaste = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mnuFindVerification = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.btnAddRule = new System.Windows.Forms.Button();
            this.btnAddAction = new System.Windows.Forms.Button();
            this.tvQCActions = new System.Windows.Forms.TreeView();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.btnFind = new System.Windows.Forms.Button();
            this.txtFind = new System.Windows.Forms.TextBox();
            this.mnupopFindAction = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mnuFindAction = new System.Windows.Forms.ToolStripMenuItem();
            this.btnDown = new System.Windows.Forms.Button();
            this.btnUp = new System.Windows.Forms.Button();
            this.btnRmvRule = new System.Windows.Forms.Button();
            this.btnRmvAction = new System.Windows.Forms.Button();
            this.mnuSrcLineNo = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.mnupopCopyPaste.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.mnupopFindAction.SuspendLayout();
            this.SuspendLayout();
            // 
            // mnuResetColors
            // 
            this.mnuResetColors.Name = "mnuResetColors";
            this.mnuResetColors.Size = new System.Drawing.Size(258, 22);
            this.mnuResetColors.Text = "Reset Colors";
            this.mnuResetColors.Click += new System.EventHandler(this.mnuResetColors_Click);
            // 
            // previousHighlightedToolStripMenuItem
            // 
            this.previousHighlightedToolStripMenuItem.Name = "previousHighlightedToolStripMenuItem";
            this.previousHighlightedToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift) | System.Windows.Forms.Keys.P)));
            this.previousHighlightedToolStripMenuItem.Size = new System.Drawing.Size(258, 22);
            this.previousHighlightedToolStripMenuItem.Text = "Previous Highlighted";
            this.previousHighlightedToolStripMenuItem.Click += new System.EventHandler(this.previousHighlightedToolStripMenuItem_Click);
            // 
            // mnuNextHighlighted
            // 
            this.mnuNextHighlighted.Name = "mnuNextHighlighted";
            this.mnuNextHighlighted.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift) | System.Windows.Forms.Keys.N)));
            this.mnuNextHighlighted.Size = new System.Drawing.Size(258, 22);
            this.mnuNextHighlighted.Text = "Next Highlighted";
            this.mnuNextHighlighted.Click += new System.EventHandler(this.mnuNextHighlighted_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(255, 6);
            // 
            // mnuFindText
            // 
            this.mnuFindText.Name = "mnuFindText";
            this.mnuFindText.Size = new System.Drawing.Size(258, 22);
            this.mnuFindText.Text = "Find Text...";
            this.mnuFindText.Click += new System.EventHandler(this.mnuFindText_Click);
            // 
            // mnuFindCond
            // 
            this.mnuFindCond.Name = "mnuFindCond";
            this.mnuFindCond.Size = new System.Drawing.Size(258, 22);
            this.mnuFindCond.Text = "Find Condition...";
            this.mnuFindCond.Click += new System.EventHandler(this.mnuFindCond_Click);
            // 
            // mnuFindCsq
            // 
            this.mnuFindCsq.Name = "mnuFindCsq";
            this.mnuFindCsq.Size = new System.Drawing.Size(258, 22);
            this.mnuFindCsq.Text = "Find Consequence...";
            this.mnuFindCsq.Click += new System.EventHandler(this.mnuFindCsq_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(255, 6);
            // 
            // mnuCollapseAll
            // 
            this.mnuCollapseAll.Name = "mnuCollapseAll";
            this.mnuCollapseAll.Size = new System.Drawing.Size(258, 22);
            this.mnuCollapseAll.Text = "Collapse All";
            this.mnuCollapseAll.Click += new System.EventHandler(this.mnuCollapseAll_Click);
            // 
            // mnuExpandAll
            // 
            this.mnuExpandAll.Name = "mnuExpandAll";
            this.mnuExpandAll.Size = new System.Drawing.Size(258, 22);
            this.mnuExpandAll.Text = "Expand All";
            this.mnuExpandAll.Click += new System.EventHandler(this.mnuExpandAll_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(255, 6);
            // 
            // mnuRemove
            // 
            this.mnuRemove.Name = "mnuRemove";
            this.mnuRemove.Size = new System.Drawing.Size(258, 22);
            this.mnuRemove.Text = "Remove";
            this.mnuRemove.Click += new System.EventHandler(this.mnuRemove_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(255, 6);
            // 
            // mnuPaste
            // 
            this.mnuPaste.Name = "mnuPaste";
            this.mnuPaste.Size = new System.Drawing.Size(258, 22);
            this.mnuPaste.Text = "Paste";
            this.mnuPaste.Click += new System.EventHandler(this.mnuPaste_Click);
            // 
            // mnuCopy
            // 
            this.mnuCopy.Name = "mnuCopy";
            this.mnuCopy.Size = new System.Drawing.Size(258, 22);
            this.mnuCopy.Text = "Copy";
            this.mnuCopy.Click += new System.EventHandler(this.mnuCopy_Click);
            // 
            // mnupopCopyPaste
            // 
            this.mnupopCopyPaste.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuCopy,
            this.mnuPaste,
            this.toolStripSeparator1,
            this.mnuRemove,
            this.toolStripSeparator2,
            this.mnuExpandAll,
            this.mnuCollapseAll,
            this.toolStripSeparator5,
            this.mnuFindCsq,
            this.mnuFindCond,
            this.mnuFindVerification,
            this.mnuFindText,
            this.toolStripSeparator3,
            this.mnuNextHighlighted,
            this.previousHighlightedToolStripMenuItem,
            this.toolStripSeparator4,
            this.mnuResetColors,
            this.toolStripSeparator6,
            this.mnuSrcLineNo});
            this.mnupopCopyPaste.Name = "contextMenuStrip1";
            this.mnupopCopyPaste.Size = new System.Drawing.Size(259, 348);
            this.mnupopCopyPaste.Opening += new System.ComponentModel.CancelEventHandler(this.mnupopCopyPaste_Opening);
            // 
            // mnuFindVerification
            // 
            this.mnuFindVerification.Name = "mnuFindVerification";
            this.mnuFindVerification.Size = new System.Drawing.Size(258, 22);
            this.mnuFindVerification.Text = "Find Verification...";
            this.mnuFindVerification.Click += new System.EventHandler(this.mnuFindVerification_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(255, 6);
            // 
            // btnAddRule
            // 
            this.btnAddRule.AllowDrop = true;
            this.btnAddRule.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.btnAddRule.Enabled = false;
            this.btnAddRule.Location = new System.Drawing.Point(3, 531);
            this.btnAddRule.Name = "btnAddRule";
            this.btnAddRule.Size = new System.Drawing.Size(119, 23);
            this.btnAddRule.TabIndex = 3;
            this.btnAddRule.Text = "Add Rule";
            this.btnAddRule.UseVisualStyleBackColor = true;
            // 
            // btnAddAction
            // 
            this.btnAddAction.AllowDrop = true;
            this.btnAddAction.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.btnAddAction.Location = new System.Drawing.Point(3, 490);
            this.btnAddAction.Name = "btnAddAction";
            this.btnAddAction.Size = new System.Drawing.Size(119, 23);
            this.btnAddAction.TabIndex = 1;
            this.btnAddAction.Text = "Add Action";
            this.btnAddAction.UseVisualStyleBackColor = true;
            this.btnAddAction.Click += new System.EventHandler(this.btnAddAction_Click);
            // 
            // tvQCActions
            // 
            this.tvQCActions.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.tvQCActions.ContextMenuStrip = this.mnupopCopyPaste;
            this.tvQCActions.HideSelection = false;
            this.tvQCActions.Location = new System.Drawing.Point(3, 37);
            this.tvQCActions.Name = "tvQCActions";
            this.tvQCActions.Size = new System.Drawing.Size(213, 408);
            this.tvQCActions.TabIndex = 0;
            this.tvQCActions.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvActions_AfterSelect);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.splitContainer1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.splitContainer1.Location = new System.Drawing.Point(3, 3);
            this.splitContainer1.MinimumSize = new System.Drawing.Size(350, 200);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.btnFind);
            this.splitContainer1.Panel1.Controls.Add(this.txtFind);
            this.splitContainer1.Panel1.Controls.Add(this.btnDown);
            this.splitContainer1.Panel1.Controls.Add(this.btnUp);
            this.splitContainer1.Panel1.Controls.Add(this.btnRmvRule);
            this.splitContainer1.Panel1.Controls.Add(this.btnAddRule);
            this.splitContainer1.Panel1.Controls.Add(this.btnRmvAction);
            this.splitContainer1.Panel1.Controls.Add(this.btnAddAction);
            this.splitContainer1.Panel1.Controls.Add(this.tvQCActions);
            this.splitContainer1.Panel1MinSize = 150;
            this.splitContainer1.Panel2MinSize = 150;
            this.splitContainer1.Size = new System.Drawing.Size(941, 602);
            this.splitContainer1.SplitterDistance = 223;
            this.splitContainer1.TabIndex = 4;
            // 
            // btnFind
            // 
            this.btnFind.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnFind.Location = new System.Drawing.Point(146, 9);
            this.btnFind.Name = "btnFind";
            this.btnFind.Size = new System.Drawing.Size(69, 23);
            this.btnFind.TabIndex = 10;
            this.btnFind.Text = "Find";
            this.btnFind.UseVisualStyleBackColor = true;
            this.btnFind.Click += new System.EventHandler(this.btnFind_Click);
            // 
            // txtFind
            // 
            this.txtFind.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtFind.ContextMenuStrip = this.mnupopFindAction;
            this.txtFind.Location = new System.Drawing.Point(3, 11);
            this.txtFind.Name = "txtFind";
            this.txtFind.Size = new System.Drawing.Size(137, 20);
            this.txtFind.TabIndex = 9;
            // 
            // mnupopFindAction
            // 
            this.mnupopFindAction.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuFindAction});
            this.mnupopFindAction.Name = "mnupopFindAction";
            this.mnupopFindAction.Size = new System.Drawing.Size(145, 26);
            // 
            // mnuFindAction
            // 
            this.mnuFindAction.Name = "mnuFindAction";
            this.mnuFindAction.Size = new System.Drawing.Size(144, 22);
            this.mnuFindAction.Text = "Find Action...";
            this.mnuFindAction.Click += new System.EventHandler(this.mnuFindAction_Click);
            // 
            // btnDown
            // 
            this.btnDown.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnDown.Enabled = false;
            this.btnDown.Location = new System.Drawing.Point(157, 451);
            this.btnDown.Name = "btnDown";
            this.btnDown.Size = new System.Drawing.Size(58, 23);
            this.btnDown.TabIndex = 7;
            this.btnDown.Text = "Down";
            this.btnDown.UseVisualStyleBackColor = true;
            this.btnDown.Click += new System.EventHandler(this.btnDown_Click);
            // 
            // btnUp
            // 
            this.btnUp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnUp.Enabled = false;
            this.btnUp.Location = new System.Drawing.Point(3, 451);
            this.btnUp.Name = "btnUp";
            this.btnUp.Size = new System.Drawing.Size(58, 23);
            this.btnUp.TabIndex = 6;
            this.btnUp.Text = "Up";
            this.btnUp.UseVisualStyleBackColor = true;
            this.btnUp.Click += new System.EventHandler(this.btnUp_Click);
            // 
            // btnRmvRule
            // 
            this.btnRmvRule.AllowDrop = true;
            this.btnRmvRule.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnRmvRule.Enabled = false;
            this.btnRmvRule.Location = new System.Drawing.Point(129, 531);
            this.btnRmvRule.Name = "btnRmvRule";
            this.btnRmvRule.Size = new System.Drawing.Size(87, 23);
            this.btnRmvRule.TabIndex = 4;
            this.btnRmvRule.Text = "Remove";
            this.btnRmvRule.UseVisualStyleBackColor = true;
            this.btnRmvRule.Click += new System.EventHandler(this.btnRmvRule_Click);
            // 
            // btnRmvAction
            // 
            this.btnRmvAction.AllowDrop = true;
            this.btnRmvAction.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnRmvAction.Enabled = false;
            this.btnRmvAction.Location = new System.Drawing.Point(128, 490);
            this.btnRmvAction.Name = "btnRmvAction";
            this.btnRmvAction.Size = new System.Drawing.Size(88, 23);
            this.btnRmvAction.TabIndex = 2;
            this.btnRmvAction.Text = "Remove";
            this.btnRmvAction.UseVisualStyleBackColor = true;
            this.btnRmvAction.Click += new System.EventHandler(this.btnRmvAction_Click);
            // 
            // mnuSrcLineNo
            // 
            this.mnuSrcLineNo.Name = "mnuSrcLineNo";
            this.mnuSrcLineNo.Size = new System.Drawing.Size(258, 22);
            this.mnuSrcLineNo.Text = "Source Line #";
            this.mnuSrcLineNo.Click += new System.EventHandler(this.mnuSrcLineNo_Click);
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(255, 6);
            // 
            // CtlQCActionsEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer1);
            this.Name = "CtlQCActionsEditor";
            this.Size = new System.Drawing.Size(947, 608);
            this.mnupopCopyPaste.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.mnupopFindAction.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
