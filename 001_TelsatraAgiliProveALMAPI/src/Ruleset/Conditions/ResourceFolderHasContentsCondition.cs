/*
 * A ruleset condition that passes only when the current resource entity is a folder and that
 * folder has contents. Unlike the ALM-only conditions, it is enabled by entity type alone.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.Ruleset.Conditions;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Conditions
{
    public class ResourceFolderHasContentsCondition : AbstractCondition
    {
        public const string SHORT_DESC = "Resource Folder Has Children";
        public const string LONG_DESC = "Rule will pass if Resource Folder has children.  If a folder is not selected, condition will fail.";

        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            // The system argument is ignored, and == compares by value, so a null entity type
            // returns false instead of throwing.
            return rulesetEntityType == "Resource";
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
            IResourceSystemEntitySupport e = (IResourceSystemEntitySupport)RulesetEntity.SystemEntitySupport;

            if (!e.IsFolder())
                return false;

            return e.FolderHasContents();
        }
    }
}
