using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.CustomUI
{
    /// <summary>
    /// Collects an e-mail: To and Cc users (comma-joined, picked with DlgEmailRecipients), subject,
    /// comments and whether to send attachments. The parameters name the variables; their values
    /// fill the form, and OK writes the entries back to them.
    /// </summary>
    public class DlgEmail : DlgOkCancel
    {
        private static readonly string[] Keys = { "toUsersSV", "ccUsersSV", "SubjectSV", "CommentsSV" };
        private TextBox[] txtFields = new TextBox[4];
        private CheckBox chkAttachments = new CheckBox { Text = "Include Attachments", AutoSize = true };

        public DlgEmail() : base("E-mail")
        {
            TableLayoutPanel tbl = new TableLayoutPanel { ColumnCount = 2, RowCount = 6 };
            tbl.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 80));
            tbl.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            string[] labels = { "To:", "Cc:", "Subject:", "Comments:" };
            for (int i = 0; i < 4; i++)
            {
                txtFields[i] = new TextBox { Dock = DockStyle.Fill, Multiline = i == 3, ScrollBars = i == 3 ? ScrollBars.Vertical : ScrollBars.None };
                tbl.RowStyles.Add(i == 3 ? new RowStyle(SizeType.Percent, 100) : new RowStyle(SizeType.Absolute, 28));
                tbl.Controls.Add(new Label { Text = labels[i], AutoSize = true }, 0, i);
                tbl.Controls.Add(txtFields[i], 1, i);
            }
            Button btnRecipients = new Button { Text = "Recipients...", AutoSize = true };
            btnRecipients.Click += btnRecipients_Click;
            tbl.Controls.Add(chkAttachments, 1, 4);
            tbl.Controls.Add(btnRecipients, 1, 5);
            AddContent(tbl);
        }

        public override void Setup(object otaTDConn, IRulesetContext rulesetContext, string almModule, Dictionary<string, string> parameters)
        {
            base.Setup(otaTDConn, rulesetContext, almModule, parameters);
            for (int i = 0; i < 4; i++) txtFields[i].Text = rulesetContext.GetVariable(parameters[Keys[i]]);
            bool.TryParse(rulesetContext.GetVariable(parameters["AttachmentsSV"]), out bool attachments);
            chkAttachments.Checked = attachments;
        }

        private void btnRecipients_Click(object sender, EventArgs e)
        {
            DlgEmailRecipients dlg = new DlgEmailRecipients(AlmHelper, txtFields[0].Text, txtFields[1].Text);
            if (dlg.ShowDialog(this) == DialogResult.OK)
            {
                txtFields[0].Text = dlg.ToUsers;
                txtFields[1].Text = dlg.CcUsers;
            }
        }

        protected override bool Accept()
        {
            for (int i = 0; i < 4; i++) _rulesetContext.SetVariable(_parameters[Keys[i]], txtFields[i].Text, RulesetVarType.Local);
            _rulesetContext.SetVariable(_parameters["AttachmentsSV"], chkAttachments.Checked.ToString(), RulesetVarType.Local);
            return true;
        }
    }
}
