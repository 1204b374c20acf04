using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Newtonsoft.Json;
using Telsatra.AgiliProve.ALM.Data.Model;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.UI;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.CustomUI
{
    /// <summary>
    /// Lets the user pick one user of "UserList" (set by SelectUserVerification) and stores the user id in the
    /// transaction variable "SelectedUser", which lets the verification pass.
    /// </summary>
    public class DlgSelectUser : Form, ICustomUI
    {
        private IRulesetContext _rulesetContext = null;
        internal ListBox lbUsers = new ListBox { Dock = DockStyle.Fill };
        internal Button btnOk = new Button { Text = "OK", Dock = DockStyle.Bottom };

        public DlgSelectUser()
        {
            Width = 400; Height = 450;
            Controls.Add(lbUsers);
            Controls.Add(btnOk);
            var btnCancel = new Button { Text = "Cancel", Dock = DockStyle.Bottom, DialogResult = DialogResult.Cancel };
            Controls.Add(btnCancel);
            CancelButton = btnCancel;
            btnOk.Click += BtnOk_Click;
        }

        public void Setup(object otaTDConn, IRulesetContext rulesetContext, string almModule, Dictionary<string, string> parameters)
        {
            _rulesetContext = rulesetContext;
            Text = parameters.TryGetValue("UserListTitle", out string title) && title.Length > 0 ? title : "Select User";
            foreach (AlmUserInfo user in JsonConvert.DeserializeObject<List<AlmUserInfo>>(parameters["UserList"]))
                lbUsers.Items.Add(user);
        }

        private void BtnOk_Click(object sender, EventArgs e)
        {
            AlmUserInfo user = lbUsers.SelectedItem as AlmUserInfo;
            if (user == null)
            {
                MessageBox.Show(this, "Please select a user", Text);
                return;
            }
            _rulesetContext.SetVariable("SelectedUser", user.UserId, RulesetVarType.Transaction);
            DialogResult = DialogResult.OK;
        }

        CustomDialogResult ICustomUI.ShowDialog()
        {
            return ShowDialog() == DialogResult.OK ? CustomDialogResult.Success : CustomDialogResult.Failure;
        }
    }
}
