/*
 * A condition for requirements under ALM that asks the requirement system support whether the
 * requirement may be moved to a target. The decision is based on a document configuration held in
 * a ruleset variable. It resolves the configuration variable name, maps the document id and type
 * fields to real field names, expands the target token and calls DocumentCanMove. The error
 * message that comes back is written to a local ruleset variable whether or not the move is
 * allowed, so later rule steps can use it.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.Ruleset.Conditions;
using System;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Conditions
{
    public class DocumentCanMoveRequirementCondition : AbstractCondition
    {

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

        public const String SHORT_DESC = "Document Can Move Requirement";
        public const String LONG_DESC = "Document Can Move Requirement";

        public const String PARAM_ReqDocConfig = "reqDocConfig";
        public const String PARAM_ReqDocTypeField = "reqDocTypeField";
        public const String PARAM_ReqDocIdField = "reqDocIdField";

        public const String PARAM_TargetId = "targetId";

        public const String PARAM_ErrMsgVariable = "errMsgVariable";

        public DocumentCanMoveRequirementCondition()
        {
            RegisterParam(PARAM_ReqDocConfig, "REQ_DOC_CONFIG",
                "Document Configuration Parameter", ParamEditorType.TEXTBOX, ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_ReqDocTypeField, "DOC_TYPE",
                "Document Type Field", ParamEditorType.FIELDLIST, ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_ReqDocIdField, "DOC_ID",
                "Document Id Field", ParamEditorType.FIELDLIST, ParamBlankAction.ErrorOnBlank);
            // The default "#NewValue#" is in token form and is expanded through ParseTokens in
            // CheckCondition.
            RegisterParam(PARAM_TargetId, "#NewValue#",
                "Target ID", ParamEditorType.TEXTBOX, ParamBlankAction.ErrorOnBlank);

            RegisterParam(PARAM_ErrMsgVariable, "ErrMsg",
                "Error Message Variable",ParamEditorType.TEXTBOX, ParamBlankAction.ErrorOnBlank);
        }

        public override string Name
        {
            get { return "Document Can Move Requirement"; }
        }

        public override String ToString()
        {
            return SHORT_DESC;
        }

        public override bool CheckCondition()
        {
            IRequirementSystemEntitySupport ss = (IRequirementSystemEntitySupport)RulesetEntity.SystemEntitySupport;

            String docTypeValue = GetParamValue(PARAM_TargetId);
            // A bare name gains # delimiters so it is parsed as a token, e.g. "NewValue" becomes
            // "#NewValue#". Only a missing leading # triggers the wrap, so "#X" passes unchanged.
            if (!docTypeValue.StartsWith("#")) docTypeValue = "#" + docTypeValue + "#";

            String docConfig = GetParamValue(PARAM_ReqDocConfig);
            // A #-wrapped configuration name is unwrapped to its inner text before lookup, e.g.
            // "#REQ_DOC_CONFIG#" becomes "REQ_DOC_CONFIG". The bare default is used as is.
            if (docConfig.StartsWith("#") && docConfig.EndsWith("#")) docConfig = docConfig.GetTextBetween("#", "#");

            String ErrMsgValue = "";
            Boolean result = ss.DocumentCanMove(RulesetEntity.RulesetContext.GetVariable(docConfig),
                RulesetEntity.GetFieldName(GetParamValue(PARAM_ReqDocIdField)),
                RulesetEntity.GetFieldName(GetParamValue(PARAM_ReqDocTypeField)),
                RulesetEntity.ParseTokens(docTypeValue), out ErrMsgValue);

            // This name is used as given, with no # stripping, and the default "ErrMsg" is already
            // bare.
            String errMsgVar = GetParamValue(PARAM_ErrMsgVariable);
            // The variable is written even when result is true, so its previous value is
            // overwritten on every check.
            RulesetEntity.RulesetContext.SetVariable(errMsgVar, ErrMsgValue, RulesetVarType.Local);

            return result;
        }
    }

}
