using System.Collections.Generic;
using System.Windows.Forms;
using Newtonsoft.Json;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.UI;
using Telsatra.AgiliProve.Core.API.Models;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.CustomUI
{
    /// <summary>
    /// Shows the lifecycle of an entity: the global variables EntityLifecycleItems (JSON, in date order),
    /// EntityType, Name and Id, set by EntityLifecycleReportVerification.
    /// </summary>
    public class DlgLifecycleReport : Form, ICustomUI
    {
        internal ListView lvItems = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };

        public DlgLifecycleReport()
        {
            Width = 800; Height = 500;
            lvItems.Columns.Add("Date", 150);
            lvItems.Columns.Add("User", 120);
            lvItems.Columns.Add("Type", 120);
            lvItems.Columns.Add("Description", 380);
            var btnOk = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            Controls.Add(lvItems);
            Controls.Add(btnOk);
            AcceptButton = btnOk;
        }

        public void Setup(object otaTDConn, IRulesetContext rulesetContext, string almModule, Dictionary<string, string> parameters)
        {
            Text = $"Lifecycle of {rulesetContext.GetVariable("EntityType", RulesetVarType.Global)} {rulesetContext.GetVariable("Id", RulesetVarType.Global)}: {rulesetContext.GetVariable("Name", RulesetVarType.Global)}";
            var items = JsonConvert.DeserializeObject<List<EntityLifecycleItem>>(rulesetContext.GetVariable("EntityLifecycleItems", RulesetVarType.Global));
            foreach (EntityLifecycleItem item in items)
                lvItems.Items.Add(new ListViewItem(new[] { item.Date.ToLocalTime().ToString("g"), item.User, item.Type, item.Description }));
        }

        CustomDialogResult ICustomUI.ShowDialog()
        {
            return ShowDialog() == DialogResult.OK ? CustomDialogResult.Success : CustomDialogResult.Failure;
        }
    }
}
