/*
 * Checks every test instance of the selected test set against an ordered rule list and blocks the
 * operation if any instance fails. For each instance the test-set support is first pointed at that
 * instance, so rule checks and token parsing see its values. After the loop the original selection
 * is restored. Failures are gathered as formatted lines and reported together in one
 * failed-show-message exception.
 */
using System;
using System.Collections.Generic;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.Ruleset.Verifications;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications
{
	public class AllTestInstancesRuleBasedVerification : AbstractVerification
	{
		public const string SHORT_DESC = "Verify Rules Against All Test Instances";
		public const string LONG_DESC = "If an allow rule is passed, verification passes, otherwise error is shown";

		public const string PARAM_Rules = "rules";
		public const string PARAM_ErrorMessage= "errorMessage";
		public const string PARAM_ErrorDetails = "errorDetails";
		public const string PARAM_ToolDisplay = "toolDisplay";
		public const string PARAM_FailedTSTestInfo = "failedTSTestInfo";

		public static new bool IsModuleEnabled(string system, string rulesetEntityType)
		{
			if (system.Equals("ALM"))
			{
				if (rulesetEntityType.Equals("TestSet"))
				{
					return true;
				}
			}
			return false;
		}

		public AllTestInstancesRuleBasedVerification()
		{
			// Tool Display only feeds ToString. Error details, the failed-instance format and the
			// rules must be filled in; display and message may be blank.
			RegisterParam(PARAM_ToolDisplay, "", "Tool Display", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
			RegisterParam(PARAM_ErrorMessage, "", "Error Message", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
			RegisterParam(PARAM_ErrorDetails, "", "Error Details", ParamEditorType.TEXTBOX, ParamBlankAction.ErrorOnBlank);
			RegisterParam(PARAM_FailedTSTestInfo, "", "Failed Test Instance Info", ParamEditorType.TEXTBOX, ParamBlankAction.ErrorOnBlank);
			RegisterParam(PARAM_Rules, "", "Rules", ParamEditorType.RULELIST, ParamBlankAction.ErrorOnBlank);
		}
		public override string ToString()
		{
			return SHORT_DESC + " - " + GetParamValue(PARAM_ToolDisplay);
		}
		public override void Verification()
		{
			//gets the list of modules in the ruleset
			List<IRule> rules = (List<IRule>)GetParamExtData(PARAM_Rules);

			ITestSetSystemEntitySupport setSupport = RulesetEntity.SystemEntitySupport as ITestSetSystemEntitySupport;

			if (!setSupport.IsEntitySelected("TestSet"))
			{
				throw UIActionResponseException.CreateFailedShowMessage("Test Instances Verification Failed", "No Test Set selected to verify test instances.", "", "", null);
			}

			string testSetId = setSupport.Id;

			// Stays null when no test instance is selected, and that null is what the setup call
			// after the loop restores.
			string origTSTestId = null;

			if (setSupport.IsEntitySelected("TSTest"))
			{
				origTSTestId = RulesetEntity.GetFieldValue("TC_TESTCYCL_ID");
			}

			string tsTestFmt = GetParamValue(PARAM_FailedTSTestInfo);

			List<string> tsTestIds = setSupport.GetTSTestIds();

			List<string> failedTSTestList = new List<string>();

			foreach (string tsTestId in tsTestIds)
			{
				//fake setting up the test set
				setSupport.AlmOtaTestSetSetup(testSetId, tsTestId, false);

				// Deny by default: an instance passes only if the first rule whose CheckPass is
				// true has Allow set. Example: with rules [A deny, B allow], an instance matching
				// A fails even if it also matches B, one matching only B passes, and one matching
				// neither fails.
				bool pass = false;

				foreach (IRule rule in rules)
				{
					//if the rule is not enabled, just continue
					if (!rule.CheckPass())
						continue;

					//the allow rule is what determins what the pass is
					pass = rule.Allow;
					break;
				}

				//if we didnt pass, add the coverage info to the failed list.
				if (!pass)
				{
					// Parsed while this instance is still set up, so the tokens resolve to the
					// failing instance's values.
					failedTSTestList.Add(RulesetEntity.ParseTokens(tsTestFmt));
				}
			}

			//put the original setup back...
			setSupport.AlmOtaTestSetSetup(testSetId, origTSTestId, false);

			//if we failed, throw an exception saying that something failed..
			if (failedTSTestList.Count > 0)
			{
				// Message and details are token-parsed after the original selection is back in
				// place; the failed lines go one per line as additional info.
				throw UIActionResponseException.CreateFailedShowMessage("Operation Prevented",
					RulesetEntity.ParseTokens(GetParamValue(PARAM_ErrorMessage)),
					RulesetEntity.ParseTokens(GetParamValue(PARAM_ErrorDetails)),
					string.Join(Environment.NewLine, failedTSTestList), null);
			}
		}

	}
}
