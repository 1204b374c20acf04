/*
 * A parameterless condition for requirements under ALM that passes when the requirement system
 * support reports one or more children.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.Ruleset.Conditions;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Conditions
{

    public class ReqHasChildrenCondition : AbstractCondition
    {
        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            if (system.Equals("ALM"))
            {
                if(rulesetEntityType.Equals("Req"))
                    return true;
            }
            return false;
        }

        public const string SHORT_DESC = "Requirement Has Children";
        public const string LONG_DESC = "Rule will pass if Requirement has children";

        public ReqHasChildrenCondition()
        {
            // No parameters
        }

        public override string Name
        {
            get { return SHORT_DESC; }
        }

        public override string ToString()
        {
            return SHORT_DESC;
        }

        public override bool CheckCondition()
        {
            IRequirementSystemEntitySupport ss = (IRequirementSystemEntitySupport)RulesetEntity.SystemEntitySupport;
            // Any positive count passes, so 1 or 3 gives true and 0 gives false.
            return ss.ChildCount() > 0;
        }

    }

}
