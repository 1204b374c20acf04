/*
 * Compact picker for release-cycle values: a label with the current value and a "..." button that
 * opens DlgReleaseCycleCombo just below the control. Values travel through the global ruleset
 * variable releaseCycleFieldValuesSV: the label text is stored there before the dialog opens, and
 * on success it is read back into the label, removed, and TextChanged is raised.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.CustomUI;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.UI;
using Mercury.TD.Client.Ota.QC9;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Consequences.CustomUI
{
    public class ucReleaseCycle : UserControl
    {
        private Label lbl;
        private Button btn;
        private TDConnection _otaTDConn = null;
        private IRulesetContext _rulesetContext = null;
        private string _almModule = "";
        private bool _multi = true;
        private System.ComponentModel.IContainer components = null;

        public ucReleaseCycle(TDConnection otaTDConn, IRulesetContext rulesetContext, string almModule, bool multi)
        {
            _otaTDConn = otaTDConn;
            _rulesetContext = rulesetContext;
            _almModule = almModule;
            InitializeComponent();
            // _multi is assigned after InitializeComponent, which does not read it, so this order
            // has no effect on layout.
            _multi = multi;
        }

        public override string Text
        {
            get { return lbl.Text; }
            set { lbl.Text = value; }
        }

        private void btn_Click(object sender, EventArgs e)
        {
            // Only the variable name and Multi are sent, with no Folder entry; the entry keyed
            // releaseCycleFieldValuesSV names the shared variable rather than holding a value.
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("releaseCycleFieldValuesSV", "releaseCycleFieldValuesSV");
            parameters.Add("Multi", _multi.ToString());
            _rulesetContext.SetVariable("releaseCycleFieldValuesSV", lbl.Text, RulesetVarType.Global);

            ICustomUI customUI = new DlgReleaseCycleCombo();
            customUI.Setup(_otaTDConn, _rulesetContext, _almModule, parameters);
            ((Form)customUI).Location = PointToScreen(new Point(0, Height));
            CustomDialogResult result = customUI.ShowDialog();
            if (result == CustomDialogResult.Success)
            {
                string values = _rulesetContext.GetVariable("releaseCycleFieldValuesSV", RulesetVarType.Global);
                // The variable is removed once read, so a later picker starts from the label text
                // it stores itself.
                _rulesetContext.RemoveVariable("releaseCycleFieldValuesSV", RulesetVarType.Global);
                lbl.Text = values;
                OnTextChanged(e);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lbl = new Label();
            this.btn = new Button();
            this.SuspendLayout();
            // 
            // lbl
            // 
            this.lbl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.lbl.Location = new Point(3, 0);
            this.lbl.Name = "lbl";
            this.lbl.Size = new Size(266, 21);
            this.lbl.TabIndex = 0;
            this.lbl.Text = "label1";
            this.lbl.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // btn
            // 
            this.btn.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            this.btn.Location = new Point(275, 0);
            this.btn.Name = "btn";
            this.btn.Size = new Size(27, 21);
            this.btn.TabIndex = 1;
            this.btn.Text = "...";
            this.btn.UseVisualStyleBackColor = true;
            this.btn.Click += new EventHandler(this.btn_Click);
            // 
            // ucReleaseCycle
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BorderStyle = BorderStyle.FixedSingle;
            this.Controls.Add(this.btn);
            this.Controls.Add(this.lbl);
            this.Name = "ucReleaseCycle";
            this.Size = new Size(305, 22);
            this.ResumeLayout(false);
        }
    }
}
