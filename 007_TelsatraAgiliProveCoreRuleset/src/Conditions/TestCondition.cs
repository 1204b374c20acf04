/*
 * Test condition that registers one parameter of each editor type and always evaluates true, used
 * to exercise the editor and listener plumbing. Its combo box offers two fixed choices. It also
 * implements field-mapping and tag listeners. Field renames update the field-list and
 * required-values parameters through base helpers. A field removal or a Groups tag change updates
 * a parameter only when its whole value equals the affected name. Tag-list renames and removals
 * are ignored.
 */
namespace Telsatra.AgiliProve.Core.Ruleset.Conditions {
    using Telsatra.AgiliProve.Core.API.Enums;
    using Telsatra.AgiliProve.Core.API.Extensions;
    using Telsatra.AgiliProve.Core.API.Interfaces.DAL;
    using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
    using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.Listeners;
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows.Forms;

    /// <summary>
    /// Test Condition.  Not meant for production development.
    /// </summary>
    [ExcludeFromCodeCoverage]
    class TestCondition : AbstractCondition, IFieldMappingsListener, ITagListener {
        public const string SHORT_DESC = "Test Condition - Not for production use";
        public const string LONG_DESC = "Do not use in production";

        /// <summary>
        /// Unlike the other conditions here, the parameter keys are private, so only this class
        /// refers to them by name.
        /// </summary>
        private const String PARAM_RequiredValues = "requiredValues";
        private const String PARAM_UIInfo = "uiInfo";
        private const String PARAM_ComboBox = "comboBox";
        private const String PARAM_CheckBox = "checkBox";
        private const String PARAM_FieldList = "fieldList";
        private const String PARAM_GroupList = "groupList";
        private const String PARAM_ConditionList = "conditionList";

        public static bool IsModuleEnabled(string system, string rulesetEntityType) {
            return true;
        }

        public TestCondition() {
            // Every parameter is registered as error-on-blank, so each editor type can be checked
            // for blank validation.
            RegisterParam(PARAM_RequiredValues, "", "Required Values", ParamEditorType.TEXTBOX, ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_UIInfo, "", "UI Info", ParamEditorType.DIALOG, ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_ComboBox, "", "ComboBox", ParamEditorType.COMBOBOX, ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_CheckBox, "", "CheckBox", ParamEditorType.CHECKBOX, ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_FieldList, "", "FieldList", ParamEditorType.FIELDLIST, ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_GroupList, "", "GroupList", ParamEditorType.GROUPLIST, ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_ConditionList, "", "ConditionList", ParamEditorType.CONDITIONLIST, ParamBlankAction.ErrorOnBlank);
        }

        public override string Name {
            get {
                return SHORT_DESC;
            }
        }

        public override String ToString() {
            return SHORT_DESC;
        }


        /// <summary>
        /// Always passes regardless of parameters, so a ruleset using it never fails on this
        /// condition.
        /// </summary>
        public override bool CheckCondition() {
            return true;
        }

        /// <summary>
        /// Only the combo-box parameter is filled here. Every other editor type, such as the
        /// dialog, field list or group list, uses the base behaviour.
        /// </summary>
        public override void PopulateControlValue(int paramIndex, Control ctrl, bool diffEnabled) {
            string paramName = GetParamName(paramIndex);
            switch (paramName) {
                case PARAM_ComboBox:
                    ComboBox cb = (ComboBox)ctrl;
                    cb.DropDownStyle = ComboBoxStyle.DropDownList;
                    cb.Items.Clear();
                    cb.Items.Add("Apple");
                    cb.Items.Add("Grape");
                    cb.Text = GetParamValue(paramName);
                    break;
                default:
                    base.PopulateControlValue(paramIndex, ctrl, diffEnabled);
                    break;
            }
        }

        /// <summary>
        /// The field-list parameter goes through CheckFieldRenameParam and the required-values
        /// parameter through CheckFieldRenameParamExtended. Which fits a given parameter depends on
        /// how those base helpers treat its value.
        /// </summary>
        public void FieldRename(String origFieldName, String newFieldName) {
            CheckFieldRenameParam(PARAM_FieldList, origFieldName, newFieldName);
            CheckFieldRenameParamExtended(PARAM_RequiredValues, origFieldName, newFieldName);
        }

        /// <summary>
        /// Clears the field list only on a whole-value, case-sensitive match. A list holding
        /// several fields is left unchanged.
        /// </summary>
        public void FieldRemove(String fieldName) {
            if (GetParamValue(PARAM_FieldList).Equals(fieldName)) {
                SetParamValue(PARAM_FieldList, "");
            }
        }

        /// <summary>
        /// Tag-list renames and removals do not touch any parameter, so a group-list value stays as
        /// it was even if its list is renamed or removed.
        /// </summary>
        public void TagListRename(String origTagListName, String newTagListName) {
        }

        public void TagListRemove(String tagListName) {
        }

        public void TagRename(String tagListName, String origTagValue, String newTagValue) {
            // Reacts only to the tag list named exactly "Groups". For example, renaming Admin to
            // Admins there updates a group-list value of "Admin" to "Admins".
            if (tagListName.Equals("Groups") && GetParamValue(PARAM_GroupList).Equals(origTagValue)) {
                SetParamValue(PARAM_GroupList, newTagValue);
            }
        }

        public void TagRemove(String tagListName, String tagValue) {
            // Removing the matching tag from Groups clears the parameter to an empty string rather
            // than leaving a dangling group name.
            if (tagListName.Equals("Groups") && GetParamValue(PARAM_GroupList).Equals(tagValue)) {
                SetParamValue(PARAM_GroupList, "");
            }
        }
    }
}
