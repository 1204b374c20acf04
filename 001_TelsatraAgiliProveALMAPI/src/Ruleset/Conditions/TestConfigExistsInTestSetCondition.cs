/*
 * Tests whether the test's configuration is part of a test set, as reported by the test system
 * support. The Not check box can invert that answer, so one class serves both the exists and the
 * does-not-exist rule.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.Ruleset.Conditions;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using Api = Telsatra.AgiliProve.Core.API;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Conditions
{
	public class TestConfigExistsInTestSetCondition : AbstractCondition
	{
		public const string SHORT_DESC = "Test Config Exists In Test Set";
		public const string LONG_DESC = "Test Config Exists In Test Set Condition\r\n" +
			"This condition will always be true if there is a test configuration that matches within the test set\r\n" +
			"This condition will be false otherwise.";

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
		public const string PARAM_Not = "notSelected";

		public TestConfigExistsInTestSetCondition()
		{
			// Not is stored as text and defaults to "False". GetParamValueBool reads it back in
			// both ToString and CheckCondition, so the label and the result flip together.
			RegisterParam(PARAM_Not, false.ToString(), "Not:", Api.Enums.ParamEditorType.CHECKBOX, Api.Enums.ParamBlankAction.ErrorOnBlank);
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
			return GetParamValueBool(PARAM_Not) ? "Test Config Does Not Exist In Test Set" : SHORT_DESC;
		}

		// Condition check implementation
		public override bool CheckCondition()
		{
			ITestSystemEntitySupport sysEntity_Test = (ITestSystemEntitySupport)RulesetEntity.SystemEntitySupport;

			// The cast throws InvalidCastException if this entity's support does not implement the
			// test interface. Only the negation differs between the two branches.
			return GetParamValueBool(PARAM_Not) ? !sysEntity_Test.TestConfigIncludedInTestSet() : sysEntity_Test.TestConfigIncludedInTestSet();
		}

	}
}
