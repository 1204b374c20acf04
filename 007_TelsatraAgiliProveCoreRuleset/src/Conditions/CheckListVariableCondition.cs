/*
 * Checks whether a token-expanded target value equals one of the items of a delimiter-separated
 * ruleset variable. The variable is read according to the variable-type parameter: Local,
 * Transaction or Global scope, or any scope for *Any*. PopulateControlValue fills the editor combo
 * box with exactly those four choices. A variable name written as #name# is first reduced with
 * GetTextAfter and GetTextBeforeLast on "#". Comparison is case-insensitive by default, done by
 * upper-casing both sides.
 */
using System;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Extensions;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Telsatra.AgiliProve.Core.Ruleset.Conditions
{
    class CheckListVariableCondition : AbstractCondition
    {

        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            return true; // global etc
        }

        public const string SHORT_DESC = "Check List Variable";
        public const string LONG_DESC = "Will check whether the target value is one of the items in the Variable's values";

        // constants
        public const string PARAM_VariableName = "variableName";
        public const string PARAM_VariableType = "variableType";
        public const string PARAM_Delim = "delim";
        public const string PARAM_TargetValue = "targetValue";
        public const string PARAM_CaseSensitive = "caseSensitive";

        #region CONSTRUCTORS

        public CheckListVariableCondition()
        {
            // register parameters so they appear in the "Params" map
            RegisterParam(PARAM_VariableName, "", "Variable Name:", ParamEditorType.TEXTBOX, ParamBlankAction.ErrorOnBlank);
            // The stored type must equal one of the four switch case strings in CheckCondition, or
            // the variable value stays empty.
            RegisterParam(PARAM_VariableType, "", "Variable Type:", ParamEditorType.COMBOBOX, ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_Delim, ",", "Delim:", ParamEditorType.TEXTBOX, ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_TargetValue, "", "Target Value:", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
            // Unchecked by default, so matching ignores case unless the user ticks this box.
            RegisterParam(PARAM_CaseSensitive, false.ToString(), "Case Sensitive:", ParamEditorType.CHECKBOX, ParamBlankAction.IgnoreBlank);                                                                            
        }

        #endregion

        #region GETTERS-SETTERS

        public override string Name { get { return SHORT_DESC; } }

        #endregion

        #region METHODS

        public override string ToString()
        {
            return "List Variable <" + GetParamValue(PARAM_VariableType) + ":" + GetParamValue(PARAM_VariableName) + "> contains item '" + GetParamValue(PARAM_TargetValue) + "'";
        }

        public override bool CheckCondition()
        {
            String paramVariableName = GetParamValue(PARAM_VariableName);
            String paramVariableType = GetParamValue(PARAM_VariableType);
            string paramDelim = GetParamValue(PARAM_Delim);
            bool  paramCaseSensitive = GetParamValueBool(PARAM_CaseSensitive);

            // handle bracketed variable (legacy format)
            if (paramVariableName.StartsWith("#") && paramVariableName.EndsWith("#"))
                paramVariableName = paramVariableName.GetTextAfter("#").GetTextBeforeLast("#");

            // Stays empty when the type matches no case below; split, that gives a single empty
            // item, so a blank target would then match.
            String variableValue = "";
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

            string targetValue = RulesetEntity.ParseTokens(GetParamValue(PARAM_TargetValue));
            if (!paramCaseSensitive)
            {
                // ToUpper uses the current culture, so case folding can vary with the machine's
                // culture settings.
                targetValue = targetValue.ToUpper();
                variableValue = variableValue.ToUpper();
            }
            // Each delimiter character splits separately, and items are not trimmed. Example:
            // variable "red, Blue" and target "blue", case-insensitive, give items [RED, " BLUE"],
            // so "BLUE" is not found and the result is false.
            List<string> varValues = variableValue.Split(paramDelim.ToCharArray()).ToList();
            
            // List.Contains uses default string equality, an exact ordinal match on the already
            // case-adjusted strings.
            return varValues.Contains(targetValue);
        }

        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public override void PopulateControlValue(int paramIndex, Control ctrl, bool diffEnabled)
        {
            String paramName = GetParamName(paramIndex);

            // Only the variable-type control is customized; every other parameter goes to the base
            // implementation.
            if (paramName == PARAM_VariableType)
            {
                // The control for this parameter is cast to ComboBox and set to DropDownList, so
                // the user can only pick one of the four listed type strings.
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
