/*
 * Ruleset condition for ALM test sets that first asks the test-set system support whether a
 * "TestSet" selection exists. With no such selection it fails at once; otherwise it returns what
 * the support reports from TSTestHasRuns, so the result depends entirely on that support object.
 */
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.Ruleset.Conditions;
using System;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Conditions
{
    public class TSTestContainsRunsCondition : AbstractCondition
    {
        public const string SHORT_DESC = "Test Instance Contains Runs";
        public const string LONG_DESC = "Condition will pass if current test instance contains runs.  If a test instance is not selected, condition will fail.";

        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            if (system.Equals("ALM"))
            {
                if (rulesetEntityType.Equals("TestSet"))
                {
                    return true;
                }
            }

            return false;
        }

        public TSTestContainsRunsCondition() : base()
        {
        }

        public override string Name
        {
            get { return SHORT_DESC; }
        }

        public override string ToString()
        {
            return SHORT_DESC;
        }

        /// <summary>
        /// SystemEntitySupport is cast directly to ITestSetSystemEntitySupport, so the entity
        /// support must implement that interface. The selection check runs first, so TSTestHasRuns
        /// is reached only when a selection exists.
        /// </summary>
        public override bool CheckCondition()
        {
            // first check that there is a selection
            if (!((ITestSetSystemEntitySupport)RulesetEntity.SystemEntitySupport).IsEntitySelected("TestSet"))
            {
                return false;
            }

            return ((ITestSetSystemEntitySupport)RulesetEntity.SystemEntitySupport).TSTestHasRuns();
        }
    }
}
