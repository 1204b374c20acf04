/*
 * Lists the ruleset context's local, transaction and global variables with their values, filtered
 * by name, and copies a chosen name to the clipboard wrapped in # marks. The constructor reads all
 * values once, so the list is a snapshot from when the form opened. UpdateListView rebuilds the
 * rows from that snapshot whenever the filter text changes, and the filter is kept in settings
 * between openings.
 */
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Properties;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Telsatra.AgiliProve.ALM.API.ScriptParams
{
    public partial class FrmShowVariables : Form
    {
        public FrmShowVariables(IRulesetContext rulesetContext)
        {
            InitializeComponent();

            // Scopes are read in turn; a name listed in two scopes gets two rows, both with the
            // value GetVariableNoScriptRun returns for that name, since the call takes no scope.
            foreach (var n in rulesetContext.GetVariableNames( RulesetVarType.Local))
            {
                var v = rulesetContext.GetVariableNoScriptRun(n);
                _varInfo.Add(new VariableInfo(RulesetVarType.Local, n, v));
            }
            foreach (var n in rulesetContext.GetVariableNames(RulesetVarType.Transaction))
            {
                var v = rulesetContext.GetVariableNoScriptRun(n);
                _varInfo.Add(new VariableInfo(RulesetVarType.Transaction, n, v));
            }
            foreach (var n in rulesetContext.GetVariableNames(RulesetVarType.Global))
            {
                var v = rulesetContext.GetVariableNoScriptRun(n);
                _varInfo.Add(new VariableInfo(RulesetVarType.Global, n, v));
            }

            lvVariables.MouseWheel += lvVariables_MouseWheel;
            // The snapshot is filled first because setting Text raises TextChanged, which rebuilds
            // the list from it; the explicit call below covers a saved filter equal to the current
            // empty text, where no event fires.
            txtFilter.Text = Settings.Default.VariableFilter;
            UpdateListView();
        }
        private void UpdateListView()
        {
            lvVariables.Items.Clear();
            // The key puts the one-digit scope before the name, so all Local rows come before
            // Transaction and Global ones: "1zeta" sorts ahead of "2alpha".
            var sortedLst = _varInfo.OrderBy(m => m.ScopeOrder.ToString() + m.Name);
            foreach (var f in sortedLst)
            {
                if (checkFilter(f))
                {
                    var item = lvVariables.Items.Add(f.Type);
                    item.SubItems.Add(f.Name);
                    item.SubItems.Add(f.Value);
                }
            }
        }
        /// <summary>
        /// An empty filter passes every variable; otherwise the name must contain the filter text,
        /// ignoring case, so "ID" matches "TestId". Types and values are not searched.
        /// </summary>
        private bool checkFilter(VariableInfo vi)
        {
            if (string.IsNullOrEmpty( txtFilter.Text))
            {
                return true;
            }
            if (vi.Name.IndexOf(txtFilter.Text, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// A scope not handled in the switch keeps ScopeOrder 1 and an empty Type.
        /// </summary>
        private class VariableInfo
        {
            public int ScopeOrder = 1;
            public string Type = "";
            public string Name = "";
            public string Value = "";

            public VariableInfo(RulesetVarType type, string name, string value)
            {
                Name = name;
                Value = value;
                switch (type)
                {
                    case RulesetVarType.Local:
                        Type = "Local";
                        ScopeOrder = 1;
                        break;
                    case RulesetVarType.Transaction:
                        Type = "Transaction";
                        ScopeOrder = 2;
                        break;
                    case RulesetVarType.Global:
                        Type = "Global";
                        ScopeOrder = 3;
                        break;
                }
            }
        }
        private List<VariableInfo> _varInfo = new List<VariableInfo>();

        private void lvVariables_MouseWheel(object sender, MouseEventArgs e)
        {
            bool modifier_pressed = (ModifierKeys & Keys.Control) == Keys.Control;
            if (modifier_pressed)
            {
                var direction = e.Delta > 0 ? 1 : -1;
                if (direction < 0)
                {
                    if (lvVariables.Font.Size < 5)
                        return;
                }
                lvVariables.Font = new Font(lvVariables.Font.Name,
                    lvVariables.Font.SizeInPoints + (direction),
                    lvVariables.Font.Style, GraphicsUnit.Point);
            }
        }

        private void lvVariables_DoubleClick(object sender, EventArgs e)
        {
            ListViewItem lvi = lvVariables.SelectedItems[0];
            // SubItems[1] is the name column, since item text holds the type.
            Clipboard.SetText( "#" + lvi.SubItems[1].Text + "#");
            Close();
        }

        private void txtFilter_TextChanged(object sender, EventArgs e)
        {
            UpdateListView();
        }

        /// <summary>
        /// The filter is saved here and restored by the constructor on the next opening.
        /// </summary>
        private void FrmShowVariables_FormClosing(object sender, FormClosingEventArgs e)
        {
            Settings.Default.VariableFilter = txtFilter.Text;
            Settings.Default.Save();
        }
    }
}
