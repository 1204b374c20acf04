/*
 * On its first run in a local context, this verification asks the client to open a requirement
 * selection dialog rather than checking anything. It sends ten configured values in the request,
 * which is thrown as a UIActionResponseException naming the dialog type. The starting id is
 * resolved through token parsing. The two field parameters are stored as labels from the "Req"
 * entity's field mapping and are translated to field names before sending. PopulateControlValue
 * fills the editor combo boxes for those two field parameters from the same mapping list, so a
 * stored label can be translated back later.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.CustomUI;
using Telsatra.AgiliProve.ALM.Data.Enums;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.Ruleset.Verifications;
using Telsatra.AgiliProve.Core.Ruleset.Verifications.Attributes;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications {

    [AgiliProveVersion("7.1.0.0")]
    public class RequirementSelectionVerificaiton : AbstractVerification {

        public const String SHORT_DESC = "Requirement Selection Dialog";
        public const String LONG_DESC = "";

        public const String PARAM_StartingReqId = "startingReqId";
        public const String PARAM_ReqTypes = "reqTypes";
        public const String PARAM_ReqTypesInvalid = "reqTypesInvalid";
        public const String PARAM_ReqApprovalStatusField = "reqApprovalStatusField";
        public const String PARAM_ReqApprStatus = "reqApprStatus";
        public const String PARAM_ReqApprStatusInvalid = "reqApprStatusInvalid";
        public const String PARAM_ReqApprovalAppliedField = "reqApprovalAppliedField";
        public const String PARAM_RequireAppliedBlank = "requireAppliedBlank";
        /// <summary>
        /// This holds the name of a list variable for the dialog, defaulting to "ReqIdList", and it
        /// is sent exactly as stored without token parsing.
        /// </summary>
        public const String PARAM_ReqIdList = "reqIdList";
        public const String PARAM_AutoExpand = "autoExpand";
       

        /// <summary>
        /// The verification is offered for the system "ALM" with any entity type; all other systems
        /// return false.
        /// </summary>
        public static bool IsModuleEnabled(String system, String rulesetEntityType) {
            if (system.Equals("ALM")) {
                return true;
            }
            return false;
        }

        public RequirementSelectionVerificaiton() : base() {
            // The starting id defaults to "0" and both value lists default to "*". The checkbox
            // defaults are the literal "false", except AutoExpand, which gets "False" from
            // false.ToString().
            base.RegisterParam(PARAM_StartingReqId, "0", "Starting Requirement ID", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
            base.RegisterParam(PARAM_ReqTypes, "*", "Requirement Types", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
            base.RegisterParam(PARAM_ReqTypesInvalid, "false", "Requirement Types Invalid", ParamEditorType.CHECKBOX, ParamBlankAction.IgnoreBlank);
            base.RegisterParam(PARAM_ReqApprovalStatusField, "Approval Status", "Approval Status Field", ParamEditorType.COMBOBOX, ParamBlankAction.IgnoreBlank);
            base.RegisterParam(PARAM_ReqApprStatus, "*", "Approval Status Values", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
            base.RegisterParam(PARAM_ReqApprStatusInvalid, "false", "Approval Status Invalid", ParamEditorType.CHECKBOX, ParamBlankAction.IgnoreBlank);
            base.RegisterParam(PARAM_ReqApprovalAppliedField, "Approval Applied", "Approval Applied Field", ParamEditorType.COMBOBOX, ParamBlankAction.IgnoreBlank);
            base.RegisterParam(PARAM_RequireAppliedBlank, "false", "Require Applied Blank", ParamEditorType.CHECKBOX, ParamBlankAction.IgnoreBlank);
            base.RegisterParam(PARAM_ReqIdList, "ReqIdList", "Requirement List Variable", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
            base.RegisterParam(PARAM_AutoExpand, false.ToString(), "Auto Expand", ParamEditorType.CHECKBOX, ParamBlankAction.IgnoreBlank);
        }

        public override String ToString() {
            return SHORT_DESC;
        }

        public override void Verification() {
            // This uses its own flag name, so it does not interfere with the release dialogs, but
            // it still shows at most once per local context.
            if (base.RulesetEntity.RulesetContext.GetVariable("RequirementSelectionShown", RulesetVarType.Local).Equals(true.ToString())) return;
            base.RulesetEntity.RulesetContext.SetVariable("RequirementSelectionShown", true.ToString(), RulesetVarType.Local);

            IALMAgiliProveSupport support = (IALMAgiliProveSupport)this.RulesetEntity.RulesetContext.SystemSupport;

            String ctrlTypeName = "";
            // Only HPINTEGRATION maps to DlgRequirementSelection. AGILIPROVE aborts with a failure
            // message, and other client types continue with an empty type name.
            switch (support.ClientType) {
                case ALMClientType.HPINTEGRATION:
                    ctrlTypeName = typeof(DlgRequirementSelection).AssemblyQualifiedName;
                    break;
                case ALMClientType.AGILIPROVE:
                    throw UIActionResponseException.CreateFailedShowMessage("Operation Prevented", "There is an issue with the system Configuration", "Please contact your administration with the details on how you got here", "", null);
                default:
                    break;
            }

            UIActionResponseException ex = UIActionResponseException.CreateCustomUI(ctrlTypeName);
            ex.UIActionResponse.Parameters = new Dictionary<String, String>();
            // Only the starting id goes through ParseTokens, so tokens written in it are resolved
            // before the dialog sees the value. The other text parameters are sent as stored.
            ex.UIActionResponse.Parameters.Add(PARAM_StartingReqId, base.RulesetEntity.ParseTokens(GetParamValue(PARAM_StartingReqId)));
            ex.UIActionResponse.Parameters.Add(PARAM_ReqTypes, base.GetParamValue(PARAM_ReqTypes));
            // The checkbox values are passed raw through GetParamValue rather than
            // GetParamValueBool, so the dialog receives whichever text was stored, for example
            // "false" or "False".
            ex.UIActionResponse.Parameters.Add(PARAM_ReqTypesInvalid, base.GetParamValue(PARAM_ReqTypesInvalid));
            // The stored value is a mapping label picked in the combo box, and GetFieldName turns
            // it into the field name. The lookup always uses the "Req" entity, whatever entity
            // this verification runs on.
            ex.UIActionResponse.Parameters.Add(PARAM_ReqApprovalStatusField, base.RulesetEntity.RulesetContext.GetRulesetEntity("Req").FieldMapping.GetFieldName(base.GetParamValue(PARAM_ReqApprovalStatusField)));
            ex.UIActionResponse.Parameters.Add(PARAM_ReqApprStatus, base.GetParamValue(PARAM_ReqApprStatus));
            ex.UIActionResponse.Parameters.Add(PARAM_ReqApprStatusInvalid, base.GetParamValue(PARAM_ReqApprStatusInvalid));
            ex.UIActionResponse.Parameters.Add(PARAM_ReqApprovalAppliedField, base.RulesetEntity.RulesetContext.GetRulesetEntity("Req").FieldMapping.GetFieldName(base.GetParamValue(PARAM_ReqApprovalAppliedField)));
            ex.UIActionResponse.Parameters.Add(PARAM_RequireAppliedBlank, base.GetParamValue(PARAM_RequireAppliedBlank));
            ex.UIActionResponse.Parameters.Add(PARAM_ReqIdList, base.GetParamValue(PARAM_ReqIdList));
            ex.UIActionResponse.Parameters.Add(PARAM_AutoExpand, base.GetParamValue(PARAM_AutoExpand));

            throw ex;
        }

        /// <summary>
        /// The two field parameters get a sorted, list-only combo box filled from the "Req"
        /// entity's field mapping list. A blank item is also added, which sorts to the top and lets
        /// the field be cleared. Setting Text to the stored value selects the matching item when
        /// one exists. Every other parameter is left to the base editor.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public override void PopulateControlValue(int paramIndex, Control ctrl) {
            String paramName = GetParamName(paramIndex);
            switch (paramName) {
                case PARAM_ReqApprovalStatusField:
                case PARAM_ReqApprovalAppliedField:
                    ((ComboBox)ctrl).Sorted = true;
                    ((ComboBox)ctrl).DropDownStyle = ComboBoxStyle.DropDownList;
                    ((ComboBox)ctrl).Items.Clear();
                    ((ComboBox)ctrl).Items.AddRange(base.RulesetEntity.RulesetContext.GetRulesetEntity("Req").GetFieldMappingList().ToArray());
                    ((ComboBox)ctrl).Items.Add("");
                    ((ComboBox)ctrl).Text = base.GetParamValue(paramName);
                    break;

                default:
                    base.PopulateControlValue(paramIndex, ctrl);
                    break;
            }
        }

    }

}
