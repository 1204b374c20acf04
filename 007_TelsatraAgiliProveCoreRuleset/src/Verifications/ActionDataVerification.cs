/*
 * Checks that every variable named in the comma-separated requiredValues parameter exists in the
 * transaction scope and has a non-empty value. If any is missing or empty, it throws a needs-info
 * UI response built from the uiInfo parameter. The token-parsed htmlData parameter is stored as
 * the transaction variable HTML_Data before the check, so it is set whether or not the UI is
 * requested.
 */
using Telsatra.AgiliProve.Core.API.Attributes;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using System;

namespace Telsatra.AgiliProve.Core.Ruleset.Verifications
{
	public class ActionDataVerification : AbstractVerification
	{
		public const string SHORT_DESC = "Action Data Verification";
		public const string LONG_DESC = "Check that Action Data Exists";

		public const string PARAM_RequiredValues = "requiredValues";
		public const string PARAM_UIInfo = "uiInfo";
		public const string PARAM_HtmlData = "htmlData";

		/// <summary>
		/// Returns false only for the exact string "CONTEXT_RULESET_ENTITY". rulesetEntityType must
		/// not be null, because Equals is called on it.
		/// </summary>
		public static bool IsModuleEnabled(string system, string rulesetEntityType)
		{
			if (rulesetEntityType.Equals("CONTEXT_RULESET_ENTITY"))
			{
				return false;
			}
			else
			{
				return true;
			}
		}

		public ActionDataVerification() : base()
		{
			RegisterParam(PARAM_RequiredValues, "", "Required Values");
			RegisterParam(PARAM_HtmlData, "", "HTML Data");
			RegisterParam(PARAM_UIInfo, "", "UI Info", ParamEditorType.DIALOG);
		}

		public override string ToString()
		{
			return SHORT_DESC;
		}

		public override void Verification()
		{
			bool isMissing = false;

			// Get the required values list, then split on the comma delimiter
			string requiredValuesString = GetParamValue(PARAM_RequiredValues);
			// Empty entries are dropped, so "a,,b" gives ["a","b"]. Entries are not trimmed, so
			// "a, b" looks up " b". An empty parameter gives no names, and the check passes.
			string[] requiredValues = requiredValuesString.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

			// Set Global Variable
			RulesetEntity.RulesetContext.SetVariable("HTML_Data", RulesetEntity.ParseTokens(GetParamValue(PARAM_HtmlData)), API.Enums.RulesetVarType.Transaction);

			// The loop stops at the first name that is absent or has a null or empty value.
			foreach (string value in requiredValues)
			{
				if (RulesetEntity.RulesetContext.VariableExists(value, API.Enums.RulesetVarType.Transaction))
				{
					string existingValue = RulesetEntity.RulesetContext.GetVariable(value, API.Enums.RulesetVarType.Transaction);

					if (existingValue != null && existingValue.Length > 0)
					{
						continue;
					}
					else
					{
						isMissing = true;
						break;
					}
				}
				else
				{
					isMissing = true;
					break;
				}
			}

			if (isMissing)
			{
				// Throwing is how this verification asks for UI. Returning normally counts as a
				// pass.
				throw UIActionResponseException.CreateNeedsInfoUI(GetParamValue(PARAM_UIInfo), "", "");
			}           
		}
	}
}
