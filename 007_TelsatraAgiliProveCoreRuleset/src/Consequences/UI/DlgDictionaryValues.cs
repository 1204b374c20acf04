/*
 * Dialog that edits a caller's string-to-string dictionary through a two-column list view. The
 * constructor copies the entries into list rows. Apply, New and Remove change only the rows, and
 * the closing handler clears the dictionary and refills it from the rows. The field holds the same
 * instance the caller passed in, so after the form closes the caller reads the result through its
 * own reference.
 */
namespace Telsatra.AgiliProve.Core.Ruleset.Consequences.UI {
    using System.Collections.Generic;
    using System;
    using System.Windows.Forms;

    public class DlgDictionaryValues : Form {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ListView lvParameters;
        private System.Windows.Forms.ColumnHeader chName;
        private System.Windows.Forms.ColumnHeader chValue;
        private System.Windows.Forms.Label lblName;
        private System.Windows.Forms.TextBox txtName;
        private System.Windows.Forms.TextBox txtValue;
        private System.Windows.Forms.Label lblValue;
        private System.Windows.Forms.Button btnApply;
        private System.Windows.Forms.Button btnNew;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.Button btnRemove;
        /// <summary>
        /// The initializer's empty dictionary is replaced by the constructor argument.
        /// </summary>
        private SortedDictionary<string, string> _dictParameters = new SortedDictionary<string, string>();

        public DlgDictionaryValues(SortedDictionary<string, string> parameters) {
            InitializeComponent();
            this._dictParameters = parameters;

            foreach (KeyValuePair<string, string> kvp in _dictParameters) {
                ListViewItem lvi = new ListViewItem(kvp.Key);
                lvi.SubItems.Add(kvp.Value);
                lvParameters.Items.Add(lvi);
            }
        }

        private void btnApply_Click(object sender, EventArgs e) {
            //Stop adding duplicate names
            foreach (ListViewItem lvi in lvParameters.Items) {
                // The selected row is skipped, so Apply on a selected row may keep its own name or
                // change only its letter case.
                if (lvParameters.SelectedIndices.Count == 0 || lvParameters.SelectedIndices[0] != lvi.Index)
                    if (txtName.Text.Equals(lvi.Text, StringComparison.InvariantCultureIgnoreCase)) {
                        MessageBox.Show(@"Duplicate Parameter Name", @"Operation Prevented", MessageBoxButtons.OK,
                            MessageBoxIcon.Hand);
                        return;
                    }
            }


            // Verify at least the name has been entered
            if (string.IsNullOrEmpty(txtName.Text))
                return;

            // With no selection a new row is added, the inputs are cleared and focus returns to
            // the name box for the next entry. With a selection, that row is edited in place.
            if (lvParameters.SelectedItems.Count < 1) {
                var item = new ListViewItem(txtName.Text);
                item.SubItems.Add(txtValue.Text);
                lvParameters.Items.Add(item);
                txtName.Text = "";
                txtValue.Text = "";
                txtName.Focus();
            }
            else {
                var item = lvParameters.SelectedItems[0];
                item.Text = txtName.Text;
                item.SubItems[1].Text = txtValue.Text;
            }
        }

        private void btnNew_Click(object sender, EventArgs e) {
            btnRemove.Enabled = false;
            txtName.Text = "";
            txtValue.Text = "";
            // Clearing the selection makes the next Apply add a row instead of overwriting one.
            lvParameters.SelectedIndices.Clear();
        }

        private void DlgDictionaryValues_FormClosing(object sender, FormClosingEventArgs e) {
            // Runs on any close, not only through the Close button, so the rows replace the
            // caller's entries in list order.
            _dictParameters.Clear();

            foreach (ListViewItem lvi in lvParameters.Items) {
                _dictParameters.Add(lvi.Text, lvi.SubItems[1].Text);
            }
        }

        private void btnClose_Click(object sender, EventArgs e) {
            Close();
        }

        private void lvParameters_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e) {
            // Keeps the text boxes mirroring the first selected row and enables Remove only while
            // a row is selected.
            if (lvParameters.SelectedItems.Count > 0) {
                btnRemove.Enabled = true;
                var item = lvParameters.SelectedItems[0];
                txtName.Text = item.Text;
                txtValue.Text = item.SubItems[1].Text;
                txtName.Focus();
            }
            else {
                btnRemove.Enabled = false;
                txtName.Text = "";
                txtValue.Text = "";
            }
        }

        private void btnRemove_Click(object sender, EventArgs e) {
            // Only the first selected row is removed.
            if (lvParameters.SelectedItems.Count > 0)
                lvParameters.Items.RemoveAt(lvParameters.SelectedIndices[0]);
        }

