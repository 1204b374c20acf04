/*
 * A ruleset condition that checks a requirement's current risk field values against a JSON risk
 * configuration and, when the configuration asks for it, requires a risk comment. CheckCondition
 * loads the configuration from the ruleset variable named by riskConfiguration and validates each
 * user field whose check box is set. It then passes the values it read to CheckRiskComment. Each
 * failure appends a line to a builder, and the condition passes only if no line was added. Fields
 * that are not checked stay as empty strings, and those empty strings still feed the risk comment
 * lookup.
 */
using System;
using System.Linq;
using System.Text;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.Listeners;
using Telsatra.AgiliProve.Core.API.Models.Ruleset;
using Telsatra.AgiliProve.Core.Ruleset.Conditions;
using Newtonsoft.Json;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Conditions
{
    public class RiskFieldChecksCondition : AbstractCondition, IFieldMappingsListener
    {
        public const string SHORT_DESC = "Check Existing Risk Fields";
        public const string LONG_DESC = "Will check the current values of the Risk Fields.";

        public const string PARAM_User1Field = "user1Field";
        public const string PARAM_User2Field = "user2Field";
        public const string PARAM_User3Field = "user3Field";

        public const string PARAM_CheckUser1Field = "checkUser1Field";
        public const string PARAM_CheckUser2Field = "checkUser2Field";
        public const string PARAM_CheckUser3Field = "checkUser3Field";

        public const string PARAM_RiskConfiguration = "riskConfiguration";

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
        /// All three field parameters error on blank even when their check box is off. The check
        /// boxes store False as text, and CheckCondition reads them back with GetParamValueBool.
        /// </summary>
        public RiskFieldChecksCondition()
        {
            RegisterParam(PARAM_User1Field, "", "User1 Field:", ParamEditorType.FIELDLIST, ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_User2Field, "", "User2 Field:", ParamEditorType.FIELDLIST, ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_User3Field, "", "User3 Field:", ParamEditorType.FIELDLIST, ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_CheckUser1Field, false.ToString(), "Check User1 Field:", ParamEditorType.CHECKBOX, ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_CheckUser2Field, false.ToString(), "Check User2 Field:", ParamEditorType.CHECKBOX, ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_CheckUser3Field, false.ToString(), "Check User3 Field:", ParamEditorType.CHECKBOX, ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_RiskConfiguration, "REQ_RISK_CONFIG", "Risk Configuration:", ParamEditorType.TEXTBOX);
        }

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
            String json = RulesetEntity.RulesetContext.GetVariable(GetParamValue(PARAM_RiskConfiguration));
            RiskConfig riskConfig = JsonConvert.DeserializeObject<RiskConfig>(json);

            StringBuilder sb = new StringBuilder();
            string user1FieldValue = "";
            string user2FieldValue = "";
            string user3FieldValue = "";

            if (GetParamValueBool(PARAM_CheckUser1Field))
            {
                user1FieldValue = RulesetEntity.GetFieldValue(GetParamValue(PARAM_User1Field));
                // A value outside the slot's allowed list adds a line that names the configured
                // label, so the message uses the customer's own name for the field.
                if (!riskConfig.User1Values.Contains(user1FieldValue))
                    sb.AppendLine("Error with " + riskConfig.Labels["User1"] + " Value");
            }

            if (GetParamValueBool(PARAM_CheckUser2Field))
            {
                user2FieldValue = RulesetEntity.GetFieldValue(GetParamValue(PARAM_User2Field));
                if (!riskConfig.User2Values.Contains(user2FieldValue))
                    sb.AppendLine("Error with " + riskConfig.Labels["User2"] + " Value");
            }

            if (GetParamValueBool(PARAM_CheckUser3Field))
            {
                // don't bother checking User3 if its just plain the default label, which means the customer isn't using it
                if (!string.IsNullOrWhiteSpace(riskConfig.Labels["User3"]))
                {
                    // When User3 is skipped, its value stays empty, so the comment lookup below
                    // uses an empty third part.
                    user3FieldValue = RulesetEntity.GetFieldValue(GetParamValue(PARAM_User3Field));
                    if (!riskConfig.User3Values.Contains(user3FieldValue))
                        sb.AppendLine("Error with " + riskConfig.Labels["User3"] + " Value");
                }
            }

            // The comment check runs even when no check box is set, using blank values for every
            // field that was not read.
            if (!CheckRiskComment(riskConfig, user1FieldValue, user2FieldValue, user3FieldValue))
                sb.AppendLine("Error with Risk Comments being required");

            // The builder doubles as the failure flag: any appended line means the condition
            // fails.
            if (sb.Length > 0)
                return false;

            return true;
        }

        /// <summary>
        /// Builds the key from the User1 and User2 values and looks it up in Calc1Calcs to get an
        /// overall risk. That risk, joined with the User3 value, is then looked up in
        /// RiskCommentsReqd. Example: High and Low give the key High,Low; if that maps to Medium
        /// and User3 is Yes, the key Medium,Yes decides. A missing first key fails, a missing
        /// second key means no comment is needed, and a required comment passes only with
        /// non-whitespace text.
        /// </summary>
        private bool CheckRiskComment(RiskConfig riskConfig, string user1FieldValue, string user2FieldValue, string user3FieldValue)
        {
            // if the risk comments field is blank, as they plan on using this without risk comments, just return true right away
            if (string.IsNullOrWhiteSpace(riskConfig.RiskCommentsFld))
                return true;

            String key = user1FieldValue + "," + user2FieldValue;
            if (!riskConfig.Calc1Calcs.ContainsKey(key))
                return false;

            String overallRiskValue = riskConfig.Calc1Calcs[key];
            key = overallRiskValue + "," + user3FieldValue;
            bool riskCommentsRective = false;
            if (riskConfig.RiskCommentsReqd.ContainsKey(key))
            {
                riskCommentsRective = riskConfig.RiskCommentsReqd[key];
            }
            if (!riskCommentsRective)
                return true;

            // if the Risk requires the comments field, check if the comments field has a value, if no value, return false;
            String fldVal = RulesetEntity.GetFieldValue(riskConfig.RiskCommentsFld);
            if (string.IsNullOrWhiteSpace(fldVal))
                return false;

            return true;
        }

        public void FieldRename(string origName, string newName)
        {
            CheckFieldRenameParam(PARAM_User1Field, origName, newName);
            CheckFieldRenameParam(PARAM_User2Field, origName, newName);
            CheckFieldRenameParam(PARAM_User3Field, origName, newName);
        }

        public void FieldRemove(string name)
        {
            // Each slot is compared separately, so a field mapped to several slots is cleared from
            // every slot that names it.
            String paramVal = GetParamValue(PARAM_User1Field);
            if (paramVal.Equals(name))
                SetParamValue(PARAM_User1Field, "");

            paramVal = GetParamValue(PARAM_User2Field);
            if (paramVal.Equals(name))
                SetParamValue(PARAM_User2Field, "");

            paramVal = GetParamValue(PARAM_User3Field);
            if (paramVal.Equals(name))
                SetParamValue(PARAM_User3Field, "");
        }
    }
}
