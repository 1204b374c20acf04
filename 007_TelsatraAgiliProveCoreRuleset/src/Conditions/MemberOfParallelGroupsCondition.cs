/*
 * Condition that passes when the current user belongs to one of the groups in the parallel pending
 * field, optionally restricted to a single limit group. The field is located through the
 * @StateMachineName@ variable and the state machine's ParallelPendingField, and the tag listener
 * callbacks on the Groups list follow a rename of the limit group or blank it on removal.
 */
using System;
using System.Windows.Forms;

using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.Listeners;


namespace Telsatra.AgiliProve.Core.Ruleset.Conditions
{
    public class MemberOfParallelGroupsCondition : AbstractCondition, ITagListener
    {
        public const String SHORT_DESC = "Member of Parallel Pending Group";
        public const String LONG_DESC = "Member of Parallel Pending Group";

        public const String PARAM_LimitGroup = "limitGroup";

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

        public MemberOfParallelGroupsCondition()
            : base()
        {
            // All parameters MUST be registered in the constructor.

            RegisterParam(PARAM_LimitGroup, "", "Limit Group", ParamEditorType.GROUPLIST, ParamBlankAction.IgnoreBlank);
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
            return "Member of Parallel Pending Group";
        }

        public override Boolean CheckCondition()
        {
            String fieldName = RulesetEntity.GetStateMachine(this.RulesetEntity.RulesetContext.GetVariable("@StateMachineName@")).ParallelPendingField;
            // An empty limit group means every pending group is tested; otherwise only an entry
            // exactly equal to it is.
            String limitGroup = GetParamValue(PARAM_LimitGroup);

            // Entries are not trimmed, so 'A, B' yields ' B', and that padded text is what both
            // the limit comparison and IsInGroup see.
            String[] split = RulesetEntity.GetFieldValue(fieldName).Split(new Char[] { ',' });

            foreach (String group in split)
            {
                // With pending 'A,B' and limit 'B', only B reaches IsInGroup; with no limit, A is
                // tried first and B only if A fails.
                if ((limitGroup.Length == 0) || (limitGroup.Equals(group)))
                {
                    if (RulesetEntity.SystemEntitySupport.IsInGroup(group))
                    {
                        return true;
                    }
                }
            }

            return false;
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
            // Renames in the Groups list are applied to the limit group through
            // CheckTagRenameParam.
            if (tagListName.Equals("Groups"))
            {
                this.CheckTagRenameParam(PARAM_LimitGroup, origTagValue, newTagValue);
            }
        }

        public void TagRemove(String tagListName, String tagValue)
        {
            // The limit group is blanked only when it equals the removed value, which widens the
            // check to every pending group.
            if (tagListName.Equals("Groups") && GetParamValue(PARAM_LimitGroup).Equals(tagValue))
            {
                this.SetParamValue(PARAM_LimitGroup, "");
            }
        }
        #endregion
    }
}
