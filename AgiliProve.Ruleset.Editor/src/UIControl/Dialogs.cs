using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Models.Ruleset;

namespace Telsatra.AgiliProve.Ruleset.Editor.UIControl
{
    /// <summary>
    /// Asks for one line of text; Ok tells whether it was confirmed.
    /// </summary>
    public class DlgInputBox : Form
    {
        private Label lblPrompt = new Label { Dock = DockStyle.Top, Height = 24 };
        private TextBox txtData = new TextBox { Dock = DockStyle.Top };

        public bool Ok { get; private set; }

        public string Data
        {
            get { return txtData.Text; }
        }

        public DlgInputBox()
        {
            Width = 420;
            Height = 130;
            StartPosition = FormStartPosition.CenterParent;
            Button btnOk = new Button { Text = "OK", Dock = DockStyle.Bottom };
            btnOk.Click += (s, e) => { Ok = true; Close(); };
            AcceptButton = btnOk;
            Controls.Add(btnOk);
            Controls.Add(txtData);
            Controls.Add(lblPrompt);
        }

        public void Setup(string title, string prompt, string data)
        {
            Text = title;
            lblPrompt.Text = prompt;
            txtData.Text = data;
        }
    }

    /// <summary>
    /// Picks a condition, consequence or verification type from those offered for a system and
    /// ruleset entity type; null when cancelled.
    /// </summary>
    public class DlgFindCsqCondVer : Form
    {
        private IRulesetContext rulesetContext;
        private ListBox lstTypes = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
        private Label lblDesc = new Label { Dock = DockStyle.Bottom, Height = 48 };

        public DlgFindCsqCondVer(IRulesetContext rulesetContext)
        {
            this.rulesetContext = rulesetContext;
            Width = 480;
            Height = 420;
            StartPosition = FormStartPosition.CenterParent;
            Button btnOk = new Button { Text = "Find", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            lstTypes.SelectedIndexChanged += (s, e) => lblDesc.Text = lstTypes.SelectedItem == null ? "" : ((CShortDescLongDescObject)lstTypes.SelectedItem).longDesc;
            lstTypes.DoubleClick += (s, e) => { DialogResult = DialogResult.OK; };
            AcceptButton = btnOk;
            Controls.Add(lstTypes);
            Controls.Add(lblDesc);
            Controls.Add(btnOk);
        }

        public Type getConditionClass(string system, string rulesetEntityType)
        {
            return Pick("Find Condition", rulesetContext.ConditionUtil.GetListOfConditions(system, rulesetEntityType), rulesetContext.ConditionUtil.GetConditionType);
        }

        public Type getConsequenceClass(string system, string rulesetEntityType)
        {
            return Pick("Find Consequence", rulesetContext.ConsequenceUtil.GetListOfConsequences(system, rulesetEntityType), rulesetContext.ConsequenceUtil.GetConsequenceType);
        }

        public Type getVerificationClass(string system, string rulesetEntityType)
        {
            return Pick("Find Verification", rulesetContext.VerificationUtil.GetListOfVerifications(system, rulesetEntityType), rulesetContext.VerificationUtil.GetVerificationType);
        }

        private Type Pick(string title, List<CShortDescLongDescObject> types, Func<CShortDescLongDescObject, Type> typeOf)
        {
            Text = title;
            lstTypes.Items.Clear();
            lstTypes.Items.AddRange(types.ToArray());
            if (ShowDialog() == DialogResult.OK && lstTypes.SelectedItem != null)
                return typeOf((CShortDescLongDescObject)lstTypes.SelectedItem);
            return null;
        }
    }
}
