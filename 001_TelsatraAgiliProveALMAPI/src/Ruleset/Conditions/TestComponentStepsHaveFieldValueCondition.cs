/*
 * Decides whether the component steps of a test carry a given field value, reading flow steps
 * through the test's own system support and component steps through the Component ruleset entity.
 * CheckCondition maps the chosen ruleset field names to system names, then walks the steps. Mode
 * "Any" stops at the first match and Mode "All" stops at the first mismatch. PopulateControlValue
 * fills the combo boxes those parameters are picked from.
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
	public class TestComponentStepsHaveFieldValueCondition : AbstractCondition
	{
		public const string SHORT_DESC = "Test Component Steps have field value";
		public const string LONG_DESC = "Test Component steps have the field value\r\n" +
			"Component params are for components and Test params are for flows\r\n" +
			"If Mode is set to Any, if any of the items have the value the condition will be true\r\n" +
			"If Mode is set to All, all items must have the value for condition to be true\r\n" +
			"If there are no steps, condition will always will be true";

		// Default System 
		public static bool IsModuleEnabled(string system, string rulesetEntityType)
		{
			// True only for system "ALM" with entity type "Test". string.Equals here is
			// case-sensitive, so "alm" gives false, and a null system throws.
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
		public const string PARAM_ComponentFieldName = "componentFieldName";
		public const string PARAM_ComponentFieldValue = "componentFieldValue";
		public const string PARAM_TestFieldName = "testFieldName";
		public const string PARAM_TestFieldValue = "testFieldValue";
		public const string PARAM_Mode = "mode";

		public TestComponentStepsHaveFieldValueCondition()
		{
			RegisterParam(PARAM_ComponentFieldName, "", "Component Field Name:", Api.Enums.ParamEditorType.COMBOBOX, Api.Enums.ParamBlankAction.ErrorOnBlank);
			RegisterParam(PARAM_ComponentFieldValue, "", "Component Field Value:", Api.Enums.ParamEditorType.TEXTBOX, Api.Enums.ParamBlankAction.ErrorOnBlank);
			RegisterParam(PARAM_TestFieldName, "", "Test (Flow) Field Name:", Api.Enums.ParamEditorType.COMBOBOX, Api.Enums.ParamBlankAction.ErrorOnBlank);
			RegisterParam(PARAM_TestFieldValue, "", "Test (Flow) Field Value:", Api.Enums.ParamEditorType.TEXTBOX, Api.Enums.ParamBlankAction.ErrorOnBlank);
			// Mode defaults to "All", so an unedited condition needs every flow and component step
			// to match.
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
			return SHORT_DESC;
		}

		// Condition check implementation
		public override bool CheckCondition()
		{
			// Both casts throw InvalidCastException if the entities do not expose the test or
			// component support interfaces.
			ITestSystemEntitySupport sysEntity_Test = (ITestSystemEntitySupport)RulesetEntity.SystemEntitySupport;
			IRulesetEntity ren_Comp = RulesetEntity.RulesetContext.GetRulesetEntity("Component");
			IComponentSystemEntitySupport sysEntity_Comp = (IComponentSystemEntitySupport)ren_Comp.SystemEntitySupport;

			// Get Parameters
			string fieldName_Comp_RulesetField = GetParamValue(PARAM_ComponentFieldName);
			// Flow and component field names are mapped through different entities: this one for
			// flows and Component for components. The values are compared as typed, with no
			// ParseTokens step.
			string fieldName_Comp = ren_Comp.FieldMapping.GetFieldName(fieldName_Comp_RulesetField);
			string fieldValue_Comp = GetParamValue(PARAM_ComponentFieldValue);

			string fieldName_Test_RulesetField = GetParamValue(PARAM_TestFieldName);
			string fieldName_Test = RulesetEntity.FieldMapping.GetFieldName(fieldName_Test_RulesetField);
			string fieldValue_Test = GetParamValue(PARAM_TestFieldValue);

			string mode = GetParamValue(PARAM_Mode);

			List<(string type, string value)> compSteps = sysEntity_Test.GetComponentStepIds();
			if(compSteps.Count <= 0)
			{
				return true;
			}

			foreach(var compStep in compSteps)
			{
				string type = compStep.type;
				string value = compStep.value;

				// Steps whose type is neither "FLOW" nor "COMP" are skipped and affect no result.
				if(type.Equals("FLOW"))
				{
					// The step id arrives as a string, and int.Parse throws FormatException if it
					// is not an integer.
					string checkValue = sysEntity_Test.GetFieldValue(fieldName_Test, int.Parse(value), null, null, null);
					if(checkValue.Equals(fieldValue_Test))
					{
						if(mode.Equals("Any"))
						{
							return true;
						}
					}
					else
					{
						if(mode.Equals("All"))
						{
							return false;
						}
					}
				}
				else if(type.Equals("COMP"))
				{
					string checkValue = sysEntity_Comp.GetFieldValue(fieldName_Comp, int.Parse(value), null, null);
					if(checkValue.Equals(fieldValue_Comp))
					{
						if(mode.Equals("Any"))
						{
							return true;
						}
					}
					else
					{
						if(mode.Equals("All"))
						{
							return false;
						}
					}
				}
			}
			// Reached only without an early return. Under Any nothing matched, so the result is
			// false; under All every FLOW and COMP step matched, so it is true. Example: FLOW 12
			// matching and COMP 7 not matching gives true under Any at step one and false under
			// All at step two.
			return mode.Equals("Any") ? false : true;
		}

		[ExcludeFromCodeCoverage]
		public override void PopulateControlValue(int paramIndex, Control ctrl, bool diffEnabled)
		{
			string param = GetParamName(paramIndex);
			switch (param)
			{
				case PARAM_ComponentFieldName:
					((ComboBox)ctrl).Sorted = true;
					((ComboBox)ctrl).DropDownStyle = ComboBoxStyle.DropDownList;
					((ComboBox)ctrl).Items.Clear();
					// Offers the Component entity's mapped ruleset field names, sorted, and
					// DropDownList lets the user pick only from them. Setting Text after the items
					// selects the stored value.
					IRulesetEntity comp_ren = RulesetEntity.RulesetContext.GetRulesetEntity("Component");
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
				// The value text boxes and the test field name combo box fall back to the base
				// class handling.
				default:
					base.PopulateControlValue(paramIndex, ctrl, diffEnabled);
					break;
			}
		}

	}
}
