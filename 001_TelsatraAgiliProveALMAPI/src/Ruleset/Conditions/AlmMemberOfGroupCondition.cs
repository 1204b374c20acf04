/*
 * Defines a ruleset condition that passes when the requirement entity held by the ruleset context
 * is in a configured group. The constructor registers the group name as a parameter edited from a
 * group list. CheckCondition reads that parameter and asks the requirement's entity support, cast
 * to the ALM interface, whether the entity is in the group. The tag listener methods keep the
 * stored name current when tags in the "Groups" list change.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.Listeners;
using Telsatra.AgiliProve.Core.API.Interfaces.System;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Conditions {
    public class AlmMemberOfGroupCondition : Core.Ruleset.Conditions.AbstractCondition, ITagListener {
        public const string SHORT_DESC = "ALM Member of Group";
        public const string LONG_DESC = "ALM Member of Group";

        public const string PARAM_GroupName = "groupName";

        public static bool IsModuleEnabled(string system, string rulesetEntityType) {
            // Enabled only for the context ruleset entity type, whatever the system argument is;
            // the comparison is case-sensitive.
            if (rulesetEntityType.Equals("CONTEXT_RULESET_ENTITY")) return true;
            return false;
        }

        public AlmMemberOfGroupCondition()
            : base() {
            RegisterParam(PARAM_GroupName, "", "Group Name:", Core.API.Enums.ParamEditorType.GROUPLIST, Core.API.Enums.ParamBlankAction.WarnOnBlank);
        }

        public override string Name { get { return SHORT_DESC; } }
        public override string ToString() { return SHORT_DESC + "<<" + GetParamValue(PARAM_GroupName) + ">>"; }

        public override bool CheckCondition() {
            // The entity is looked up by the fixed key "Req", so the result depends on that entity
            // and not on the entity this condition is attached to.
            return ((IALMSystemEntitySupport)RulesetEntity.RulesetContext.GetRulesetEntity("Req").SystemEntitySupport).IsInGroup(GetParamValue(PARAM_GroupName));
        }

        #region ITagListener methods
        public void TagListRename(string origTagListName, string newTagListName) { /* do nothing - no tags specified for any param */ }
        public void TagListRemove(string tagListName) { /* do nothing - no tags specified for any param */ }

        public void TagRename(string tagListName, string origTagValue, string newTagValue) {
            // Only the "Groups" tag list can hold a value of this parameter, so changes to other
            // lists are ignored.
            if (tagListName.Equals("Groups")) {
                CheckTagRenameParam(PARAM_GroupName, origTagValue, newTagValue);
            }
        }
        public void TagRemove(string tagListName, string tagValue) {
            if (tagListName.Equals("Groups")) {
                // Removing the stored group leaves the parameter blank rather than pointing at a
                // group that no longer exists.
                if (GetParamValue(PARAM_GroupName).Equals(tagValue)) SetParamValue(PARAM_GroupName, "");
            }
        }
        #endregion
    }
}
