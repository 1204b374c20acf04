/*
 * Passes only when every test and resource that the current test uses has a field value in an
 * allowed list. CheckCondition builds a lower-cased list of allowed values and three exclusion
 * lists from token-parsed parameters. It then checks each using test's chosen Test field, and
 * after that each using resource's chosen field and type, read through the Resource entity's
 * support. The first disallowed value returns false. PopulateControlValue fills the two field
 * pickers from the Test and Resource mappings.
 */
namespace Telsatra.AgiliProve.ALM.API.Ruleset.Conditions
{
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Windows.Forms;
    using Core.API.Enums;
    using Core.API.Extensions;
    using Core.Ruleset.Conditions;
    using Interfaces.Ruleset;
    using static Core.API.Enums.ParamBlankAction;
    using static Core.API.Enums.ParamEditorType;

    /// <summary> Condition for Test Using Field.</summary>
    public class TestUsingFieldCondition : AbstractCondition
    {
        /// <summary> Short description const.</summary>
        public const string SHORT_DESC = "Test Using Field";

        /// <summary> Long description const.</summary>
        public const string LONG_DESC = "Will verify that the dependency using items have a field value";

        /// <summary> Param const.</summary>
        public const string PARAM_TestField = "testField";

        /// <summary> Param const.</summary>
        public const string PARAM_ResourceField = "resourceField";

        /// <summary> Param const.</summary>
        public const string PARAM_PossibleValues = "possibleValues";

        /// <summary> Param const.</summary>
        public const string PARAM_ExcludeItems = "excludeItems";

