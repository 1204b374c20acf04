/*
 * Adds requirement coverage to the tests named in a JSON ruleset variable, enabled only for "Test"
 * ruleset entities. PreCommit stops the run with a failure message for display when no test is
 * selected. Commit deserializes the "updateTestsVarName" variable into CallingTest records. For
 * each record it switches the test entity to that record's test with AlmOtaSetup and adds coverage
 * for every entry of its NeededReqCoverage. StashState before the loop and RecoverStash after it
 * restore the entity's stashed state.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Ruleset.Verifications;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Interfaces.System;
using Telsatra.AgiliProve.Core.Ruleset.Consequences;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using log4net;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Consequences
{
	/// <summary>
	/// This class is a ruleset consequence. Adds a trace to the the test to higher level assets using the 
	/// test's associated requirements. 
	/// </summary>
	public class AddCallingTestsCoverageConsequence : AbstractConsequence
	{
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);

		public const String SHORT_DESC = "Add Calling Test's Coverage";
		public const String LONG_DESC = "Used in conjunction with <Show Calling Tests> verification.";


		public static bool IsModuleEnabled(string system, string rulesetEntityType)
		{
			return rulesetEntityType == "Test";
		}

		public AddCallingTestsCoverageConsequence()
		{
		}

		public override string ToString()
		{
			return SHORT_DESC;
		}

        public override void PreCommit()
        {
			ITestSystemEntitySupport testEntity = (ITestSystemEntitySupport)RulesetEntity.SystemEntitySupport;
			if (!testEntity.IsEntitySelected("Test"))
			{
				UIActionResponseException exception = UIActionResponseException.CreateFailedShowMessage(SHORT_DESC, "No test selected.");
                _logger.Warn(exception.Message, exception);
                throw exception;
			}
        }

        public override void Commit()
		{
			ITestSystemEntitySupport testEntity = (ITestSystemEntitySupport)RulesetEntity.SystemEntitySupport;
			string updateTestVarName = RulesetEntity.RulesetContext.GetVariable("updateTestsVarName");
			// The variable's value is the JSON text itself, a list of CallingTest objects. Its
			// name is fixed here rather than taken from a parameter.
			var updateCallingtests = JsonConvert.DeserializeObject<List<CallingTest>>(updateTestVarName);
			testEntity.StashState();
			foreach (var callingTest in updateCallingtests)
			{
				testEntity.AlmOtaSetup(callingTest.TestId, false);
				foreach (var needReqCoverage in callingTest.NeededReqCoverage)
				{
					// Only each entry's Key is used as the requirement id; the rest of the entry
					// is ignored here.
					testEntity.AddReqCoverage(needReqCoverage.Key);
				}
			}

			testEntity.RecoverStash();
		}
	}
}
