/*
 * Evaluates to true only when every condition in its configured condition list passes, stopping at
 * the first one that fails. The list comes from the extended data stored for the condition-list
 * parameter. The display parameter supplies only the editor title that ToString shows.
 */
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using System;
using System.Collections.Generic;
using Telsatra.AgiliProve.Core.API.Enums;

namespace Telsatra.AgiliProve.Core.Ruleset.Conditions
{
    public class AndCondition : AbstractCondition
    {
        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            return true;
        }

        #region CONSTANTS

        public const string SHORT_DESC = "All Conditions are True";
        public const string LONG_DESC = "Run Time: Return True if all specified condition is True.  (Boolean AND Logic)" + "\r\n\r\nDesign Time: Specify Editor Condition Title text, List of Conditions to evaluate";

        public const string PARAM_Display = "display";
        public const string PARAM_ConditionList = "ConditionList";

        #endregion

        #region CONSTRUCTORS

        public AndCondition()
        {
            // register parameters
            RegisterParam(PARAM_Display, "", "Condition List Display", ParamEditorType.TEXTBOX, ParamBlankAction.ErrorOnBlank);
            // Blank is ignored here, so an empty list is allowed; CheckCondition then finds
            // nothing to fail and returns true.
            RegisterParam(PARAM_ConditionList, "", "Conditions Value", ParamEditorType.CONDITIONLIST, ParamBlankAction.IgnoreBlank);
        }

        #endregion

        #region GETTERS-SETTERS

        public override string Name { get { return SHORT_DESC; } }

        #endregion

        #region METHODS

        public override string ToString()
        {
            return "All Conditions are True <<" + GetParamValue(PARAM_Display) + ">>";
        }

        public override bool CheckCondition()
        {
            // The extended data must be a List<ICondition>; any other type makes this cast throw
            // InvalidCastException.
            List<ICondition> conditionList = (List<ICondition>)GetParamExtData(PARAM_ConditionList);

            foreach (ICondition condition in conditionList)
            {
                // Each child runs through DoCheckCondition, not CheckCondition, and later children
                // are never evaluated once one returns false.
                if (!condition.DoCheckCondition()) return false;
            }

            return true;
        }

        #endregion
    }
}
