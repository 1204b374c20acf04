/*
 * A condition for Component entities that passes when the current entity is a folder, or, with the
 * Not checkbox set, when it is not. The Not flag is read fresh on each call, so ToString and
 * CheckCondition agree with the stored parameter.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.Ruleset.Conditions;
using System;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Conditions
{
    public class ComponentFolderSelectedCondition : AbstractCondition
    {

        /// <summary>
        /// Only the entity type decides this, and the system name is ignored.
        /// </summary>
        public static Boolean IsModuleEnabled(string system, string rulesetEntityType)
        {
            return rulesetEntityType == "Component";
        }

        public const String SHORT_DESC = "Component Folder Selected";
        public const String LONG_DESC = "Component Folder Selected";

        public const String PARAM_Not = "notFolder";

        public ComponentFolderSelectedCondition()
        {

            RegisterParam(PARAM_Not, false.ToString(),
                "Not:", ParamEditorType.CHECKBOX, ParamBlankAction.ErrorOnBlank);
        }

        public override string Name
        {
            get { return "Component Folder Selected"; }
        }

        public override String ToString()
        {
            return GetParamValueBool(PARAM_Not) ? "Component Folder Not Selected" : "Component Folder Selected";
        }

        public override bool CheckCondition()
        {

            // The cast to IComponentSystemEntitySupport relies on IsModuleEnabled limiting this
            // condition to Component entities.
            Boolean isFolder = ((IComponentSystemEntitySupport)RulesetEntity.SystemEntitySupport).IsFolder();

            // Example: a non-folder with Not checked gives isFolder false, so the condition
            // returns true.
            if (GetParamValueBool(PARAM_Not))
            {
                return !isFolder;
            }
            return isFolder;

        }

    }

}
