using System.Collections.Generic;
using System.Windows.Forms;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.Data.Model;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.UI;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.CustomUI
{
    /// <summary>
    /// Lists the project's users with their e-mail and groups.
    /// </summary>
    public class DlgViewUsers : Form, ICustomUI
    {
        internal ListView lvUsers = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };

        public DlgViewUsers()
        {
            Text = "Users and Groups";
            Width = 700; Height = 450;
            foreach (string column in new[] { "User", "Full Name", "E-mail", "Groups" })
                lvUsers.Columns.Add(column, 160);
            var btnOk = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            Controls.Add(lvUsers);
            Controls.Add(btnOk);
            AcceptButton = btnOk;
        }

        public void Setup(object otaTDConn, IRulesetContext rulesetContext, string almModule, Dictionary<string, string> parameters)
        {
            var support = (IALMSystemEntitySupport)rulesetContext.GetRulesetEntity(almModule).SystemEntitySupport;
            foreach (AlmUserInfo user in support.ALMSystemSupport.GetProjectUsers())
                lvUsers.Items.Add(new ListViewItem(new[] { user.UserId, user.UserFullName, user.Email, string.Join(", ", user.Groups) }));
        }

        CustomDialogResult ICustomUI.ShowDialog()
        {
            return ShowDialog() == DialogResult.OK ? CustomDialogResult.Success : CustomDialogResult.Failure;
        }
    }
}
