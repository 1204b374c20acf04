/*
 * A sample verification that registers one parameter for each editor type and shows how a
 * verification hooks into the editor and listener callbacks. The constructor registers seven
 * parameters, all blank by default and flagged with a warning when left blank. Running the
 * verification never passes or fails; it always throws an exception that asks for UI info, built
 * from the uiInfo parameter. The combo box parameter gets a fixed list of items. The tag callbacks
 * keep the groupList value in step with renames and removals in the "Groups" tag list, while the
 * field and tag-list callbacks leave every parameter alone.
 */
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.Listeners;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;

namespace Telsatra.AgiliProve.Core.Ruleset.Verifications
{
    /// <summary>
    /// A test verification showcasing different parameter types
    /// </summary>
    [ExcludeFromCodeCoverage] // DO NOT USE IN PRODUCTION
    internal class TestVerification : AbstractVerification, ITagListener, IFieldMappingsListener
    {
        /// <summary>
        /// These public constants are read by reflection in VerificationUtil: a type without a
        /// public SHORT_DESC field is never listed. LONG_DESC is optional and becomes the extended
        /// description.
        /// </summary>
        public const string SHORT_DESC = "Test Verification - Not for production use";
        public const string LONG_DESC = "Do not use in production";

        // Param Names
        private const string PARAM_RequiredValues = "requiredValues";
        private const string PARAM_UIInfo = "uiInfo";
        private const string PARAM_ComboBox = "comboBox";
        private const string PARAM_CheckBox = "checkBox";
        private const string PARAM_FieldList = "fieldList";
        private const string PARAM_GroupList = "groupList";
        private const string PARAM_RuleList = "ruleList";

        /// <summary>
        /// VerificationUtil finds this static method by name and invokes it with the system name
        /// and entity type. Returning true lists this verification for every system and entity
        /// type.
        /// </summary>
        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            return true;
        }


        /// <summary>
        /// All seven parameters default to an empty string, so each one raises a blank warning
        /// until it is filled in.
        /// </summary>
        public TestVerification()
        {
            RegisterParam(PARAM_RequiredValues, "", "Required Values", ParamEditorType.TEXTBOX, ParamBlankAction.WarnOnBlank);
            RegisterParam(PARAM_UIInfo, "", "UI Info", ParamEditorType.DIALOG, ParamBlankAction.WarnOnBlank);
            RegisterParam(PARAM_ComboBox, "", "ComboBox", ParamEditorType.COMBOBOX, ParamBlankAction.WarnOnBlank);
            RegisterParam(PARAM_CheckBox, "", "CheckBox", ParamEditorType.CHECKBOX, ParamBlankAction.WarnOnBlank);
            RegisterParam(PARAM_FieldList, "", "FieldList", ParamEditorType.FIELDLIST, ParamBlankAction.WarnOnBlank);
            RegisterParam(PARAM_GroupList, "", "GroupList", ParamEditorType.GROUPLIST, ParamBlankAction.WarnOnBlank);
            RegisterParam(PARAM_RuleList, "", "RuleList", ParamEditorType.RULELIST, ParamBlankAction.WarnOnBlank);
        }
       

        public override string ToString()
        {
            return SHORT_DESC;
        }


        /// <summary>
        /// Verification logic
        /// </summary>
        public override void Verification()
        {
            // Every run ends here. The exception carries the current uiInfo value, so running this
            // verification always turns into a request for UI input.
            throw UIActionResponseException.CreateNeedsInfoUI(GetParamValue(PARAM_UIInfo), "", "");
        }


        public override void PopulateControlValue(int paramIndex, Control ctrl)
        {
            string paramName = GetParamName(paramIndex);

            // The control is cast to ComboBox only for the comboBox parameter. The items are
            // cleared before being added, so populating the same control again does not duplicate
            // them. The stored value is written to Text only after the items are in place.
            if(paramName == PARAM_ComboBox)
            {
                ((ComboBox)ctrl).DropDownStyle = ComboBoxStyle.DropDownList;           
                ((ComboBox)ctrl).Items.Clear();
                ((ComboBox)ctrl).Items.Add("Apple");
                ((ComboBox)ctrl).Items.Add("Grape");
                ((ComboBox)ctrl).Text = GetParamValue(paramName);
            }
            else
            {
                // Every other parameter uses the base class's population.
                base.PopulateControlValue(paramIndex, ctrl);
            }          
        }

        /// <summary>
        /// Field and tag-list events are accepted but change nothing, so no parameter here follows
        /// field or tag-list renames and removals.
        /// </summary>
        public void FieldRename(string origFieldName, string newFieldName)
        {
        }

        public void FieldRemove(string fieldName)
        {
        }

        public void TagListRename(string origTagListName, string newTagListName)
        {
        }

        public void TagListRemove(string tagListName)
        {
        }

        public void TagRename(string tagListName, string origTagValue, string newTagValue)
        {
            // Only the tag list named exactly "Groups" is tracked. For example, with groupList
            // "A", renaming tag "A" to "B" sets groupList to "B". Renaming any other tag leaves it
            // unchanged.
            if (tagListName.Equals("Groups"))
            {
                if (GetParamValue(PARAM_GroupList).Equals(origTagValue))
                {
                    SetParamValue(PARAM_GroupList, newTagValue);
                }
            }
        }

        /// <summary>
        /// Removing the matching tag blanks groupList, which is the same empty value the parameter
        /// was registered with.
        /// </summary>
        public void TagRemove(string tagListName, string tagValue)
        {
            if (tagListName.Equals("Groups"))
            {
                if (GetParamValue(PARAM_GroupList).Equals(tagValue))
                {
                    SetParamValue(PARAM_GroupList, "");
                }
            }
        }
    }
}
