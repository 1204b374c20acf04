/*
 * Fails a test-set rule when any test instance in the current test set does not meet a check on a
 * field chosen from the Test entity's field list. CheckCondition stashes the support object's
 * state and walks the instance ids. For each one it sets the support onto the instance, reads the
 * field through the current ruleset entity and compares it with checkInstanceValue. The stash is
 * recovered before either return. Check values are token-parsed once before the loop, so every
 * instance is compared against the same target. PopulateControlValue fills the field picker from
 * the Test entity's mappings.
 */
namespace Telsatra.AgiliProve.ALM.API.Ruleset.Conditions
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows.Forms;
    using Core.API.Enums;
    using Core.API.Interfaces.Ruleset;
    using Core.Ruleset.Conditions;
    using Interfaces.Ruleset;

    using static Core.API.Enums.ParamBlankAction;
    using static Core.API.Enums.ParamEditorType;

    /// <summary> Condition for Test Instance - Checking all test's field values.</summary>
    public class TSTestCheckAllTestFieldValueCondition : AbstractCondition
    {
        /// <summary> Short description const.</summary>
        public const string SHORT_DESC = "Test Instance Check All Test Field Values";

        /// <summary> Long description const.</summary>
        public const string LONG_DESC = "Check all the Test Instance Test's field values\r\n" +
            "If any do not meet the condign, condition will fail";

        /// <summary> Param const.</summary>
        public const string PARAM_TestFieldName = "testFieldName";

        /// <summary> Param const.</summary>
        public const string PARAM_Values = "values";

        /// <summary> Param const.</summary>
        public const string PARAM_Delim = "delim";

        /// <summary> Param const.</summary>
        public const string PARAM_CaseInsensitive = "caseInsensitive";

        /// <summary> Param const.</summary>
        public const string PARAM_Not = "not";

        /// <summary> Param const.</summary>
        public const string PARAM_FieldDelim = "fieldDelim";

        /// <summary>is Module Enabled.</summary>
        /// <param name="system">The System,  ie. ALM.</param>
        /// <param name="rulesetEntityType">Entity Type, Requirement, Test, etc.</param>
        /// <returns>True/False.</returns>
        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            // Ordinal, case-sensitive checks: only the exact pair "ALM" and "TestSet" returns
            // true.
            if (system.Equals("ALM"))
            {
                if (rulesetEntityType.Equals("TestSet"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary> Class constructor. </summary>
        public TSTestCheckAllTestFieldValueCondition()
            : base()
        {
            // The field parameter is a combo box that PopulateControlValue fills from the Test
            // entity's mappings. Check values are the only parameter that errors when blank.
            this.RegisterParam(
                PARAM_TestFieldName, string.Empty, "Test Field Name:", COMBOBOX, IgnoreBlank);
            this.RegisterParam(PARAM_Delim, ",", "Check Delimiter:", TEXTBOX, IgnoreBlank);
            this.RegisterParam(PARAM_Values, string.Empty, "Check Value:", TEXTBOX, ErrorOnBlank);
            this.RegisterParam(PARAM_CaseInsensitive, false.ToString(), "Case Insensitive", ParamEditorType.CHECKBOX, IgnoreBlank);
            this.RegisterParam(PARAM_Not, false.ToString(), "True if Not equal:", ParamEditorType.CHECKBOX, IgnoreBlank);
            this.RegisterParam(PARAM_FieldDelim, string.Empty, "Field Delimiter:", TEXTBOX, IgnoreBlank);
        }

        /// <summary>Name.</summary>
        public override string Name => SHORT_DESC;

        /// <summary>gets the desc of this condition.</summary>
        /// <returns> toString.</returns>
        public override string ToString()
        {
            return "Test Instance Check All Test Field Values" + "<" +
                this.GetParamValue(PARAM_TestFieldName) + ">";
        }

        /// <summary>Check out.</summary>
        /// <returns> The result.</returns>
        public override bool CheckCondition()
        {
            IRulesetEntity rulesetEntity = this.RulesetEntity;
            // The field name is resolved through the Test entity's mapping, which matches the list
            // the combo box offers, not through the test-set entity's own mapping.
            IRulesetEntity testEntity = rulesetEntity.RulesetContext.GetRulesetEntity("Test");
            ITestSetSystemEntitySupport systemEntitySupport = (ITestSetSystemEntitySupport)rulesetEntity.SystemEntitySupport;
            string fieldName = testEntity.FieldMapping.GetFieldName(this.GetParamValue(PARAM_TestFieldName));
            string currentTestSetId = systemEntitySupport.Id;

            // Moving the support object with AlmOtaTestSetSetup changes its state. It is therefore
            // stashed first, and RecoverStash is called on both the early false and the final
            // true.
            systemEntitySupport.StashState();
            Dictionary<string, Dictionary<string, string>> tsTestData =
                systemEntitySupport.GetTSTestFields(new List<string> { "TC_TESTCYCL_ID" });
            // Parsed once, before any instance is set up, so tokens resolve against the support's
            // state at that point and not per instance.
            string targetValue = this.RulesetEntity.ParseTokens(this.GetParamValue(PARAM_Values));
            bool caseInsensitive = this.GetParamValueBool(PARAM_CaseInsensitive);
            string delim = this.GetParamValue(PARAM_Delim);
            string almDelim = this.GetParamValue(PARAM_FieldDelim);
            bool checkReverse = this.GetParamValueBool(PARAM_Not);

            // With no instances the loop does not run and the condition returns true.
            foreach (KeyValuePair<string, Dictionary<string, string>> instanceData in tsTestData)
            {
                string testInstanceid = instanceData.Key;
                systemEntitySupport.AlmOtaTestSetSetup(currentTestSetId, testInstanceid, false);
                string almValue = this.RulesetEntity.GetFieldValue(fieldName);

                if (!this.checkInstanceValue(almValue, targetValue, caseInsensitive, delim, almDelim, checkReverse))
                {
                    systemEntitySupport.RecoverStash();
                    return false;
                }
            }

            systemEntitySupport.RecoverStash();

            return true;
        }

        /// <summary>
        /// Compares one instance's field value with the target. Any non-empty delimiter turns on
        /// piece matching: the target is split on the check delimiter's characters and the field
        /// value on the field delimiter's characters, and one equal pair is enough. When both
        /// delimiters are empty, the whole strings must be equal. The not flag flips either
        /// outcome.
        /// </summary>
        private bool checkInstanceValue(string almValue, string targetValue, bool caseInsensitive, string delim, string almDelim, bool not)
        {
            bool result;

            if (delim.Length > 0 || almDelim.Length > 0)
            {
                string[] splitTarget;
                string[] splitAlm;
                if (delim.Length > 0)
                {
                    // Example with the default delimiter ",": target "A,B" and field "b" give [A,
                    // B] and [b]. With case-insensitive set, "B" equals "b", so the result is
                    // true; otherwise it is false.
                    splitTarget = targetValue.Split(delim.ToCharArray());
                }
                else
                {
                    splitTarget = new string[] { targetValue };
                }

                if (almDelim.Length > 0)
                {
                    // Without a field delimiter the field value stays one piece, so a value such
                    // as "A;B" only matches a target piece of exactly "A;B".
                    splitAlm = almValue.Split(almDelim.ToCharArray());
                }
                else
                {
                    splitAlm = new string[] { almValue };
                }

                bool foundMatch = false;

                foreach (string tValue in splitTarget)
                {
                    foreach (string aValue in splitAlm)
                    {
                        if (aValue.Equals(tValue, caseInsensitive
                            ? StringComparison.CurrentCultureIgnoreCase
                            : StringComparison.CurrentCulture))
                        {
                            foundMatch = true;
                            break;
                        }
                    }
                }

                // Negation is applied after matching, so with not set the instance passes only
                // when no pair of pieces matches.
                if (not)
                {
                    result = !foundMatch;
                }
                else
                {
                    result = foundMatch;
                }
            }
            else
            {
                // Whole-string path: taken only when both delimiters are empty, which requires the
                // check delimiter to be cleared, since it defaults to a comma.
                if (not)
                {
                    result = !almValue.Equals(targetValue, caseInsensitive ? StringComparison.CurrentCultureIgnoreCase : StringComparison.CurrentCulture);
                }
                else
                {
                    result = almValue.Equals(targetValue, caseInsensitive ? StringComparison.CurrentCultureIgnoreCase : StringComparison.CurrentCulture);
                }
            }

            return result;
        }

        /// <summary>Populate Control Value.</summary>
        /// <param name="paramIndex">index.</param>
        /// <param name="ctrl">control.</param>
        /// <param name="diffEnabled">ctrl differences.</param>
        [ExcludeFromCodeCoverage]
        public override void PopulateControlValue(int paramIndex, Control ctrl, bool diffEnabled)
        {
            string paramName = this.GetParamName(paramIndex);
            switch (paramName)
            {
                // Sorted and drop-down only, so users pick from the Test mappings. An empty entry
                // is added so the choice can be cleared, and the saved value is then shown as the
                // selected text.
                case PARAM_TestFieldName:
                    {
                        ((ComboBox)ctrl).Sorted = true;
                        ((ComboBox)ctrl).DropDownStyle = ComboBoxStyle.DropDownList;
                        ((ComboBox)ctrl).Items.Clear();
                        ((ComboBox)ctrl).Items.AddRange(
                            this.RulesetEntity.RulesetContext.GetRulesetEntity("Test").GetFieldMappingList().ToArray());
                        ((ComboBox)ctrl).Items.Add(string.Empty);
                        ((ComboBox)ctrl).Text = this.GetParamValue(paramName);
                        break;
                    }

                default:
                    {
                        base.PopulateControlValue(paramIndex, ctrl, diffEnabled);
                        break;
                    }
            }
        }
    }
}
