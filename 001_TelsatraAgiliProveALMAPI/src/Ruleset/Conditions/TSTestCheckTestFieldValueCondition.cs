/*
 * Ruleset condition that compares a field of the current test instance with one or more configured
 * values. The field name is looked up through the mapping of the associated "Test" ruleset entity.
 * The constructor registers six parameters, and CheckCondition reads them and expands tokens in
 * the check values. When either delimiter is set, both sides are split on their delimiter
 * characters and the condition passes if any pair matches; when both are empty, the whole strings
 * are compared. The "not" flag inverts the outcome, and PopulateControlValue offers the Test
 * entity's mapped field names as the only choices for the field-name parameter.
 */
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.Ruleset.Conditions;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Telsatra.AgiliProve.Core.API;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Conditions
{
    public class TSTestCheckTestFieldValueCondition : AbstractCondition
    {
        public const string SHORT_DESC = "Test Instance Check Test Plan Test Field Value";
        public const string LONG_DESC = "Check the associated Test's field value";

        public const string PARAM_TestFieldName = "testFieldName";
        public const string PARAM_Values = "values";
        public const string PARAM_Delim = "delim";
        public const string PARAM_CaseInsensitive = "caseInsensitive";
        public const string PARAM_Not = "not";
        public const string PARAM_FieldDelim = "fieldDelim";

        /// <summary>
        /// Returns true only when system is exactly "ALM" and the entity type is exactly "TestSet";
        /// the comparison is ordinal and case-sensitive, so "alm" or "testset" disable the
        /// condition.
        /// </summary>
        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            if (system.Equals("ALM"))
            {
                if (rulesetEntityType.Equals("TestSet"))
                {
                    return true;
                }
            }

            return false;
        }

        public TSTestCheckTestFieldValueCondition() : base()
        {
            // define params
            this.RegisterParam(PARAM_TestFieldName, "", "Test Field Name:", ParamEditorType.COMBOBOX, ParamBlankAction.ErrorOnBlank);
            // The check delimiter defaults to ",", so by default CheckCondition takes the split
            // path even when only one check value is given.
            this.RegisterParam(PARAM_Delim, ",", "Check Delimiter:", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
            this.RegisterParam(PARAM_Values, "", "Check Value:", ParamEditorType.TEXTBOX);
            this.RegisterParam(PARAM_CaseInsensitive, false.ToString(), "Case Insensitive", ParamEditorType.CHECKBOX, ParamBlankAction.IgnoreBlank);
            this.RegisterParam(PARAM_Not, false.ToString(), "True if Not equal:", ParamEditorType.CHECKBOX, ParamBlankAction.IgnoreBlank);
            // The field delimiter defaults to empty, which means the field value is compared as
            // one whole string unless it is set.
            this.RegisterParam(PARAM_FieldDelim, "", "Field Delimiter:", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
        }

        public override string Name
        {
            get { return SHORT_DESC; }
        }

        public override string ToString()
        {
            return $"{SHORT_DESC}<{GetParamValue(PARAM_TestFieldName)}>";
        }

        public override bool CheckCondition()
        {
            IRulesetEntity testRe = RulesetEntity.RulesetContext.GetRulesetEntity("Test");
            // The display name chosen in the combo box is turned into a field name using the Test
            // entity's mapping, but the value is then read from the current ruleset entity under
            // that name.
            string testFieldName = testRe.FieldMapping.GetFieldName(GetParamValue(PARAM_TestFieldName));
            string testFieldValue = RulesetEntity.GetFieldValue(testFieldName);
            string values = RulesetEntity.ParseTokens(GetParamValue(PARAM_Values));
            bool caseInsensitive = GetParamValueBool(PARAM_CaseInsensitive);
            string delim = GetParamValue(PARAM_Delim);
            string fieldDelim = GetParamValue(PARAM_FieldDelim);
            bool Not = GetParamValueBool(PARAM_Not);

            // Example: values "A,B", delim ",", fieldDelim ";" and field value "X;B" give the
            // lists {A,B} and {X,B}. The pair B/B matches, so found is true, and with "not" set
            // the result is false.
            if (delim.Length > 0 || fieldDelim.Length > 0)
            {
                string[] splitValues;
                if( delim.Length > 0 )
                {
                    // Split treats every character of delim as its own separator, so a delim of
                    // ";," splits on either character. Empty pieces are kept, so "A,,B" also
                    // yields an empty value.
                    splitValues = values.Split(delim.ToCharArray());
                }
                else
                {
                    splitValues = new string[] { values };
                }
                
                string[] splitFieldValues;
                if( fieldDelim.Length > 0 )
                {
                    splitFieldValues = testFieldValue.Split(fieldDelim.ToCharArray());
                }
                else
                {
                    splitFieldValues = new string[] { testFieldValue };
                }

                bool found = false;
                foreach (string fv in splitValues)
                {
                    foreach (string splitValue in splitFieldValues)
                    {
                        // The break leaves only the inner loop, so the outer loop still runs. Once
                        // found is set to true it is never reset, so one matching pair is enough.
                        if (splitValue.Equals(fv, caseInsensitive ? StringComparison.InvariantCultureIgnoreCase : StringComparison.InvariantCulture))
                        {
                            found = true;
                            break;
                        }
                    }                    
                }

                if (Not)
                    return !found;
                return found;
            }
            else
            {
                // no delim - just compare single value
                if (Not)
                    return !testFieldValue.Equals(values, caseInsensitive ? StringComparison.InvariantCultureIgnoreCase : StringComparison.InvariantCulture);

                return testFieldValue.Equals(values, caseInsensitive ? StringComparison.InvariantCultureIgnoreCase : StringComparison.InvariantCulture);
            }
        }

        [ExcludeFromCodeCoverage]
        public override void PopulateControlValue(int paramIndex, System.Windows.Forms.Control ctrl, bool diffEnabled)
        {

            // override the PopulateControlValue for ParamEditorType.COMBOBOX parameters
            string paramName = GetParamName(paramIndex);
            switch (paramName)
            {
                // For the field-name parameter, the combo box becomes a sorted drop-down list that
                // holds the Test entity's mapped field names plus one blank entry. Its text is
                // then set to the stored value, and every other parameter falls through to the
                // base editor.
                case PARAM_TestFieldName:
                    ((System.Windows.Forms.ComboBox)ctrl).Sorted = true;
                    ((System.Windows.Forms.ComboBox)ctrl).DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
                    ((System.Windows.Forms.ComboBox)ctrl).Items.Clear();
                    ((System.Windows.Forms.ComboBox)ctrl).Items.AddRange(RulesetEntity.RulesetContext.GetRulesetEntity("Test").GetFieldMappingList().ToArray());
                    ((System.Windows.Forms.ComboBox)ctrl).Items.Add("");
                    ((System.Windows.Forms.ComboBox)ctrl).Text = GetParamValue(paramName);
                    break;
                default:
                    base.PopulateControlValue(paramIndex, ctrl, diffEnabled);
                    break;
            }
        }
    }
}
