/*
 * A condition for Component entities that tests whether a component is selected, with a Not
 * checkbox that inverts the answer.
 */
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.Ruleset.Conditions;
using System;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Conditions
{
    public class ComponentSelectedCondition : AbstractCondition
    {
        /// <summary>
        /// Only the entity type decides this, and the system name is ignored.
        /// </summary>
        public static Boolean IsModuleEnabled(string system, string rulesetEntityType)
        {
            return rulesetEntityType == "Component";
        }

        public const String SHORT_DESC = "Component Selected";
        public const String LONG_DESC = "Component Selected";

        public const String PARAM_Not = "notSelected";

        public ComponentSelectedCondition()
        {

            RegisterParam(PARAM_Not, false.ToString(),
                "Not:", ParamEditorType.CHECKBOX, ParamBlankAction.ErrorOnBlank);
        }

        public override string Name
        {
            get { return "Component Selected"; }
        }

        public override String ToString()
        {
            return GetParamValueBool(PARAM_Not) ? "Component Not Selected" : "Component Selected";
        }

        public override bool CheckCondition()
        {

            // Uses the base system entity support interface with no cast and passes the type name
            // "Component".
            Boolean isSelected = RulesetEntity.SystemEntitySupport.IsEntitySelected("Component");

            // Example: nothing selected with Not checked gives isSelected false, so the condition
            // returns true.
            if (GetParamValueBool(PARAM_Not))
            {
                return !isSelected;
            }
            return isSelected;

        }

    }

}
