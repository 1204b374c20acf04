/*
 * A condition for requirements under ALM that asks the requirement system support whether a new
 * type is a valid child type under a document configuration held in a ruleset variable. It
 * normalises the # delimiters on its inputs, resolves the configuration variable, maps the
 * document type field and expands the new-type token. It then calls DocumentValidChildType and
 * stores the returned error message in a local variable named by a parameter.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.Ruleset.Conditions;
using System;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Conditions
{
    public class DocumentIsValidReqChildTypeCondition : AbstractCondition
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

        public const String SHORT_DESC = "Document Is Valid Req Child Type";
        public const String LONG_DESC = "The passed type is a valid child type";

        public const String PARAM_ReqDocConfig = "reqDocConfig";
        public const String PARAM_ReqDocTypeField = "reqDocTypeField";

        public const String PARAM_NewTypeVariable = "newTypeVariable";

        public const String PARAM_ErrMsgVariable = "errMsgVariable";

        public DocumentIsValidReqChildTypeCondition()
        {
            RegisterParam(PARAM_ReqDocConfig, "REQ_DOC_CONFIG",
                "Document Configuration Parameter", ParamEditorType.TEXTBOX, ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_ReqDocTypeField, "DOC_TYPE",
                "Document Type Field", ParamEditorType.FIELDLIST, ParamBlankAction.ErrorOnBlank);

            // The default "#NewValue#" is expanded as a token, and a name given without # is
            // wrapped before expansion.
            RegisterParam(PARAM_NewTypeVariable, "#NewValue#",
                "New Value Variable", ParamEditorType.TEXTBOX, ParamBlankAction.ErrorOnBlank);

            RegisterParam(PARAM_ErrMsgVariable, "#ErrMsg#",
                "Error Message Variable", ParamEditorType.TEXTBOX, ParamBlankAction.ErrorOnBlank);
        }

        public override string Name
        {
            get { return SHORT_DESC; }
        }

        public override String ToString()
        {
            return SHORT_DESC;
        }

        public override bool CheckCondition()
        {
            IRequirementSystemEntitySupport ss = (IRequirementSystemEntitySupport)RulesetEntity.SystemEntitySupport;

            String docTypeValue = GetParamValue(PARAM_NewTypeVariable);
            // Only a missing leading # triggers wrapping, so "NewValue" becomes "#NewValue#" while
            // "#NewValue" stays as is.
            if (!docTypeValue.StartsWith("#")) docTypeValue = "#" + docTypeValue + "#";

            String docConfig = GetParamValue(PARAM_ReqDocConfig);
            // A fully wrapped configuration name is reduced to its inner text before the variable
            // lookup, e.g. "#REQ_DOC_CONFIG#" becomes "REQ_DOC_CONFIG".
            if (docConfig.StartsWith("#") && docConfig.EndsWith("#")) docConfig = docConfig.GetTextBetween("#", "#");

            String ErrMsgValue = "";
            Boolean result = ss.DocumentValidChildType(
                RulesetEntity.RulesetContext.GetVariable(docConfig),
                RulesetEntity.GetFieldName(GetParamValue(PARAM_ReqDocTypeField)),
                RulesetEntity.ParseTokens(docTypeValue), out ErrMsgValue);

            String errMsgVar = GetParamValue(PARAM_ErrMsgVariable);

            // The default "#ErrMsg#" is unwrapped to "ErrMsg" by taking the text after the first #
            // and before the last one. A bare name is used unchanged.
            if (errMsgVar.StartsWith("#") && errMsgVar.EndsWith("#"))
                errMsgVar = errMsgVar.GetTextAfter("#").GetTextBeforeLast("#");

            // Set on every check, pass or fail, as a Local variable.
            RulesetEntity.RulesetContext.SetVariable(errMsgVar, ErrMsgValue, RulesetVarType.Local);

            return result;
        }
    }

}
