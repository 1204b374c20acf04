/*
 * A Windows Forms dialog that lets the user pick action names from a QcActionNames collection, or
 * type them, and append them to a list of strings owned by the caller. Call setup after
 * construction and before showing the dialog, because refreshList and every add handler use
 * actionNames and _lst, which stay null until then. Each name added goes into the caller's list
 * and is passed to SetUsed. The list view leaves out used names unless Show Used is ticked. Two
 * clipboard paths copy either every listed name one per line or only the selected names comma
 * separated.
 */
using Telsatra.AgiliProve.Core.Ruleset;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.UI
{

    /// <summary>
    /// The Dialog to Add actions to the Ruleset
    /// </summary>
    public class DlgAddAction : Form
    {
        private ListView lvActionList;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private Button btnAddActions;
        private Button btnCancel;
        private TextBox txtAction;
        private Button button1;
        private Button btnAddManAction;
        private Label label1;
        private CheckBox chkShowUsed;
        private Button button2;
        private QcActionNames actionNames = null;
        private List<string> _lst = null;
        private IContainer components = null;

        /// <summary>
        /// Constructor
        /// </summary>
        public DlgAddAction()
        {
            InitializeComponent();
        }

        private void DlgAddAction_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Sets up the initial variables
        /// </summary>
        /// <param name="objANs">The ACtion Name list</param>
        /// <param name="anList">The list to Add to</param>
        public void setup(QcActionNames objANs, List<string> anList)
        {
            actionNames = objANs;
            _lst = anList;
            // refreshList reads chkShowUsed, which InitializeComponent leaves unchecked, so the
            // first fill shows only unused names.
            refreshList();
        }

        /// <summary>
        /// The list is rebuilt from scratch on each call, and the ListView keeps the rows sorted
        /// ascending by name because Sorting is set to Ascending.
        /// </summary>
        private void refreshList()
        {
            // Refresh the List of items
            lvActionList.Items.Clear();
            // Loop around all action names
            foreach (QcActionName an in actionNames.getActionNames().Values)
            {
                // If the item is not used or show used selected
                if (!an.Used || chkShowUsed.Checked)
                {
                    // Create the list item
                    ListViewItem lvi = new ListViewItem();
                    lvi.Text = an.Id;
                    lvi.SubItems.Add(an.Desc);
                    // If used use a dark grey fore colour to show
                    if (an.Used)
                        lvi.ForeColor = Color.DarkGray;
                    lvActionList.Items.Add(lvi);
                }
            }
        }

        /// <summary>
        /// Adds the seleted actions to the list that was passed in
        /// </summary>
        private void btnAddActions_Click(object sender, EventArgs e)
        {
            // Process each item selected
            foreach (ListViewItem lvi in lvActionList.SelectedItems)
            {
                // Add to the list
                _lst.Add(lvi.Text);
                // Selected names are appended as they are, with no Contains check against names
                // already in _lst.
                actionNames.SetUsed(lvi.Text);
            }
            // No DialogResult is set here, so the caller learns what was chosen from the contents
            // of its list.
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void btnAddManAction_Click(object sender, EventArgs e)
        {
            // A leading comma switches to list mode: the text is split at every comma and each
            // non-empty piece is handled like a single typed name.
            if (txtAction.Text.StartsWith(","))
            {
                // Each piece also goes through the Contains check, so names added earlier in the
                // same loop are skipped: ",A,,A,B" adds A and B once each.
                string[] lst = txtAction.Text.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach( string item in lst )
                {
                    if (!_lst.Contains(item))
                    {
                        _lst.Add(item);
                        actionNames.SetUsed(item);
                    }
                }
            }
            else
            {
                // The text is used exactly as typed, without trimming, so "A" and " A" count as
                // different names.
                string item = txtAction.Text;
                if (!_lst.Contains(item))
                {
                    _lst.Add(item);
                    actionNames.SetUsed(item);
                }
            }
            // The dialog closes even when every name was already in the list and nothing was
            // added.
            Close();
        }

        /// <summary>
        /// Show or hide used options
        /// </summary>
        private void chkShowUsed_CheckedChanged(object sender, EventArgs e)
        {
            refreshList();
        }

        /// <summary>
        /// Put all items in list to clip board
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            StringBuilder sb = new StringBuilder();
            foreach( ListViewItem lvi in lvActionList.Items)
            {
                sb.AppendLine(lvi.Text);
            }
            // Clipboard.SetText rejects an empty string, so nothing is copied when the list view
            // has no rows.
            if (sb.Length > 0)
                Clipboard.SetText(sb.ToString());
        }

        /// <summary>
        /// Discover if the "Shift" and the "Ctrl" keys were pressed whilst the mouse dbl Clicked.
        /// If so then extract selected codes and place onto clipboard in a comma sep list; otherwise follow
        /// original behaviour.
        /// </summary>
        private void lvActionList_DoubleClick(object sender, EventArgs e)
        {
            // Both Shift and Ctrl must be held at the moment of the double-click; holding only one
            // of them falls through to the add path.
            if ( ((ModifierKeys & Keys.Shift) == Keys.Shift) && ((ModifierKeys & Keys.Control) == Keys.Control) )
            {
                StringBuilder sb = new StringBuilder();
                foreach (ListViewItem item in lvActionList.SelectedItems)
                {
                    // The comma goes before every name except the first, so selecting A then B
                    // yields "A,B".
                    sb.Append((sb.Length > 0 ? "," : "") + item.Text);
                }
                Clipboard.SetText(sb.ToString());
            }
            else
            {
                // A plain double-click reuses the Add Actions handler, so it adds all selected
                // rows, not only the one clicked, and then closes the dialog.
                btnAddActions_Click(sender, e);
            }

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// button1 is a second Cancel button placed next to the typed-name Add Action button, and
        /// its handler only closes the dialog.
        /// </summary>
        private void InitializeComponent()
        {
            this.lvActionList = new ListView();
            this.columnHeader1 = new ColumnHeader();
            this.columnHeader2 = new ColumnHeader();
            this.btnAddActions = new Button();
            this.btnCancel = new Button();
            this.txtAction = new TextBox();
            this.button1 = new Button();
            this.btnAddManAction = new Button();
            this.label1 = new Label();
            this.chkShowUsed = new CheckBox();
            this.button2 = new Button();
            this.SuspendLayout();
            // 
            // lvActionList
            // 
            this.lvActionList.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
            | AnchorStyles.Left)
            | AnchorStyles.Right)));
            this.lvActionList.Columns.AddRange(new ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            this.lvActionList.FullRowSelect = true;
            this.lvActionList.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            this.lvActionList.HideSelection = false;
            this.lvActionList.Location = new Point(12, 27);
            this.lvActionList.Name = "lvActionList";
            this.lvActionList.Size = new Size(619, 225);
            this.lvActionList.Sorting = SortOrder.Ascending;
            this.lvActionList.TabIndex = 8;
            this.lvActionList.UseCompatibleStateImageBehavior = false;
            this.lvActionList.View = View.Details;
            this.lvActionList.DoubleClick += new EventHandler(this.lvActionList_DoubleClick);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Action Name";
            this.columnHeader1.Width = 200;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Description";
            this.columnHeader2.Width = 400;
            // 
            // btnAddActions
            // 
            this.btnAddActions.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.btnAddActions.Location = new Point(461, 258);
            this.btnAddActions.Name = "btnAddActions";
            this.btnAddActions.Size = new Size(82, 31);
            this.btnAddActions.TabIndex = 9;
            this.btnAddActions.Text = "Add Actions";
            this.btnAddActions.UseVisualStyleBackColor = true;
            this.btnAddActions.Click += new EventHandler(this.btnAddActions_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.btnCancel.Location = new Point(549, 258);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(82, 31);
            this.btnCancel.TabIndex = 10;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // txtAction
            // 
            this.txtAction.Anchor = ((AnchorStyles)(((AnchorStyles.Bottom | AnchorStyles.Left)
            | AnchorStyles.Right)));
            this.txtAction.Location = new Point(12, 300);
            this.txtAction.Name = "txtAction";
            this.txtAction.Size = new Size(619, 20);
            this.txtAction.TabIndex = 11;
            // 
            // button1
            // 
            this.button1.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.button1.Location = new Point(549, 327);
            this.button1.Name = "button1";
            this.button1.Size = new Size(82, 31);
            this.button1.TabIndex = 13;
            this.button1.Text = "Cancel";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new EventHandler(this.button1_Click);
            // 
            // btnAddManAction
            // 
            this.btnAddManAction.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.btnAddManAction.Location = new Point(461, 327);
            this.btnAddManAction.Name = "btnAddManAction";
            this.btnAddManAction.Size = new Size(82, 31);
            this.btnAddManAction.TabIndex = 12;
            this.btnAddManAction.Text = "Add Action";
            this.btnAddManAction.UseVisualStyleBackColor = true;
            this.btnAddManAction.Click += new EventHandler(this.btnAddManAction_Click);
            // 
            // label1
            // 
            this.label1.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.label1.AutoSize = true;
            this.label1.Location = new Point(17, 283);
            this.label1.Name = "label1";
            this.label1.Size = new Size(68, 13);
            this.label1.TabIndex = 14;
            this.label1.Text = "Action Name";
            // 
            // chkShowUsed
            // 
            this.chkShowUsed.AutoSize = true;
            this.chkShowUsed.Location = new Point(20, 4);
            this.chkShowUsed.Name = "chkShowUsed";
            this.chkShowUsed.Size = new Size(81, 17);
            this.chkShowUsed.TabIndex = 15;
            this.chkShowUsed.Text = "Show Used";
            this.chkShowUsed.UseVisualStyleBackColor = true;
            this.chkShowUsed.CheckedChanged += new EventHandler(this.chkShowUsed_CheckedChanged);
            // 
            // button2
            // 
            this.button2.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.button2.Location = new Point(12, 258);
            this.button2.Name = "button2";
            this.button2.Size = new Size(139, 22);
            this.button2.TabIndex = 16;
            this.button2.Text = "Clipboard Action List";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new EventHandler(this.button2_Click);
            // 
            // DlgAddAction
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(643, 367);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.chkShowUsed);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.btnAddManAction);
            this.Controls.Add(this.txtAction);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnAddActions);
            this.Controls.Add(this.lvActionList);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DlgAddAction";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Add Actions";
            this.Load += new EventHandler(this.DlgAddAction_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

    }
}
