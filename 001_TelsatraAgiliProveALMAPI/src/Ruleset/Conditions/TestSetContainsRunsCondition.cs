/*
 * Passes only when a test set is selected and the test-set support reports that it has runs. With
 * no test set selected it fails without asking about runs.
 */
namespace Telsatra.AgiliProve.ALM.API.Ruleset.Conditions
{
    using Core.API.Enums;
    using Core.Ruleset.Conditions;
    using Interfaces.Ruleset;

    /// <summary>Test Set Contains Runs condition.</summary>
    public class TestSetContainsRunsCondition : AbstractCondition
    {
        /// <summary>Description for this condition.</summary>
        public const string SHORT_DESC = "Test Set Contains Runs";

        /// <summary>Long description.</summary>
        public const string LONG_DESC = "Condition will pass if current test set contains runs.  " +
            "If a test set is not selected, condition will fail.";

        /// <summary>Is Module Enabled.</summary>
        /// <param name="system">the system</param>
        /// <param name="rulesetEntityType">the ruleset entity type</param>
        /// <returns>true/false</returns>
        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            // Only "ALM" with "TestSet" matches; the comparison is ordinal and case-sensitive.
            if (system.Equals("ALM"))
            {
                if (rulesetEntityType.Equals("TestSet"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>Test Set Contains Runs.</summary>
        public TestSetContainsRunsCondition()
            : base()
        {
        }

        /// <summary>Name.</summary>
        public override string Name => SHORT_DESC;

        /// <summary>Get string form.</summary>
        /// <returns>toString.</returns>
        public override string ToString()
        {
            return SHORT_DESC;
        }

        /// <summary>Check condition.</summary>
        /// <returns>the result.</returns>
        public override bool CheckCondition()
        {
            // Selection is checked first, so TestSetHasRuns is only called when there is a
            // selected test set; otherwise the result is false.
            if (!this.RulesetEntity.SystemEntitySupport.IsEntitySelected("TestSet"))
            {
                return false;
            }

            // The support object is cast to the test-set interface, so it must implement that
            // interface or the cast throws InvalidCastException.
            return ((ITestSetSystemEntitySupport)this.RulesetEntity.SystemEntitySupport).TestSetHasRuns();
        }
    }
}
