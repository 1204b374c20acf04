/*
 * Defines CallingTest, the record serialised for the calling-tests dialog, and a verification that
 * sends requirement risk settings to a risk dialog. As in the calling-tests verification,
 * Verification runs once per local context, chooses the dialog by ALM client type, and throws a
 * UIActionResponseException. Its string parameters carry the risk configuration text, the
 * highest-risk variable name, the requirement risk field name and the Show UI flag.
 * PopulateControlValue fills the combo box used to pick the requirement risk field.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.CustomUI;
using Telsatra.AgiliProve.ALM.Data.Enums;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.Ruleset.Verifications;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications {
    /// <summary>
    /// Serialised to JSON by the calling-tests verification. NeededReqCoverage maps requirement ID
    /// to requirement name and starts empty, never null.
    /// </summary>
    public class CallingTest {
        public string TestId { get; set; }
        public string TestName { get; set; }
        public string ApprovalStatus { get; set; }
        public Dictionary<string, string> NeededReqCoverage { get; set; } = new Dictionary<string, string>();
    }
    public class TestPlanRiskFromReqsVerification : AbstractVerification {
        public const string SHORT_DESC = "Get Risk from Covered Reqs";
        public const string LONG_DESC = "";

        public const string PARAM_ReqTotalRiskField = "reqTotalRiskField";
        public const string PARAM_HighestRiskVariable = "highestRiskVariable";
        public const string PARAM_RiskConfiguration = "riskConfiguration";
        public const string PARAM_ShowUI = "showUi";

        /// <summary>
        /// Enabled only for the "ALM" system with the "Test" entity type, compared exactly and
        /// case-sensitively.
        /// </summary>
        public static bool IsModuleEnabled(string system, string rulesetEntityType) {
            if (system.Equals("ALM")) {
                if (rulesetEntityType.Equals("Test")) {
                    return true;
                }
            }
            return false;
        }

        public TestPlanRiskFromReqsVerification() {
            RegisterParam(PARAM_ReqTotalRiskField, "", "Requirement Total Risk Field:", ParamEditorType.FIELDLIST, ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_HighestRiskVariable, "HighestRisk", "Highest Risk Variable:", ParamEditorType.TEXTBOX, ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_RiskConfiguration, "REQ_RISK_CONFIG", "Risk Configuration:", ParamEditorType.TEXTBOX, ParamBlankAction.ErrorOnBlank);
            // Defaults to the text "False", and a blank value is ignored rather than treated as an
            // error.
            RegisterParam(PARAM_ShowUI, false.ToString(), "Show UI", ParamEditorType.COMBOBOX, ParamBlankAction.IgnoreBlank);
        }

        public override string ToString() {
            return SHORT_DESC;
        }

        public override void Verification() {
            // The local flag stops the dialog from being raised more than once in the same
            // context. It is set before the response is thrown.
            if (RulesetEntity.RulesetContext.GetVariable("RiskTestFromReqsVerificationAlreadyShown", RulesetVarType.Local).Equals(true.ToString())) return;
            RulesetEntity.RulesetContext.SetVariable("RiskTestFromReqsVerificationAlreadyShown", true.ToString(), RulesetVarType.Local);

            string customUI = "";

            // Client types other than these two leave customUI empty.
            switch (((IALMSystemSupport)RulesetEntity.RulesetContext.SystemSupport).ClientType) {
                case ALMClientType.HPINTEGRATION:
                    customUI = typeof(DlgTestPlanRiskFromReqs).AssemblyQualifiedName;
                    break;
                case ALMClientType.AGILIPROVE:
                    throw UIActionResponseException.CreateFailedShowMessage("Operation Prevented", "There is an issue with the system Configuration", "Please contact your administration with the details on how you got here");
            }

            UIActionResponseException uiException = UIActionResponseException.CreateCustomUI(customUI);

            uiException.UIActionResponse.Parameters = new Dictionary<string, string>();

            // The parameter holds a variable name (default REQ_RISK_CONFIG). The dialog receives
            // that variable's contents, not the name.
            uiException.UIActionResponse.Parameters.Add(PARAM_RiskConfiguration, RulesetEntity.RulesetContext.GetVariable(GetParamValue(PARAM_RiskConfiguration)));
            // Unlike the risk configuration, this passes the variable name itself, so the dialog
            // gets "HighestRisk" by default rather than a value.
            uiException.UIActionResponse.Parameters.Add(PARAM_HighestRiskVariable, GetParamValue(PARAM_HighestRiskVariable));
            // The field name is resolved through the "Req" ruleset entity, because the risk field
            // belongs to requirements rather than to the test.
            uiException.UIActionResponse.Parameters.Add(PARAM_ReqTotalRiskField, RulesetEntity.RulesetContext.GetRulesetEntity("Req").GetFieldName(GetParamValue(PARAM_ReqTotalRiskField)));
            // Passed through as raw text without parsing.
            uiException.UIActionResponse.Parameters.Add(PARAM_ShowUI, GetParamValue(PARAM_ShowUI));

            throw uiException;
        }

        [ExcludeFromCodeCoverage]
        public override void PopulateControlValue(int paramIndex, Control ctrl) {
            string paramName = GetParamName(paramIndex);
            switch (paramName) {
                // Lists the requirement entity's fields rather than the test's, in a sorted
                // drop-down that accepts only listed entries. The added empty item makes a blank
                // choice selectable, and setting Text selects the saved value.
                case PARAM_ReqTotalRiskField:
                    ((ComboBox)ctrl).Sorted = true;
                    ((ComboBox)ctrl).DropDownStyle = ComboBoxStyle.DropDownList;
                    ((ComboBox)ctrl).Items.Clear();
                    ((ComboBox)ctrl).Items.AddRange(RulesetEntity.RulesetContext.GetRulesetEntity("Req").GetFieldMappingList().ToArray());
                    ((ComboBox)ctrl).Items.Add("");
                    ((ComboBox)ctrl).Text = GetParamValue(paramName);
                    break;
                // All other parameters keep the base class's editor behaviour.
                default:
                    base.PopulateControlValue(paramIndex, ctrl);
                    break;
            }

        }
    }
}
