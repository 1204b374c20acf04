/*
 * Lets the user pick a project parameter and pull the script stored in it. The list holds only
 * Text, ScriptableText and Script parameters, filtered case-insensitively by label or variable
 * name according to ByVarName. It is rebuilt whenever the filter text or the checkbox changes.
 * Choosing an entry, by button or double-click, reads the raw value without running it. If the
 * value carries the ~~SCRIPT~~ marker, the rest goes to Script, the entry text goes to FromVar,
 * and the form closes.
 */
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Interfaces.DAL;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Telsatra.AgiliProve.ALM.API.ScriptParams
{
    public partial class FrmLoadProjParam : Form
    {
        /// <summary>
        /// Decides whether list entries, filtering and lookups use VarName or Label. It is set by
        /// the constructor and by the checkbox.
        /// </summary>
        public bool ByVarName { get; set; } = false;
        public string Script { get; set; } = "";
        /// <summary>
        /// Holds the chosen entry text, which is a variable name or a label depending on ByVarName.
        /// It is set even when the value turns out to hold no script.
        /// </summary>
        public string FromVar { get; set; } = "";
        private IRulesetContext _rulesetContext = null;

        public FrmLoadProjParam(IRulesetContext rulesetContext, bool byVarName)
        {
            InitializeComponent();
            _rulesetContext = rulesetContext;
            this.ByVarName = byVarName;
            this.chkByVarName.Checked = this.ByVarName;
            UpdateList();
        }

        private void UpdateList()
        {
            var flt = txtFilter.Text;
            IEnumerable<IProjectParamRuleset> list;
            if (String.IsNullOrWhiteSpace(flt))
                list = _rulesetContext.projectParamList.ParamList;
            else
            {
                if (ByVarName)
                    list = _rulesetContext.projectParamList.ParamList.Where(o => o.VarName.Contains(flt, StringComparison.OrdinalIgnoreCase));
                else
                    list = _rulesetContext.projectParamList.ParamList.Where(o => o.Label.Contains(flt, StringComparison.OrdinalIgnoreCase));
            }

            lstProjParams.Items.Clear();
            foreach (var o in list)
            {
                // Filtering runs before this type check, so a parameter of another type stays
                // hidden even if its text matches.
                if (o.ParamType == ParamType.Text || o.ParamType == ParamType.ScriptableText || o.ParamType == ParamType.Script)
                {
                    if (ByVarName)
                        lstProjParams.Items.Add(o.VarName);
                    else
                        lstProjParams.Items.Add(o.Label);
                }
            }
        }

        private void btnLoad_Click(object sender, EventArgs e)
        {
            LoadScript();
        }

        private void LoadScript()
        {
            if (lstProjParams.SelectedItem == null)
                return;

            this.FromVar = lstProjParams.SelectedItem.ToString();
            IProjectParamRuleset projParam = null;
            // First is matched with a case-sensitive Equals on the entry text. When two parameters
            // share a label, only the earliest of them can be loaded.
            if (ByVarName)
                projParam = _rulesetContext.projectParamList.ParamList.First(m => m.VarName.Equals(this.FromVar));
            else
                projParam = _rulesetContext.projectParamList.ParamList.First(m => m.Label.Equals(this.FromVar));

            var value = _rulesetContext.GetVariableNoScriptRun(projParam.VarName);
            // Only values with the marker that FrmSaveProjParam writes are accepted. Any other
            // value clears Script and leaves the form open.
            if (value.StartsWith("~~SCRIPT~~"))
            {
                this.Script = value.GetTextAfter("~~SCRIPT~~");
            } else
            {
                Script = "";
                MessageBox.Show("Parameter doesn't contain a script.", "Not Selectable");
                return;
            }

            this.Close();
        }

        private void lstProjParams_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Once enabled, the button stays enabled even after the list is rebuilt; LoadScript
            // returns on no selection instead.
            btnLoad.Enabled = true;
        }

        private void lstProjParams_DoubleClick(object sender, EventArgs e)
        {
            LoadScript();
        }

        private void txtFilter_TextChanged(object sender, EventArgs e)
        {
            UpdateList();
        }

        private void chkByVarName_CheckedChanged(object sender, EventArgs e)
        {
            // The flag must change before UpdateList runs, because UpdateList reads it to choose
            // between names and labels.
            this.ByVarName = this.chkByVarName.Checked;
            UpdateList();
        }
    }
}
