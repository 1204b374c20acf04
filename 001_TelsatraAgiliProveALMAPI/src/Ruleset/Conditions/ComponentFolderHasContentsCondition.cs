/*
 * A parameterless condition for Component entities that passes only when the current entity's
 * system support reports a folder that has contents.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.Ruleset.Conditions;
using System;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Conditions
{
    public class ComponentFolderHasContentsCondition : AbstractCondition
    {
        /// <summary>
        /// Only the entity type is checked, and the system name is not consulted.
        /// </summary>
        public static Boolean IsModuleEnabled(string system, string rulesetEntityType)
        {
            return rulesetEntityType == "Component";
        }

        public const String SHORT_DESC = "Component Folder Has Children";
        public const String LONG_DESC = "Rule will pass if Component Folder has children.  If a folder is not selected, condition will fail.";

        public ComponentFolderHasContentsCondition()
        {
            // No parameters
        }

        public override string Name
        {
            get { return SHORT_DESC; }
        }

        public override String ToString()
        {
            return SHORT_DESC;
        }

        public override bool CheckCondition()
        {
            IComponentSystemEntitySupport ss = (IComponentSystemEntitySupport)RulesetEntity.SystemEntitySupport;
            // A non-folder fails before FolderHasContents is asked, which keeps the LONG_DESC rule
            // that the condition fails when no folder is selected.
            if (!ss.IsFolder()) return false;
            return ss.FolderHasContents();
        }

    }
}
