using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.UI;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.Data;
using Telsatra.AgiliProve.ALM.Data.Model;
using Mercury.TD.Client.Ota.QC9;
using log4net;


namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.CustomUI
{
    public class DlgManageUserListAlmVerification : Form, ICustomUI
    {
        private const string ALL_GROUPS = "* All Groups *";

        private IAlmHelper _almHelper;

        private List<AlmUserInfo> userList = null;
        private List<string> groups = null;
        private Dictionary<string, List<AlmUserInfo>> groupUserInfo = new Dictionary<string, List<AlmUserInfo>>();
        private string currentlySelected = "";
        private List<string> uiCurrentlySelected = new List<string>();
        private string targetListVariable = "";
        private bool allowEmpty = true;
        private bool allowRemoveCurrent = true;
        private bool showGroupFilter = true;
        private string excludeGroups = "";

        private Dictionary<string, string> parameters = null;
        private IRulesetContext rulesetContext = null;
        private TDConnection _otaTDConn = null;

        private  Button btnOk;
        private  Button btnCancel;
        private  Button btnSelect;
        private  Button btnRemove;
        private  TextBox txtPreSelected;
        private  ListView lvFromUsers;
        private  ColumnHeader columnHeader1;
        private  ColumnHeader columnHeader2;
        private  ListView lvSelectedUsers;
        private  ColumnHeader columnHeader3;
        private System.Windows.Forms.ColumnHeader columnHeader4;
        private  ComboBox cboGroups;
        private  Label lblGroups;

		/// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public DlgManageUserListAlmVerification()
		{
			InitializeComponent();		
		} 

		public void Setup(object otaTDConn, IRulesetContext rulesetContext, string almModule, Dictionary<string, string> parameters)
        {
            _otaTDConn = (TDConnection)otaTDConn;

            this.parameters = parameters;
            this.rulesetContext = rulesetContext;
            _almHelper = ((IALMSystemSupport)rulesetContext.SystemSupport).AlmHelper;
            
            currentlySelected = parameters["currentlySelected"];
            targetListVariable = parameters["targetListVariable"];
            allowEmpty = bool.Parse(parameters["allowEmpty"]);
            allowRemoveCurrent = bool.Parse(parameters["allowRemoveCurrent"]);
            showGroupFilter = bool.Parse(parameters["showGroupFilter"]);
            excludeGroups = parameters["excludeGroups"];

            GatherUsersAndGroups();

            if (showGroupFilter)
            {
                cboGroups.Items.AddRange(groupUserInfo.Keys.ToArray());
            }
            else
            {
                cboGroups.Items.Add(ALL_GROUPS);
                lblGroups.Visible = false;
                cboGroups.Visible = false;
                int bottomSearchWindow = lvFromUsers.Top + lvFromUsers.Height;
                int newHeight = bottomSearchWindow - lblGroups.Top;
                lvFromUsers.Top = lblGroups.Top;
                lvFromUsers.Height = newHeight;
            }

            if (!allowRemoveCurrent)
            {
                txtPreSelected.Text = currentlySelected;
                uiCurrentlySelected.AddRange(currentlySelected.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries));
            }
            else
            {
                txtPreSelected.Visible = false;
                int bottomSelected = lvSelectedUsers.Top + lvSelectedUsers.Height;
                int newHeight = bottomSelected - txtPreSelected.Top;
                lvSelectedUsers.Height = newHeight;
                lvSelectedUsers.Top = txtPreSelected.Top;
               
                foreach (string userId in currentlySelected.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
                {
                    AlmUserInfo userInfo = userList.Where(o => o.UserId.Equals(userId)).FirstOrDefault();
                    if (userInfo != null)
                    {
                        uiCurrentlySelected.Add(userId);
                        ListViewItem lvi = lvSelectedUsers.Items.Add(userInfo.UserId);
                        lvi.SubItems.Add(userInfo.UserFullName);
                    }
                }
            }

            enableOkButton();
            cboGroups.Text = ALL_GROUPS;
        }


        CustomDialogResult ICustomUI.ShowDialog()
        {
            switch (this.ShowDialog())
            {
                case DialogResult.OK:
                    return CustomDialogResult.Success;
                default:
                    return CustomDialogResult.Failure;
            }
        }

        private void GatherUsersAndGroups()
        {
            userList = _almHelper.GetProjectUsers();
            groups = _almHelper.GetProjectGroups();
            foreach (string group in excludeGroups.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
            {
                if (groups.Contains(group)) groups.Remove(group);
            }

            groupUserInfo.Clear();
            groupUserInfo.Add(ALL_GROUPS, new List<AlmUserInfo>());
            foreach (string group in groups)
                groupUserInfo.Add(group, new List<AlmUserInfo>());

            foreach (AlmUserInfo user in userList)
            {
                groupUserInfo[ALL_GROUPS].Add(user);
                    
                foreach (string group in user.Groups)
                {
                    if (groupUserInfo.ContainsKey(group))
                    {
                        groupUserInfo[group].Add(user);
                    }
                }
            }
        }

        void btnOk_Click(object sender, EventArgs e)
        {
            string theValue = string.Join(",", uiCurrentlySelected);
            if (theValue.Length == 0) theValue = "#EMPTY#";

            rulesetContext.SetVariable(targetListVariable + "_VAR", theValue, RulesetVarType.Local);

            DialogResult = DialogResult.OK;
            this.Close();
        }

        void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            this.Close();
        }

        void btnSelect_Click(object sender, EventArgs e)
        {
            if (lvFromUsers.SelectedItems.Count > 0)
            {
                foreach (ListViewItem lvi in lvFromUsers.SelectedItems)
                {
                    ListViewItem newLvi = lvSelectedUsers.Items.Add(lvi.Text);
                    newLvi.SubItems.Add(lvi.SubItems[1].Text);
                    uiCurrentlySelected.Add(lvi.Text);                    
                }
                for (int i = lvFromUsers.SelectedItems.Count - 1; i >= 0; i--)
                        lvFromUsers.Items.Remove(lvFromUsers.SelectedItems[i]);
            }

            enableOkButton();
        }

        void btnRemove_Click(object sender, EventArgs e)
        {
            List<AlmUserInfo> filterUserList = groupUserInfo[cboGroups.Text];
            if (lvSelectedUsers.SelectedItems.Count > 0)
            {
                foreach (ListViewItem lvi in lvSelectedUsers.SelectedItems)
                {
                    if (filterUserList.Where(o => o.UserId.Equals(lvi.Text)).Count() > 0)
                    {
                        ListViewItem newLvi = lvFromUsers.Items.Add(lvi.Text);
                        newLvi.SubItems.Add(lvi.SubItems[1].Text);                        
                    }
                    uiCurrentlySelected.Remove(lvi.Text);
                }
                for (int i = lvSelectedUsers.SelectedItems.Count - 1; i >= 0; i--)
                        lvSelectedUsers.Items.Remove(lvSelectedUsers.SelectedItems[i]);
            }

            enableOkButton();            
        }

        private void enableOkButton()
        {
            if (allowEmpty || uiCurrentlySelected.Count > 0)
                btnOk.Enabled = true;
            else btnOk.Enabled = false;
        }

        private void cboGroups_SelectedIndexChanged(object sender, EventArgs e)
        {
            lvFromUsers.Items.Clear();
            List<AlmUserInfo> filterUserList = groupUserInfo[cboGroups.Text];
            foreach (AlmUserInfo user in filterUserList)
            {
                if (!uiCurrentlySelected.Contains(user.UserId))
                {
                    ListViewItem lvi = lvFromUsers.Items.Add(user.UserId);
                    lvi.SubItems.Add(user.UserFullName);
                }
            }
        }


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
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
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnSelect = new System.Windows.Forms.Button();
            this.btnRemove = new System.Windows.Forms.Button();
            this.txtPreSelected = new System.Windows.Forms.TextBox();
            this.lvFromUsers = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.lvSelectedUsers = new System.Windows.Forms.ListView();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.cboGroups = new System.Windows.Forms.ComboBox();
            this.lblGroups = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(582, 323);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(90, 29);
            this.btnOk.TabIndex = 2;
            this.btnOk.Text = "OK";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(678, 323);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(90, 29);
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnSelect
            // 
            this.btnSelect.Location = new System.Drawing.Point(352, 78);
            this.btnSelect.Name = "btnSelect";
            this.btnSelect.Size = new System.Drawing.Size(80, 30);
            this.btnSelect.TabIndex = 6;
            this.btnSelect.Text = "Select ->";
            this.btnSelect.UseVisualStyleBackColor = true;
            this.btnSelect.Click += new System.EventHandler(this.btnSelect_Click);
            // 
            // btnRemove
            // 
            this.btnRemove.Location = new System.Drawing.Point(352, 132);
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.Size = new System.Drawing.Size(80, 30);
            this.btnRemove.TabIndex = 7;
            this.btnRemove.Text = "<- Remove";
            this.btnRemove.UseVisualStyleBackColor = true;
            this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
            // 
            // txtPreSelected
            // 
            this.txtPreSelected.Enabled = false;
            this.txtPreSelected.Location = new System.Drawing.Point(446, 12);
            this.txtPreSelected.Multiline = true;
            this.txtPreSelected.Name = "txtPreSelected";
            this.txtPreSelected.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtPreSelected.Size = new System.Drawing.Size(325, 46);
            this.txtPreSelected.TabIndex = 8;
            // 
            // lvFromUsers
            // 
            this.lvFromUsers.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            this.lvFromUsers.FullRowSelect = true;
            this.lvFromUsers.HideSelection = false;
            this.lvFromUsers.Location = new System.Drawing.Point(12, 55);
            this.lvFromUsers.Name = "lvFromUsers";
            this.lvFromUsers.Size = new System.Drawing.Size(325, 252);
            this.lvFromUsers.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.lvFromUsers.TabIndex = 9;
            this.lvFromUsers.UseCompatibleStateImageBehavior = false;
            this.lvFromUsers.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "User Id";
            this.columnHeader1.Width = 90;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Full Name";
            this.columnHeader2.Width = 214;
            // 
            // lvSelectedUsers
            // 
            this.lvSelectedUsers.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader3,
            this.columnHeader4});
            this.lvSelectedUsers.FullRowSelect = true;
            this.lvSelectedUsers.HideSelection = false;
            this.lvSelectedUsers.Location = new System.Drawing.Point(446, 64);
            this.lvSelectedUsers.Name = "lvSelectedUsers";
            this.lvSelectedUsers.Size = new System.Drawing.Size(325, 243);
            this.lvSelectedUsers.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.lvSelectedUsers.TabIndex = 10;
            this.lvSelectedUsers.UseCompatibleStateImageBehavior = false;
            this.lvSelectedUsers.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "User Id";
            this.columnHeader3.Width = 90;
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = "Full Name";
            this.columnHeader4.Width = 213;
            // 
            // cboGroups
            // 
            this.cboGroups.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboGroups.FormattingEnabled = true;
            this.cboGroups.Location = new System.Drawing.Point(12, 28);
            this.cboGroups.Name = "cboGroups";
            this.cboGroups.Size = new System.Drawing.Size(324, 21);
            this.cboGroups.Sorted = true;
            this.cboGroups.TabIndex = 11;
            this.cboGroups.SelectedIndexChanged += new System.EventHandler(this.cboGroups_SelectedIndexChanged);
            // 
            // lblGroups
            // 
            this.lblGroups.AutoSize = true;
            this.lblGroups.Location = new System.Drawing.Point(12, 12);
            this.lblGroups.Name = "lblGroups";
            this.lblGroups.Size = new System.Drawing.Size(44, 13);
            this.lblGroups.TabIndex = 12;
            this.lblGroups.Text = "Groups:";
            // 
            // DlgManageUserListAlmVerification
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(784, 360);
            this.Controls.Add(this.lblGroups);
            this.Controls.Add(this.cboGroups);
            this.Controls.Add(this.lvSelectedUsers);
            this.Controls.Add(this.lvFromUsers);
            this.Controls.Add(this.txtPreSelected);
            this.Controls.Add(this.btnRemove);
            this.Controls.Add(this.btnSelect);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DlgManageUserListAlmVerification";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Select Users...";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

    }
}
