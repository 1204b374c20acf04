/*
 * Stores a ruleset variable whose name, value, scope and execution phase come from four registered
 * parameters. PreCommit, Commit and PostCommit each compare the Execute parameter with their own
 * phase name. When the value matches one of the three names, only that phase calls UpdateVariable;
 * when it matches none, no phase does. UpdateVariable expands tokens in the value, maps the scope
 * text to a RulesetVarType and writes through the entity's ruleset context. PopulateControlValue
 * fills the two combo-box parameters with fixed choice lists, so the stored texts normally match
 * the constants compared here.
 */
namespace Telsatra.AgiliProve.Core.Ruleset.Consequences {
    using AgiliProve.Core.API.Enums;
    using AgiliProve.Core.API.Interfaces.Ruleset;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows.Forms;

    internal class SetVariableConsequence : AbstractConsequence {
        public const string SHORT_DESC = "Set Variable";
        public const string LONG_DESC = "Will set a variable\nIf variable already exists, will set it to the new value.";

        public const string PARAM_VariableName = "variableName";
        public const string PARAM_VariableValue = "variableValue";
        public const string PARAM_Scope = "scope";
        public const string PARAM_Execute = "execute";

        public const string SCOPE_Global = "Global";
        public const string SCOPE_Local = "Local";
        public const string SCOPE_Transaction = "Transaction";

        public const string EXECUTE_PreCommit = "PreCommit";
        public const string EXECUTE_Commit = "Commit";
        public const string EXECUTE_PostCommit = "PostCommit";

        public static bool IsModuleEnabled(string system, string rulesetEntityType) {
            return true;
        }

        public SetVariableConsequence() {
            RegisterParam(PARAM_VariableName, @"", @"Variable Name", ParamEditorType.TEXTBOX, ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_VariableValue, @"", @"Variable Value", ParamEditorType.TEXTBOX, ParamBlankAction.WarnOnBlank);
            // Scope and Execute default to Local and PreCommit, so a newly added consequence
            // writes a local variable in the first phase.
            RegisterParam(PARAM_Scope, SCOPE_Local, @"Scope", ParamEditorType.COMBOBOX, ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_Execute, EXECUTE_PreCommit, @"Execute Location", ParamEditorType.COMBOBOX, ParamBlankAction.ErrorOnBlank);
        }

        public override string ToString() {
            return SHORT_DESC + " <<" + GetParamValue(PARAM_VariableName) + ">>";
        }

        public override void PreCommit() {
            if (GetParamValue(PARAM_Execute).Equals(EXECUTE_PreCommit))
                UpdateVariable();
        }

        private void UpdateVariable() {
            var varName = GetParamValue(PARAM_VariableName);
            var varValue = GetParamValue(PARAM_VariableValue);
            // Tokens are expanded each time this runs, in whichever phase Execute selects.
            varValue = RulesetEntity.ParseTokens(varValue);

            var scope = GetParamValue(PARAM_Scope);
            // Any scope text other than the three exact names, for example "global" in lower case,
            // matches no case and leaves the default Local.
            var varScope = RulesetVarType.Local;
            switch (scope) {
                case SCOPE_Global:
                    varScope = RulesetVarType.Global;
                    break;
                case SCOPE_Local:
                    varScope = RulesetVarType.Local;
                    break;
                case SCOPE_Transaction:
                    varScope = RulesetVarType.Transaction;
                    break;
            }

            RulesetEntity.RulesetContext.SetVariable(varName, varValue, varScope);
        }

        public override void Commit() {
            if (GetParamValue(PARAM_Execute).Equals(EXECUTE_Commit))
                UpdateVariable();
        }

        public override void PostCommit() {
            if (GetParamValue(PARAM_Execute).Equals(EXECUTE_PostCommit))
                UpdateVariable();
        }

        [ExcludeFromCodeCoverage]
        public override void PopulateControlValue(int paramIndex, Control ctrl) {
            string paramName = GetParamName(paramIndex);
            switch (paramName) {
                case PARAM_Scope: {
                        var cb = (ComboBox) ctrl;
                        // DropDownList lets the user pick only the listed items, which keeps the
                        // stored scope within the cases of the switch in UpdateVariable.
                        cb.DropDownStyle = ComboBoxStyle.DropDownList;
                        cb.Items.Clear();
                        cb.Items.Add(SCOPE_Global);
                        cb.Items.Add(SCOPE_Local);
                        cb.Items.Add(SCOPE_Transaction);
                        // Text is set after the items are added, so the item equal to the stored
                        // value becomes the selection.
                        cb.Text = GetParamValue(paramName);
                        break;
                    }
                case PARAM_Execute: {
                        var cb = (ComboBox) ctrl;
                        cb.DropDownStyle = ComboBoxStyle.DropDownList;
                        cb.Items.Clear();
                        cb.Items.Add(EXECUTE_PreCommit);
                        cb.Items.Add(EXECUTE_Commit);
                        cb.Items.Add(EXECUTE_PostCommit);
                        cb.Text = GetParamValue(paramName);
                        break;
                    }
                default:
                    // Every other parameter is filled by the base class editor logic.
                    base.PopulateControlValue(paramIndex, ctrl);
                    break;
            }
        }
    }
}
