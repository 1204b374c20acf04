/*
 * Chooses between two nested condition lists depending on whether a named project parameter
 * currently holds a script. CheckCondition reads the parameter's stored value through
 * GetVariableNoScriptRun and tests it for the "~~SCRIPT~~" prefix. It then ANDs the script list or
 * the text list: it returns false at the first failing condition and true if all pass. An empty
 * chosen list therefore yields true. At design time, PopulateControlValue offers only scriptable
 * project parameters as choices.
 */
namespace Telsatra.AgiliProve.Core.Ruleset.Conditions {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Windows.Forms;
    using Telsatra.AgiliProve.Core.API.Enums;
    using Telsatra.AgiliProve.Core.API.Extensions;
    using Telsatra.AgiliProve.Core.API.Interfaces.DAL;
    using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;

    /// <summary>
    /// Determines if a Parameter is a Variable or a Script and then runs the appropriate set of conditions
    /// </summary>
    public class ScriptableParameterCondition : AbstractCondition {
        public const string SHORT_DESC = "ScriptableParameter?";
        public const string LONG_DESC = "If the selected parameter is currently a script, will use conditions based on scipt.";

        public const String PARAM_ParameterName = "ParameterName";
        public const String PARAM_TextConditionList = "TextConditionList";
        public const String PARAM_ScriptConditionList = "ScriptConditionList";

        public static bool IsModuleEnabled(string system, string rulesetEntityType) {
            return true;
        }

        public ScriptableParameterCondition() {
            RegisterParam(PARAM_ParameterName, "", "Parameter Name", ParamEditorType.COMBOBOX, ParamBlankAction.ErrorOnBlank);            
            RegisterParam(PARAM_TextConditionList, "", "Text Conditions", ParamEditorType.CONDITIONLIST, ParamBlankAction.IgnoreBlank);
            RegisterParam(PARAM_ScriptConditionList, "", "Script Conditions", ParamEditorType.CONDITIONLIST, ParamBlankAction.IgnoreBlank);
        }

        public override string Name {
            get {
                return SHORT_DESC;
            }
        }

        public override String ToString() {
            return SHORT_DESC;
        }

        public override bool CheckCondition() {
            // The parameter name is used as stored, without token resolution.
            String var = GetParamValue(PARAM_ParameterName);
            // The stored value is read, not the output of running the script, because the prefix
            // test needs the raw value.
            String origValue = RulesetEntity.RulesetContext.GetVariableNoScriptRun(var);
            // The prefix test is case-sensitive and must be at the very start, so a value with
            // leading whitespace takes the text branch.
            if (origValue.StartsWith("~~SCRIPT~~")) {
                //conditions are scripty
                List<ICondition> conditions = (List<ICondition>)GetParamExtData(PARAM_ScriptConditionList);
                foreach (ICondition cond in conditions) {
                    if (!cond.DoCheckCondition()) {
                        return false;
                    }
                }
                return true;
            } else {
                //conditions are not scripty
                List<ICondition> conditions = (List<ICondition>)GetParamExtData(PARAM_TextConditionList);
                foreach (ICondition cond in conditions) {
                    if (!cond.DoCheckCondition()) {
                        return false;
                    }
                }
                return true;
            }
        }

        [ExcludeFromCodeCoverage]
        public override void PopulateControlValue(int paramIndex, Control ctrl, bool diffEnabled) {
            string paramName = GetParamName(paramIndex);
            switch (paramName) {
                case PARAM_ParameterName:
                    ComboBox cb = (ComboBox)ctrl;
                    cb.DropDownStyle = ComboBoxStyle.DropDownList;
                    cb.Items.Clear();
                    // Parameters are listed alphabetically without regard to case, by sorting on
                    // the upper-cased VarName.
                    foreach (IProjectParamRuleset projParam in RulesetEntity.RulesetContext.projectParamList.ParamList.OrderBy(o => o.VarName.ToUpper())) {
                        // Only ScriptableText and ScriptableDropDown parameters are offered for selection.
                        if(projParam.ParamType == ParamType.ScriptableText || projParam.ParamType == ParamType.ScriptableDropDown) {
                            cb.Items.Add(projParam.VarName);
                        }
                    }
                    // Setting Text on a drop-down-list combo box only selects an item that exists,
                    // so a saved name that is no longer scriptable shows no selection.
                    cb.Text = GetParamValue(paramName);                    
                    break;
                default:
                    base.PopulateControlValue(paramIndex, ctrl, diffEnabled);
                    break;
            }
        }

    }
}
