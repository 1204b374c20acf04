using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;
using Telsatra.AgiliProve.ALM.Data.Model;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.UI;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.CustomUI
{
    /// <summary>
    /// One user choice per group of "groupList" (members of that group), as SelectUsersForGroupsVerification asks.
    /// OK stores the chosen user ids, comma separated, in the transaction variable
    /// "&lt;userEmailVariable&gt;_&lt;groupList&gt;", or "#SKIP#" when no one is chosen. "required" (True, or a list
    /// of groups) makes a choice necessary; "allowUserMultiple" False refuses one user for two groups.
    /// </summary>
    public class DlgSelectUsersForGroups : Form, ICustomUI
    {
        private IRulesetContext _rulesetContext = null;
        private Dictionary<string, string> _parameters = null;
        internal Dictionary<string, ComboBox> groupCombos = new Dictionary<string, ComboBox>();
        private TableLayoutPanel tlpGroups = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoScroll = true };

        public DlgSelectUsersForGroups()
        {
            Text = "Select Users";
            Width = 500; Height = 350;
            var btnOk = new Button { Text = "OK", Dock = DockStyle.Bottom };
            var btnCancel = new Button { Text = "Cancel", Dock = DockStyle.Bottom, DialogResult = DialogResult.Cancel };
            btnOk.Click += BtnOk_Click;
            Controls.Add(tlpGroups);
            Controls.Add(btnOk);
            Controls.Add(btnCancel);
            CancelButton = btnCancel;
        }

        public void Setup(object otaTDConn, IRulesetContext rulesetContext, string almModule, Dictionary<string, string> parameters)
        {
            _rulesetContext = rulesetContext;
            _parameters = parameters;
            List<AlmUserInfo> users = JsonConvert.DeserializeObject<List<AlmUserInfo>>(parameters["userList"]);
            bool showGroup = bool.Parse(parameters["showGroup"]);
            foreach (string group in parameters["groupList"].Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).Select(o => o.Trim()))
            {
                var combo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 300 };
                combo.Items.AddRange(users.Where(o => o.Groups.Contains(group)).ToArray());
                tlpGroups.Controls.Add(new Label { Text = showGroup ? group : "User", AutoSize = true });
                tlpGroups.Controls.Add(combo);
                groupCombos[group] = combo;
            }
        }

        private bool IsRequired(string group)
        {
            string required = _parameters["required"];
            return bool.TryParse(required, out bool all) ? all : required.Split(',').Select(o => o.Trim()).Contains(group);
        }

        private void BtnOk_Click(object sender, EventArgs e)
        {
            foreach (var pair in groupCombos.Where(o => o.Value.SelectedItem == null && IsRequired(o.Key)))
            {
                MessageBox.Show(this, $"Please select a user for {pair.Key}", Text);
                return;
            }
            List<string> userIds = groupCombos.Values.Where(o => o.SelectedItem != null).Select(o => ((AlmUserInfo)o.SelectedItem).UserId).ToList();
            if (!bool.Parse(_parameters["allowUserMultiple"]) && userIds.Distinct().Count() < userIds.Count)
            {
                MessageBox.Show(this, "A user can't be selected for more than one group", Text);
                return;
            }
            string value = userIds.Count == 0 ? "#SKIP#" : string.Join(",", userIds.Distinct());
            _rulesetContext.SetVariable(_parameters["userEmailVariable"] + "_" + _parameters["groupList"], value, RulesetVarType.Transaction);
            DialogResult = DialogResult.OK;
        }

        CustomDialogResult ICustomUI.ShowDialog()
        {
            return ShowDialog() == DialogResult.OK ? CustomDialogResult.Success : CustomDialogResult.Failure;
        }
    }
}
