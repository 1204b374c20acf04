/*
 * Compares a ruleset variable's value with a token-expanded target, either for exact equality or
 * for a substring match. The type parameter chooses the variable's scope: Local, Transaction,
 * Global, or *Any* for any scope. PopulateControlValue restricts the editor combo box to those
 * four strings, so the stored type matches a case in CheckCondition. A variable name written as
 * #name# is first reduced with GetTextAfter and GetTextBeforeLast on "#".
 */
using System.Windows.Forms;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Extensions;

namespace Telsatra.AgiliProve.Core.Ruleset.Conditions
{
    /// <summary>
    /// Comparison of current value of the Ruleset Context Variable to a Value
    /// </summary>
    class CheckVariableCondition : AbstractCondition
    {
        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            return true; // global etc
        }

        #region CONSTANTS

        public const string SHORT_DESC = "Check Variable";
        public const string LONG_DESC = "Check Variable";

        public const string PARAM_VariableName = "variableName";
        public const string PARAM_VariableType = "variableType";
        public const string PARAM_TargetValue = "targetValue";
        public const string PARAM_CheckContains = "checkContains";

        #endregion

        #region CONSTRUCTORS

        public CheckVariableCondition()
        {
            // register parameters
            RegisterParam(PARAM_VariableName, "", "Variable Name:", ParamEditorType.TEXTBOX, ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_VariableType, "", "Variable Type:", ParamEditorType.COMBOBOX, ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_TargetValue, "", "Target Value:", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
            // Unchecked by default, so the variable must equal the target exactly.
            RegisterParam(PARAM_CheckContains, false.ToString(), "Check Contains:", ParamEditorType.CHECKBOX, ParamBlankAction.IgnoreBlank);                                                                            
        }

        #endregion

        #region GETTERS-SETTERS

        public override string Name { get { return SHORT_DESC; } }

        #endregion

        #region METHODS

        public override string ToString()
        {
            // Shows "Contains" or "Is =" to mirror the comparison mode that CheckCondition will
            // use.
            string containsOrIs = GetParamValueBool(PARAM_CheckContains) ? "Contains" : "Is =";

            return "Variable <" + GetParamValue(PARAM_VariableType) + ":" + GetParamValue(PARAM_VariableName) + "> " + containsOrIs + " '" + GetParamValue(PARAM_TargetValue) + "'";
        }

        public override bool CheckCondition()
        {
            string paramVariableName = GetParamValue(PARAM_VariableName);
            string paramVariableType = GetParamValue(PARAM_VariableType);

            // handle bracketed variable (legacy format)
            if (paramVariableName.StartsWith("#") && paramVariableName.EndsWith("#"))
                paramVariableName = paramVariableName.GetTextAfter("#").GetTextBeforeLast("#");

            // Stays empty when the type matches no case below.
            string variableValue = "";
            switch (paramVariableType)
            {
                case "Local":
                    variableValue = RulesetEntity.RulesetContext.GetVariable(paramVariableName, RulesetVarType.Local);
                    break;
                case "Transaction":
                    variableValue = RulesetEntity.RulesetContext.GetVariable(paramVariableName, RulesetVarType.Transaction);
                    break;
                case "Global":
                    variableValue = RulesetEntity.RulesetContext.GetVariable(paramVariableName, RulesetVarType.Global);
                    break;
                case "*Any*":
                    variableValue = RulesetEntity.RulesetContext.GetVariable(paramVariableName);
                    break;
            }

            // Tokens are expanded in the target only; the variable value is used as stored.
            string targetValue = RulesetEntity.ParseTokens(GetParamValue(PARAM_TargetValue));
           bool resultContains = false;
            if (GetParamValueBool(PARAM_CheckContains))
            {
                // string.Contains is ordinal and case-sensitive, and an empty target is found in
                // any value, so a blank target always passes in this mode. Example: for variable
                // "ABC-123", target "C-1" gives true, while "c-1" gives false.
                resultContains = variableValue.Contains(targetValue);
            }
            else
            {
                // Equals here is an ordinal, case-sensitive, whole-string comparison with no
                // trimming.
                resultContains = variableValue.Equals(targetValue);
            }
            return resultContains;
        }

        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public override void PopulateControlValue(int paramIndex, Control ctrl, bool diffEnabled)
        {
            string paramName = GetParamName(paramIndex);

            // Only the variable-type control gets the fixed list; all other parameters fall
            // through to the base implementation.
            if (paramName == PARAM_VariableType)
            {
                // The control for this parameter is cast to ComboBox and set to DropDownList, so
                // only the four listed type strings can be picked.
                var varCtrl = (ComboBox)ctrl;
                // then let's give it the set of variable types
                varCtrl.DropDownStyle = ComboBoxStyle.DropDownList;
                varCtrl.Items.Clear();
                varCtrl.Items.Add("Local");
                varCtrl.Items.Add("Transaction");
                varCtrl.Items.Add("Global");
                varCtrl.Items.Add("*Any*");
                varCtrl.Text = GetParamValue(paramName);
                return;
            }
            base.PopulateControlValue(paramIndex, ctrl, diffEnabled);
        }

        #endregion

    }
}
