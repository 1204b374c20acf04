/*
 * Repairs an ALM top-level requirement in Commit. Its structure matches the document repair,
 * except that it passes a list of invalid approval statuses. PreCommit does nothing. Commit finds
 * the configuration variable by name, removing #…# wrapping if it is there, maps the four field
 * parameters to entity field names and calls RepairTopLevel on the requirement support object with
 * the configuration value, those names, the invalid-status list and the default status.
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
    public class RepairTopLevelConsequence : AbstractConsequence
    {
        public const string SHORT_DESC = "Repair Top Level Requirement";
        public const string LONG_DESC = "Repair Top Level Requirement";

        public const string PARAM_ReqDocConfig = "reqDocConfig";
        public const string PARAM_ReqDocTypeField = "reqDocTypeField";
        public const string PARAM_ReqDocIdField = "reqDocIdField";
        public const string PARAM_ReqDocAlmField = "reqDocAlmField";
        public const string PARAM_ApprovalStatusField = "approvalStatusField";
        public const string PARAM_ApprovalStatusInvalidValues = "approvalStatusInvalidValues";
        public const string PARAM_ApprovalStatusDefaultValue = "approvalStatusDefaultValue";

        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            // Both checks are exact, case-sensitive matches: system "ALM" and entity type "Req".
            if (system.Equals("ALM"))
                if (rulesetEntityType.Equals("Req"))
                    return true;
            return false;
        }

        public RepairTopLevelConsequence()
            : base()
        {
            // This names the ruleset variable whose value is read in Commit.
            this.RegisterParam(PARAM_ReqDocConfig, "REQ_DOC_CONFIG", "Document Configuration Parameter", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
            this.RegisterParam(PARAM_ReqDocTypeField, "DOC_TYPE", "Document Type Field", ParamEditorType.FIELDLIST, ParamBlankAction.IgnoreBlank);
            this.RegisterParam(PARAM_ReqDocIdField, "DOC_ID", "Document Id Field", ParamEditorType.FIELDLIST, ParamBlankAction.IgnoreBlank);
            this.RegisterParam(PARAM_ReqDocAlmField, "DOC_ALM_ID", "Document ALM Id Field", ParamEditorType.FIELDLIST, ParamBlankAction.IgnoreBlank);
            this.RegisterParam(PARAM_ApprovalStatusField, "APPROVAL_STATUS", "Approval Status Field", ParamEditorType.FIELDLIST, ParamBlankAction.IgnoreBlank);
            // A single comma-separated string that is passed to RepairTopLevel unchanged. Its
            // default includes "Open", which is also the default status below.
            this.RegisterParam(PARAM_ApprovalStatusInvalidValues, "Open,Routing for Accepted,Child Rejected,Accepted,Obsolete,Postponed", "Approval Status Invalid Values", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
            // Passed to RepairTopLevel as text, with no check against the invalid list.
            this.RegisterParam(PARAM_ApprovalStatusDefaultValue, "Open", "Approval Status Default Value", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
        }

        public override String ToString()
        {
            // Returns the same text as SHORT_DESC, written out in full.
            return "Repair Top Level Requirement";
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
            // "#REQ_DOC_CONFIG#" becomes "REQ_DOC_CONFIG" before the variable lookup, and a name
            // without # is used as it is.
            if (reqDocConfig.StartsWith("#") && reqDocConfig.EndsWith("#"))
                reqDocConfig = reqDocConfig.GetTextBetween("#", "#");

            // Field parameters go through GetFieldName, while the status list and default go as
            // raw text. The success result is kept only in a local.
            bool success = sysSupport.RepairTopLevel(
                RulesetEntity.RulesetContext.GetVariable(reqDocConfig),
                RulesetEntity.GetFieldName(GetParamValue(PARAM_ReqDocTypeField)),
                RulesetEntity.GetFieldName(GetParamValue(PARAM_ReqDocIdField)),
                RulesetEntity.GetFieldName(GetParamValue(PARAM_ReqDocAlmField)),
                RulesetEntity.GetFieldName(GetParamValue(PARAM_ApprovalStatusField)),
                GetParamValue(PARAM_ApprovalStatusInvalidValues),
                GetParamValue(PARAM_ApprovalStatusDefaultValue));

        }
    }
}
