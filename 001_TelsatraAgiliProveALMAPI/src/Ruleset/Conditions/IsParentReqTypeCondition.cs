/*
 * A condition for requirements under ALM that passes when the requirement's parent, found through
 * its RQ_FATHER_ID field, is of a configured requirement type. On success it can also store the
 * parent's type id in a named local ruleset variable for later rule steps.
 */
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.Ruleset.Conditions;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Conditions
{
    public class IsParentReqTypeCondition : AbstractCondition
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

        public const string SHORT_DESC = "Is Parent Req Type";
        public const string LONG_DESC = "Is Parent Req Type";

        public const string PARAM_ReqType = "reqType";
        public const string PARAM_SetVarId = "setVarId";

        public IsParentReqTypeCondition()
        {
            // The default type is "Document", and the name is passed to IsParentReqType as given,
            // without token parsing.
            RegisterParam(PARAM_ReqType, "Document",
                "Requirement Type", ParamEditorType.TEXTBOX, ParamBlankAction.ErrorOnBlank);

            // This parameter has no blank action, so an empty name is allowed and simply skips
            // setting the variable.
            RegisterParam(PARAM_SetVarId, "",
                "Set Variable to ID", ParamEditorType.TEXTBOX);
        }

        public override string Name
        {
            get { return "Is Parent Req Type"; }
        }

        public override string ToString()
        {
            return "Is Parent Req Type <" + GetParamValue(PARAM_ReqType) + "> : Set Var <" + GetParamValue(PARAM_SetVarId);
        }

        public override bool CheckCondition()
        {
            string reqType = GetParamValue(PARAM_ReqType);
            string setVariableVal = GetParamValue(PARAM_SetVarId);

            string reqTypeId;
            IRequirementSystemEntitySupport ss = (IRequirementSystemEntitySupport)RulesetEntity.SystemEntitySupport;
            // reqTypeId is filled through the out parameter and is only used when result is true.
            var result = ss.IsParentReqType(reqType, ss.GetFieldValue("RQ_FATHER_ID"), out reqTypeId);

            // The variable is set only on success and only when a name is given. It is stored as
            // Local.
            if (result && !string.IsNullOrEmpty(setVariableVal))
                RulesetEntity.RulesetContext.SetVariable(setVariableVal, reqTypeId, RulesetVarType.Local);

            return result;
        }
    }

}
