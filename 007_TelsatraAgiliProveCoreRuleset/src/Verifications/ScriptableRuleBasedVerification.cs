/*
 * Works like the rule-based verification, but picks one of two rule lists and error text pairs
 * from the value of a project parameter. scriptParam names that parameter. Its value is read with
 * GetVariableNoScriptRun, and if it starts with "~~SCRIPT~~" the script rules and script error
 * texts are used, otherwise the normal ones. In either branch the first passing rule decides: an
 * allow rule returns, and a deny rule or no passing rule throws "Operation Prevented". The editor
 * control for scriptParam is a drop-down that lists only project parameters of type Script or
 * ScriptableText.
 */
using Telsatra.AgiliProve.Core.API.Attributes;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Forms;

namespace Telsatra.AgiliProve.Core.Ruleset.Verifications
{
	public class ScriptableRuleBasedVerification : AbstractVerification
	{
		public const string SHORT_DESC = "Scriptable Rule Based Verification";
		public const string LONG_DESC = "If an allow rule is passed, verification passes, otherwise error is shown";

		public const string PARAM_ToolDisplay = "toolDisplay";
		public const string PARAM_ScriptParam = "scriptParam";
		public const string PARAM_ErrorMessage = "errorMessage";
		public const string PARAM_ErrorDetails = "errorDetails";
		public const string PARAM_Rules = "rules";
		public const string PARAM_ScriptErrorMessage = "scriptErrorMessage";
		public const string PARAM_ScriptErrorDetails = "scriptErrorDetails";
		public const string PARAM_ScriptRules = "scriptRules";

		public static bool IsModuleEnabled(string system, string rulesetEntityType)
		{
			return true;
		}

		public ScriptableRuleBasedVerification() : base()
		{
			RegisterParam(PARAM_ToolDisplay, "", "Tool Display");
			RegisterParam(PARAM_ScriptParam, "", "Scriptable Parameters", ParamEditorType.COMBOBOX);
			RegisterParam(PARAM_ErrorMessage, "", "Error Message");
			RegisterParam(PARAM_ErrorDetails, "", "Error Details", ParamEditorType.TEXTBOX, ParamBlankAction.ErrorOnBlank);
			RegisterParam(PARAM_Rules, "", "Rules", ParamEditorType.RULELIST, ParamBlankAction.ErrorOnBlank);
			RegisterParam(PARAM_ScriptErrorMessage, "", "Script Error Message");
			RegisterParam(PARAM_ScriptErrorDetails, "", "Script Error Details", ParamEditorType.TEXTBOX, ParamBlankAction.ErrorOnBlank);
			RegisterParam(PARAM_ScriptRules, "", "Script Rules", ParamEditorType.RULELIST, ParamBlankAction.ErrorOnBlank);
		}

		public override string ToString()
		{
			return "Scriptable Rule Based Verification - " + GetParamValue(PARAM_ToolDisplay);
		}

		public override void Verification()
		{
			string scriptText = GetParamValue(PARAM_ScriptParam);
			// The returned content must not be null, since StartsWith is called on it. The prefix
			// test decides the branch.
			string content = RulesetEntity.RulesetContext.GetVariableNoScriptRun(scriptText);

			if (content.StartsWith("~~SCRIPT~~"))
			{
				// The script branch never falls through to the normal rules. It either returns on
				// an allow rule or throws.
				List<IRule> scriptrules = (List<IRule>)GetParamExtData(PARAM_ScriptRules);
				foreach (IRule rule in scriptrules)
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
				// The details are token-parsed through RulesetContext.ParseTokens with a second
				// argument of 5. The message goes through RulesetEntity.ParseTokens, as in the
				// normal branch.
				throw UIActionResponseException.CreateFailedShowMessage("Operation Prevented", RulesetEntity.ParseTokens(GetParamValue(PARAM_ScriptErrorMessage)), RulesetEntity.RulesetContext.ParseTokens(GetParamValue(PARAM_ScriptErrorDetails), 5), "", null);
			}

			// This runs only when the content lacks the "~~SCRIPT~~" prefix.
			List<IRule> rules = (List<IRule>)GetParamExtData(PARAM_Rules);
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

			throw UIActionResponseException.CreateFailedShowMessage("Operation Prevented", RulesetEntity.ParseTokens(GetParamValue(PARAM_ErrorMessage)), RulesetEntity.ParseTokens(GetParamValue(PARAM_ErrorDetails)), "", null);
		}

		[ExcludeFromCodeCoverage]
		public override void PopulateControlValue(int paramIndex, Control ctrl)
		{
			// Project Parameter
			string paramName = GetParamName(paramIndex);
			// Only scriptParam gets a custom control, and every other parameter is left to the
			// base implementation.
			if (paramName == PARAM_ScriptParam)
			{
				((ComboBox)ctrl).DropDownStyle = ComboBoxStyle.DropDownList;
				((ComboBox)ctrl).Items.Clear();

				// Get Scriptable Project Parameters
				foreach (Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.IProjectParamRuleset projParam in RulesetEntity.RulesetContext.projectParamList.ParamList.OrderBy(o => o.VarName.ToUpper()))
				{
					// Only Script and ScriptableText parameters are offered. Any other type is
					// left out of the list.
					if (projParam.ParamType == API.Enums.ParamType.Script || projParam.ParamType == API.Enums.ParamType.ScriptableText)
					{
						((ComboBox)ctrl).Items.Add(projParam.VarName);
					}
				}

				((ComboBox)ctrl).Text = GetParamValue(paramName);
				// Returning here stops the base method from filling the same control again.
				return;
			}
			base.PopulateControlValue(paramIndex, ctrl);
		}

	}
}
