/*
 * Repairs an ALM requirement document in Commit, using settings from ruleset parameters. PreCommit
 * does nothing, so no lock or check happens before the repair. Commit takes the name of the
 * ruleset variable that holds the document configuration, removing #…# wrapping if it is there,
 * and reads that variable's value. It maps each field parameter to an entity field name with
 * GetFieldName and passes these, together with the raw valid-status list and the default status,
 * to RepairDocument on the requirement support object.
 */
using System;
using System.Windows.Forms;
using Telsatra.AgiliProve.Core.API.Enums;
using log4net;
using Telsatra.AgiliProve.Core.Ruleset.Consequences;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Extensions;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Consequences
{
    public class RepairDocumentConsequence : AbstractConsequence
    {
        public const string SHORT_DESC = "Repair Document";
        public const string LONG_DESC = "Repair Document.";

        public const string PARAM_ReqDocConfig = "reqDocConfig";
        public const string PARAM_ReqDocTypeField = "reqDocTypeField";
        public const string PARAM_ReqDocIdField = "reqDocIdField";
        public const string PARAM_ReqDocAlmField = "reqDocAlmField";
        public const string PARAM_ApprovalStatusField = "approvalStatusField";
        public const string PARAM_ApprovalStatusValidValues = "approvalStatusValidValues";
        public const string PARAM_ApprovalStatusDefaultValue = "approvalStatusDefaultValue";

        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            // Both checks are exact, case-sensitive matches: system "ALM" and entity type "Req".
            if (system.Equals("ALM"))
                if (rulesetEntityType.Equals("Req"))
                    return true;
            return false;
        }

        public RepairDocumentConsequence()
            : base()
        {
            // This names the ruleset variable that holds the configuration; it is not the
            // configuration itself.
            this.RegisterParam(PARAM_ReqDocConfig, "REQ_DOC_CONFIG", "Document Configuration Parameter", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
            this.RegisterParam(PARAM_ReqDocTypeField, "DOC_TYPE", "Document Type Field", ParamEditorType.FIELDLIST, ParamBlankAction.IgnoreBlank);
            this.RegisterParam(PARAM_ReqDocIdField, "DOC_ID", "Document Id Field", ParamEditorType.FIELDLIST, ParamBlankAction.IgnoreBlank);
            this.RegisterParam(PARAM_ReqDocAlmField, "DOC_ALM_ID", "Document ALM Id Field", ParamEditorType.FIELDLIST, ParamBlankAction.IgnoreBlank);
            this.RegisterParam(PARAM_ApprovalStatusField, "APPROVAL_STATUS", "Approval Status Field", ParamEditorType.FIELDLIST, ParamBlankAction.IgnoreBlank);
            // A single comma-separated string that is passed to RepairDocument unchanged. Nothing
            // here splits it or checks it.
            this.RegisterParam(PARAM_ApprovalStatusValidValues, "Open,Routing for Accepted,Accepted,Child Rejected,Obsolete,Postponed", "Approval Status Valid Values", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
            // Passed unchanged along with the valid values.
            this.RegisterParam(PARAM_ApprovalStatusDefaultValue, "Open", "Approval Status Default Value", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
        }
        
        public override String ToString()
        {
            return SHORT_DESC;
        }

        public override void PreCommit()
        {
        }

        public override void Commit()
        {
            // The cast throws InvalidCastException if the support object does not implement
            // IRequirementSystemEntitySupport.
            IRequirementSystemEntitySupport sysSupport = (IRequirementSystemEntitySupport)this.RulesetEntity.SystemEntitySupport;

            string reqDocConfig = GetParamValue(PARAM_ReqDocConfig);
            // This lets the parameter be written as a token. "#REQ_DOC_CONFIG#" becomes
            // "REQ_DOC_CONFIG", and a plain "REQ_DOC_CONFIG" is left as it is.
            if (reqDocConfig.StartsWith("#") && reqDocConfig.EndsWith("#"))
                reqDocConfig = reqDocConfig.GetTextBetween("#", "#");

            // The four field parameters go through GetFieldName, but the status list and default
            // are passed as raw text. The returned success flag is stored in a local that nothing
            // else reads.
            bool success = sysSupport.RepairDocument(
                RulesetEntity.RulesetContext.GetVariable(reqDocConfig),
                RulesetEntity.GetFieldName(GetParamValue(PARAM_ReqDocTypeField)),
                RulesetEntity.GetFieldName(GetParamValue(PARAM_ReqDocIdField)),
                RulesetEntity.GetFieldName(GetParamValue(PARAM_ReqDocAlmField)),
                RulesetEntity.GetFieldName(GetParamValue(PARAM_ApprovalStatusField)),
                GetParamValue(PARAM_ApprovalStatusValidValues),
                GetParamValue(PARAM_ApprovalStatusDefaultValue));

        }
    }
}
