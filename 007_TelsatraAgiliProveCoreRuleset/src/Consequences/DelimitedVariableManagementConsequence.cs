/*
 * Adds items to, or removes them from, a ruleset variable that holds a delimited list, under
 * Global, Local or Transaction scope. The constructor registers the settings with their defaults.
 * PreCommit, Commit and PostCommit each compare the Execute setting with their own stage name, so
 * the update runs at most once per cycle. UpdateVariable does the work: it maps the scope, splits
 * the stored value and the token-expanded modify value, applies the add or remove rules, then
 * joins the list and writes it back. PopulateControlValue fills the three choice settings' combo
 * boxes in the editor.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Collections.Generic;

using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.Ruleset.Consequences.UI;

using System.Windows.Forms;


namespace Telsatra.AgiliProve.Core.Ruleset.Consequences
{
    class DelimitedVariableManagementConsequence : AbstractConsequence
    {
        public const String SHORT_DESC = "Manage Delimited Variable";
        public const String LONG_DESC = "Will either add or remove item to delimited variable\nOptions should be self explanatory.";

        /// <summary>
        /// Parameter keys shared by RegisterParam, GetParamValue and the editor switch in
        /// PopulateControlValue.
        /// </summary>
        public const String PARAM_VariableName = "variableName";
        public const String PARAM_ModifyValue = "modifyValue";
        public const String PARAM_Delim = "delim";
        public const String PARAM_AddRemoveValues = "addRemoveValues";
        public const String PARAM_AllowDuplicates = "allowDuplicates";
        public const String PARAM_Scope = "scope";
        public const String PARAM_Execute = "execute";

        /// <summary>
        /// Choices for the Scope setting; UpdateVariable maps any value other than Global or
        /// Transaction to Local.
        /// </summary>
        public const String SCOPE_Global = "Global";
        public const String SCOPE_Local = "Local";
        public const String SCOPE_Transaction = "Transaction";

        /// <summary>
        /// Choices for the Execute setting; each lifecycle override compares against exactly one of
        /// these.
        /// </summary>
        public const String EXECUTE_PreCommit = "PreCommit";
        public const String EXECUTE_Commit = "Commit";
        public const String EXECUTE_PostCommit = "PostCommit";

        /// <summary>
        /// Choices for the Add/Remove setting; UpdateVariable treats any value other than Remove as
        /// Add.
        /// </summary>
        public const String ARV_Add = "Add";
        public const String ARV_Remove = "Remove";  

        /// <summary>
        /// Returns true regardless of system or entity type.
        /// </summary>
        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            return true;
        }


        public DelimitedVariableManagementConsequence()
        {
            // Defaults are a comma delimiter, Add, duplicates off, Local scope and PreCommit. Only
            // Modify Value may be blank; a blank value adds or removes nothing, but the variable
            // is still rewritten with empty entries dropped, so "a,,b" becomes "a,b".
            RegisterParam(PARAM_VariableName, "", "Variable Name", ParamEditorType.TEXTBOX, ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_ModifyValue, "", "Modify Value", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
            RegisterParam(PARAM_Delim, ",", "Delimiter", ParamEditorType.TEXTBOX, ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_AddRemoveValues, ARV_Add, "Add/Remove Values", ParamEditorType.COMBOBOX, ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_AllowDuplicates, false.ToString(), "Allow Duplicates", ParamEditorType.CHECKBOX, ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_Scope, SCOPE_Local, "Scope", ParamEditorType.COMBOBOX, ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_Execute, EXECUTE_PreCommit, "Execute Location", ParamEditorType.COMBOBOX, ParamBlankAction.ErrorOnBlank);
        }

        public override string ToString()
        {
            return "Manage Delimited Variable <<" + GetParamValue(PARAM_VariableName) + ">>";
        }

        /// <summary>
        /// Runs the update only when Execute is PreCommit; Commit and PostCommit follow the same
        /// pattern for their own stages.
        /// </summary>
        public override void PreCommit()
        {
            if (GetParamValue(PARAM_Execute).Equals(EXECUTE_PreCommit))
            {
                UpdateVariable();
            }
        }

        private void UpdateVariable()
        {
            // Starts from Local so that an unrecognised scope string still resolves to a valid
            // scope.
            RulesetVarType vt = RulesetVarType.Local;
            String sScope = GetParamValue(PARAM_Scope);
            switch (sScope)
            {
                case SCOPE_Global:
                    vt = RulesetVarType.Global;
                    break;
                case SCOPE_Transaction:
                    vt = RulesetVarType.Transaction;
                    break;
                default:
                    break;
            }

            bool bAllowDuplicates = GetParamValueBool(PARAM_AllowDuplicates);
            String sDelim = GetParamValue(PARAM_Delim);

            String sVarName = GetParamValue(PARAM_VariableName);
            String sVarValue = RulesetEntity.RulesetContext.GetVariable(sVarName, vt);

            // ToCharArray makes each character of the delimiter a separate split point, while Join
            // later inserts the whole string: with ";," the value "a;b,c" splits into a, b, c and
            // is rejoined as "a;,b;,c". RemoveEmptyEntries drops blanks left by doubled or
            // trailing delimiters.
            List<String> sVariables = sVarValue.Split(sDelim.ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList();
            // Tokens in the modify value are expanded before splitting, so one token can yield
            // several items.
            List<String> sValuesToModify = RulesetEntity.ParseTokens(GetParamValue(PARAM_ModifyValue)).Split(sDelim.ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList();

            if (!GetParamValue(PARAM_AddRemoveValues).Equals(ARV_Remove))
            {
                foreach (string modValue in sValuesToModify)
                {
                    // Presence is checked against the list as it grows, so repeats inside the
                    // modify value are also suppressed. For example, "a,b" plus "b,c,c" gives
                    // "a,b,c" without duplicates and "a,b,b,c,c" with them.
                    if ((!sVariables.Contains(modValue)) || bAllowDuplicates)
                    {
                        sVariables.Add(modValue);
                    }
                }
            }
            else
            {
                foreach (string modValue in sValuesToModify)
                {
                    // Without duplicates every matching entry is removed; with duplicates only the
                    // first one is. For example, removing "a" from "a,b,a" gives "b" or "b,a"
                    // respectively.
                    if (!bAllowDuplicates)
                        sVariables.RemoveAll(x => { return x.Equals(modValue); });
                    else
                        sVariables.Remove(modValue);
                }
            }

            // Writes the result back under the same name and scope it was read from.
            String sNewVarValue = String.Join(sDelim, sVariables);
            RulesetEntity.RulesetContext.SetVariable(sVarName, sNewVarValue, vt);
        }

        public override void Commit()
        {
            if (GetParamValue(PARAM_Execute).Equals(EXECUTE_Commit))
            {
                UpdateVariable();
            }
        }

        public override void PostCommit()
        {
            if (GetParamValue(PARAM_Execute).Equals(EXECUTE_PostCommit))
            {
                UpdateVariable();
            }
        }

        /// <summary>
        /// Gives each choice setting a DropDownList combo, so only the listed values can be picked,
        /// then selects the stored value. The control passed for these three settings must be a
        /// ComboBox or the cast throws. All other settings go to the base class.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public override void PopulateControlValue(int paramIndex, Control ctrl)
        {
            String sName = GetParamName(paramIndex);
            switch (sName)
            {
                case PARAM_Scope:
                    ComboBox combo = (ComboBox)ctrl;
                    combo.DropDownStyle = ComboBoxStyle.DropDownList;
                    combo.Items.Clear();
                    combo.Items.Add(SCOPE_Global);
                    combo.Items.Add(SCOPE_Local);
                    combo.Items.Add(SCOPE_Transaction);
                    combo.Text = GetParamValue(sName);
                    break;
                case PARAM_Execute:
                    ComboBox combo1 = (ComboBox)ctrl;
                    combo1.DropDownStyle = ComboBoxStyle.DropDownList;
                    combo1.Items.Clear();
                    combo1.Items.Add(EXECUTE_PreCommit);
                    combo1.Items.Add(EXECUTE_Commit);
                    combo1.Items.Add(EXECUTE_PostCommit);
                    combo1.Text = GetParamValue(sName);
                    break;
                case PARAM_AddRemoveValues:
                    ComboBox combo2 = (ComboBox)ctrl;
                    combo2.DropDownStyle = ComboBoxStyle.DropDownList;
                    combo2.Items.Clear();
                    combo2.Items.Add(ARV_Add);
                    combo2.Items.Add(ARV_Remove);
                    combo2.Text = GetParamValue(sName);
                    break;
                default:
                    base.PopulateControlValue(paramIndex, ctrl);
                    break;
            }
        }
    }
}
