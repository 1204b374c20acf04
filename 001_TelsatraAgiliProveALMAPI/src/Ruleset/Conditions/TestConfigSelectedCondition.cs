/*
 * Tests whether a test configuration is selected for this test entity, asking IsEntitySelected
 * with the entity type "TestConfiguration". The Not parameter can optionally invert the result.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.Ruleset.Conditions;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using Api = Telsatra.AgiliProve.Core.API;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Conditions
{
	public class TestConfigSelectedCondition : AbstractCondition
	{
		public const string SHORT_DESC = "Test Config Selected";

		public const string LONG_DESC = "Test Config Selected";

		// Default System 
		public static bool IsModuleEnabled(string system, string rulesetEntityType)
		{
			if(system.Equals("ALM"))
			{
				if(rulesetEntityType.Equals("Test"))
				{
					return true;
				}
			}
			return false;
		}

		public const string PARAM_Not = "notSelected";

		public TestConfigSelectedCondition()
		{
			RegisterParam(PARAM_Not, false.ToString(), "Not:", Api.Enums.ParamEditorType.CHECKBOX, Api.Enums.ParamBlankAction.ErrorOnBlank);
		}

		public override string Name
		{
			get
			{
				// Returns the same text as SHORT_DESC, written out literally, so the two must be
				// changed together.
				return "Test Config Selected";
			}
		}

		public override string ToString()
		{
			return GetParamValueBool(PARAM_Not) ? "Test Config Not Selected" : "Test Config Selected";
		}

		public override bool CheckCondition()
		{
			bool selected = ((ITestSystemEntitySupport)RulesetEntity.SystemEntitySupport).IsEntitySelected("TestConfiguration");
			// With Not checked, false becomes true and true becomes false. ToString reads the same
			// parameter, so its label matches the result.
			return GetParamValueBool(PARAM_Not) ? !selected : selected;
		}
	}
}
