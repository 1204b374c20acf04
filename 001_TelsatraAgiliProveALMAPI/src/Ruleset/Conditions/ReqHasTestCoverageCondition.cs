/*
 * A ruleset condition for ALM requirement rulesets that passes when the current requirement
 * reports test coverage. CheckCondition casts the entity's system support to the requirement
 * interface and returns its HasTestCoverage answer unchanged.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.Ruleset.Conditions;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Conditions
{
    public class ReqHasTestCoverageCondition : AbstractCondition
    {
        public const string SHORT_DESC = "Requirement has Test Coverage";
        public const string LONG_DESC = "Will fire if the Requirement is covered by atleast 1 test";

        /// <summary>
        /// Both checks are exact, case-sensitive comparisons, so any other system or entity type
        /// returns false, and a null system throws.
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
            // The cast assumes the entity's support implements the requirement interface; any
            // other support type throws InvalidCastException.
            IRequirementSystemEntitySupport e = (IRequirementSystemEntitySupport)RulesetEntity.SystemEntitySupport;

            return e.HasTestCoverage();
        }
    }
}
