/*
 * Condition that passes when the current user belongs to one configured group. The group name
 * reaches IsInGroup exactly as stored, and the tag listener callbacks on the Groups list follow a
 * rename of that group or blank the name when the group is removed.
 */
using System;
using System.Windows.Forms;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.Listeners;

namespace Telsatra.AgiliProve.Core.Ruleset.Conditions
{
    public class MemberOfGroupCondition : AbstractCondition, ITagListener
    {
        public const String SHORT_DESC = "Member of Group";
        public const String LONG_DESC = "Member of Group";

        public const String PARAM_GroupName = "groupName";

        #region Condition
        /**********************************************************/
        //    Condition Specific Code
        /**********************************************************/

        public static Boolean IsModuleEnabled(String system, String rulesetEntityType)
        {
            // Offered for every entity type except CONTEXT_RULESET_ENTITY.
            if (!(rulesetEntityType.Equals("CONTEXT_RULESET_ENTITY")))
            {
                return true;
            }
            return false;
        }

        public MemberOfGroupCondition()
            : base()
        {
            // All parameters MUST be registered in the constructor.

            RegisterParam(PARAM_GroupName, "", "Group Name:", ParamEditorType.GROUPLIST, ParamBlankAction.WarnOnBlank);
        }
        #endregion
        /**********************************************************/
        //    Required Methods
        /**********************************************************/
        #region AbstractCondition Members
        public override string Name
        {
            get
            {
                return SHORT_DESC;
            }
        }

        public override string ToString()
        {
            // With groupName 'Reviewers' this shows 'Member of Group<<Reviewers>>'.
            return "Member of Group<<" + GetParamValue(PARAM_GroupName) + ">>";
        }

        public override Boolean CheckCondition()
        {
            // Unlike HasPermissionCondition the value is not passed through ParseTokens, so any
            // token text in the group name reaches IsInGroup unchanged.
            return RulesetEntity.SystemEntitySupport.IsInGroup(GetParamValue(PARAM_GroupName));
        }
        #endregion
        #region ITagListener Implementation
        /**********************************************************/
        //    Tag Listening Code
        /**********************************************************/


        public void TagListRename(String origTagListName, String newTagListName)
        {
            // We don't care at this time because we don't store the TagListName, only a value.
        }

        public void TagListRemove(String tagListName)
        {
            // We don't care at this time because we don't store the TagListName, only a value.
        }

        public void TagRename(String tagListName, String origTagValue, String newTagValue)
        {
            // Only the Groups tag list matters; its rename is applied to the group parameter
            // through CheckTagRenameParam.
            if (tagListName.Equals("Groups"))
            {
                this.CheckTagRenameParam(PARAM_GroupName, origTagValue, newTagValue);
            }
        }

        public void TagRemove(String tagListName, String tagValue)
        {
            // The parameter is blanked only when it equals the removed value exactly; removing any
            // other group leaves it untouched.
            if (tagListName.Equals("Groups") && GetParamValue(PARAM_GroupName).Equals(tagValue))
            {
                this.SetParamValue(PARAM_GroupName, "");
            }
        }
        #endregion
    }
}
