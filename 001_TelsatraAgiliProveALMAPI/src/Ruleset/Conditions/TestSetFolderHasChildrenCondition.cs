namespace Telsatra.AgiliProve.ALM.API.Ruleset.Conditions
{
    using Core.API.Enums;
    using Core.Ruleset.Conditions;
    using Interfaces.Ruleset;

    /// <summary>Test Set Folder Has Children Condition.</summary>
    public class TestSetFolderHasChildrenCondition : AbstractCondition
    {
        /// <summary>Description for this condition.</summary>
        public const string SHORT_DESC = "Test Set Folder Has Children";

        /// <summary>Long description.</summary>
        public const string LONG_DESC = "Condition will pass if test set folder has children.  " +
            "If a folder is not selected, condition will fail.";

        /// <summary>Is Module Enabled.</summary>
        /// <param name="system">the system</param>
        /// <param name="rulesetEntityType">the ruleset entity type</param>
        /// <returns>true/false</returns>
        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            // Enabled for "TestSet" entities, although the check itself is on a test set folder.
            if (system.Equals("ALM"))
            {
                if (rulesetEntityType.Equals("TestSet"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>Test Set Folder Has Children condition.</summary>
        public TestSetFolderHasChildrenCondition()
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
        /// <returns> The result.</returns>
        public override bool CheckCondition()
        {
            ITestSetSystemEntitySupport system = (ITestSetSystemEntitySupport)this.RulesetEntity.SystemEntitySupport;

            // The selection check is made on "TestLabFolder", not "TestSet", so an unselected
            // folder fails before FolderHasContents is called.
            if (!system.IsEntitySelected("TestLabFolder"))
            {
                return false;
            }

            return system.FolderHasContents();
        }
    }
}
