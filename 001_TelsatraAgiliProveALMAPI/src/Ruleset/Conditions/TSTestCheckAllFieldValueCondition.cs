/*
 * Fails a test-set rule when any test instance in the current test set has a field value that does
 * not meet the configured check. CheckCondition stashes the support object's state and reads the
 * instance ids. It then moves the support onto each instance in turn, reads the mapped field and
 * passes the value to checkInstanceValue. The stash is recovered before either return. The first
 * failing instance ends the loop with false, and an empty instance list gives true.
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

    /// <summary> Condition for Test Instance - Checking all test field values.</summary>
    public class TSTestCheckAllFieldValueCondition : AbstractCondition
    {
        /// <summary> Short description const.</summary>
        public const string SHORT_DESC = "Test Instance Check All Field Values";

        /// <summary> Long description const.</summary>
        public const string LONG_DESC = "Check all the Test Instance field values\r\n" +
            "If any do not meet the condign, condition will fail";

        /// <summary> Param const.</summary>
        public const string PARAM_FieldName = "fieldName";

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
            // Both comparisons are ordinal and case-sensitive, so only exactly "ALM" with
            // "TestSet" enables the condition; "alm" or "Test" returns false.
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
        public TSTestCheckAllFieldValueCondition()
            : base()
        {
            // Only the check values use ErrorOnBlank. The check delimiter defaults to a comma, so
            // split matching is the default mode. The field delimiter defaults to empty, so the
            // field value stays whole unless a delimiter is given.
            this.RegisterParam(PARAM_FieldName, string.Empty, "Field Name:", FIELDLIST, IgnoreBlank);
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
            return "Test Instance Check All Field Values" + "<" + this.GetParamValue(PARAM_FieldName) + ">";
        }

        /// <summary>check out.</summary>
        /// <returns> The result.</returns>
        public override bool CheckCondition()
        {
            IRulesetEntity rulesetEntity = this.RulesetEntity;
            ITestSetSystemEntitySupport systemEntitySupport = (ITestSetSystemEntitySupport)rulesetEntity.SystemEntitySupport;
            // The chosen parameter is a mapped name that the entity's field mapping turns into the
            // field name that GetFieldValue reads.
            string fieldName = rulesetEntity.FieldMapping.GetFieldName(this.GetParamValue(PARAM_FieldName));
            string currentTestSetId = systemEntitySupport.Id;

            // AlmOtaTestSetSetup below moves the support object from instance to instance, so its
            // state is stashed here and RecoverStash is called on both exits to return it to the
            // state it had before the loop.
            systemEntitySupport.StashState();
            Dictionary<string, Dictionary<string, string>> tsTestData =
                systemEntitySupport.GetTSTestFields(new List<string> { "TC_TESTCYCL_ID" });
            bool caseInsensitive = this.GetParamValueBool(PARAM_CaseInsensitive);
            string delim = this.GetParamValue(PARAM_Delim);
            string almDelim = this.GetParamValue(PARAM_FieldDelim);
            bool checkReverse = this.GetParamValueBool(PARAM_Not);

            // Only the dictionary keys, the test instance ids, are used; the per-instance field
            // data is not read here.
            foreach (KeyValuePair<string, Dictionary<string, string>> instanceData in tsTestData)
            {
                string testInstanceid = instanceData.Key;
                systemEntitySupport.AlmOtaTestSetSetup(currentTestSetId, testInstanceid, false);
                // Tokens are parsed inside the loop, after the support has been moved to this
                // instance, so a token in the check values is resolved again for each instance.
                string targetValue = this.RulesetEntity.ParseTokens(this.GetParamValue(PARAM_Values));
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
        /// Returns whether one field value meets the check. If either delimiter is set, both sides
        /// are split, with each delimiter character acting as a separate separator, and one equal
        /// pair of pieces is enough. Otherwise the whole strings are compared, and negation inverts
        /// the result. Example: delim ",", values "Passed,Failed", no field delimiter and field
        /// "Failed" give [Passed, Failed] and [Failed]. That is a match, so the result is true, or
        /// false when negated.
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
                    // A trailing delimiter leaves an empty piece: "Passed," splits into [Passed,
                    // ""], so an empty field value then counts as a match.
                    splitTarget = targetValue.Split(delim.ToCharArray());
                }
                else
                {
                    splitTarget = new string[] { targetValue };
                }

                if (almDelim.Length > 0)
                {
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
                            // This break leaves only the inner loop; the outer loop keeps running,
                            // but foundMatch stays true, so the result is unchanged.
                            break;
                        }
                    }
                }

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
    }
}
