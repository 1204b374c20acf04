/*
 * Checks the values of one test field across the tests returned by GetChildTestFields against a
 * list of accepted values. CheckCondition splits the tokenized check value on the delimiter
 * characters, optionally lowercases everything, then walks each test's returned fields. It stops
 * at the first match under Any or the first miss under All, and the Not check box inverts the
 * final answer. PopulateControlValue supplies the Test entity's mapping list plus a blank entry.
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
	public class TestFolderContainsTestCondition : AbstractCondition
	{
		public const string SHORT_DESC = "Test Plan Folder Contains Test With Field Name and Value";
		public const string LONG_DESC = "Test Condition that checks to ensure that a test folder contains a test based off of its field name and value within the selected folder";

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
		public const string PARAM_TestFieldName = "testFieldName";
		public const string PARAM_Values = "values";
		public const string PARAM_Delim = "delim";
		public const string PARAM_CaseInsensitive = "caseInsensitive";
		public const string PARAM_Not = "not";
		public const string PARAM_Mode = "mode";	

		public TestFolderContainsTestCondition()
		{
			RegisterParam(PARAM_TestFieldName, "", "Test Field Name:", Api.Enums.ParamEditorType.COMBOBOX, Api.Enums.ParamBlankAction.ErrorOnBlank);
			// The delimiter defaults to a comma. A blank delimiter is allowed and makes the whole
			// value one item.
			RegisterParam(PARAM_Delim, ",", "Check Delimiter:", Api.Enums.ParamEditorType.TEXTBOX, Api.Enums.ParamBlankAction.IgnoreBlank);
			RegisterParam(PARAM_Values, "", "Check Value:", Api.Enums.ParamEditorType.TEXTBOX, Api.Enums.ParamBlankAction.IgnoreBlank);
			RegisterParam(PARAM_CaseInsensitive, false.ToString(), "Case Insensitive", Api.Enums.ParamEditorType.CHECKBOX, Api.Enums.ParamBlankAction.IgnoreBlank);
			RegisterParam(PARAM_Not, false.ToString(), "True if Not equal:", Api.Enums.ParamEditorType.CHECKBOX, Api.Enums.ParamBlankAction.IgnoreBlank);
			RegisterParam(PARAM_Mode, "All", "Mode:", Api.Enums.ParamEditorType.COMBOBOX, Api.Enums.ParamBlankAction.ErrorOnBlank);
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
			return "Test Plan Folder Contains Test With Field Name <"+ GetParamValue(PARAM_TestFieldName) +"> and Value <"+ GetParamValue(PARAM_Values) + ">";
		}

		// Condition check implementation
		public override bool CheckCondition()
		{
			ITestSystemEntitySupport sysEntity_Test = (ITestSystemEntitySupport)RulesetEntity.SystemEntitySupport;
			// The field name is mapped through the ruleset's "Test" entity, fetched from the
			// context rather than taken from this condition's own entity.
			IRulesetEntity ren_Test = RulesetEntity.RulesetContext.GetRulesetEntity("Test");

			string fieldName_Comp = ren_Test.FieldMapping.GetFieldName(GetParamValue(PARAM_TestFieldName));
			string fieldValue_Tokenized = RulesetEntity.ParseTokens(GetParamValue(PARAM_Values));
			bool caseInsensitive = GetParamValueBool(PARAM_CaseInsensitive);
			string delim = GetParamValue(PARAM_Delim);
			bool not = GetParamValueBool(PARAM_Not);
			string mode = GetParamValue(PARAM_Mode);

			// split values
			string[] values; 
			if (delim.Length > 0)
			{
				// Every character of delim is a separator and the items are not trimmed. Value "a,
				// b" with delim "," gives "a" and " b", and delim ";," splits on either character.
				values = fieldValue_Tokenized.Split(delim.ToCharArray());
				if (caseInsensitive)
				{
					// Lowercasing uses the invariant culture, matching how the field values are
					// lowered below.
					values = values.Select(s => s.ToLowerInvariant()).ToArray();
				}
			}
			else
			{
				values = new string[] { fieldValue_Tokenized };
				if (caseInsensitive)
				{
					values = values.Select(s => s.ToLowerInvariant()).ToArray();
				}
			}

			// modeBool starts as the answer when no test decides it: false for Any, and true for
			// All or any other mode text.
			bool modeBool;
			if(mode.Equals("Any"))
			{
				modeBool = false;
			}
			else
			{
				modeBool = true;
			}

			// Each returned entry is one test's requested fields, and each pair's Value is checked
			// against the split items.
			var folder_fields = sysEntity_Test.ALMSystemSupport.TestSystemEntitySupport.GetChildTestFields(new List<string>() {  fieldName_Comp }, -1);
			foreach( var folder_test in folder_fields.Values)
			{
				foreach(var del_item in folder_test)
				{
					if (caseInsensitive)
					{
						// Membership is an exact string match against the split items after the
						// optional lowercasing.
						if (values.Contains(del_item.Value.ToLowerInvariant()))
						{
							if (mode.Equals("Any"))
							{
								modeBool = true;
								break;
							}
						}
						else
						{
							if (mode.Equals("All"))
							{
								modeBool = false;
								break;
							}
						}
					}
					else
					{
						if (values.Contains(del_item.Value))
						{
							if (mode.Equals("Any"))
							{
								modeBool = true;
								break;
							}
						}
						else
						{
							if (mode.Equals("All"))
							{
								modeBool = false;
								break;
							}
						}
					}
					if ((mode.Equals("Any") && modeBool) || (mode.Equals("All") && !modeBool))
					{
						break;
					}
				}
				// The inner break only leaves the current test; this check carries a decided
				// result out of the outer loop as well.
				if ((mode.Equals("Any") && modeBool) || (mode.Equals("All") && !modeBool))
				{
					break;
				}
			}
			// Example: values "a,b", mode All, and two tests holding "a" and "c". The second test
			// misses, so modeBool becomes false, and with Not checked the result is true.
			return not ? !modeBool : modeBool;
		}

		[ExcludeFromCodeCoverage]
		public override void PopulateControlValue(int paramIndex, Control ctrl, bool diffEnabled)
		{
			string param = GetParamName(paramIndex);
			switch (param)
			{
				case PARAM_TestFieldName:
					((ComboBox)ctrl).Sorted = true;
					((ComboBox)ctrl).DropDownStyle = ComboBoxStyle.DropDownList;
					((ComboBox)ctrl).Items.Clear();
					((ComboBox)ctrl).Items.AddRange(RulesetEntity.RulesetContext.GetRulesetEntity("Test").GetFieldMappingList().ToArray());
					((ComboBox)ctrl).Items.Add("");
					((ComboBox)ctrl).Text = GetParamValue(param);
					break;
				case PARAM_Mode:
					((ComboBox)ctrl).Sorted = true;
					((ComboBox)ctrl).DropDownStyle = ComboBoxStyle.DropDownList;
					((ComboBox)ctrl).Items.Clear();
					((ComboBox)ctrl).Items.AddRange(new string[] { "Any", "All" });
					((ComboBox)ctrl).Text = GetParamValue(param);
					break;
				default:
					base.PopulateControlValue(paramIndex, ctrl, diffEnabled);
					break;
			}
		}
	}
}
