using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Mercury.TD.Client.Ota.QC9;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.Data;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.UI;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.CustomUI
{
    /// <summary>
    /// The plain frame of the dialogs that have no designer file: the content fills the form above
    /// an OK and a Cancel button. OK first asks Accept; false keeps the dialog open.
    /// </summary>
    public class DlgOkCancel : Form, ICustomUI
    {
        protected TDConnection _otaTDConn = null;
        protected IRulesetContext _rulesetContext = null;
        protected string _almModule = null;
        protected Dictionary<string, string> _parameters = null;
        protected Button btnOK = new Button { Text = "OK", Dock = DockStyle.Right };
        protected Button btnCancel = new Button { Text = "Cancel", Dock = DockStyle.Right, DialogResult = DialogResult.Cancel };

        public DlgOkCancel(string title)
        {
            Text = title;
            Size = new Size(520, 420);
            StartPosition = FormStartPosition.CenterScreen;
            Panel pnlButtons = new Panel { Dock = DockStyle.Bottom, Height = 32, Padding = new Padding(4) };
            pnlButtons.Controls.Add(btnOK);
            pnlButtons.Controls.Add(btnCancel);
            Controls.Add(pnlButtons);
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            btnOK.Click += (s, e) => { if (Accept()) { DialogResult = DialogResult.OK; Close(); } };
        }

        /// <summary>Puts the content above the buttons, filling the form.</summary>
        protected void AddContent(Control content)
        {
            content.Dock = DockStyle.Fill;
            Controls.Add(content);
            content.BringToFront();
        }

        protected IAlmHelper AlmHelper => ((IALMSystemSupport)_rulesetContext.SystemSupport).AlmHelper;

        public virtual void Setup(object otaTDConn, IRulesetContext rulesetContext, string almModule, Dictionary<string, string> parameters)
        {
            _otaTDConn = (TDConnection)otaTDConn;
            _rulesetContext = rulesetContext;
            _almModule = almModule;
            _parameters = parameters;
        }

        /// <summary>Takes the entries over when OK is pressed; false keeps the dialog open.</summary>
        protected virtual bool Accept() => true;

        protected virtual CustomDialogResult ShowCustomUI() => ShowDialog() == DialogResult.OK ? CustomDialogResult.Success : CustomDialogResult.Failure;

        CustomDialogResult ICustomUI.ShowDialog() => ShowCustomUI();
    }
}
