/*
 * Runs one of two child verification lists, chosen by an ordered rule list. The first rule whose
 * CheckPass succeeds decides: if it is an allow rule, the true list runs. If it is a deny rule, or
 * no rule passes, the false list runs. Children run in list order through DoVerification with
 * nothing caught, so an exception from any child stops the remaining children and propagates out
 * of this verification.
 */
using Telsatra.AgiliProve.Core.API.Attributes;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using System.Collections.Generic;

namespace Telsatra.AgiliProve.Core.Ruleset.Verifications
{
	class IfVerification : AbstractVerification
	{
		public const string SHORT_DESC = "If Verification";
		public const string LONG_DESC = "If any allow rule passes, run true verifications, run false verifications otherwise";

		public const string PARAM_ToolDisplay = "toolDisplay";
		public const string PARAM_Rules = "rules";
		public const string PARAM_TrueVerifications = "trueVerifications";
		public const string PARAM_FalseVerifications = "falseVerifications";

		public static bool IsModuleEnabled(string system, string rulesetEntityType)
		{
			return true;
		}

		public IfVerification() : base()
		{
			RegisterParam(PARAM_ToolDisplay, "", "Tool Display");
			RegisterParam(PARAM_Rules, "", "Rules", ParamEditorType.RULELIST, ParamBlankAction.ErrorOnBlank);
			RegisterParam(PARAM_TrueVerifications, "", "True Verifications", ParamEditorType.VERIFICATIONLIST, ParamBlankAction.ErrorOnBlank);
			RegisterParam(PARAM_FalseVerifications, "", "False Verifications", ParamEditorType.VERIFICATIONLIST, ParamBlankAction.ErrorOnBlank);
		}

		public override string ToString()
		{
			return "If Verification - " + GetParamValue(PARAM_ToolDisplay);
		}

		public override void Verification()
		{
			// The rule parameter's extended data is cast to List<IRule>, and the cast throws if it
			// holds another type.
			List<IRule> rules = (List<IRule>)GetParamExtData(PARAM_Rules);		
			bool isAllowRule = false;

			// Evaluation stops at the first passing rule, e.g. with [deny X, allow Y] where both
			// pass, the false list runs.
			foreach (IRule rule in rules)
			{
				if (rule.CheckPass())
				{
					isAllowRule = rule.Allow;
					break;
				}
			}

			// An empty rule list leaves isAllowRule false, so the false list runs.
			if (isAllowRule)
			{
				List<IVerification> trueVerifications = (List<IVerification>)GetParamExtData(PARAM_TrueVerifications);

				foreach (IVerification verification in trueVerifications)
				{
					verification.DoVerification();
				}
			}
			else
			{
				List<IVerification> falseVerifications = (List<IVerification>)GetParamExtData(PARAM_FalseVerifications);

				foreach (IVerification verification in falseVerifications)
				{
					verification.DoVerification();
				}
			}
		}
	}
}
