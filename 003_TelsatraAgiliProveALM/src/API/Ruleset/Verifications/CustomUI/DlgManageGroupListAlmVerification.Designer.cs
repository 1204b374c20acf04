using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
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
    public class DlgManageGroupListAlmVerification : Form, ICustomUI
    {
        private IAlmHelper _almHelper;


        private Button btnOk;
        private ListBox lstFromGroups;
        private ListBox lstSelectedGroups;
        private Button btnCancel;
        private Button btnSelect;
        private Button btnRemove;
        private TextBox txtPreSelected;

        private List<string> groupList = null;
        private string currentlySelected = "";
        private string targetListVariable = "";
        private bool allowDuplicates = true;
        private bool allowEmpty = true;
        private bool allowRemoveCurrent = true;
        private string includeGroups = "";
        private string excludeGroups = "";

        private Dictionary<string, string> parameters = null;
        private IRulesetContext rulesetContext = null;
        private TDConnection _otaTDConn = null;


		/// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public DlgManageGroupListAlmVerification()
		{
			InitializeComponent();		
		} 

		public void Setup(object otaTDConn, IRulesetContext rulesetContext, string almModule, Dictionary<string, string> parameters)
        {
            _otaTDConn = (TDConnection)otaTDConn;
            _almHelper = ((IALMSystemSupport)rulesetContext.SystemSupport).AlmHelper;

            this.parameters = parameters;
            this.rulesetContext = rulesetContext;

            string title = parameters["title"];
            if (!string.IsNullOrEmpty(title)) this.Text = title;

            currentlySelected = parameters["currentlySelected"];
            targetListVariable = parameters["targetListVariable"];
            allowDuplicates = bool.Parse(parameters["allowDuplicates"]);
            allowEmpty = bool.Parse(parameters["allowEmpty"]);
            allowRemoveCurrent = bool.Parse(parameters["allowRemoveCurrent"]);
            includeGroups = parameters["includeGroups"];
            excludeGroups = parameters["excludeGroups"];

            List<string> allGroups = _almHelper.GetProjectGroups();

            if (includeGroups.Length > 0)
            {
                groupList = new List<string>();
                foreach (string group in includeGroups.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
                {
                    if (allGroups.Contains(group)) groupList.Add(group);
                }
            }
            else
            {
                groupList = allGroups;
                foreach (string group in excludeGroups.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
                {
                    if (groupList.Contains(group)) groupList.Remove(group);
                }
            }
            List<string> copyList;
            if (allowDuplicates)
            {
                copyList = new List<string>(groupList);
            }
            else
            {
                copyList = new List<string>();
                copyList.AddRange(groupList.Where(o => !currentlySelected.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).Contains(o)).ToList());
            }

            foreach (string group in copyList)
            {
                lstFromGroups.Items.Add(group);
            }


            if (!allowRemoveCurrent)
            {
                txtPreSelected.Text = currentlySelected;
            }
            else
            {
                txtPreSelected.Visible = false;
                lstSelectedGroups.Height = txtPreSelected.Height + lstSelectedGroups.Height;
                lstSelectedGroups.Top = txtPreSelected.Top;
                foreach (string group in currentlySelected.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
                {
                    lstSelectedGroups.Items.Add(group);
                }
            }

            enableOkButton();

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

        void btnOk_Click(object sender, EventArgs e)
        {
            StringBuilder sb = new StringBuilder();
            string delim = "";
            if (!allowRemoveCurrent)
            {
                sb.Append(txtPreSelected.Text);
                if (sb.Length > 0) delim = ",";
            }
            foreach (object group in lstSelectedGroups.Items)
            {
                sb.Append(delim + group.ToString());
                delim = ",";
            }

            if (sb.Length == 0) sb.Append("#EMPTY#");

            rulesetContext.SetVariable(targetListVariable + "_VAR", sb.ToString(), RulesetVarType.Local);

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
            if (lstFromGroups.SelectedItems.Count > 0)
            {
                foreach (object group in lstFromGroups.SelectedItems)
                {
                    lstSelectedGroups.Items.Add(group.ToString());
                }

                if (!allowDuplicates)
                {
                    for (int i = lstFromGroups.SelectedItems.Count - 1; i >= 0; i--)
                        lstFromGroups.Items.Remove(lstFromGroups.SelectedItems[i]);
                }
            }

            enableOkButton();
        }

        void btnRemove_Click(object sender, EventArgs e)
        {
            if (lstSelectedGroups.SelectedItems.Count > 0)
            {
                if (!allowDuplicates)
                {
                    foreach (object group in lstSelectedGroups.SelectedItems)
                    {
                        lstFromGroups.Items.Add(group.ToString());
                    }
                }

                for (int i = lstSelectedGroups.SelectedItems.Count - 1; i >= 0; i--)
                    lstSelectedGroups.Items.Remove(lstSelectedGroups.SelectedItems[i]);
            }

            enableOkButton();
        }

        private void enableOkButton()
        {
            if (allowEmpty || txtPreSelected.Text.Length > 0 || lstSelectedGroups.Items.Count > 0)
                btnOk.Enabled = true;
            else btnOk.Enabled = false;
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
            this.lstFromGroups = new System.Windows.Forms.ListBox();
            this.lstSelectedGroups = new System.Windows.Forms.ListBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnSelect = new System.Windows.Forms.Button();
            this.btnRemove = new System.Windows.Forms.Button();
            this.txtPreSelected = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(322, 323);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(90, 29);
            this.btnOk.TabIndex = 2;
            this.btnOk.Text = "OK";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // lstFromGroups
            // 
            this.lstFromGroups.FormattingEnabled = true;
            this.lstFromGroups.Location = new System.Drawing.Point(12, 12);
            this.lstFromGroups.Name = "lstFromGroups";
            this.lstFromGroups.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.lstFromGroups.Size = new System.Drawing.Size(188, 303);
            this.lstFromGroups.Sorted = true;
            this.lstFromGroups.TabIndex = 3;
            // 
            // lstSelectedGroups
            // 
            this.lstSelectedGroups.FormattingEnabled = true;
            this.lstSelectedGroups.Location = new System.Drawing.Point(320, 69);
            this.lstSelectedGroups.Name = "lstSelectedGroups";
            this.lstSelectedGroups.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.lstSelectedGroups.Size = new System.Drawing.Size(188, 238);
            this.lstSelectedGroups.Sorted = true;
            this.lstSelectedGroups.TabIndex = 4;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(418, 323);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(90, 29);
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnSelect
            // 
            this.btnSelect.Location = new System.Drawing.Point(222, 78);
            this.btnSelect.Name = "btnSelect";
            this.btnSelect.Size = new System.Drawing.Size(73, 30);
            this.btnSelect.TabIndex = 6;
            this.btnSelect.Text = "Select ->";
            this.btnSelect.UseVisualStyleBackColor = true;
            this.btnSelect.Click += new System.EventHandler(this.btnSelect_Click);
            // 
            // btnRemove
            // 
            this.btnRemove.Location = new System.Drawing.Point(222, 132);
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.Size = new System.Drawing.Size(73, 30);
            this.btnRemove.TabIndex = 7;
            this.btnRemove.Text = "<- Remove";
            this.btnRemove.UseVisualStyleBackColor = true;
            this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
            // 
            // txtPreSelected
            // 
            this.txtPreSelected.Enabled = false;
            this.txtPreSelected.Location = new System.Drawing.Point(320, 12);
            this.txtPreSelected.Multiline = true;
            this.txtPreSelected.Name = "txtPreSelected";
            this.txtPreSelected.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtPreSelected.Size = new System.Drawing.Size(187, 46);
            this.txtPreSelected.TabIndex = 8;
            // 
            // DlgSelectGroups
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(527, 360);
            this.Controls.Add(this.txtPreSelected);
            this.Controls.Add(this.btnRemove);
            this.Controls.Add(this.btnSelect);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.lstSelectedGroups);
            this.Controls.Add(this.lstFromGroups);
            this.Controls.Add(this.btnOk);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DlgSelectGroups";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Select Groups...";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
