/*
 * Reports whether a test set is selected according to the test-set support. The answer is inverted
 * when the Not parameter is set.
 */
namespace Telsatra.AgiliProve.ALM.API.Ruleset.Conditions
{
    using Core.API.Enums;
    using Core.Ruleset.Conditions;
    using Interfaces.Ruleset;

    using static Core.API.Enums.ParamBlankAction;
    using static Core.API.Enums.ParamEditorType;

    /// <summary>Test Set Selected Condition.</summary>
    public class TestSetSelectedCondition : AbstractCondition
    {
        /// <summary>Description for this condition.</summary>
        public const string SHORT_DESC = "Test Set Selected";

        /// <summary>Long description.</summary>
        public const string LONG_DESC = "Test Set Selected";

        /// <summary>Param negate.</summary>
        public const string PARAM_Not = "notSelected";

        /// <summary>Is Module Enabled.</summary>
        /// <param name="system">the system</param>
        /// <param name="rulesetEntityType">the ruleset entity type</param>
        /// <returns>true/false</returns>
        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            // Ordinal, case-sensitive: only "ALM" with "TestSet" returns true.
            if (system.Equals("ALM"))
            {
                if (rulesetEntityType.Equals("TestSet"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>Class Constructor.</summary>
        public TestSetSelectedCondition()
            : base()
        {
            // The parameter key is "notSelected" and defaults to the string form of false, so the
            // plain selection check is the default.
            this.RegisterParam(PARAM_Not, false.ToString(), "Not:", CHECKBOX, IgnoreBlank);
        }

        /// <summary>Name.</summary>
        public override string Name => "Test Set Selected";

        /// <summary>Get string form.</summary>
        /// <returns> toString.</returns>
        public override string ToString()
        {
            // The wording mirrors the flag, so the configured rule reads as either the selected or
            // the not-selected check.
            return this.GetParamValueBool(PARAM_Not) ? "Test Set Not Selected" : "Test Set Selected";
        }

        /// <summary>Check condition.</summary>
        /// <returns>the result.</returns>
        public override bool CheckCondition()
        {
            // The support is cast to the test-set interface before the selection query.
            // IsEntitySelected("TestSet") is the same check TestSetContainsRunsCondition makes
            // before looking for runs.
            bool result = ((ITestSetSystemEntitySupport)this.RulesetEntity.SystemEntitySupport).IsEntitySelected("TestSet");

            // Example: with no test set selected, result is false, and that becomes true when Not
            // is set.
            return this.GetParamValueBool(PARAM_Not) ? !result : result;
        }
    }
}
