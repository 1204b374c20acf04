/*
 * A parameterless condition for requirements under ALM that passes when the requirement system
 * support reports at least one requirement trace.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.Ruleset.Conditions;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Conditions
{

    public class ReqHasReqTraceabilityCondition : AbstractCondition
    {
        /// <summary>
        /// The system name and entity type are both compared with exact, case-sensitive Equals.
        /// </summary>
        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            if (system.Equals("ALM"))
            {
                if (rulesetEntityType.Equals("Req"))
                {
                    return true;
                }
            }
            return false;
        }

        public const string SHORT_DESC = "Requirement has Traceability";
        public const string LONG_DESC = "Will fire if the Requirement atleast 1 requirement trace";

        public ReqHasReqTraceabilityCondition()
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
            // The cast relies on IsModuleEnabled limiting this condition to requirement entities,
            // and the answer is HasReqTraceability as returned.
            IRequirementSystemEntitySupport ss = (IRequirementSystemEntitySupport)RulesetEntity.SystemEntitySupport;
            return ss.HasReqTraceability();
        }

    }

}
