/*
 * Validates the comma-separated requirement ids held in a configurable step field of a test. When
 * all are valid, it publishes the ids the test does not already cover as a global variable. The
 * test's current coverage is gathered first. Each step's ids are then checked for being integers
 * and are looked up in ALM only when not already covered or collected. All problems across all
 * steps are reported at once in a failed-show-message exception, and in that case the variable is
 * not set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.Ruleset.Verifications;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications
{
	public class CheckStepReqIdsVerification : AbstractVerification
	{
		public const string SHORT_DESC = "Check the [[Step Requirement ID(s)]] field";
		public const string LONG_DESC = "Will verify there are no invalid numbers and that all ids are part of existing coverage";

		public const string PARAM_StepReqIdField = "stepRequirementIdField";
		public const string PARAM_AddReqCoverageVariable = "addReqCoverageVariable";

		public static new bool IsModuleEnabled(string system, string rulesetEntityType)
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

		public CheckStepReqIdsVerification()
		{
			RegisterParam(PARAM_StepReqIdField, "", "Step [[Requirement ID(s)]] field", ParamEditorType.FIELDLIST, ParamBlankAction.IgnoreBlank);
			RegisterParam(PARAM_AddReqCoverageVariable, "AddReqCoverage", "Add Req Coverage Variable", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
		}

		public override string ToString()
		{
			return SHORT_DESC;
		}

		public override void Verification()
		{
			StringBuilder invalidReqIds = new StringBuilder();
			IRequirementSystemEntitySupport reqSupport = RulesetEntity.RulesetContext.GetRulesetEntity("Req").SystemEntitySupport as IRequirementSystemEntitySupport;
			ITestSystemEntitySupport testSupport = RulesetEntity.SystemEntitySupport as ITestSystemEntitySupport;

			string stepReqField = RulesetEntity.GetFieldName(GetParamValue(PARAM_StepReqIdField));

			// Holds the ids the test already covers, deduplicated; ids found here need no lookup.
			List<string> addReqIds = new List<string>();

			// Ids that appear only in steps, exist, and support coverage; each is kept once, and
			// this is the list published at the end.
			List<string> onlyStepReqIds = new List<string>();

			Dictionary<string, Dictionary<string, string>> testCovDict = testSupport.GetCoveredRequirementFields(
				new List<string>() { "RQ_REQ_ID" });

			foreach (KeyValuePair<string, Dictionary<string, string>> pair in testCovDict)
			{
				string covReqId = pair.Value["RQ_REQ_ID"];
				if (!addReqIds.Contains(covReqId))
					addReqIds.Add(covReqId);
			}

			Dictionary<string, Dictionary<string, string>> stepFieldDict = testSupport.GetStepFields(
				new List<string>() { "DS_STEP_NAME", stepReqField }
			);

			foreach (KeyValuePair<string, Dictionary<string, string>> pair in stepFieldDict)
			{
				// Example: with coverage {10, 12}, the field value "10, 15,abc,,15" splits into
				// "10", " 15", "abc", "15", with the empty entry dropped. 10 is skipped as
				// covered; 15 is looked up once and added if it supports coverage; "abc" yields an
				// invalid-id line, which then blocks the operation.
				string[] reqIdSplit = pair.Value[stepReqField].Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
				foreach (string reqId in reqIdSplit)
				{
					int junk = 0;
					if (!int.TryParse(reqId.Trim(), out junk))
					{
						invalidReqIds.AppendLine("Step " + pair.Value["DS_STEP_NAME"] + " contains invalid ReqId: " + reqId);
						continue;
					}

					if (!addReqIds.Contains(reqId.Trim()))
					{
						if (!onlyStepReqIds.Contains(reqId.Trim()))
						{
							bool supportCoverage = false;
							// A nonexistent id is not remembered, so each occurrence of it adds
							// its own line.
							if (reqSupport.AlmEntityExists(reqId, out supportCoverage))
							{
								if (supportCoverage)
									onlyStepReqIds.Add(reqId.Trim());
								else
									invalidReqIds.AppendLine("Step " + pair.Value["DS_STEP_NAME"] + " contains a ReqId<" + reqId + "> that doesn't support coverage");
							}
							else
							{
								invalidReqIds.AppendLine("Step " + pair.Value["DS_STEP_NAME"] + " contains invalid ReqId: " + reqId);
							}
						}
					}
				}
			}

			if (invalidReqIds.Length > 0)
			{
				throw Core.API.Exceptions.UIActionResponseException.CreateFailedShowMessage("Operation Prevented", "There are Steps that have invalid Requirement ", invalidReqIds.ToString(), "addlInfo", null);
			}

			// The variable name comes from the parameter, "AddReqCoverage" by default; with no new
			// ids the value is an empty string.
			RulesetEntity.RulesetContext.SetVariable(GetParamValue(PARAM_AddReqCoverageVariable), string.Join(",", onlyStepReqIds), RulesetVarType.Global);
		}
	}
}
