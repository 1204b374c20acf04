/*
 * A condition for Resource entities under ALM that passes when the current resource is a folder,
 * or, with the Not checkbox set, when it is not.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.Ruleset.Conditions;
using System;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Conditions
{
    public class IsResourceFolderCondition : AbstractCondition
    {
        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            if (system.Equals("ALM"))
            {
                if (rulesetEntityType.Equals("Resource"))
                {
                    return true;
                }
            }

            return false;
        }

        public const String SHORT_DESC = "Is Resource Folder";
        public const String LONG_DESC = "Is Resource Folder";

        public const String PARAM_Not = "notFolder";

        public IsResourceFolderCondition()
        {
            // The default "False" means the condition tests for a folder.
            RegisterParam(PARAM_Not, false.ToString(),
                "Not:", ParamEditorType.CHECKBOX, ParamBlankAction.ErrorOnBlank);
        }

        public override string Name
        {
            get { return "Is Resource Folder"; }
        }

        public override String ToString()
        {
            return GetParamValueBool(PARAM_Not) ? "Is Not " + SHORT_DESC : SHORT_DESC;
        }

        public override bool CheckCondition()
        {
            // The Not flag is read first. Both branches make the same IsFolder call on the
            // IResourceSystemEntitySupport cast, so only the sign of the answer differs.
            if (GetParamValueBool(PARAM_Not))
                return !((IResourceSystemEntitySupport)RulesetEntity.SystemEntitySupport).IsFolder();

            return ((IResourceSystemEntitySupport)RulesetEntity.SystemEntitySupport).IsFolder();
        }
    }
}
