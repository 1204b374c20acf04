/*
 * Checks a requirement's risk inputs and works out one or two derived risk values from a JSON
 * table. PreCommit reads a RiskConfig from a ruleset variable. It checks the User1 and User2 field
 * values against their allowed lists, then looks up Calc1 from the pair. If User3 is configured,
 * it looks up Calc2 from Calc1 and User3; if not, Calc2 is copied from Calc1. Any failed check
 * throws a UI message exception before any field is written. Expected values that differ from the
 * current ones are kept in the two public fields, and UpdateValues writes them in PreCommit or
 * Commit, as the UpdatePreCommit parameter chooses.
 */
using System;
using System.Windows.Forms;
using Telsatra.AgiliProve.Core.API.Enums;
using log4net;
using Telsatra.AgiliProve.Core.Ruleset.Consequences;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Models.Ruleset;
using Newtonsoft.Json;
using System.Linq;
using System.Text;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Consequences
{
    public class RiskCalculationConsequence : AbstractConsequence
    {
        public const string SHORT_DESC = "Risk Calculation";
        public const string LONG_DESC = "Will update risk calculation if needed.";

        public const String PARAM_User1Field = "user1Field";
        public const String PARAM_User2Field = "user2Field";
        public const String PARAM_User3Field = "user3Field";
        public const String PARAM_Calc1Field = "calc1Field";
        public const String PARAM_Calc2Field = "calc2Field";
        public const String PARAM_RiskConfiguration = "riskConfiguration";
        public const string PARAM_UpdatePreCommit = "updateInPreCommit";

        /// <summary>
        /// These two fields carry the pending values from PreCommit to UpdateValues. An empty
        /// string means that field is not written.
        /// </summary>
        public string setCalc1Calc;
        public string setCalc2Calc;

        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            if (system.Equals("ALM"))
                if (rulesetEntityType.Equals("Req"))
                    return true;
            return false;
        }

        public RiskCalculationConsequence()
            : base()
        {
            setCalc1Calc = "";
            setCalc2Calc = "";

            this.RegisterParam(PARAM_User1Field, "", "User1 Field:", ParamEditorType.FIELDLIST, ParamBlankAction.IgnoreBlank);
            this.RegisterParam(PARAM_User2Field, "", "User2 Field:", ParamEditorType.FIELDLIST, ParamBlankAction.IgnoreBlank);
            this.RegisterParam(PARAM_User3Field, "", "User3 Field:", ParamEditorType.FIELDLIST, ParamBlankAction.IgnoreBlank);
            this.RegisterParam(PARAM_Calc1Field, "", "Calc1 Field:", ParamEditorType.FIELDLIST, ParamBlankAction.IgnoreBlank);
            this.RegisterParam(PARAM_Calc2Field, "", "Calc2 Field:", ParamEditorType.FIELDLIST, ParamBlankAction.IgnoreBlank);
            // This names the ruleset variable that holds the JSON, not the JSON itself.
            this.RegisterParam(PARAM_RiskConfiguration, "REQ_RISK_CONFIG", "Risk Configuration:", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
            // Stored as "True", so by default the values are written during PreCommit.
            this.RegisterParam(PARAM_UpdatePreCommit, true.ToString(), "Update In PreCommit:", ParamEditorType.COMBOBOX, ParamBlankAction.IgnoreBlank);
        }

        public override String ToString()
        {
            return SHORT_DESC;
        }

        public override void PreCommit()
        {
            string riskConfigStr = this.RulesetEntity.RulesetContext.GetVariable(GetParamValue(PARAM_RiskConfiguration));
            // The configuration is parsed again on every PreCommit, so changes to the variable
            // take effect on the next run.
            RiskConfig riskConfig = JsonConvert.DeserializeObject<RiskConfig>(riskConfigStr);


            StringBuilder errorBuilder = new StringBuilder();

            string user1Val = "";
            user1Val = this.RulesetEntity.GetFieldValue(GetParamValue(PARAM_User1Field));
            // The check is an exact match against the configured list, so a value that differs
            // only in case or spacing is rejected.
            if (!riskConfig.User1Values.Contains(user1Val))
                errorBuilder.AppendLine("Error with "+riskConfig.Labels["User1"]+" Value");
            
            string user2Val = "";
            user2Val = this.RulesetEntity.GetFieldValue(GetParamValue(PARAM_User2Field));
            if (!riskConfig.User2Values.Contains(user2Val))
                errorBuilder.AppendLine("Error with "+riskConfig.Labels["User2"]+" Value");

            // Both User1 and User2 are checked before this throw, so one message can report both
            // problems.
            if (errorBuilder.Length > 0)
            {
                errorBuilder.AppendLine("Can't calculate "+ riskConfig.Labels["Calc1"] +" because of error in other data.");
                throw UIActionResponseException.CreateFailedShowMessage("Ivalid Data", errorBuilder.ToString(),"","", null);
            }

            string calc1Val = this.RulesetEntity.GetFieldValue(GetParamValue(PARAM_Calc1Field));


            string expCalc1Calc = "";
            // The lookup key is the two values joined by a comma. Example: User1 "High" and User2
            // "Low" give key "High,Low".
            string key = user1Val + "," + user2Val;
            if (!riskConfig.Calc1Calcs.ContainsKey(key))
            {
                errorBuilder.AppendLine("There is no "+riskConfig.Labels["Calc1"]+" calculation for: ");
                errorBuilder.AppendLine("   "+riskConfig.Labels["User1"]+" " + user1Val);
                errorBuilder.AppendLine("   "+riskConfig.Labels["User2"]+" " + user2Val);
                throw UIActionResponseException.CreateFailedShowMessage("Ivalid Data", errorBuilder.ToString(),"","", null);
            }
            expCalc1Calc = riskConfig.Calc1Calcs[key];

            // The field is written only when the current Calc1 differs from the table value, for
            // example current "Medium" and expected "High".
            if (!expCalc1Calc.Equals(calc1Val))
            {
                setCalc1Calc = expCalc1Calc;
            }
            else
            {
                setCalc1Calc = "";
            }

            // if user3 doesn't exists, calc2 will be the same as calc1.
            if (string.IsNullOrWhiteSpace(riskConfig.Labels["User3"]))
            {
                setCalc2Calc = expCalc1Calc;
            }
            else
            {
                string user3Val = this.RulesetEntity.GetFieldValue(GetParamValue(PARAM_User3Field));
                if (!riskConfig.User3Values.Contains(user3Val))
                    errorBuilder.AppendLine("Error with " + riskConfig.Labels["User3"] + " Value");


                // Earlier errors have already thrown, so at this point the builder can only hold
                // the User3 error.
                if (errorBuilder.Length > 0)
                {
                    errorBuilder.AppendLine("Can't calculate "+riskConfig.Labels["Calc2"]+" because of error in other data.");
                    throw UIActionResponseException.CreateFailedShowMessage("Ivalid Data", errorBuilder.ToString(),"","", null);
                }

                string calc2Val = this.RulesetEntity.GetFieldValue(GetParamValue(PARAM_Calc2Field));
                string expCalc2Calc = "";
                // Chained key: an expected Calc1 of "High" with User3 "Rare" gives "High,Rare".
                key = expCalc1Calc + "," + user3Val;
                if (!riskConfig.Calc2Calcs.ContainsKey(key))
                {
                    errorBuilder.AppendLine($"There is no {riskConfig.Labels["Calc2"]} calculation for: ");
                    errorBuilder.AppendLine("   "+riskConfig.Labels["Calc1"]+" "+expCalc1Calc);
                    errorBuilder.AppendLine("   "+riskConfig.Labels["User3"]+" "+user3Val);
                    throw UIActionResponseException.CreateFailedShowMessage("Ivalid Data", errorBuilder.ToString(), "","", null);
                }
                expCalc2Calc = riskConfig.Calc2Calcs[key];

                if (!expCalc2Calc.Equals(calc2Val))
                {
                    setCalc2Calc = expCalc2Calc;
                }
                else
                {
                    setCalc2Calc = "";
                }
            }


            // PreCommit writes only when the flag is true, and Commit only when it is false, so
            // the values are written at most once.
            if (GetParamValueBool(PARAM_UpdatePreCommit))
                UpdateValues();

        }

        public override void Commit()
        {
            if (!GetParamValueBool(PARAM_UpdatePreCommit))
                UpdateValues();
        }

        /// <summary>
        /// Writes only the non-empty pending values, using the configured field parameters.
        /// </summary>
        private void UpdateValues()
        {
            if (!String.IsNullOrEmpty(setCalc1Calc))
            {
                this.RulesetEntity.SetFieldValue(GetParamValue(PARAM_Calc1Field), setCalc1Calc);
            }
            if (!String.IsNullOrEmpty(setCalc2Calc))
            {
                this.RulesetEntity.SetFieldValue(GetParamValue(PARAM_Calc2Field), setCalc2Calc);
            }
        }
    }
}
