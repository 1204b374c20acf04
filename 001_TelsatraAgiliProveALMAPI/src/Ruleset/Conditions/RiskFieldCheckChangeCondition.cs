/*
 * A ruleset condition that tests a proposed new value for one risk slot against the allowed values
 * in a JSON risk configuration. CheckCondition reads the configuration from the ruleset variable
 * named by the riskConfiguration parameter and the proposed value from the NewValue variable. It
 * then picks the User1, User2 or User3 list by the whichField parameter. The field parameter is
 * kept in step with field renames and removals through the listener methods.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Telsatra.AgiliProve.Core.Ruleset.Conditions;
using Telsatra.AgiliProve.Core.API.Enums;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.Listeners;
using Telsatra.AgiliProve.Core.API.Models.Ruleset;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Conditions
{
    public class RiskFieldCheckChangeCondition : AbstractCondition, IFieldMappingsListener
    {
        public const string SHORT_DESC = "Check Risk Field : New Value";
        public const string LONG_DESC = "Note: this should be used in the FieldCanChange location only\r\nDepends on #NewValue#";

        public const string PARAM_Field = "field";
        public const string PARAM_WhichField = "whichField";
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
        /// whichField starts blank, so a new condition takes the default branch until a slot is
        /// chosen, and the configuration is read from REQ_RISK_CONFIG unless changed.
        /// </summary>
        public RiskFieldCheckChangeCondition()
        {
            RegisterParam(PARAM_WhichField, "", "Which Field:", ParamEditorType.COMBOBOX);
            RegisterParam(PARAM_Field, "", "Field:", ParamEditorType.FIELDLIST, ParamBlankAction.ErrorOnBlank);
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
            // The lookups below need the JSON to hold the chosen slot's list, and a value passes
            // only on an exact string match.
            RiskConfig riskConfig = JsonConvert.DeserializeObject<RiskConfig>(json);
            string newValue = RulesetEntity.RulesetContext.GetVariable("NewValue");

            StringBuilder sb = new StringBuilder();
            // Example: whichField User2 with User2 values Low and High passes for NewValue High
            // and fails for Medium.
            switch (GetParamValue(PARAM_WhichField))
            {
                case "User1":
                    return riskConfig.User1Values.Contains(newValue);
                case "User2":
                    return riskConfig.User2Values.Contains(newValue);
                case "User3":
                    return riskConfig.User3Values.Contains(newValue);
                // With no slot chosen, the condition passes only when the new value is null or
                // empty; any other value falls through to false.
                default:
                    if (string.IsNullOrEmpty(newValue))
                        return true;
                    break;
            }
            return false;
        }

        [ExcludeFromCodeCoverage]
        public override void PopulateControlValue(int paramIndex, Control ctrl, bool diffEnabled)
        {
            string paramName = GetParamName(paramIndex);

            switch (paramName)
            {
                // The blank item allows a return to the no-slot choice, DropDownList keeps the
                // choice to these four entries, and sorting places the blank first.
                case PARAM_WhichField:
                    ((ComboBox)ctrl).Sorted = true;
                    ((ComboBox)ctrl).DropDownStyle = ComboBoxStyle.DropDownList;
                    ((ComboBox)ctrl).Items.Clear();
                    ((ComboBox)ctrl).Items.AddRange(new object[] { "User1", "User2", "User3" });
                    ((ComboBox)ctrl).Items.Add("");
                    ((ComboBox)ctrl).Text = GetParamValue(paramName);
                    break;
                default:
                    base.PopulateControlValue(paramIndex, ctrl, diffEnabled);
                    break;
            }
        }

        /// <summary>
        /// Only the field parameter follows renames, because whichField holds a slot name, not a
        /// field name.
        /// </summary>
        public void FieldRename(string origName, string newName)
        {
            CheckFieldRenameParam(PARAM_Field, origName, newName);
        }

        public void FieldRemove(string name)
        {
            String paramVal = GetParamValue(PARAM_Field);
            // The comparison is case-sensitive, so only an exact name match clears the parameter
            // to blank.
            if (paramVal.Equals(name))
                SetParamValue(PARAM_Field, "");
        }
    }
}
