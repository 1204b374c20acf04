using System.Collections.Generic;
using System.Windows.Forms;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.UI;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.CustomUI
{
    /// <summary>
    /// About box: lists the global variables that AboutBoxVerification sets before it asks for this dialog.
    /// </summary>
    public class DlgAboutBox : Form, ICustomUI
    {
        private static readonly string[] VariableNames = { "AssemblyVersion", "ConfigName", "ConfigVersion", "CustomHash", "PublishDate",
            "QCScriptVersion", "ProcessId", "AlmSessionId", "EngineLocation", "PlugInLocation", "ProjectPUID" };

        internal ListView lvInfo = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };

        public DlgAboutBox()
        {
            Text = "About AgiliProve";
            Width = 600; Height = 360;
            lvInfo.Columns.Add("Name", 150);
            lvInfo.Columns.Add("Value", 420);
            var btnOk = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            Controls.Add(lvInfo);
            Controls.Add(btnOk);
            AcceptButton = btnOk;
        }

        public void Setup(object otaTDConn, IRulesetContext rulesetContext, string almModule, Dictionary<string, string> parameters)
        {
            foreach (string name in VariableNames)
                lvInfo.Items.Add(new ListViewItem(new[] { name, rulesetContext.GetVariable(name, RulesetVarType.Global) }));
        }

        CustomDialogResult ICustomUI.ShowDialog()
        {
            return ShowDialog() == DialogResult.OK ? CustomDialogResult.Success : CustomDialogResult.Failure;
        }
    }
}
