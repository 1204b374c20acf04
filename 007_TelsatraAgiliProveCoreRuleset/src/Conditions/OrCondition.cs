/*
 * Implements boolean OR over a nested list of conditions stored as extended parameter data.
 * Conditions are evaluated in list order through DoCheckCondition, and evaluation stops at the
 * first true result. Conditions after it are never run.
 */
namespace Telsatra.AgiliProve.Core.Ruleset.Conditions {
    using Telsatra.AgiliProve.Core.API.Enums;
    using Telsatra.AgiliProve.Core.API.Extensions;
    using Telsatra.AgiliProve.Core.API.Interfaces.DAL;
    using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Will run any of the conditions listed and return True if any of the conditions are True.  (Like Boolean OR)
    /// </summary>
    public class OrCondition : AbstractCondition {
        public const string SHORT_DESC = "Any Condition is True";
        public const string LONG_DESC = "Run Time: Return True if any specified condition is True.  (Boolean OR Logic)\r\n\r" +
            "\nDesign Time: Specify Editor Condition Title text, List of Conditions to evaluate";

        public const String PARAM_Display = "display";
        public const String PARAM_ConditionList = "ConditionList";

        public static bool IsModuleEnabled(string system, string rulesetEntityType) {
            return true;
        }

        public OrCondition() {
            // The display text exists only for ToString and the editor. It plays no part in
            // evaluation.
            RegisterParam(PARAM_Display, "", "Condition List Display", ParamEditorType.TEXTBOX, ParamBlankAction.ErrorOnBlank);            
            RegisterParam(PARAM_ConditionList, "", "Conditions Value", ParamEditorType.CONDITIONLIST, ParamBlankAction.IgnoreBlank);
        }

        public override string Name {
            get {
                return SHORT_DESC;
            }
        }

        public override String ToString() {
            return SHORT_DESC + " <<" + GetParamValue(PARAM_Display) + ">>";
        }

        public override bool CheckCondition() {
            // The extended data is cast directly to List<ICondition>, so whatever the
            // condition-list editor stores must be that exact type.
            List<ICondition> conditions = (List<ICondition>)GetParamExtData(PARAM_ConditionList);
            foreach (ICondition cond in conditions) {
                if (cond.DoCheckCondition()) {
                    return true;
                }
            }
            // Reached when no condition is true, which includes an empty list, so an empty OR is
            // false.
            return false;
        }

    }
}