        #region dispose

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// The event handlers above are attached here, so they respond only after the constructor
        /// has called this.
        /// </summary>
        private void InitializeComponent() {
            this.lvParameters = new System.Windows.Forms.ListView();
            this.chName = new System.Windows.Forms.ColumnHeader();
            this.chValue = new System.Windows.Forms.ColumnHeader();
            this.lblName = new System.Windows.Forms.Label();
            this.txtName = new System.Windows.Forms.TextBox();
            this.txtValue = new System.Windows.Forms.TextBox();
            this.lblValue = new System.Windows.Forms.Label();
            this.btnApply = new System.Windows.Forms.Button();
            this.btnNew = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.btnRemove = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lvParameters
            // 
            this.lvParameters.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.lvParameters.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.chName,
            this.chValue});
            this.lvParameters.FullRowSelect = true;
            this.lvParameters.HideSelection = false;
            this.lvParameters.Location = new System.Drawing.Point(12, 12);
            this.lvParameters.Name = "lvParameters";
            this.lvParameters.Size = new System.Drawing.Size(776, 331);
            this.lvParameters.TabIndex = 0;
            this.lvParameters.UseCompatibleStateImageBehavior = false;
            this.lvParameters.View = System.Windows.Forms.View.Details;
            this.lvParameters.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.lvParameters_ItemSelectionChanged);
            // 
            // chName
            // 
            this.chName.Text = "Name";
            this.chName.Width = 184;
            // 
            // chValue
            // 
            this.chValue.Text = "Value";
            this.chValue.Width = 539;
            // 
            // lblName
            // 
            this.lblName.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblName.AutoSize = true;
            this.lblName.Location = new System.Drawing.Point(33, 352);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(38, 13);
            this.lblName.TabIndex = 1;
            this.lblName.Text = "Name:";
            // 
            // txtName
            // 
            this.txtName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtName.Location = new System.Drawing.Point(77, 349);
            this.txtName.Name = "txtName";
            this.txtName.Size = new System.Drawing.Size(711, 20);
            this.txtName.TabIndex = 2;
            // 
            // txtValue
            // 
            this.txtValue.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtValue.Location = new System.Drawing.Point(77, 375);
            this.txtValue.Name = "txtValue";
            this.txtValue.Size = new System.Drawing.Size(711, 20);
            this.txtValue.TabIndex = 4;
            // 
            // lblValue
            // 
            this.lblValue.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblValue.AutoSize = true;
            this.lblValue.Location = new System.Drawing.Point(33, 378);
            this.lblValue.Name = "lblValue";
            this.lblValue.Size = new System.Drawing.Size(37, 13);
            this.lblValue.TabIndex = 3;
            this.lblValue.Text = "Value:";
            // 
            // btnApply
            // 
            this.btnApply.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnApply.Location = new System.Drawing.Point(77, 401);
            this.btnApply.Name = "btnApply";
            this.btnApply.Size = new System.Drawing.Size(71, 28);
            this.btnApply.TabIndex = 5;
            this.btnApply.Text = "Apply";
            this.btnApply.UseVisualStyleBackColor = true;
            this.btnApply.Click += new System.EventHandler(this.btnApply_Click);
            // 
            // btnNew
            // 
            this.btnNew.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnNew.Location = new System.Drawing.Point(154, 401);
            this.btnNew.Name = "btnNew";
            this.btnNew.Size = new System.Drawing.Size(71, 28);
            this.btnNew.TabIndex = 6;
            this.btnNew.Text = "New";
            this.btnNew.UseVisualStyleBackColor = true;
            this.btnNew.Click += new System.EventHandler(this.btnNew_Click);
            // 
            // btnClose
            // 
            this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClose.Location = new System.Drawing.Point(717, 410);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(71, 28);
            this.btnClose.TabIndex = 7;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // btnRemove
            // 
            this.btnRemove.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnRemove.Location = new System.Drawing.Point(231, 401);
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.Size = new System.Drawing.Size(71, 28);
            this.btnRemove.TabIndex = 8;
            this.btnRemove.Text = "Remove";
            this.btnRemove.UseVisualStyleBackColor = true;
            this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
            // 
            // DlgDictionaryValues
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Controls.Add(this.btnRemove);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnNew);
            this.Controls.Add(this.btnApply);
            this.Controls.Add(this.txtValue);
            this.Controls.Add(this.lblValue);
            this.Controls.Add(this.txtName);
            this.Controls.Add(this.lblName);
            this.Controls.Add(this.lvParameters);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DlgDictionaryValues";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "AP Proc Parameters";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DlgDictionaryValues_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
