/*
 * Evaluates a rule condition that reads two text parameters, resolves tokens in them, parses both
 * as doubles and compares them with one of five operator codes stored in a third parameter. The
 * constructor registers the three parameters. CheckCondition does the runtime work.
 * PopulateControlValue fills the operator drop-down at design time with the same codes the switch
 * in CheckCondition accepts, so the two lists must stay in step.
 */
namespace Telsatra.AgiliProve.Core.Ruleset.Conditions {
    using Telsatra.AgiliProve.Core.API.Enums;
    using Telsatra.AgiliProve.Core.API.Extensions;
    using Telsatra.AgiliProve.Core.API.Interfaces.DAL;
    using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows.Forms;

    /// <summary>
    /// Will perform a numeric compare between parameter Value 1 and Value 2
    /// </summary>
    class NumericCompareCondition : AbstractCondition {
        /// <summary>
        /// Name returns this short text, and the editor shows it as the condition's title.
        /// </summary>
        public const string SHORT_DESC = "Numeric Compare";
        public const string LONG_DESC = "Will perform a numeric compare between parameter Value 1 and Value 2";

        public const String PARAM_value1 = "value1";
        public const String PARAM_value2 = "value2";
        public const String PARAM_operator = "operator";
        /// <summary>
        /// These codes are stored as the operator parameter's value and are matched by exact string
        /// in CheckCondition, so renaming one breaks rules already saved with the old code.
        /// </summary>
        public const String OPERATOR_Equal = "EQ";
        public const String OPERATOR_LessThan = "LT";
        public const String OPERATOR_LessThanEqual = "LTE";
        public const String OPERATOR_GreaterThan = "GT";
        public const String OPERATOR_GreaterThanEqual = "GTE";

        public static bool IsModuleEnabled(string system, string rulesetEntityType) {
            return true;
        }

        public NumericCompareCondition() {
            RegisterParam(PARAM_value1, "", "Value 1", ParamEditorType.TEXTBOX, ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_value2, "", "Value 2", ParamEditorType.TEXTBOX, ParamBlankAction.ErrorOnBlank);
            // Equal is the default operator, so a newly added condition compares with EQ until the
            // user picks another.
            RegisterParam(PARAM_operator, OPERATOR_Equal, "Operator", ParamEditorType.COMBOBOX, ParamBlankAction.ErrorOnBlank);
        }

        public override string Name {
            get {
                return SHORT_DESC;
            }
        }

        /// <summary>
        /// Uses the raw parameter values without token resolution, so a summary can read "Compare
        /// #Total# GT 10".
        /// </summary>
        public override String ToString() {
            return "Compare " + GetParamValue(PARAM_value1) + " " + GetParamValue(PARAM_operator) + " " + GetParamValue(PARAM_value2);
        }

        /// <summary>
        /// Each parameter is resolved through RulesetEntity.ParseTokens before parsing, so a token
        /// such as a variable reference is compared by its current value rather than its literal
        /// text.
        /// </summary>
        public override bool CheckCondition() {
            String param1 = GetParamValue(PARAM_value1);
            String param2 = GetParamValue(PARAM_value2);
            param1 = RulesetEntity.ParseTokens(GetParamValue(PARAM_value1));
            param2 = RulesetEntity.ParseTokens(GetParamValue(PARAM_value2));
            double dParam1 = 0;
            double dParam2 = 0;

            //If either value is not a valid number then it fails
            if(!double.TryParse(param1, out dParam1)) {
                return false;
            }
            if(!double.TryParse(param2, out dParam2)) {
                return false;
            }            
            // The comparison is exact double comparison. For example, "5" and "5.0" both parse to
            // 5, so EQ is true and LT is false.
            switch (GetParamValue(PARAM_operator)) {
                case OPERATOR_Equal:
                    return (dParam1 == dParam2) ;                    
                case OPERATOR_GreaterThan:
                    return (dParam1 > dParam2);
                case OPERATOR_GreaterThanEqual:
                    return (dParam1 >= dParam2);
                case OPERATOR_LessThan:
                    return (dParam1 < dParam2);
                case OPERATOR_LessThanEqual:
                    return (dParam1 <= dParam2);
            } 
            // Reached when the stored operator matches none of the five codes, such as a blank or
            // misspelled value, so the condition quietly fails.
            return false;
        }

        [ExcludeFromCodeCoverage]
        public override void PopulateControlValue(int paramIndex, Control ctrl, bool diffEnabled) {
            string paramName = GetParamName(paramIndex);
            switch (paramName) {
                case PARAM_operator:
                    ComboBox cb = (ComboBox)ctrl;
                    cb.DropDownStyle = ComboBoxStyle.DropDownList;
                    cb.Items.Clear();
                    cb.Items.Add(OPERATOR_Equal);
                    cb.Items.Add(OPERATOR_GreaterThan);
                    cb.Items.Add(OPERATOR_GreaterThanEqual);
                    cb.Items.Add(OPERATOR_LessThan);
                    cb.Items.Add(OPERATOR_LessThanEqual);
                    cb.Text = GetParamValue(paramName);
                    break;
                default:
                    base.PopulateControlValue(paramIndex, ctrl, diffEnabled);
                    break;
            }
        }

    }
}
