/*
 * Condition that passes when the current user belongs to any group listed in a ruleset variable.
 * The variable name may be wrapped in # marks, which are stripped; the variable type parameter
 * picks the scope of the lookup; and a configurable match-any value passes outright when the
 * variable equals it. Otherwise the value is split on commas and each trimmed group is tested in
 * order until one matches.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;

using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.Listeners;


namespace Telsatra.AgiliProve.Core.Ruleset.Conditions
{
    public class MemberOfGroupFromVariableCondition : AbstractCondition
    {
        public const String SHORT_DESC = "Member of Group From Variable";
        public const String LONG_DESC = "Member of Group from delimited variable";

        public const String PARAM_VarName = "varName";
        public const String PARAM_VariableType = "variableType";
        public const String PARAM_AnyGroupValue = "anyGroupValue";

        #region Condition
        /**********************************************************/
        //    Condition Specific Code
        /**********************************************************/

        public static Boolean IsModuleEnabled(String system, String rulesetEntityType)
        {
            // Offered for every entity type except CONTEXT_RULESET_ENTITY.
            if (!(rulesetEntityType.Equals("CONTEXT_RULESET_ENTITY")))
            {
                return true;
            }
            return false;
        }

        public MemberOfGroupFromVariableCondition()
            : base()
        {
            // All parameters MUST be registered in the constructor.

            RegisterParam(PARAM_VarName, "", "Variable Name:", ParamEditorType.TEXTBOX, ParamBlankAction.WarnOnBlank);
            // *Any* is the catch-all entry of the variable type drop-down; in CheckCondition it
            // falls to the default case and the scope-free GetVariable.
            RegisterParam(PARAM_VariableType, "*Any*", "Variable Type:", ParamEditorType.COMBOBOX, ParamBlankAction.WarnOnBlank);
            // <Any> is the default match-any text: a variable holding exactly this value passes
            // without any group lookup.
            RegisterParam(PARAM_AnyGroupValue, "<Any>", "Group List (match any)", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
        }
        #endregion
        /**********************************************************/
        //    Required Methods
        /**********************************************************/
        #region AbstractCondition Members
        public override string Name
        {
            get
            {
                return SHORT_DESC;
            }
        }

        public override string ToString()
        {
            return "Member of Group From Variable<<" + GetParamValue(PARAM_VarName) + ">>";
        }

        public override Boolean CheckCondition()
        {
            String varName = GetParamValue(PARAM_VarName);
            String varType = GetParamValue(PARAM_VariableType);

            if (varName.StartsWith("#") && varName.EndsWith("#"))
            {
                // A name such as '#Approvers#' becomes 'Approvers'; names without both marks are
                // used as written.
                varName =  varName.GetTextAfter("#").GetTextBeforeLast("#");
            }
            // Only the match-any value is token-expanded; the variable's own value is compared as
            // GetVariable returns it.
            String anyGroupString = RulesetEntity.ParseTokens(GetParamValue(PARAM_AnyGroupValue));
            String varValue = "";
            // Only the exact texts Local, Transaction and Global pick a scope; *Any*, blank or any
            // other text uses the lookup without a scope.
            switch (varType)
            {
                case "Local":
                    varValue = RulesetEntity.RulesetContext.GetVariable(varName, RulesetVarType.Local);
                    break;
                case "Transaction":
                    varValue = RulesetEntity.RulesetContext.GetVariable(varName, RulesetVarType.Transaction);
                    break;
                case "Global":
                    varValue = RulesetEntity.RulesetContext.GetVariable(varName, RulesetVarType.Global);
                    break;
                default:
                    varValue = RulesetEntity.RulesetContext.GetVariable(varName);
                    break;
            }

            // Exact, case-sensitive comparison on the whole value before splitting, so 'A,<Any>'
            // is not treated as match-any.
            if (varValue.Equals(anyGroupString))
            {
                return true;
            }
            
            // Only empty pieces are dropped and each remaining piece is trimmed, so 'A,,B ' tests
            // A and then B, while an empty variable tests nothing and the condition fails.
            String[] split = varValue.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

            foreach (String group in split)
            {
                if (RulesetEntity.SystemEntitySupport.IsInGroup(group.Trim()))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion
        #region AbstractCondition Specific Code

        /// <summary>
        /// The variable type editor is a fixed drop-down of the three scope names plus *Any*,
        /// matching the switch in CheckCondition; other parameters use the base editor.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public override void PopulateControlValue(Int32 paramIndex, Control ctrl, Boolean diffEnabled)
        {
            String name = this.GetParamName(paramIndex);
            if (name == PARAM_VariableType)
            {
                ComboBox cb = (ComboBox)ctrl;
                cb.DropDownStyle = ComboBoxStyle.DropDownList;
                cb.Items.Clear();
                cb.Items.Add("Local");
                cb.Items.Add("Transaction");
                cb.Items.Add("Global");
                cb.Items.Add("*Any*");
                cb.Text = GetParamValue(name);
            }
            else
            {
                base.PopulateControlValue(paramIndex, ctrl, diffEnabled);
            }
        }
        #endregion
    }
}
