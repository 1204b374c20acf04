/*
 * Assigns a token-parsed value to a ruleset context variable in a chosen scope. The variable name
 * is used as entered, while the value goes through ParseTokens first. The scope parameter defaults
 * to Local. The text "Global" or "Transaction" selects that scope, and any other text falls back
 * to Local. In the editor, the scope control is a drop-down list limited to the three scope names.
 */
using Telsatra.AgiliProve.Core.API.Attributes;
using Telsatra.AgiliProve.Core.API.Enums;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;

namespace Telsatra.AgiliProve.Core.Ruleset.Verifications
{
	[ExcludeFromCodeCoverage]
	class SetVariableVerification : AbstractVerification
	{
		public const string SHORT_DESC = "Set Variable";
		public const string LONG_DESC = "";

		public const string PARAM_VariableName = "variableName";
		public const string PARAM_VariableValue = "variableValue";
		public const string PARAM_Scope = "scope";
		public const string SCOPE_Global = "Global";
		public const string SCOPE_Local = "Local";
		public const string SCOPE_Transaction = "Transaction";

		public static bool IsModuleEnabled(string system, string rulesetEntityType)
		{
			return true;
		}

		public SetVariableVerification() : base()
		{
			RegisterParam(PARAM_VariableName, "", "Variable Name");
			// IgnoreBlank lets the value be left blank, so a variable can be set to an empty
			// string.
			RegisterParam(PARAM_VariableValue, "", "Variable Value", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
			RegisterParam(PARAM_Scope, SCOPE_Local, "Scope", ParamEditorType.COMBOBOX);
		}

		public override string ToString()
		{
			return "Set Variable <" + GetParamValue(PARAM_VariableName) + "> : <" + GetParamValue(PARAM_Scope) + ">";
		}

		public override void Verification()
		{
			// Populate params
			string variableName = GetParamValue(PARAM_VariableName);
			string variableValue = RulesetEntity.ParseTokens(GetParamValue(PARAM_VariableValue));
			string scope = GetParamValue(PARAM_Scope);
			// Local is the fallback for any scope text that the switch does not match.
			API.Enums.RulesetVarType variableType = API.Enums.RulesetVarType.Local;

			// The match is exact and case-sensitive, so "global" or an empty scope gives Local.
			switch (scope)
			{
				case SCOPE_Global:
					variableType = API.Enums.RulesetVarType.Global;
					break;
				case SCOPE_Transaction:
					variableType = API.Enums.RulesetVarType.Transaction;
					break;
			}

			// This always writes, overwriting any existing value of the variable in that scope.
			RulesetEntity.RulesetContext.SetVariable(variableName, variableValue, variableType);			
		}

		[ExcludeFromCodeCoverage]
		public override void PopulateControlValue(int paramIndex, Control ctrl)
		{
			// Scope Parameter
			string paramName = GetParamName(paramIndex);
			// Only the scope parameter gets the custom drop-down, and every other parameter uses
			// the base control.
			if (paramName == PARAM_Scope)
			{
				((ComboBox)ctrl).DropDownStyle = ComboBoxStyle.DropDownList;
				((ComboBox)ctrl).Items.Clear();
				((ComboBox)ctrl).Items.Add(SCOPE_Global);
				((ComboBox)ctrl).Items.Add(SCOPE_Local);
				((ComboBox)ctrl).Items.Add(SCOPE_Transaction);
				((ComboBox)ctrl).Text = GetParamValue(paramName);
				// Returning here stops the base method from filling the same control again.
				return;
			}
			base.PopulateControlValue(paramIndex, ctrl);
		}
	}
}
