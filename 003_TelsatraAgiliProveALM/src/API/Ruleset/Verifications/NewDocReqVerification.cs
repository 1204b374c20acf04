/*
 * Requests, once per local ruleset context, the new document requirement dialog for ALM
 * requirement entities. It sends the dialog two configuration parameter names, with any
 * surrounding '#' markers removed, together with the names of the document type, document id, ALM
 * id and approval status fields and the list of valid approval statuses. A local flag set before
 * the request makes later runs in the same context return at once. The request is a thrown
 * UIActionResponseException, and the AGILIPROVE client type gets a failure message instead.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.Ruleset.Verifications;
using Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.CustomUI;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.AgiliProve.Core.Ruleset;
using Telsatra.AgiliProve.Core.API;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.Data.Enums;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications
{
    public class NewDocReqVerification : AbstractVerification
    {
        public const string SHORT_DESC = "New Document Requirement";
        public const string LONG_DESC = "Hijack the New Requirement and add either top or child based on selected requirement.";

        public const string OPT_CONFIG_VAR = "REQ_DOC_CONFIG_VAR";
        public const string OPT_DOCIDGEN_VAR = "REQ_DOC_ID_GEN_VAR";

        public const string PARAM_ReqDocConfig = "reqDocConfig";
        public const string PARAM_ReqDocIdGenParam = "reqDocIdGenParam";

        public const string PARAM_ReqDocTypeField = "reqDocTypeField";
        public const string PARAM_ReqDocIdField = "reqDocIdField";
        public const string PARAM_ReqDocAlmIdField = "reqDocAlmIdField";
        public const string PARAM_ApprovalStatusField = "approvalStatusField";
        public const string PARAM_ValidDocApprovalStatuses = "validDocApprovalStatuses";

        /// <summary>
        /// Requires both system "ALM" and entity type "Req", each compared case-sensitively.
        /// </summary>
        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            if (system.Equals("ALM"))
            {
                if (rulesetEntityType.Equals("Req"))
                {
                    return true;
                }
            }
            return false;
        }

        public NewDocReqVerification()
            : base()
        {
            // The two configuration entries hold parameter names, such as the default
            // "REQ_DOC_CONFIG"; the FIELDLIST entries name requirement fields.
            base.RegisterParam(PARAM_ReqDocConfig, "REQ_DOC_CONFIG", "Document Configuration Parameter", ParamEditorType.TEXTBOX, ParamBlankAction.WarnOnBlank);
            base.RegisterParam(PARAM_ReqDocIdGenParam, "REQ_NEW_DOCID", "Document ID Generator Parameter", ParamEditorType.TEXTBOX, ParamBlankAction.WarnOnBlank);

            base.RegisterParam(PARAM_ReqDocTypeField, "DOC_TYPE", "Document Type Field", ParamEditorType.FIELDLIST, ParamBlankAction.WarnOnBlank);
            base.RegisterParam(PARAM_ReqDocIdField, "DOC_ID", "Document Id Field", ParamEditorType.FIELDLIST, ParamBlankAction.WarnOnBlank);
            base.RegisterParam(PARAM_ReqDocAlmIdField, "DOC_ALM_ID", "Document ALM Id Field", ParamEditorType.FIELDLIST, ParamBlankAction.WarnOnBlank);

            base.RegisterParam(PARAM_ApprovalStatusField, "APPROVAL_STATUS", "Approval Status Field", ParamEditorType.FIELDLIST, ParamBlankAction.WarnOnBlank);
            // A comma-separated list, "Draft,Rework" by default, passed to the dialog unchanged.
            base.RegisterParam(PARAM_ValidDocApprovalStatuses, "Draft,Rework", "Valid Document Approval Statuses", ParamEditorType.TEXTBOX, ParamBlankAction.WarnOnBlank);
        }

        public override string ToString()
        {
            return SHORT_DESC;
        }

        public override void Verification()
        {
            // Only the exact text "True" counts as already shown.
            if (RulesetEntity.RulesetContext.GetVariable("DlgDocNewReqAlreadyShown", RulesetVarType.Local).Equals(Boolean.TrueString))
                return;

            // Set before the throw below, so a second run in the same context skips the dialog.
            RulesetEntity.RulesetContext.SetVariable("DlgDocNewReqAlreadyShown", Boolean.TrueString, RulesetVarType.Local);
            string dialogClazz = "";

            // The cast requires the system support to implement IALMAgiliProveSupport.
            switch (((IALMAgiliProveSupport)RulesetEntity.RulesetContext.SystemSupport).ClientType)
            {
                case ALMClientType.HPINTEGRATION:
                    dialogClazz = typeof(DlgDocNewReq).AssemblyQualifiedName;
                    break;
                case ALMClientType.AGILIPROVE:
                    throw UIActionResponseException.CreateFailedShowMessage("Operation Prevented", "There is an issue with the system Configuration", "Please contact your administration with the details on how you got here");
            }

            // The exception is built before the parameters are worked out; the dictionary is
            // attached to it afterwards.
            UIActionResponseException ce = UIActionResponseException.CreateCustomUI(dialogClazz);

            string reqDocConfig = GetParamValue(PARAM_ReqDocConfig);
            // A value wrapped in '#' at both ends is reduced through GetTextBetween with '#'
            // delimiters; an unwrapped value is kept as is.
            if (reqDocConfig.StartsWith("#") && reqDocConfig.EndsWith("#"))
                reqDocConfig = reqDocConfig.GetTextBetween("#", "#");

            string reqDocIdGenParam = GetParamValue(PARAM_ReqDocIdGenParam);
            if (reqDocIdGenParam.StartsWith("#") && reqDocIdGenParam.EndsWith("#"))
                reqDocIdGenParam = reqDocIdGenParam.GetTextBetween("#", "#");

            ce.UIActionResponse.Parameters = new Dictionary<string, string>();
            // These two are stored under the OPT_ keys REQ_DOC_CONFIG_VAR and REQ_DOC_ID_GEN_VAR,
            // not under reqDocConfig and reqDocIdGenParam.
            ce.UIActionResponse.Parameters.Add(OPT_CONFIG_VAR, reqDocConfig);
            ce.UIActionResponse.Parameters.Add(OPT_DOCIDGEN_VAR, reqDocIdGenParam);

            // Field names and the status list go through unchanged, without token parsing or '#'
            // stripping.
            ce.UIActionResponse.Parameters.Add(PARAM_ReqDocTypeField, GetParamValue(PARAM_ReqDocTypeField));
            ce.UIActionResponse.Parameters.Add(PARAM_ReqDocIdField, GetParamValue(PARAM_ReqDocIdField));
            ce.UIActionResponse.Parameters.Add(PARAM_ReqDocAlmIdField, GetParamValue(PARAM_ReqDocAlmIdField));
            ce.UIActionResponse.Parameters.Add(PARAM_ApprovalStatusField, GetParamValue(PARAM_ApprovalStatusField));
            ce.UIActionResponse.Parameters.Add(PARAM_ValidDocApprovalStatuses, GetParamValue(PARAM_ValidDocApprovalStatuses));
            // The throw delivers the request, and Verification does not return past this point.
            throw ce;
        }
    }
}
