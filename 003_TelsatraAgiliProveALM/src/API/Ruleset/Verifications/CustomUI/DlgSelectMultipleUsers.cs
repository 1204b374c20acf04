using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;
using Telsatra.AgiliProve.ALM.Data.Model;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.CustomUI
{
    /// <summary>
    /// Lists the users sent as JSON ("UserList") with a check box each; those in "initiallySelected"
    /// ("id1,id2") start checked. OK writes the checked ids, comma-joined, to "targetVariable".
    /// </summary>
    public class DlgSelectMultipleUsers : DlgOkCancel
    {
        private ListView lvUsers = new ListView { View = View.Details, CheckBoxes = true, FullRowSelect = true };

        public DlgSelectMultipleUsers() : base("Select Users")
        {
            lvUsers.Columns.Add("User", 150);
            lvUsers.Columns.Add("Full Name", 300);
            AddContent(lvUsers);
        }

        public override void Setup(object otaTDConn, IRulesetContext rulesetContext, string almModule, Dictionary<string, string> parameters)
        {
            base.Setup(otaTDConn, rulesetContext, almModule, parameters);
            Text = parameters["dialogTitle"];
            List<string> selected = parameters["initiallySelected"].Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).Select(u => u.Trim()).ToList();
            foreach (AlmUserInfo user in JsonConvert.DeserializeObject<List<AlmUserInfo>>(parameters["UserList"]))
            {
                ListViewItem item = lvUsers.Items.Add(user.UserId);
                item.SubItems.Add(user.UserFullName);
                item.Checked = selected.Contains(user.UserId);
            }
        }

        protected override bool Accept()
        {
            IEnumerable<string> ids = lvUsers.Items.Cast<ListViewItem>().Where(i => i.Checked).Select(i => i.Text);
            _rulesetContext.SetVariable(_parameters["targetVariable"], string.Join(",", ids), RulesetVarType.Local);
            return true;
        }
    }
}
