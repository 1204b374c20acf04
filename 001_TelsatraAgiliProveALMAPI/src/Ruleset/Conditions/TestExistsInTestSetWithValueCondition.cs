/*
 * Checks a field of the test sets containing the test against a given value. CheckCondition maps
 * the chosen TestSet ruleset field to a system field name, fetches that field for each containing
 * test set, and applies Any or All over the values. PopulateControlValue offers the TestSet
 * entity's mapped fields and the two mode names.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.Ruleset.Conditions;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Forms;
using Api = Telsatra.AgiliProve.Core.API;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Conditions
{
	public class TestExistsInTestSetWithValueCondition : AbstractCondition
	{
		public const string SHORT_DESC = "Test Exists In TestSet With Value Condition";
		public const string LONG_DESC = "Test Exist is a Test Set that has the Given field with the give value\r\n" +
			"If Mode is set to Any, any test set matching will cause condition to be true\r\n" +
			"If Mode is set to All, all test sets must have the value for condition to be true\r\n" +
			"If there are no test sets using the test, condition will always will be true";

		// Default System 
		public static bool IsModuleEnabled(string system, string rulesetEntityType)
		{
			if (system.Equals("ALM"))
			{
				if (rulesetEntityType.Equals("Test"))
				{
					return true;
				}
			}
			return false;
		}

		// Parameter Names
		public const string PARAM_TestSetFieldName = "testSetFieldName";
		public const string PARAM_TestSetFieldValue = "testSetFieldValue";
		public const string PARAM_Mode = "mode";
		public TestExistsInTestSetWithValueCondition()
		{
			RegisterParam(PARAM_TestSetFieldName, "", "Test Set Field Name:", Api.Enums.ParamEditorType.COMBOBOX, Api.Enums.ParamBlankAction.ErrorOnBlank);
			RegisterParam(PARAM_TestSetFieldValue, "", "Test Set Field Value:", Api.Enums.ParamEditorType.TEXTBOX, Api.Enums.ParamBlankAction.ErrorOnBlank);
			// Mode defaults to "Any", so a single matching test set is enough unless the user
			// picks All.
			RegisterParam(PARAM_Mode, "Any", "Mode:", Api.Enums.ParamEditorType.COMBOBOX, Api.Enums.ParamBlankAction.ErrorOnBlank);
		}


		// Published name for user interface
		public override string Name
		{
			get
			{
				return SHORT_DESC;
			}
		}

		// To String Display
		public override string ToString()
		{
			return SHORT_DESC;
		}

		// Condition check implementation
		public override bool CheckCondition()
		{
			ITestSystemEntitySupport sysEntity_Test = (ITestSystemEntitySupport)RulesetEntity.SystemEntitySupport;

			// Get Parameters
			string value = RulesetEntity.ParseTokens(GetParamValue(PARAM_TestSetFieldValue));
			string mode = GetParamValue(PARAM_Mode);

			IRulesetEntity ren = RulesetEntity.RulesetContext.GetRulesetEntity("TestSet");
			string fieldName_RulesetField_TestSet = GetParamValue(PARAM_TestSetFieldName);
			string fieldName_TestSet = ren.FieldMapping.GetFieldName(fieldName_RulesetField_TestSet);

			// If there are no test sets, condition will always be true

			var testSetFields = sysEntity_Test.GetContainingTestSetFields(new List<string>() { fieldName_TestSet });
			// An empty result means true under either mode.
			if(testSetFields.Count <= 0)
			{
				return true;
			}

			foreach(var testSet in testSetFields.Values)
			{
				string item_field_value = testSet[fieldName_TestSet];
				// The comparison is ordinal and case-sensitive, so "Ready" and "ready" differ.
				if(item_field_value.Equals(value))
				{
					if (mode.Equals("Any"))
					{
						return true;
					}
				}
				else
				{
					if (mode.Equals("All"))
					{
						return false;
					}
				}
			}
			// Reached only when no early return fired. Example with values Ready, Ready and the
			// value Ready: Any already returned true at the first set, while All gets here and
			// returns true. Under Any, getting here means no set matched, so the result is false.
			return mode.Equals("Any") ? false : true;
		}

		[ExcludeFromCodeCoverage]
		public override void PopulateControlValue(int paramIndex, Control ctrl, bool diffEnabled)
		{
			string param = GetParamName(paramIndex);
			switch (param)
			{
				case PARAM_TestSetFieldName:
					((ComboBox)ctrl).Sorted = true;
					((ComboBox)ctrl).DropDownStyle = ComboBoxStyle.DropDownList;
					((ComboBox)ctrl).Items.Clear();
					// Lists the TestSet entity's mapping keys, the ruleset field names that
					// GetFieldName translates in CheckCondition.
					IRulesetEntity comp_ren = RulesetEntity.RulesetContext.GetRulesetEntity("TestSet");
					((ComboBox)ctrl).Items.AddRange(comp_ren.FieldMapping.Mappings.Keys.ToArray());
					((ComboBox)ctrl).Text = GetParamValue(param);
					break;
				case PARAM_Mode:
					((ComboBox)ctrl).Sorted = true;
					((ComboBox)ctrl).DropDownStyle = ComboBoxStyle.DropDownList;
					((ComboBox)ctrl).Items.Clear();
					((ComboBox)ctrl).Items.AddRange(new string[] { "Any", "All" } );
					((ComboBox)ctrl).Text = GetParamValue(param);
					break;
				default:
					base.PopulateControlValue(paramIndex, ctrl, diffEnabled);
					break;
			}
		}

	}
}
