/*
 * A condition for TestSet and Run entities that compares a field value against a comma-separated
 * list of values. The field is chosen from the Test entity's field mapping list in a combo box.
 * When checked, it is translated through that mapping and its value is read from the current
 * entity. The value list has its tokens parsed before it is split. Two checkbox flags make the
 * comparison case-insensitive or invert the result. As an IFieldMappingsListener, the condition
 * keeps its stored field name in step when a mapping is renamed or removed.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.Listeners;
using Telsatra.AgiliProve.Core.Ruleset.Conditions;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Conditions
{
    public class CheckTestPlanFieldCondition : AbstractCondition, IFieldMappingsListener
    {

        /// <summary>
        /// Offered only for the "TestSet" and "Run" entity types under "ALM", and each string is
        /// compared exactly.
        /// </summary>
        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            if (system.Equals("ALM"))
            {
                if (rulesetEntityType.Equals("TestSet") || rulesetEntityType.Equals("Run")) return true;
            }
            return false;
        }

        public const String SHORT_DESC = "Check Test Plan Field";
        public const String LONG_DESC = "Check Test Plan Field";

        public const String PARAM_FieldName = "fieldName";
        public const String PARAM_Value = "values";
        public const String PARAM_CaseInsensitive = "caseInsensitive";
        public const String PARAM_Not = "not";

        public CheckTestPlanFieldCondition()
        {

            RegisterParam(PARAM_FieldName, "",
                "Test Field Name:", ParamEditorType.COMBOBOX, ParamBlankAction.ErrorOnBlank);

            RegisterParam(PARAM_Value, "",
                "Test Field Value:", ParamEditorType.TEXTBOX);

            // Booleans are stored as their ToString text, so the default is "False".
            RegisterParam(PARAM_CaseInsensitive, false.ToString(),
                "Case Insensitive", ParamEditorType.CHECKBOX);

            RegisterParam(PARAM_Not, false.ToString(),
                "True if Not equal:", ParamEditorType.CHECKBOX);

        }

        public override string Name
        {
            get { return "Check Test Plan Field"; }
        }

        public override String ToString()
        {
            return "Test Plan Field <" + GetParamValue(PARAM_FieldName)
                + ">" + (GetParamValueBool(PARAM_Not) ? " Is Not" : " Is")
                    + " = '" + GetParamValue(PARAM_Value) + "'";
        }

        /// <summary>
        /// For the field-name parameter, this fills a sorted, non-editable combo with the Test
        /// entity's mapped field names plus a blank entry, then selects the stored value. Every
        /// other parameter uses the base editor.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public override void PopulateControlValue(int paramIndex, Control ctrl, Boolean diffEnabled)
        {
            String paramName = GetParamName(paramIndex);
            switch (paramName)
            {

                case PARAM_FieldName:

                    var fldCombo = ((ComboBox)ctrl);
                    fldCombo.Sorted = true;
                    fldCombo.DropDownStyle = ComboBoxStyle.DropDownList;
                    fldCombo.Items.Clear();
                    fldCombo.Items.AddRange(
                        RulesetEntity.RulesetContext.GetRulesetEntity("Test").GetFieldMappingList().ToArray()
                        );

                    // The blank item gives the list an empty choice, such as a parameter that
                    // FieldRemove has cleared.
                    fldCombo.Items.Add("");
                    fldCombo.Text = GetParamValue(paramName);
                    break;

                default:
                    base.PopulateControlValue(paramIndex, ctrl, diffEnabled);
                    break;

            }
        }

        public override bool CheckCondition()
        {

            String testFieldName = GetParamValue(CheckTestPlanFieldCondition.PARAM_FieldName);
            // The stored name goes through the Test entity's field mapping, and the result names
            // the field whose value is read from the current entity.
            String validFieldName = RulesetEntity.RulesetContext.GetRulesetEntity("Test").FieldMapping.GetFieldName(testFieldName);
            String testFieldValue = RulesetEntity.GetFieldValue(validFieldName);

            // Tokens are replaced before the split, so a token that expands to "A,B" yields two
            // candidate values.
            String paramValue = RulesetEntity.ParseTokens(GetParamValue(CheckTestPlanFieldCondition.PARAM_Value));

            // Check all of the values
            String[] valueSplit = paramValue.Split(",".ToCharArray());

            Boolean testFldMatches = false;
            Boolean caseInsensitive = GetParamValueBool(CheckTestPlanFieldCondition.PARAM_CaseInsensitive);
            // The loop stops at the first match. Values are not trimmed, so with values "Open,
            // Closed" the field value "Closed" does not match " Closed". An empty value list gives
            // one empty candidate, which matches an empty field value.
            foreach (String value in valueSplit)
            {
                // The comparison uses the current culture, and the case-insensitive flag switches
                // it to CurrentCultureIgnoreCase.
                if (testFieldValue.Equals(value, caseInsensitive ? StringComparison.CurrentCultureIgnoreCase : StringComparison.CurrentCulture))
                {
                    testFldMatches = true;
                    break;
                }
            }

            // Example: field "Open" and values "Open,New" give a match, so with Not set the
            // condition returns false.
            Boolean notEqual = GetParamValueBool(CheckTestPlanFieldCondition.PARAM_Not);
            if (notEqual) return !testFldMatches;
            return testFldMatches;
        }

        /// <summary>
        /// Delegates to the base class, naming the field-name parameter as the one to check against
        /// the renamed mapping.
        /// </summary>
        public void FieldRename(String origName, String newName)
        {
            base.CheckFieldRenameParam(CheckTestPlanFieldCondition.PARAM_FieldName, origName, newName);
        }

        /// <summary>
        /// Clearing the parameter leaves it blank even though it is marked ErrorOnBlank.
        /// </summary>
        public void FieldRemove(String name)
        {
            // The comparison is exact and case-sensitive, so a different stored name is left
            // alone.
            String currVal = GetParamValue(PARAM_FieldName);
            if (currVal.Equals(name)) SetParamValue(PARAM_FieldName, "");
        }

    }
}
