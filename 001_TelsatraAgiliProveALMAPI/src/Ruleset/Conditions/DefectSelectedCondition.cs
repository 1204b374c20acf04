/*
 * A condition for Defect entities under ALM that tests whether a defect is selected, and inverts
 * the answer when the Not checkbox is set.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.Ruleset.Conditions;
using System;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Conditions
{
    public class DefectSelectedCondition : AbstractCondition
    {
        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            if (system.Equals("ALM"))
            {
                if (rulesetEntityType.Equals("Defect"))
                {
                    return true;
                }
            }
            return false;
        }

        public const String SHORT_DESC = "Defect Selected";
        public const String LONG_DESC = "Defect Selected";

        public const String PARAM_Not = "notSelected";

        public DefectSelectedCondition()
        {

            // The default is false.ToString(), i.e. "False", so a new rule checks for a selected
            // defect.
            RegisterParam(PARAM_Not, false.ToString(),
                "Not:", ParamEditorType.CHECKBOX, ParamBlankAction.ErrorOnBlank);
        }

        public override string Name
        {
            get { return "Defect Selected"; }
        }

        public override String ToString()
        {
            return GetParamValueBool(PARAM_Not) ? "Defect is Not Selected" : "Defect is Selected";
        }

        public override bool CheckCondition()
        {

            // Casts to IDefectSystemEntitySupport before calling IsEntitySelected with "Defect".
            // The cast throws InvalidCastException if the support is of another kind.
            Boolean isSelected = ((IDefectSystemEntitySupport)RulesetEntity.SystemEntitySupport).IsEntitySelected("Defect");

            // Example: a selected defect with Not checked gives isSelected true, so the condition
            // returns false.
            if (GetParamValueBool(PARAM_Not))
            {
                return !isSelected;
            }
            return isSelected;

        }

    }
}
