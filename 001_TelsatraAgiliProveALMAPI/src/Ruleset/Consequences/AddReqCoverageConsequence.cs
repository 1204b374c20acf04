/*
 * Adds requirement coverage to the current test from a comma-separated list of ids, enabled only
 * for "Test" ruleset entities. PreCommit stops the run with a failure message for display when no
 * test is selected. Commit reads the Global variable whose name is the parameter value and adds
 * coverage for each id in list order.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Interfaces.System;
using Telsatra.AgiliProve.Core.Ruleset.Consequences;
using System;
using System.Reflection;
using log4net;
using Telsatra.AgiliProve.Core.API.Enums;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Consequences
{
	/// <summary>
	/// This class is a ruleset cosequence. Addds Req coverage to tests based on the Requirement Id in the passed in variable. 
	/// </summary>
	public class AddReqCoverageConsequence : AbstractConsequence
	{
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);

		public const String SHORT_DESC = "Add Requirement Coverage";
		public const String LONG_DESC = "Will add the Requirement Ids that are in the Variable onto Req Coverage.";

		public static bool IsModuleEnabled(string system, string rulesetEntityType)
		{
			return rulesetEntityType == "Test";
		}
		public const String PARAM_AddReqCoverageVariable = "addReqCoverageVariable";

		///<summary>
		///Constructor for AddReqCoverageConsequence. Registers the Parameter Descriptors. 
		///</summary>
		public AddReqCoverageConsequence()
		{
			// Unless the parameter is changed, Commit looks up the Global variable called
			// "AddReqCoverage".
			RegisterParam(PARAM_AddReqCoverageVariable, "AddReqCoverage", "Add Req Coverage Variable", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
		}

		public override string ToString()
		{
			return SHORT_DESC;
		}

        public override void PreCommit()
        {
			ITestSystemEntitySupport testEntity = (ITestSystemEntitySupport)RulesetEntity.SystemEntitySupport;
			// Commit adds coverage to the selected test, so the selection is checked here first.
			// The thrown exception carries a title and text to show the user.
			if (!testEntity.IsEntitySelected("Test"))
			{
				UIActionResponseException exception = UIActionResponseException.CreateFailedShowMessage("Clone Test Failed", "No test selected for clone.");
                _logger.Warn(exception.Message, exception);
                throw exception;
            }
        }

		public override void Commit()
		{
			ITestSystemEntitySupport testEntity = (ITestSystemEntitySupport)RulesetEntity.SystemEntitySupport;
			// The parameter names the Global variable that holds the requirement ids, not the
			// ids themselves.
			String variableName = GetParamValue(PARAM_AddReqCoverageVariable);
			// Empty pieces are dropped but spaces are kept. For example, "12,,15," gives "12" and
			// "15", while "12, 15" gives "12" and " 15". An empty variable yields no ids, so no
			// coverage is added.
			String[] addCoverageReqDefects = RulesetEntity.RulesetContext.GetVariable(variableName, RulesetVarType.Global).Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
			foreach (var reqDefect in addCoverageReqDefects)
			{
				testEntity.AddReqCoverage(reqDefect);
			}
		}
	}
}
