/*
 * Defines a ruleset consequence, offered only for the "ALM" system, that copies the value of a
 * named site parameter into a ruleset variable. The value is obtained through the context's
 * IALMSystemSupport. Four registered parameters select the site parameter, the target variable,
 * its scope and the commit phase. PreCommit, Commit and PostCommit each compare the phase
 * parameter with their own constant, so the copy happens in at most one phase per run.
 * PopulateControlValue offers the fixed scope and phase choices as drop-down lists and leaves the
 * two text parameters to the base class.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Interfaces.DAL;
using Telsatra.AgiliProve.Core.Ruleset.Consequences;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.Core.Ruleset;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Consequences {
	/// <summary>
	/// 
	/// Variable Type: NA
	/// </summary>
	public class SetVariableToSiteParamValueConsequence : AbstractConsequence {
		private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);
		public const string SHORT_DESC = "Set Variable to Site Parameter Value";
		public const string LONG_DESC = "Set a variable to a Site Parameter's value";

		public const string PARAM_SiteParamName = "siteParamName";
		public const string PARAM_VariableName = "variableName";
		public const string PARAM_Scope = "scope";
		public const string PARAM_Execute = "execute";

		public const string SCOPE_Global = "Global";
		public const string SCOPE_Local = "Local";
		public const string SCOPE_Transaction = "Transaction";

		public const string EXECUTE_PreCommit = "PreCommit";
		public const string EXECUTE_Commit = "Commit";
		public const string EXECUTE_PostCommit = "PostCommit";

		public static bool IsModuleEnabled(string system, string rulesetEntityType) {
			return system.Equals("ALM");
		}

		public SetVariableToSiteParamValueConsequence()
			: base() {
			RegisterParam(PARAM_SiteParamName, "", "Site Param Name", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
			RegisterParam(PARAM_VariableName, "", "Variable Name", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
			// With these defaults, a fresh instance writes a Local variable during PreCommit.
			RegisterParam(PARAM_Scope, SCOPE_Local, "Scope", ParamEditorType.COMBOBOX, ParamBlankAction.IgnoreBlank);
			RegisterParam(PARAM_Execute, EXECUTE_PreCommit, "Execute Location", ParamEditorType.COMBOBOX, ParamBlankAction.IgnoreBlank);
		}

		public override string ToString() {
			return SHORT_DESC;
		}

		public override void PreCommit() {
			// The comparison is exact and case-sensitive. A stored phase that matches none of the
			// three constants means the variable is never set.
			if (GetParamValue(PARAM_Execute).Equals(EXECUTE_PreCommit)) {
				UpdateVariable();
			}
		}

		public override void Commit() {
			if (GetParamValue(PARAM_Execute).Equals(EXECUTE_Commit)) {
				UpdateVariable();
			}
		}

		public override void PostCommit() {
			if (GetParamValue(PARAM_Execute).Equals(EXECUTE_PostCommit)) {
				UpdateVariable();
			}
		}

		private void UpdateVariable() {
			string siteParamName = GetParamValue(PARAM_SiteParamName);
			// The cast requires the context's SystemSupport to implement IALMSystemSupport; any
			// other type throws InvalidCastException here.
			IALMSystemSupport systemSupport = ((IALMSystemSupport)RulesetEntity.RulesetContext.SystemSupport);
			string siteParamValue = systemSupport.GetSiteParamValue(siteParamName);
			string variableName = GetParamValue(PARAM_VariableName);
			string scope = GetParamValue(PARAM_Scope);
			// Local is the fallback, and only the exact strings Global and Transaction change it.
			// A blank scope or one spelled "global" still writes a Local variable.
			RulesetVarType rulesetVarType = RulesetVarType.Local;
			switch(scope) {
				case SCOPE_Global:
					rulesetVarType = RulesetVarType.Global;
					break;
				case SCOPE_Transaction:
					rulesetVarType = RulesetVarType.Transaction;
					break;

			}
			// The variable is set under the name and scope read above, even when the site
			// parameter's value is empty.
			RulesetEntity.RulesetContext.SetVariable(variableName, siteParamValue, rulesetVarType);
		}

		[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
		public override void PopulateControlValue(int paramIndex, Control ctrl) {
			string paramName = GetParamName(paramIndex);
			switch (paramName) {
				case PARAM_Scope:
					ComboBox cb1 = (ComboBox)ctrl;
					cb1.DropDownStyle = ComboBoxStyle.DropDownList;
					cb1.Items.Clear();
					cb1.Items.Add(SCOPE_Global);
					cb1.Items.Add(SCOPE_Local);
					cb1.Items.Add(SCOPE_Transaction);
					// Because both lists use DropDownList style, a saved value outside the added
					// items leaves no item selected.
					cb1.Text = GetParamValue(paramName);
					break;
				case PARAM_Execute:
					ComboBox cb2 = (ComboBox)ctrl;
					cb2.DropDownStyle = ComboBoxStyle.DropDownList;
					cb2.Items.Clear();
					cb2.Items.Add(EXECUTE_PreCommit);
					cb2.Items.Add(EXECUTE_Commit);
					cb2.Items.Add(EXECUTE_PostCommit);
					cb2.Text = GetParamValue(paramName);
					break;
				default:
					base.PopulateControlValue(paramIndex, ctrl);
					break;

			}
		}
	}
}
