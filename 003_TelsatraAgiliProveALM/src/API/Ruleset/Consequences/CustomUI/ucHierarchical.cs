/*
 * Compact picker for a hierarchical list value: a label showing the current selection and a "..."
 * button. Clicking the button opens DlgHierarchicalCombo just below the control, seeded with the
 * label text, list name and multi-select flag. On success the chosen items are joined with
 * semicolons into the label and TextChanged is raised, so a host reads the result through Text.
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
    public class ucHierarchical : UserControl
    {
        private Label lbl;
        private Button btn;
        private TDConnection _otaTDConn = null;
        private IRulesetContext _rulesetContext = null;
        private string _almModule = "";
        private string _listName = "";
        private string _value = "";
        private bool _multi = false;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// The initial value goes into the label only after InitializeComponent, because the label
        /// does not exist before that call runs.
        /// </summary>
        public ucHierarchical(TDConnection otaTDConn, IRulesetContext rulesetContext, string almModule, string listName, string value, bool multi)
        {
            _otaTDConn = otaTDConn;
            _rulesetContext = rulesetContext;
            _almModule = almModule;
            _listName = listName;
            _value = value;
            _multi = multi;
            InitializeComponent();
            lbl.Text = _value;
        }

        /// <summary>
        /// Text reads and writes the label itself, so it holds whatever the last dialog selection
        /// or assignment put there.
        /// </summary>
        public override string Text
        {
            get { return lbl.Text; }
            set { lbl.Text = value; }
        }

        private void btn_Click(object sender, EventArgs e)
        {
            // All parameters are strings, so Multi arrives as "True" or "False"; the current text
            // is also stored in the global variable releaseCycleFieldValuesSV before the dialog
            // opens.
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("Value", lbl.Text);
            parameters.Add("ListName", _listName);
            parameters.Add("Multi", _multi.ToString());
            _rulesetContext.SetVariable("releaseCycleFieldValuesSV", lbl.Text, RulesetVarType.Global);

            ICustomUI customUI = new DlgHierarchicalCombo();
            customUI.Setup(_otaTDConn, _rulesetContext, _almModule, parameters);
            ((Form)customUI).Location = PointToScreen(new Point(0, Height));
            // The dialog has already been placed at the control's bottom-left corner in screen
            // coordinates and now runs modally; any result other than Success leaves the label
            // unchanged.
            CustomDialogResult result = customUI.ShowDialog();
            if (result == CustomDialogResult.Success)
            {
                // Selected items A and B become "A;B"; an empty selection yields an empty label.
                string selected = string.Join(";", ((DlgHierarchicalCombo)customUI)._selectedItems);
                lbl.Text = selected;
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
            // ucHierarchical
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BorderStyle = BorderStyle.FixedSingle;
            this.Controls.Add(this.btn);
            this.Controls.Add(this.lbl);
            this.Name = "ucRelease";
            this.Size = new Size(305, 22);
            this.ResumeLayout(false);
        }
    }
}
