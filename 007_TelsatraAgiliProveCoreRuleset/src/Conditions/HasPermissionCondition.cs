/*
 * Condition that passes when the current user holds a named permission chosen from the context's
 * Permissions tag list. The stored name is token-expanded by the ruleset entity at check time and
 * then checked through the entity's system support. The editor fills a drop-down from the same tag
 * list, and the tag listener callbacks keep the stored name in step when a Permissions tag is
 * renamed or removed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.Listeners;

namespace Telsatra.AgiliProve.Core.Ruleset.Conditions
{
    class HasPermissionCondition : AbstractCondition, ITagListener
    {
        public const String SHORT_DESC = "Has Permission";
        public const String LONG_DESC = "Has Permission";

        public const String PARAM_UserPermissionList = "userPermissionList";
        public const String PARAM_PermissionName = "permissionName";

        #region Condition
        /**********************************************************/
        //    Condition Specific Code
        /**********************************************************/

        public static Boolean IsModuleEnabled(String system, String rulesetEntityType)
        {
            // Enabled for every system and entity type, so the listing methods in ConditionUtil
            // offer it everywhere.
            return true;
        }

        /// <summary>
        /// Only the permission name is registered, with an empty default.
        /// </summary>
        public HasPermissionCondition()
            : base()
        {
            // All parameters MUST be registered in the constructor.

            RegisterParam(PARAM_PermissionName, "", "Permission Name:", ParamEditorType.COMBOBOX, ParamBlankAction.IgnoreBlank);
        }

        /**********************************************************/
        //    Required Methods
        /**********************************************************/

        public override String Name
        {
            get
            {
                return SHORT_DESC;
            }
        }

        public override String ToString()
        {
            // With permissionName 'Approve' this shows 'Has <Approve> Permission'.
            return "Has <" + GetParamValue(PARAM_PermissionName) + "> Permission";
        }
        
        public override Boolean CheckCondition()
        {
            // The stored name goes through ParseTokens before HasPermission, so the check sees the
            // expanded text rather than the raw parameter.
            String pName = RulesetEntity.ParseTokens(GetParamValue(PARAM_PermissionName));
            return RulesetEntity.SystemEntitySupport.HasPermission(pName);
        }
        #endregion

        #region AbstractCondition Specific Code

        /// <summary>
        /// Only the permission parameter gets a custom editor: a drop-down restricted to the tags
        /// of the Permissions list, with the current value selected by text. Every other parameter
        /// index goes to the base editor.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public override void PopulateControlValue(Int32 paramIndex, Control ctrl, bool diffEnabled)
        {
            String name = this.GetParamName(paramIndex);
            if (name == PARAM_PermissionName)
            {
                ComboBox cb = (ComboBox)ctrl;
                cb.DropDownStyle = ComboBoxStyle.DropDownList;
                cb.Items.Clear();
                List<string> lst = this.RulesetEntity.RulesetContext.TagLists.GetTagList("Permissions").GetTags();
                cb.Items.AddRange(lst.ToArray());
                cb.Text = GetParamValue(name);
            }
            else
            {
                base.PopulateControlValue(paramIndex, ctrl, diffEnabled);
            }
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
            // Only renames in the Permissions list concern this condition; the old and new value
            // are handed to CheckTagRenameParam for the permission parameter.
            if (tagListName.Equals("Permissions"))
            {
                this.CheckTagRenameParam(PARAM_PermissionName, origTagValue, newTagValue);
            }
        }

        public void TagRemove(String tagListName, String tagValue)
        {
            // A removal is treated as a rename to an empty string through the same helper.
            if (tagListName.Equals("Permissions"))
            {
                this.CheckTagRenameParam(PARAM_PermissionName, tagValue, "");
            }
        }
        #endregion
    }
}
