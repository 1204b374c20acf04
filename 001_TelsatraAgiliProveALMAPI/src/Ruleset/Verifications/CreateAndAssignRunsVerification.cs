/*
 * Offers a run-creation dialog for an ALM test set and passes it field settings through response
 * parameters. Verification runs at most once per ruleset context because of a global flag, and it
 * picks the dialog type from the client type. It then resolves the configured field mappings to
 * field names against the Test and Run entities and throws the custom-UI response carrying those
 * names. PopulateControlValue fills the editor combo boxes from the same entities' field mapping
 * lists, so the user picks from the mappings that Verification later resolves.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using log4net;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Ruleset.UI;
using Telsatra.AgiliProve.ALM.Data.Enums;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.Ruleset.Verifications;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications
{
    public class CreateAndAssignRunsVerification : AbstractVerification
    {

        private static ILog _logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

        public const string SHORT_DESC = "Create and Assign Runs";

        public const string LONG_DESC = "Create runs for a test set and Assign the tester";

        public const string PARAM_TestApprovalStatusField = "testApprovalStatusFields";

        public const string PARAM_RunApprovalStatusField = "runApprovalStatusFields";
		
		public const string PARAM_SupportPreReqId = "supportPreReqId";

		public const string PARAM_RunPreReqIdField = "runPreReqIdFields";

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

        public CreateAndAssignRunsVerification()
        {
            // The three field parameters use field-list editors and are optional; the pre-req
            // support flag defaults to "Y".
            RegisterParam(PARAM_TestApprovalStatusField, "", "Test Approval Status Field", ParamEditorType.FIELDLIST, ParamBlankAction.IgnoreBlank);
            RegisterParam(PARAM_RunApprovalStatusField, "", "Run Approval Status Field", ParamEditorType.FIELDLIST, ParamBlankAction.IgnoreBlank);
			RegisterParam(PARAM_SupportPreReqId, "Y", "Support Run Pre Req:", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
			RegisterParam(PARAM_RunPreReqIdField, "", "Run Pre Req Id Field", ParamEditorType.FIELDLIST, ParamBlankAction.IgnoreBlank);
		}
 
        public override string ToString()
        {
            return SHORT_DESC;
        }

        public override void Verification()
        {
            // After the first run the flag holds the string form of true, so later calls in the
            // same context return without a response. It is set before the client check, so a
            // blocked AGILIPROVE run still counts.
            if (RulesetEntity.RulesetContext.GetVariable("CreateAndAssignRunsAlreadyShown", RulesetVarType.Global).Equals(true.ToString()))
                return;

            RulesetEntity.RulesetContext.SetVariable("CreateAndAssignRunsAlreadyShown", true.ToString(), RulesetVarType.Global);

            string typeName = "";

            switch (((IALMAgiliProveSupport)RulesetEntity.RulesetContext.SystemSupport).ClientType)
            {
                case ALMClientType.HPINTEGRATION:
                    typeName = typeof(DlgCreateAndAssignRuns).AssemblyQualifiedName;
                    break;
                case ALMClientType.AGILIPROVE:
                    // Only the HPINTEGRATION client has this dialog; AGILIPROVE is blocked with a configuration
                    // message.
                    throw Core.API.Exceptions.UIActionResponseException.CreateFailedShowMessage("Operation Prevented",
                        "There is an issue with the system Configuration",
                        "Please contact your administration with the details on how you got here", "", null);
            }

            // On a client type other than the two handled above, typeName is still empty here, and
            // the response is raised with it.
            UIActionResponseException uiArResp = UIActionResponseException.CreateCustomUI(typeName);

            // A new dictionary is assigned before any entries are added; the entries are keyed by
            // the same constants that registered the parameters.
            uiArResp.UIActionResponse.Parameters = new Dictionary<string, string>();


            string testApprStatFieldList = GetParamValue(PARAM_TestApprovalStatusField);
            // Each field parameter is resolved against the entity its combo box is filled from:
            // Test for test approval status, and Run for run approval status and pre-req id. Keep
            // these in step with PopulateControlValue.
            string testApprId = RulesetEntity.RulesetContext.GetRulesetEntity("Test").GetFieldName(testApprStatFieldList);

            string runApprStatFieldList = GetParamValue(PARAM_RunApprovalStatusField);
            string runApprStatId = RulesetEntity.RulesetContext.GetRulesetEntity("Run").GetFieldName(runApprStatFieldList);

            string runPreReqIdField = GetParamValue(PARAM_RunPreReqIdField);
            string runPreReqIdIdField = RulesetEntity.RulesetContext.GetRulesetEntity("Run").GetFieldName(runPreReqIdField);

            uiArResp.UIActionResponse.Parameters.Add(PARAM_TestApprovalStatusField, testApprId);
            uiArResp.UIActionResponse.Parameters.Add(PARAM_RunApprovalStatusField, runApprStatId);
            uiArResp.UIActionResponse.Parameters.Add(PARAM_RunPreReqIdField, runPreReqIdIdField);
            // Only the pre-req support value is token-parsed, so it may hold tokens that resolve
            // against the current entity; the field values go through GetFieldName instead.
            uiArResp.UIActionResponse.Parameters.Add(PARAM_SupportPreReqId, RulesetEntity.ParseTokens(this.GetParamValue(PARAM_SupportPreReqId)));

            throw uiArResp;
        }

        [ExcludeFromCodeCoverage]
        public override void PopulateControlValue(int paramIndex, Control ctrl)
        {
            // Each handled case treats the control as a ComboBox and makes it a non-editable
            // drop-down. Its items are cleared before adding, so repeated population does not
            // duplicate them. The stored value is applied last, when the list already holds the
            // choices.
            string paramName = GetParamName(paramIndex);
            switch (paramName)
            {
                case PARAM_RunApprovalStatusField:
                    ((ComboBox)ctrl).DropDownStyle = ComboBoxStyle.DropDownList;
                    ((ComboBox)ctrl).Items.Clear();
                    
                    ((ComboBox)ctrl).Items.AddRange(RulesetEntity.RulesetContext.GetRulesetEntity("Run").GetFieldMappingList().ToArray());
                    
                    ((ComboBox)ctrl).Text = GetParamValue(paramName);
					break;

				case PARAM_RunPreReqIdField:
					((ComboBox)ctrl).DropDownStyle = ComboBoxStyle.DropDownList;
					((ComboBox)ctrl).Items.Clear();

					((ComboBox)ctrl).Items.AddRange(RulesetEntity.RulesetContext.GetRulesetEntity("Run").GetFieldMappingList().ToArray());

					((ComboBox)ctrl).Text = GetParamValue(paramName);
					break;

				case PARAM_TestApprovalStatusField:
                    ((ComboBox)ctrl).DropDownStyle = ComboBoxStyle.DropDownList;
                    ((ComboBox)ctrl).Items.Clear();

                    ((ComboBox)ctrl).Items.AddRange(RulesetEntity.RulesetContext.GetRulesetEntity("Test").GetFieldMappingList().ToArray());

                    ((ComboBox)ctrl).Text = GetParamValue(paramName);
                    break;

                // The pre-req support text box and any other parameter fall back to the base
                // editor handling.
                default:
                    base.PopulateControlValue(paramIndex, ctrl);
                    break;
            }
        }
    }
}
