/*
 * A condition for Test entities under ALM that passes when the current test-plan entity is a
 * folder, or, with Not set, when it is not.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.Ruleset.Conditions;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Conditions
{
    public class IsTestPlanFolderCondition : AbstractCondition
    {
        /// <summary>
        /// Only the exact pair "ALM" and "Test" enables this condition.
        /// </summary>
        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            if (system.Equals("ALM"))
            {
                if (rulesetEntityType.Equals("Test"))
                {
                    return true;
                }
            }

            return false;
        }

        public const string SHORT_DESC = "Is Test Plan Folder";
        public const string LONG_DESC = "Is Test Plan Folder";

        public const string PARAM_Not = "notFolder";

        public IsTestPlanFolderCondition()
        {
            RegisterParam(PARAM_Not, false.ToString(),
                "Not:", ParamEditorType.CHECKBOX, ParamBlankAction.ErrorOnBlank);
        }

        public override string Name
        {
            get { return "Is Test Plan Folder"; }
        }

        public override string ToString()
        {
            return GetParamValueBool(PARAM_Not) ? "Is Not " + SHORT_DESC : SHORT_DESC;
        }

        public override bool CheckCondition()
        {
            // Both branches cast to ITestSystemEntitySupport. With Not set, a test that is not a
            // folder returns true.
            if (GetParamValueBool(PARAM_Not))
                return !((ITestSystemEntitySupport)RulesetEntity.SystemEntitySupport).IsFolder();

            return ((ITestSystemEntitySupport)RulesetEntity.SystemEntitySupport).IsFolder();
        }

    }
}
