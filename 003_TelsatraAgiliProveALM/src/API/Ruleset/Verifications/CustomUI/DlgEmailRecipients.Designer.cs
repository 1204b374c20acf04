namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.CustomUI
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using Telsatra.AgiliProve.ALM.Data;
    using Telsatra.AgiliProve.ALM.Data.Interfaces;
    using Telsatra.AgiliProve.ALM.Data.Model;
    using Telsatra.AgiliProve.Core.API.Extensions;

    public class DlgEmailRecipients : Form
    {
        public IAlmRulesetEntity RecipientRulesetEntity { get; set; } = null;
        private List<AlmUserInfo> _allUsers = null;
        private List<string> _allGroups;
        private List<string> _toUserList = new List<string>();
        private List<string> _ccUserList = new List<string>();
        private bool _defaultTo = true;

        private IContainer components = null;
        private GroupBox grpRecipientSelection;
        private TreeView tvGroupView;
        private ListView lvSearchResults;
        private CheckBox chkGroupView;
        private Button btnSearch;
        private TextBox txtSearch;
        private GroupBox grpMessageRecipients;
        private TextBox txtCcRecipients;
        private TextBox txtToRecipients;
        private Button btnCarbonCopy;
        private Button btnTo;
        private Button btnOK;
        private Button btnCancel;
        private ColumnHeader colShortName;
        private ColumnHeader colFullName;
        private Timer tmrSearch;

        public string ToUsers { get; set; }
        public string CcUsers { get; set; }

        /// <summary>
        ///  Build Dialog
        /// </summary>
        /// <param name="almHelper">The core ALM helper</param>
        /// <param name="toList">A comma separated list of To usernames</param>
        /// <param name="ccList">A comma separated list of Cc usernames</param>
        /// <param name="defaultTo">Attach to "tolist" if true, otherwise attach to "cc list"</param>
        public DlgEmailRecipients(IAlmHelper almHelper, string toList, string ccList, bool defaultTo = true)
        {
            InitializeComponent();

            _allUsers = almHelper.GetProjectUsers();
            _allGroups = almHelper.GetProjectGroups();
            _defaultTo = defaultTo;

            txtToRecipients.Text = toList;
            txtCcRecipients.Text = ccList;

            _toUserList = toList.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList();
            _ccUserList = ccList.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList();

            RefreshListView("");
        }


        private void RefreshListView(string searchText)
        {
            lvSearchResults.Items.Clear();

            List<AlmUserInfo> userList;
            if (string.IsNullOrWhiteSpace(searchText))
            {
                userList = _allUsers;
            }
            else
            {
                userList = _allUsers.Where(o => o.UserId.Contains(searchText, StringComparison.OrdinalIgnoreCase) ||
                                                (o.UserFullName != null && o.UserFullName.Contains(searchText, StringComparison.OrdinalIgnoreCase)))
                                    .ToList();
            }

            foreach (AlmUserInfo user in userList)
            {
                ListViewItem lvItem = lvSearchResults.Items.Add(new ListViewItem(new string[] { user.UserId, user.UserFullName }));
                lvItem.Tag = user;
            }
        }

        private void RefreshTreeView(string searchText)
        {
            tvGroupView.Nodes.Clear();

            foreach (string group in _allGroups)
            {
                List<AlmUserInfo> userList = _allUsers.Where(o => o.Groups.Contains(group) &&
                                                            (o.UserId.Contains(searchText, StringComparison.OrdinalIgnoreCase) ||
                                                            (o.UserFullName != null && o.UserFullName.Contains(searchText, StringComparison.OrdinalIgnoreCase))))
                                                        .ToList();

                if (userList.Count > 0)
                {
                    TreeNode groupNode = tvGroupView.Nodes.Add(group);
                    foreach (AlmUserInfo user in userList)
                    {
                        TreeNode userNode = groupNode.Nodes.Add(user.UserId + " < " + user.UserFullName + " >");
                        userNode.Tag = user;
                    }
                }
            }
        }



        public void btnSearch_Click(object sender, EventArgs e)
        {
            tmrSearch.Enabled = false;

            if (chkGroupView.Checked)
                RefreshTreeView(txtSearch.Text);
            else
                RefreshListView(txtSearch.Text);
        }

        public void chkGroupView_CheckChanged(object sender, EventArgs e)
        {
            tvGroupView.Visible = chkGroupView.Checked;
            lvSearchResults.Visible = !chkGroupView.Checked;

            if (chkGroupView.Checked)
            {
                RefreshTreeView(txtSearch.Text);
            }
            else
            {
                RefreshListView(txtSearch.Text);
            }
        }

        private void AddUsersFromListView(List<string> userList)
        {
            if (lvSearchResults.SelectedItems != null && lvSearchResults.SelectedItems.Count > 0)
            {
                foreach (ListViewItem item in lvSearchResults.SelectedItems)
                {
                    AlmUserInfo user = (AlmUserInfo)item.Tag;
                    if (!userList.Contains(user.UserId))
                        userList.Add(user.UserId);
                }
            }
            else
            {
                MessageBox.Show("Please select a user from the list to add or refine your search so that a user can be selected.",
                        "No Users Selected",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Exclamation);
            }
        }

        private void AddUsersFromTreeView(List<string> userList)
        {
            if (tvGroupView.SelectedNode != null)
            {
                if (tvGroupView.SelectedNode.Tag is AlmUserInfo)
                {
                    AlmUserInfo user = (AlmUserInfo)tvGroupView.SelectedNode.Tag;

                    if (!userList.Contains(user.UserId))
                        userList.Add(user.UserId);
                }
            }
            else
            {
                MessageBox.Show("Please select a user from the list to add or refine your search so that a user can be selected.",
                        "No Users Selected",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Exclamation);
            }
        }


        public void btnTo_Click(object sender, EventArgs e)
        {
            if (!chkGroupView.Checked)
            {
                AddUsersFromListView(_toUserList);
            }
            else
            {
                AddUsersFromTreeView(_toUserList);
            }
            txtToRecipients.Text = string.Join(",", _toUserList);
        }

        public void btnCarbonCopy_Click(object sender, EventArgs e)
        {
            if (!chkGroupView.Checked)
            {
                AddUsersFromListView(_ccUserList);
            }
            else
            {
                AddUsersFromTreeView(_ccUserList);
            }

            txtCcRecipients.Text = string.Join(",", _ccUserList);
        }

        public void btnOK_Click(object sender, EventArgs e)
        {
            ToUsers = txtToRecipients.Text;
            CcUsers = txtCcRecipients.Text;
            DialogResult = DialogResult.OK;
            Close();
        }

        public void btnCancel_Click(object sender, EventArgs e)
        {
            // Free resources
            lvSearchResults.Items.Clear();
            tvGroupView.Nodes.Clear();
            _toUserList.Clear();
            _ccUserList.Clear();

            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void lvSearchResults_DoubleClick(object sender, EventArgs e)
        {
            if (_defaultTo)
                btnTo_Click(sender, e);
            else
                btnCarbonCopy_Click(sender, e);
        }

        private void tvGroupView_DoubleClick(object sender, EventArgs e)
        {
            if (_defaultTo)
                btnTo_Click(sender, e);
            else
                btnCarbonCopy_Click(sender, e);
        }

        private void txtSearch_TextChanged(object sender, EventArgs e)
        {
            tmrSearch.Enabled = false;
            tmrSearch.Enabled = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            ListViewGroup nameGroup = new ListViewGroup("Name", HorizontalAlignment.Left);
            ListViewGroup fullNameGroup = new ListViewGroup("FullName", HorizontalAlignment.Left);
            grpRecipientSelection = new GroupBox();
            tvGroupView = new TreeView();
            lvSearchResults = new ListView();
            colShortName = new ColumnHeader();
            colFullName = new ColumnHeader();
            chkGroupView = new CheckBox();
            btnSearch = new Button();
            txtSearch = new TextBox();
            grpMessageRecipients = new GroupBox();
            txtCcRecipients = new TextBox();
            txtToRecipients = new TextBox();
            btnCarbonCopy = new Button();
            btnTo = new Button();
            btnOK = new Button();
            btnCancel = new Button();
            tmrSearch = new Timer(components);
            grpRecipientSelection.SuspendLayout();
            grpMessageRecipients.SuspendLayout();
            SuspendLayout();

            // grpRecipientSelection
            grpRecipientSelection.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            grpRecipientSelection.Controls.Add(tvGroupView);
            grpRecipientSelection.Controls.Add(lvSearchResults);
            grpRecipientSelection.Controls.Add(chkGroupView);
            grpRecipientSelection.Controls.Add(btnSearch);
            grpRecipientSelection.Controls.Add(txtSearch);
            grpRecipientSelection.Location = new Point(12, 12);
            grpRecipientSelection.Name = "grpRecipientSelection";
            grpRecipientSelection.Size = new Size(701, 300);
            grpRecipientSelection.TabIndex = 0;
            grpRecipientSelection.TabStop = false;

            // tvGroupView
            tvGroupView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            tvGroupView.FullRowSelect = true;
            tvGroupView.Location = new Point(6, 73);
            tvGroupView.Name = "tvGroupView";
            tvGroupView.Size = new Size(689, 219);
            tvGroupView.TabIndex = 2;
            tvGroupView.Visible = false;
            tvGroupView.DoubleClick += new EventHandler(tvGroupView_DoubleClick);

            // lvSearchResults
            lvSearchResults.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            lvSearchResults.Columns.AddRange(new ColumnHeader[] { colShortName, colFullName });
            lvSearchResults.FullRowSelect = true;
            lvSearchResults.GridLines = true;
            nameGroup.Header = "Name";
            nameGroup.Name = "Name";
            fullNameGroup.Header = "FullName";
            fullNameGroup.Name = "Full Name";
            lvSearchResults.Groups.AddRange(new ListViewGroup[] { nameGroup, fullNameGroup });
            lvSearchResults.HideSelection = false;
            lvSearchResults.Location = new Point(6, 48);
            lvSearchResults.Name = "lvSearchResults";
            lvSearchResults.Size = new Size(689, 244);
            lvSearchResults.TabIndex = 3;
            lvSearchResults.UseCompatibleStateImageBehavior = false;
            lvSearchResults.View = View.Details;
            lvSearchResults.DoubleClick += new EventHandler(lvSearchResults_DoubleClick);

            // colShortName
            colShortName.Text = "Name";
            colShortName.Width = 141;

            // colFullName
            colFullName.Text = "Full Name";
            colFullName.Width = 521;

            // chkGroupView
            chkGroupView.AutoSize = true;
            chkGroupView.Location = new Point(237, 23);
            chkGroupView.Name = "chkGroupView";
            chkGroupView.Size = new Size(96, 17);
            chkGroupView.TabIndex = 2;
            chkGroupView.Text = "View By Group";
            chkGroupView.UseVisualStyleBackColor = true;
            chkGroupView.CheckedChanged += new EventHandler(chkGroupView_CheckChanged);

            // btnSearch
            btnSearch.Location = new Point(162, 19);
            btnSearch.Name = "btnSearch";
            btnSearch.Size = new Size(56, 23);
            btnSearch.TabIndex = 1;
            btnSearch.Text = "Search";
            btnSearch.UseVisualStyleBackColor = true;
            btnSearch.Click += new EventHandler(btnSearch_Click);

            // txtSearch
            txtSearch.Location = new Point(6, 19);
            txtSearch.Name = "txtSearch";
            txtSearch.Size = new Size(150, 20);
            txtSearch.TabIndex = 0;
            txtSearch.TextChanged += new EventHandler(txtSearch_TextChanged);

            // grpMessageRecipients
            grpMessageRecipients.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            grpMessageRecipients.Controls.Add(txtCcRecipients);
            grpMessageRecipients.Controls.Add(txtToRecipients);
            grpMessageRecipients.Controls.Add(btnCarbonCopy);
            grpMessageRecipients.Controls.Add(btnTo);
            grpMessageRecipients.Location = new Point(12, 318);
            grpMessageRecipients.Name = "grpMessageRecipients";
            grpMessageRecipients.Size = new Size(701, 77);
            grpMessageRecipients.TabIndex = 1;
            grpMessageRecipients.TabStop = false;
            grpMessageRecipients.Text = "Message Recipients";

            // txtCcRecipients
            txtCcRecipients.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            txtCcRecipients.Location = new Point(87, 50);
            txtCcRecipients.Name = "txtCcRecipients";
            txtCcRecipients.Size = new Size(601, 20);
            txtCcRecipients.TabIndex = 3;

            // txtToRecipients
            txtToRecipients.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            txtToRecipients.Location = new Point(87, 19);
            txtToRecipients.Name = "txtToRecipients";
            txtToRecipients.Size = new Size(601, 20);
            txtToRecipients.TabIndex = 2;

            // btnCarbonCopy
            btnCarbonCopy.Location = new Point(6, 48);
            btnCarbonCopy.Name = "btnCarbonCopy";
            btnCarbonCopy.Size = new Size(75, 23);
            btnCarbonCopy.TabIndex = 1;
            btnCarbonCopy.Text = "Cc ->";
            btnCarbonCopy.UseVisualStyleBackColor = true;
            btnCarbonCopy.Click += new EventHandler(btnCarbonCopy_Click);

            // btnTo
            btnTo.Location = new Point(6, 19);
            btnTo.Name = "btnTo";
            btnTo.Size = new Size(75, 23);
            btnTo.TabIndex = 0;
            btnTo.Text = "To ->";
            btnTo.UseVisualStyleBackColor = true;
            btnTo.Click += new EventHandler(btnTo_Click);

            // btnOK
            btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnOK.Location = new Point(547, 401);
            btnOK.Name = "btnOK";
            btnOK.Size = new Size(75, 23);
            btnOK.TabIndex = 2;
            btnOK.Text = "OK";
            btnOK.UseVisualStyleBackColor = true;
            btnOK.Click += new EventHandler(btnOK_Click);

            // btnCancel
            btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnCancel.Location = new Point(638, 401);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(75, 23);
            btnCancel.TabIndex = 3;
            btnCancel.Text = "Cancel";
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += new EventHandler(btnCancel_Click);

            // tmrSearch
            tmrSearch.Interval = 600;
            tmrSearch.Tick += new EventHandler(btnSearch_Click);

            // DlgEmailRecipients
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(728, 438);
            Controls.Add(btnCancel);
            Controls.Add(btnOK);
            Controls.Add(grpMessageRecipients);
            Controls.Add(grpRecipientSelection);
            MaximizeBox = false;
            MinimizeBox = false;
            MinimumSize = new Size(640, 400);
            Name = "DlgEmailRecipients";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Email Recipients";
            grpRecipientSelection.ResumeLayout(false);
            grpRecipientSelection.PerformLayout();
            grpMessageRecipients.ResumeLayout(false);
            grpMessageRecipients.PerformLayout();
            ResumeLayout(false);
        }
    }
}
