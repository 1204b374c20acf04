/*
 * Reports whether the test's configuration has runs, delegating the whole decision to
 * ConfigHasRuns on the test system support. The condition takes no parameters, so the constructor
 * registers none.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.Ruleset.Conditions;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Conditions
{
	public class TestConfigHasRunsCondition : AbstractCondition
	{
		public const string SHORT_DESC = "Test Config Has Runs";
		public const string LONG_DESC = "Will fire if the Test Config has Atleast 1 run";

		// Default System 
		public static bool IsModuleEnabled(string system, string rulesetEntityType)
		{
			// Enabled only for system "ALM" with entity type "Test", matched case-sensitively.
			if (system.Equals("ALM"))
			{
				if (rulesetEntityType.Equals("Test"))
				{
					return true;
				}
			}
			return false;
		}

		public TestConfigHasRunsCondition()
		{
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
			// The cast throws InvalidCastException if this entity's support does not implement the
			// test interface.
			ITestSystemEntitySupport sysEntity_Test = (ITestSystemEntitySupport)RulesetEntity.SystemEntitySupport;
			return sysEntity_Test.ConfigHasRuns();
		}

	}
}
