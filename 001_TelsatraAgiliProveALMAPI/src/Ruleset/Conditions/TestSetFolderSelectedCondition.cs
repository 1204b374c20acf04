/*
 * Reports whether the current test-set item is a folder. A Not parameter inverts both that answer
 * and the text from ToString.
 */
namespace Telsatra.AgiliProve.ALM.API.Ruleset.Conditions
{
    using Core.API.Enums;
    using Core.Ruleset.Conditions;
    using Interfaces.Ruleset;

    using static Core.API.Enums.ParamBlankAction;
    using static Core.API.Enums.ParamEditorType;

    /// <summary>Test Set Folder Selected.</summary>
    public class TestSetFolderSelectedCondition : AbstractCondition
    {
        /// <summary>Description for this condition.</summary>
        public const string SHORT_DESC = "Is Test Set Folder";

        /// <summary>Long description.</summary>
        public const string LONG_DESC = "Is Test Set Folder";

        /// <summary>Param negate.</summary>
        public const string PARAM_Not = "notFolder";

        /// <summary>Is Module Enabled.</summary>
        /// <param name="system">the system</param>
        /// <param name="rulesetEntityType">the ruleset entity type</param>
        /// <returns>true/false</returns>
        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            // Enabled only for exactly "ALM" and "TestSet", compared ordinally and
            // case-sensitively.
            if (system.Equals("ALM"))
            {
                if (rulesetEntityType.Equals("TestSet"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>Class constructor.</summary>
        public TestSetFolderSelectedCondition()
            : base()
        {
            // The Not flag defaults to the string form of false and is read with
            // GetParamValueBool, so the plain folder check is the default.
            this.RegisterParam(PARAM_Not, false.ToString(), "Not:", CHECKBOX, IgnoreBlank);
        }

        /// <summary>Name.</summary>
        public override string Name => "Is Test Set Folder";

        /// <summary>Get string form.</summary>
        /// <returns> The description.</returns>
        public override string ToString()
        {
            // The text follows the flag, so a rule list shows the negated wording when Not is set.
            return this.GetParamValueBool(PARAM_Not) ? "Is Not Test Set Folder" : "Is Test Set Folder";
        }

        /// <summary>Check condition.</summary>
        /// <returns>the result.</returns>
        public override bool CheckCondition()
        {
            // When Not is unset, IsFolder is returned as it is. When Not is set, its inverse is
            // returned, so any item that is not a folder passes and a folder fails.
            if (this.GetParamValueBool(PARAM_Not))
            {
                return !((ITestSetSystemEntitySupport)this.RulesetEntity.SystemEntitySupport).IsFolder();
            }
            else
            {
                return ((ITestSetSystemEntitySupport)this.RulesetEntity.SystemEntitySupport).IsFolder();
            }
        }
    }
}
