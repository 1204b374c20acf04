/*
 * Passes when every resource id listed in the required-resources parameter is among the resources
 * the current test uses. A blank list passes.
 */
namespace Telsatra.AgiliProve.ALM.API.Ruleset.Conditions
{
    using Core.API.Enums;
    using Core.Ruleset.Conditions;
    using Interfaces.Ruleset;

    using static Core.API.Enums.ParamBlankAction;
    using static Core.API.Enums.ParamEditorType;

    /// <summary> Condition for Test Using Resources.</summary>
    public class TestUsingResourcesCondition : AbstractCondition
    {
        /// <summary> Short description const.</summary>
        public const string SHORT_DESC = "Test Using Resources Check";

        /// <summary> Long description const.</summary>
        public const string LONG_DESC = "Will verify that the given resources are being used";

        /// <summary> Param const.</summary>
        public const string PARAM_ReqdResources = "reqdResources";

        /// <summary>Is Module Enabled.</summary>
        /// <param name="system">the system</param>
        /// <param name="rulesetEntityType">the ruleset entity type</param>
        /// <returns>true/false</returns>
        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            // Only the exact pair "ALM" and "Test" enables this condition; the comparisons are
            // case-sensitive.
            if (system.Equals("ALM"))
            {
                if (rulesetEntityType.Equals("Test"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>Class constructor.</summary>
        public TestUsingResourcesCondition()
            : base()
        {
            // A blank value is allowed here, and CheckCondition then returns true.
            this.RegisterParam(PARAM_ReqdResources, string.Empty, "Required Resources:", TEXTBOX, IgnoreBlank);
        }

        /// <summary>Name.</summary>
        public override string Name => SHORT_DESC;

        /// <summary>Get string form.</summary>
        /// <returns> toString.</returns>
        public override string ToString()
        {
            return "Test Using Resources Check < " +
                this.GetParamValue(PARAM_ReqdResources) +
                " >";
        }

        /// <summary>Check condition.</summary>
        /// <returns> The result.</returns>
        public override bool CheckCondition()
        {
            // Tokens are parsed before the blank check, so a token that resolves to empty or
            // whitespace also makes the condition pass.
            string reqResources = this.RulesetEntity.ParseTokens(this.GetParamValue(PARAM_ReqdResources));

            if (string.IsNullOrWhiteSpace(reqResources))
            {
                return true;
            }
            else
            {
                // Using resources are fetched only when something is required.
                ITestSystemEntitySupport testSES = (ITestSystemEntitySupport)this.RulesetEntity.SystemEntitySupport;
                System.Collections.Generic.List<string> usingResources = testSES.GetUsingResources();
                // Empty pieces are dropped, but pieces are not trimmed. "10,,20" gives [10, 20],
                // while "10, 20" gives ["10", " 20"], and " 20" must then appear exactly in the
                // using list.
                string[] resSplit = reqResources.Split(
                    ",".ToCharArray(),
                    System.StringSplitOptions.RemoveEmptyEntries);

                foreach (string resource in resSplit)
                {
                    // List<string>.Contains uses ordinal, case-sensitive string equality, and the
                    // first missing resource returns false. Example: required "10,20" with using
                    // [10, 30] fails on 20.
                    if (!usingResources.Contains(resource))
                    {
                        return false;
                    }
                }

                return true;
            }
        }
    }
}