        /// <summary>Is Module Enabled.</summary>
        /// <param name="system">the system</param>
        /// <param name="rulesetEntityType">the ruleset entity type</param>
        /// <returns>true/false</returns>
        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            // Only the exact pair "ALM" and "Test" enables this condition; both comparisons are
            // case-sensitive.
            if (system.Equals("ALM"))
            {
                if (rulesetEntityType.Equals("Test"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary> Class constructor.</summary>
        public TestUsingFieldCondition()
            : base()
        {
            this.RegisterParam(PARAM_TestField, string.Empty, "Test Field:", COMBOBOX, IgnoreBlank);
            this.RegisterParam(PARAM_ResourceField, string.Empty, "Resource Field:", COMBOBOX, IgnoreBlank);
            this.RegisterParam(PARAM_PossibleValues, string.Empty, "Possible Values:", TEXTBOX, IgnoreBlank);
            // The exclude list defaults to a token that ParseTokens resolves at check time, not to
            // a literal list.
            this.RegisterParam(
                PARAM_ExcludeItems,
                "#AUT_REQUIRE_TEST_DEPEND_APPR_EXCLUDE#",
                "Exclude Items:",
                TEXTBOX,
                IgnoreBlank);
        }

        /// <summary>Name.</summary>
        public override string Name => SHORT_DESC;

        /// <summary>Get string form.</summary>
        /// <returns>toString.</returns>
        public override string ToString()
        {
            return "Test Using Field < " +
                "T:" + this.GetParamValue(PARAM_TestField) + ", " +
                "R:" + this.GetParamValue(PARAM_ResourceField) + ", " +
                "V:'" + this.GetParamValue(PARAM_PossibleValues) + "' " + ">";
        }

        /// <summary>Check condition.</summary>
        /// <returns> The result.</returns>
        public override bool CheckCondition()
        {
            // Wrapping in commas makes the split yield an empty entry at each end, so an empty
            // field value is always allowed. Example: "Ready,Done" becomes ",Ready,Done," and
            // splits into ["", "ready", "done", ""].
            string possibleValues = "," + this.RulesetEntity.ParseTokens(this.GetParamValue(PARAM_PossibleValues)) + ",";
            // Allowed values are lower-cased here and each field value is lower-cased before
            // Contains. Matching therefore ignores case but not spaces: "Ready, Done" allows "
            // done" but not "done".
            IEnumerable<string> validPossibleValues = possibleValues.Split(new char[] { ',' }).Select(o => o.ToLower());
            string testField = this.GetParamValue(PARAM_TestField);
            ITestSystemEntitySupport testSES = (ITestSystemEntitySupport)this.RulesetEntity.SystemEntitySupport;
            string testFieldName = testSES.RulesetContext
                .GetRulesetEntity("Test").GetFieldName(testField);
            string excludeItems = this.RulesetEntity.ParseTokens(this.GetParamValue(PARAM_ExcludeItems));
            // Empty entries are dropped, and each remaining item is sorted by its prefix: "TYPE:"
            // for resource types, "TestID:" for test ids, "ResID:" for resource ids. The text
            // after the prefix, as GetTextAfter returns it, is stored, and items with none of
            // these prefixes are ignored. Example: "TYPE:X,TestID:12" excludes resources of type X
            // and test 12.
            string[] excludeItemSplit = excludeItems.Split(",".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);
            var excludeTests = new System.Collections.Generic.List<string>();
            var excludeResourceIds = new System.Collections.Generic.List<string>();
            var excludeResourceTypes = new System.Collections.Generic.List<string>();

            foreach (string item in excludeItemSplit)
            {
                if (item.StartsWith("TYPE:"))
                {
                    excludeResourceTypes.Add(item.GetTextAfter("TYPE:"));
                }
                else if (item.StartsWith("TestID:"))
                {
                    excludeTests.Add(item.GetTextAfter("TestID:"));
                }
                else if (item.StartsWith("ResID:"))
                {
                    excludeResourceIds.Add(item.GetTextAfter("ResID:"));
                }
            }

            // Excluded test ids are compared as strings, so "TestID:12" only skips an id returned
            // exactly as "12".
            List<string> usingTests = testSES.GetUsingTests();

            foreach (string testId in usingTests)
            {
                if (!excludeTests.Contains(testId))
                {
                    // The id is parsed with int.Parse, which throws FormatException for an id that
                    // is not an integer.
                    var fieldValue = testSES.GetFieldValue(testFieldName, int.Parse(testId), null, null, null);
                    if (!validPossibleValues.Contains(fieldValue.ToLower()))
                    {
                        return false;
                    }
                }
            }

            string resourceField = this.GetParamValue(PARAM_ResourceField);
            // Resource fields are read through the Resource entity's support, reached from the
            // test support's ruleset context. The list of using resources itself comes from the
            // test support.
            var resourceSES =
                (IResourceSystemEntitySupport)testSES.RulesetContext
                    .GetRulesetEntity("Resource").SystemEntitySupport;
            string resourceFieldName = resourceSES.RulesetContext
                .GetRulesetEntity("Resource").GetFieldName(resourceField);
            // The resource type is fetched along with the chosen field, so type exclusions can be
            // applied from the same single call per resource.
            var fieldList = new List<string> { resourceFieldName, "RSC_TYPE" };

            List<string> usingResources = testSES.GetUsingResources();

            foreach (string resourceId in usingResources)
            {
                Dictionary<string, string> resFields = resourceSES.GetResourceFields(int.Parse(resourceId), fieldList);
                string fieldValue = resFields[resourceFieldName];
                string resourceType = resFields["RSC_TYPE"];

                // A resource is skipped if either its type or its id is on the exclusion lists;
                // its fields are still read before this check.
                if (!excludeResourceTypes.Contains(resourceType) && !excludeResourceIds.Contains(resourceId))
                {
                    if (!validPossibleValues.Contains(fieldValue.ToLower()))
                    {
                        return false;
                    }
                }
            }

            // Reaching here means no using test or resource had a disallowed value, which includes
            // the case where there are none.
            return true;
        }

        /// <inheritdoc/>
        [ExcludeFromCodeCoverage]
        public override void PopulateControlValue(int paramIndex, Control ctrl, bool diffEnabled)
        {
            // Both custom cases fill a sorted, drop-down-only combo box from the matching entity's
            // field mappings plus an empty entry, then show the saved value; other parameters go
            // to the base class.
            string paramName = this.GetParamName(paramIndex);
            switch (paramName)
            {
                case PARAM_TestField:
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

                case PARAM_ResourceField:
                    {
                        ((ComboBox)ctrl).Sorted = true;
                        ((ComboBox)ctrl).DropDownStyle = ComboBoxStyle.DropDownList;
                        ((ComboBox)ctrl).Items.Clear();
                        ((ComboBox)ctrl).Items.AddRange(
                            this.RulesetEntity.RulesetContext.GetRulesetEntity("Resource").GetFieldMappingList().ToArray());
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
