namespace Telsatra.AgiliProve.ALM.API.Ruleset.Conditions
{
    using Core.API.Enums;
    using Core.Ruleset.Conditions;
    using Interfaces.Ruleset;

    /// <summary>Test Has Runs Condition.</summary>
    public class TestHasRunsCondition : AbstractCondition
    {
        /// <summary> Short description const.</summary>
        public const string SHORT_DESC = "Test Has Runs";

        /// <summary> Long description const.</summary>
        public const string LONG_DESC = "Will fire if the Test has Atleast 1 run";

        /// <summary>Is Module Enabled.</summary>
        /// <param name="system">the system</param>
        /// <param name="rulesetEntityType">the ruleset entity type</param>
        /// <returns>true/false</returns>
        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            // String.Equals is ordinal and case-sensitive, so "alm" or "test" do not enable this
            // condition; a null argument throws NullReferenceException.
            if (system.Equals("ALM"))
            {
                if (rulesetEntityType.Equals("Test"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary> This condition will be false, if a Test Instance is not yet run. True, if the test has run. </summary>
        public TestHasRunsCondition()
            : base()
        {
        }

        /// <inheritdoc />
        public override string Name => SHORT_DESC;

        /// <inheritdoc />
        public override string ToString()
        {
            return SHORT_DESC;
        }

        /// <inheritdoc />
        public override bool CheckCondition()
        {
            // The cast assumes this condition is only attached to Test entities, as
            // IsModuleEnabled allows; any other support type throws InvalidCastException.
            ITestSystemEntitySupport system = (ITestSystemEntitySupport)this.RulesetEntity.SystemEntitySupport;

            return system.TestHasRuns();
        }
    }
}
