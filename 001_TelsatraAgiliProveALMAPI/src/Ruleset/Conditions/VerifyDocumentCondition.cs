/*
 * Ruleset condition for ALM requirements that hands a document check to the requirement system
 * support. It first resolves a document configuration, which is a ruleset variable named by a
 * parameter that may be wrapped in '#'. It then maps the document type, id, ALM id and
 * approval-status field parameters to real field names and passes them with the checkout flag,
 * allowed approval statuses and document-fields flag to VerifyDocument. The message returned is
 * always written to a local ruleset variable, and the condition's result is VerifyDocument's
 * result.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.Ruleset.Conditions;
using System;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Conditions
{
    public class VerifyDocumentCondition : AbstractCondition
    {
        public const string SHORT_DESC = "Verify Document Requirement";
        public const string LONG_DESC = "Verify Document Requirement";

        public const string PARAM_ReqDocConfig = "reqDocConfig";

        public const string PARAM_ReqDocTypeField = "reqDocTypeField";
        public const string PARAM_ReqDocIdField = "reqDocIdField";
        public const string PARAM_ReqDocAlmField = "reqDocAlmField";

        public const string PARAM_ApprovalStatusField = "approvalStatusField";
        public const string PARAM_CheckedOut = "checkedOut";
        public const string PARAM_ApprovalStatus = "approvalStatuses";

        public const string PARAM_DocFields = "docFields";
        public const string PARAM_ErrMsgVariable = "errMsgVariable";

        /// <summary>
        /// Flag to indicate if module is enabled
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

        /// <summary>
        /// Instantiation
        /// </summary>
        public VerifyDocumentCondition() : base()
        {
            // The parameter holds the name of a ruleset variable, not the configuration itself;
            // CheckCondition reads the variable's value from the ruleset context.
            this.RegisterParam(PARAM_ReqDocConfig, "REQ_DOC_CONFIG", "Document Configuration Parameter", ParamEditorType.TEXTBOX, ParamBlankAction.ErrorOnBlank);

            // These three field parameters are edited as field lists and resolved through
            // RulesetEntity.GetFieldName before use, so they may be given as mapped names.
            this.RegisterParam(PARAM_ReqDocTypeField, "DOC_TYPE", "Document Type Field", ParamEditorType.FIELDLIST, ParamBlankAction.ErrorOnBlank);
            this.RegisterParam(PARAM_ReqDocIdField, "DOC_ID", "Document Id Field", ParamEditorType.FIELDLIST, ParamBlankAction.ErrorOnBlank);
            this.RegisterParam(PARAM_ReqDocAlmField, "DOC_ALM_ID", "Document ALM Id Field", ParamEditorType.FIELDLIST, ParamBlankAction.ErrorOnBlank);

            this.RegisterParam(PARAM_ApprovalStatusField, "APPROVAL_STATUS", "Approval Status Field", ParamEditorType.FIELDLIST, ParamBlankAction.ErrorOnBlank);
            this.RegisterParam(PARAM_CheckedOut, true.ToString(), "Not Checked Out", ParamEditorType.CHECKBOX, ParamBlankAction.ErrorOnBlank);
            // The allowed approval statuses are passed on as one delimited string, "Open,Locked"
            // by default, and splitting them is left to VerifyDocument.
            this.RegisterParam(PARAM_ApprovalStatus, "Open,Locked", "Approval Statuses", ParamEditorType.TEXTBOX, ParamBlankAction.ErrorOnBlank);

            this.RegisterParam(PARAM_DocFields, true.ToString(), "Document Fields", ParamEditorType.TEXTBOX, ParamBlankAction.ErrorOnBlank);
            this.RegisterParam(PARAM_ErrMsgVariable, "ErrMsg", "Error Message Variable", ParamEditorType.TEXTBOX, ParamBlankAction.ErrorOnBlank); 
        }

        /// <summary>
        /// Short description of condition
        /// </summary>
        public override string Name
        {
            get { return SHORT_DESC; }
        }
        public override string ToString()
        {
            return SHORT_DESC;
        }

        public override bool CheckCondition()
        {
            IRequirementSystemEntitySupport reqSES = RulesetEntity.SystemEntitySupport as IRequirementSystemEntitySupport;

            #region Documents
            string reqDocConfig = GetParamValue(PARAM_ReqDocConfig);

            // A value written as "#NAME#" has its surrounding '#' markers stripped with
            // GetTextBetween. A value that lacks either marker is used unchanged as the variable
            // name.
            if (reqDocConfig.StartsWith("#") && reqDocConfig.EndsWith("#"))
                reqDocConfig = reqDocConfig.GetTextBetween("#", "#");

            string msg = "";
            // VerifyDocument returns the pass or fail result and gives back a message through the
            // out parameter. The starting empty string is replaced by whatever the call assigns.
            bool verificationResult = reqSES.VerifyDocument(RulesetEntity.RulesetContext.GetVariable(reqDocConfig), RulesetEntity.GetFieldName(GetParamValue(PARAM_ReqDocTypeField)), RulesetEntity.GetFieldName(GetParamValue(PARAM_ReqDocIdField)), RulesetEntity.GetFieldName(GetParamValue(PARAM_ReqDocAlmField)), RulesetEntity.GetFieldName(GetParamValue(PARAM_ApprovalStatusField)), GetParamValueBool(PARAM_CheckedOut), GetParamValue(PARAM_ApprovalStatus), GetParamValueBool(PARAM_DocFields), out msg);

            string varName = GetParamValue(PARAM_ErrMsgVariable);
            // The message is stored whether the check passes or fails, as a Local variable under
            // the configured name ("ErrMsg" by default), so later ruleset steps can read why a
            // document failed.
            RulesetEntity.RulesetContext.SetVariable(varName, msg, Core.API.Enums.RulesetVarType.Local);

            #endregion

            return verificationResult;
        }
    }
}
