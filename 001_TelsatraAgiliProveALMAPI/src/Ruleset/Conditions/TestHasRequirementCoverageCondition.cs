/*
 * Tests whether the test covers at least one requirement. It asks the test system support for the
 * RQ_REQ_ID field of each covered requirement and checks whether any came back.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.Ruleset.Conditions;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Conditions
{
	public class TestHasRequirementCoverageCondition : AbstractCondition
	{
		public const string SHORT_DESC = "Test is covering atleast one requirement";
		public const string LONG_DESC = "Test is covering atleast one requirement";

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

		public TestHasRequirementCoverageCondition()
		{
		}

		// Published name for user interface
		public override string Name
		{
			get
			{
				// Name and ToString spell out the SHORT_DESC text literally instead of using the
				// constant, so all three must be changed together.
				return "Test is covering atleast one requirement";
			}
		}

		// To String Display
		public override string ToString()
		{
			return"Test is covering atleast one requirement"; 
		}

		// Condition check implementation
		public override bool CheckCondition()
		{
			ITestSystemEntitySupport sysEntity_Test = (ITestSystemEntitySupport)RulesetEntity.SystemEntitySupport;
			// Only the count of the returned collection matters and the field values are never
			// read, so an empty result gives false.
			var fields = sysEntity_Test.GetCoveredRequirementFields(new List<string>() { "RQ_REQ_ID" });
			return fields.Count > 0;
		}
	}
}
