/*
 * Lets the user choose a project parameter and write the current editor script into it. The
 * constructor adds the ~~SCRIPT~~ marker and normalises line endings. The list is built and
 * filtered as in the load form, and the entry the script came from is preselected by its text.
 * Saving first asks for confirmation if the target differs from that entry. It then stores the
 * value through the ALM helper, sets it as a global ruleset variable, replaces the context's
 * cached script for that variable, and sends the change for auditing.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.DAL;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Scripting;
using Microsoft.CodeAnalysis.Scripting;
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Telsatra.AgiliProve.ALM.API.ScriptParams
{
    public partial class FrmSaveProjParam : Form
    {
        public bool ByVarName { get; set; } = false;
        private string _script = "";
        private IRulesetContext _rulesetContext = null;
        /// <summary>
        /// Holds the entry text the script came from. An empty value skips the confirmation in
        /// SaveScript.
        /// </summary>
        private string _lastLoadedVarName = "";

        public FrmSaveProjParam(IRulesetContext rulesetContext, bool byVarName, string script, string lastLoadedVarName)
        {
            InitializeComponent();
            _rulesetContext = rulesetContext;
            this.ByVarName = byVarName;
            this.chkByVarName.Checked = this.ByVarName;
            // For example, "a\r\nb" is stored as "~~SCRIPT~~a\nb".
            this._script = "~~SCRIPT~~" + script.Replace("\r\n", "\n");
            this._lastLoadedVarName = lastLoadedVarName;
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
                if (o.ParamType == ParamType.Text || o.ParamType == ParamType.ScriptableText || o.ParamType == ParamType.Script)
                {
                    if (ByVarName)
                        lstProjParams.Items.Add(o.VarName);
                    else
                        lstProjParams.Items.Add(o.Label);
                }
            }

            // Setting Text on a ListBox selects an item with that text, which raises
            // SelectedIndexChanged and enables Save. If no entry matches, for example a variable
            // name while labels are shown, nothing is selected.
            lstProjParams.Text = this._lastLoadedVarName;
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // SaveScript reads SelectedItem without a null check, so both callers must guard
            // first.
            if (lstProjParams.SelectedItems.Count == 0)
            {
                MessageBox.Show("You must select a Project Param to save to.", "Select Parameter", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }

            if (SaveScript())
                this.Close();
        }

        private bool SaveScript()
        {
            var selectedItem = lstProjParams.SelectedItem.ToString();
            // The comparison is case-sensitive and uses entry text. As a result, the prompt also
            // appears when the same parameter is chosen under the other display mode.
            if (!String.IsNullOrEmpty(this._lastLoadedVarName) && !selectedItem.Equals(this._lastLoadedVarName))
            {
                var ds = MessageBox.Show($"Script was loaded from variable {this._lastLoadedVarName}.", "Are you sure?", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (ds != DialogResult.Yes)
                    return false;
            }
            IProjectParamRuleset projParam = null;
            if (ByVarName)
                projParam = _rulesetContext.projectParamList.ParamList.First(m => m.VarName.Equals(selectedItem));
            else
                projParam = _rulesetContext.projectParamList.ParamList.First(m => m.Label.Equals(selectedItem));

            ((IALMSystemSupport)_rulesetContext.SystemSupport).AlmHelper.SaveScript(projParam.VarName, this._script);
            // The same prefixed value goes both to the ALM helper and into the ruleset context as
            // a global variable.
            _rulesetContext.SetVariable(projParam.VarName, this._script, RulesetVarType.Global);

            // These references to the dynamic-binding types and to the StringExtensions assembly
            // let scripts use dynamic and those extension methods.
            ScriptOptions _scriptOptions = ScriptOptions.Default;
            _scriptOptions = _scriptOptions.WithEmitDebugInformation(true)
                            .AddReferences(Assembly.GetAssembly(typeof(DynamicObject)), Assembly.GetAssembly(typeof(CSharpArgumentInfo)), Assembly.GetAssembly(typeof(ExpandoObject)), Assembly.GetAssembly(typeof(StringExtensions)));

            // Substring(10) strips the ten-character ~~SCRIPT~~ marker, so only code is handed to
            // CSharpScript, with AP_Global as the globals type. The next line requires Scripts to
            // be a Dictionary, or the cast throws.
            Script<object> script = CSharpScript.Create(this._script.Substring(10), _scriptOptions, typeof(AP_Global));
            ((Dictionary<string, Script<object>>)_rulesetContext.Scripts)[projParam.VarName] = script;

            // The audit entry is keyed by the displayed entry text, which may be a label, while
            // the stores above use VarName.
            Dictionary<string, string> changedParams = new Dictionary<string, string>();
            changedParams.Add(selectedItem, this._script);
            ((IAlmContext)_rulesetContext.SystemSupport).AuditProjectParams(changedParams);
            return true;
        }

        private void lstProjParams_SelectedIndexChanged(object sender, EventArgs e)
        {
            btnSave.Enabled = true;
        }

        private void lstProjParams_DoubleClick(object sender, EventArgs e)
        {
            // The selection is checked here because SaveScript assumes one exists.
            if (lstProjParams.SelectedItem != null && SaveScript())
                this.Close();
        }

        private void txtFilter_TextChanged(object sender, EventArgs e)
        {
            UpdateList();
        }

        private void chkByVarName_CheckedChanged(object sender, EventArgs e)
        {
            // The flag must be updated before UpdateList reads it. The rebuild then tries to
            // reselect the last loaded entry.
            this.ByVarName = this.chkByVarName.Checked;
            UpdateList();
        }
    }
}
