/*
 * Guards an operation with an ordered rule list. The first rule whose CheckPass succeeds decides,
 * and the verification passes only if that rule is an allow rule. If the first passing rule is a
 * deny rule, or no rule passes at all (including an empty list), it throws a failure titled
 * "Operation Prevented" with the token-parsed error message and details.
 */
using Telsatra.AgiliProve.Core.API.Attributes;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using System.Collections.Generic;

namespace Telsatra.AgiliProve.Core.Ruleset.Verifications
{
	public class RuleBasedVerification : AbstractVerification
	{
		public const string SHORT_DESC = "Rule Based Verification";
		public const string LONG_DESC = "If an allow rule is passed, verification passes, otherwise error is shown";

		public const string PARAM_Rules = "rules";
		public const string PARAM_ErrorMessage = "errorMessage";
		public const string PARAM_ErrorDetails = "errorDetails";
		public const string PARAM_ToolDisplay = "toolDisplay";

		public static bool IsModuleEnabled(string system, string rulesetEntityType)
		{
			return true;
		}

		public RuleBasedVerification() : base()
		{
			RegisterParam(PARAM_ToolDisplay, "", "Tool Display");
			RegisterParam(PARAM_ErrorMessage, "", "Error Message");
			RegisterParam(PARAM_ErrorDetails, "", "Error Details", ParamEditorType.TEXTBOX, ParamBlankAction.ErrorOnBlank);
			RegisterParam(PARAM_Rules, "", "Rules", ParamEditorType.RULELIST, ParamBlankAction.ErrorOnBlank);
		}

		public override string ToString()
		{
			return "Rule Based Verification - " + GetParamValue(PARAM_ToolDisplay);
		}

		public override void Verification()
		{
			List<IRule> rules = (List<IRule>)GetParamExtData(PARAM_Rules);			

			// Rules after the first passing one are skipped, e.g. with [deny A, allow B] where
			// both pass, the operation is prevented.
			foreach (IRule rule in rules)
			{
				if (rule.CheckPass())
				{
					if (rule.Allow)
					{
						return;
					}
					else
					{
						break;
					}
				}
			}

			// This is reached both after a deny rule passes and when no rule passes.
			throw UIActionResponseException.CreateFailedShowMessage("Operation Prevented", RulesetEntity.ParseTokens(GetParamValue(PARAM_ErrorMessage)), RulesetEntity.ParseTokens(GetParamValue(PARAM_ErrorDetails)), "", null);
		}
	}
}
