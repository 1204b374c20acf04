/*
 * Defines a ruleset consequence, offered only for the "ALM" system and the Test entity type, that
 * sets a test plan's risk field from the requirements it covers. UpdateValue passes the Req
 * entity's field name and a risk configuration value to a named data extension, run through
 * IALMSystemEntitySupport. It keeps the string result in _setValue and writes it to the chosen
 * field. A boolean parameter, true by default, picks whether that happens in PreCommit or in
 * Commit, never both.
 */
using System;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.Ruleset.Consequences;
using System.Collections.Generic;
using System.Windows.Forms;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Consequences {
	/// <summary>
	/// 
	/// Variable Type: NA
	/// </summary>
	public class TestPlanRiskFromReqsConsequence : AbstractConsequence {
		public const string SHORT_DESC = "Get Risk from Covered Reqs";
		public const string LONG_DESC = "";

		public const string PARAM_RiskField = "riskField";
		public const string PARAM_ReqTotalRiskField = "reqTotalRiskField";
		public const string PARAM_RiskConfiguration = "riskConfiguration";
		public const string PARAM_UpdatePreCommit = "updateInPreCommit";

		/// <summary>
		/// This field holds the result of the last UpdateValue call. It starts empty and is
		/// overwritten on each update.
		/// </summary>
		public string _setValue;

		public static bool IsModuleEnabled(string system, string rulesetEntityType) {
			if (system.Equals("ALM")) {
				if(rulesetEntityType.Equals("Test")) {
					return true;
				}
			}
			return false;
		}

		public TestPlanRiskFromReqsConsequence() : base(){
			_setValue = "";
			RegisterParam(PARAM_RiskField, "", "Test Plan Risk Field", ParamEditorType.FIELDLIST, ParamBlankAction.IgnoreBlank);
			RegisterParam(PARAM_ReqTotalRiskField, "", "Requirement Total Risk Field:", ParamEditorType.COMBOBOX, ParamBlankAction.IgnoreBlank);
			RegisterParam(PARAM_RiskConfiguration, "REQ_RISK_CONFIG", "Risk Configuration:", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
			RegisterParam(PARAM_UpdatePreCommit, bool.TrueString, "Update In PreCommit:", ParamEditorType.COMBOBOX, ParamBlankAction.IgnoreBlank);
		}
		
		public override string ToString() {
			return SHORT_DESC;
		}

		public override void PreCommit() {
			if (GetParamValueBool(PARAM_UpdatePreCommit)) UpdateValue();
		}

		public override void Commit() {
			if (!GetParamValueBool(PARAM_UpdatePreCommit)) UpdateValue();
		}

		private void UpdateValue() {
			List<string> parms = new List<string>();
			// The combo stores a Req field mapping name, which is turned into that entity's field
			// name here. The extension receives that name first and the configuration variable's
			// value second.
			parms.Add(RulesetEntity.RulesetContext.GetRulesetEntity("Req").GetFieldName(GetParamValue(PARAM_ReqTotalRiskField)));
			parms.Add(RulesetEntity.RulesetContext.GetVariable(GetParamValue(PARAM_RiskConfiguration)));

			// The extension is identified by its full type name. Its result must be a string or
			// null, because the direct cast throws otherwise.
			_setValue = (string)((IALMSystemEntitySupport)RulesetEntity.SystemEntitySupport).RunDataExtension("Telsatra.AgiliProve.ALM.API.Ruleset.Consequences.OtaExtensions.TestPlanRiskFromReqsOtaExtension", parms.ToArray());

			string paramName = GetParamValue(PARAM_RiskField);
			string currentFieldValue = RulesetEntity.GetFieldValue(paramName);
			// The field is written only when its value differs, which avoids a needless change to
			// the entity.
			if (!currentFieldValue.Equals(_setValue))
				RulesetEntity.SetFieldValue(paramName, _setValue);
		}
		[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
		public override void PopulateControlValue(int paramIndex, Control ctrl) {
			string paramName = GetParamName(paramIndex);
			switch (paramName) {

				case PARAM_ReqTotalRiskField:
					ComboBox cb1 = (ComboBox)ctrl;
					cb1.Sorted = true;
					cb1.DropDownStyle = ComboBoxStyle.DropDownList;
					cb1.Items.Clear();
					cb1.Items.AddRange(RulesetEntity.RulesetContext.GetRulesetEntity("Req").GetFieldMappingList().ToArray());
					// The blank item lets the parameter be cleared; because Sorted is set, it
					// lists first.
					cb1.Items.Add("");
					cb1.Text = GetParamValue(paramName);

					break;
				default:
					base.PopulateControlValue(paramIndex, ctrl);
					break;

			}
		}
	}
}
