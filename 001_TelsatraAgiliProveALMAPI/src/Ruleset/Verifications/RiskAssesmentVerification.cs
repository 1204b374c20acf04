/*
 * Asks the host to open a risk-assessment dialog for a requirement, and keeps the field-name
 * parameters in step with field renames and removals. Verification shows the dialog once while the
 * global RiskAssessmentAlreadyShown flag is set. It then throws a CustomUI response carrying the
 * risk configuration text, the current values and names of three user fields, the names of two
 * calculated fields, and whether a valid assessment is required. FieldRename and FieldRemove
 * implement IFieldMappingsListener and touch only the five field parameters; the risk
 * configuration and the checkbox are left alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Const;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.CustomUI;
using Telsatra.AgiliProve.ALM.API.Utilities.Attributes;
using Telsatra.AgiliProve.ALM.Data.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.Listeners;
using Telsatra.AgiliProve.Core.Ruleset.Verifications;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications
{
    /// <summary>
    /// Risk Assessment Verification class.
    /// Implements the <see cref="AbstractVerification" />
    /// </summary>
    /// <seealso cref="AbstractVerification" />
    public class RiskAssesmentVerification : AbstractVerification, IFieldMappingsListener
    {
        public const string SHORT_DESC = "Risk Assessment";
        public const string LONG_DESC = "";

        /// <summary>
        /// The three user fields are sent with their current values as well as their names; the two
        /// calc fields are sent by name only.
        /// </summary>
        public const string PARAM_User1Field = "user1Field";
        public const string PARAM_User2Field = "user2Field";
        public const string PARAM_User3Field = "user3Field";
        public const string PARAM_Calc1Field = "calc1Field";
        public const string PARAM_Calc2Field = "calc2Field";
        public const string PARAM_RiskConfiguration = "riskConfiguration";
        public const string PARAM_RequireValidAssessment = "requireValidAssessment";

        /// <summary>
        /// Restricted to requirement entities on the ALM system.
        /// </summary>
        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            if (system.Equals(ALMSystemType.ALM.ToString()))
            {
                if (rulesetEntityType.Equals(RulesetEntityType.Req))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// default constructor, registers inputs
        /// </summary>
        public RiskAssesmentVerification() : base()
        {
            base.RegisterParam(PARAM_User1Field, "", "User1 Field:", Core.API.Enums.ParamEditorType.FIELDLIST, Core.API.Enums.ParamBlankAction.WarnOnBlank);
            base.RegisterParam(PARAM_User2Field, "", "User2 Field:", Core.API.Enums.ParamEditorType.FIELDLIST, Core.API.Enums.ParamBlankAction.WarnOnBlank);
            base.RegisterParam(PARAM_User3Field, "", "User3 Field:", Core.API.Enums.ParamEditorType.FIELDLIST, Core.API.Enums.ParamBlankAction.WarnOnBlank);
            base.RegisterParam(PARAM_Calc1Field, "", "Calc1 Field:", Core.API.Enums.ParamEditorType.FIELDLIST, Core.API.Enums.ParamBlankAction.WarnOnBlank);
            base.RegisterParam(PARAM_Calc2Field, "", "Calc2 Field:", Core.API.Enums.ParamEditorType.FIELDLIST, Core.API.Enums.ParamBlankAction.WarnOnBlank);
            // The default is a variable name, not the configuration itself. Verification looks
            // that variable up in the ruleset context to get the configuration text.
            base.RegisterParam(PARAM_RiskConfiguration, AgiliProveParameters.REQ_RISK_CONFIG, "Risk Configuration:", Core.API.Enums.ParamEditorType.TEXTBOX, Core.API.Enums.ParamBlankAction.WarnOnBlank);
            // Off by default; a blank value is ignored rather than warned about.
            base.RegisterParam(PARAM_RequireValidAssessment, "False", "Require Valid Assessment:", Core.API.Enums.ParamEditorType.CHECKBOX, Core.API.Enums.ParamBlankAction.IgnoreBlank);
        }

        public override string ToString()
        {
            return SHORT_DESC;
        }

        /// <summary>
        /// If criteria not met, throws verification exception.
        /// </summary>
        public override void Verification()
        {
            // The flag name is fixed, so any risk-assessment rule that runs later in the same
            // global context returns without showing the dialog.
            if (RulesetEntity.RulesetContext.GetVariable("RiskAssessmentAlreadyShown", Core.API.Enums.RulesetVarType.Global).Equals("True"))
                return;

            RulesetEntity.RulesetContext.SetVariable("RiskAssessmentAlreadyShown", "True", Core.API.Enums.RulesetVarType.Global);


            // Stays empty for client types other than these two.
            string customUIType = "";
            switch (((IALMSystemSupport)RulesetEntity.RulesetContext.SystemSupport).ClientType)
            {
                case ALMClientType.HPINTEGRATION:
                    {
                        customUIType = typeof(DlgRiskAssessment).AssemblyQualifiedName;
                        break;
                    }
                case ALMClientType.AGILIPROVE:
                    {
                        // Only the desktop integration client has this dialog; the other client is
                        // refused with a failure message.
                        throw UIActionResponseException.CreateFailedShowMessage("Operation Prevented",
                            "There is an issue with the system Configuration",
                            "Please contact your administration with the details on how you got here");
                    }
            }

            UIActionResponseException e = UIActionResponseException.CreateCustomUI(customUIType);
            e.UIActionResponse.Parameters = new Dictionary<string, string>();
            // The parameter holds a variable name, and that variable's value is what is sent as
            // RiskConfig.
            e.UIActionResponse.Parameters.Add("RiskConfig", RulesetEntity.RulesetContext.GetVariable(GetParamValue(PARAM_RiskConfiguration)));
            // User field values are read from the entity at the moment the response is built.
            e.UIActionResponse.Parameters.Add("User1Value", RulesetEntity.GetFieldValue(GetParamValue(PARAM_User1Field)));
            e.UIActionResponse.Parameters.Add("User2Value", RulesetEntity.GetFieldValue(GetParamValue(PARAM_User2Field)));
            e.UIActionResponse.Parameters.Add("User3Value", RulesetEntity.GetFieldValue(GetParamValue(PARAM_User3Field)));
            // The five field names are sent exactly as stored, without GetFieldName resolution.
            e.UIActionResponse.Parameters.Add("User1Field", GetParamValue(PARAM_User1Field));
            e.UIActionResponse.Parameters.Add("User2Field", GetParamValue(PARAM_User2Field));
            e.UIActionResponse.Parameters.Add("User3Field", GetParamValue(PARAM_User3Field));
            e.UIActionResponse.Parameters.Add("Calc1Field", GetParamValue(PARAM_Calc1Field));
            e.UIActionResponse.Parameters.Add("Calc2Field", GetParamValue(PARAM_Calc2Field));
            e.UIActionResponse.Parameters.Add("RequireValidAssessment", GetParamValueBool(PARAM_RequireValidAssessment).ToString());
            
            // The throw is how the request reaches the host; after the first-run check, this
            // method never returns normally.
            throw e;
        }

        /// <summary>
        /// Called when a field is renamed; CheckFieldRenameParam is applied to each of the five
        /// field parameters with the old and new names.
        /// </summary>
        public void FieldRename(string origName, string newName)
        {
            CheckFieldRenameParam(PARAM_User1Field, origName, newName);
            CheckFieldRenameParam(PARAM_User2Field, origName, newName);
            CheckFieldRenameParam(PARAM_User3Field, origName, newName);
            CheckFieldRenameParam(PARAM_Calc1Field, origName, newName);
            CheckFieldRenameParam(PARAM_Calc2Field, origName, newName);
        }

        /// <summary>
        /// When a field is deleted, every one of the five field parameters that names it is cleared
        /// to an empty string. Matching uses exact, case-sensitive string equality, and several
        /// parameters can be cleared in one call.
        /// </summary>
        public void FieldRemove(string name)
        {
            string fieldName = GetParamValue(PARAM_User1Field);
            if (fieldName.Equals(name)) SetParamValue(PARAM_User1Field, "");

            fieldName = GetParamValue(PARAM_User2Field);
            if (fieldName.Equals(name)) SetParamValue(PARAM_User2Field, "");

            fieldName = GetParamValue(PARAM_User3Field);
            if (fieldName.Equals(name)) SetParamValue(PARAM_User3Field, "");

            fieldName = GetParamValue(PARAM_Calc1Field);
            if (fieldName.Equals(name)) SetParamValue(PARAM_Calc1Field, "");

            fieldName = GetParamValue(PARAM_Calc2Field);
            if (fieldName.Equals(name)) SetParamValue(PARAM_Calc2Field, "");
        }

    }
}
