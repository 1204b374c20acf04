/*
 * On its first run in a local context, this verification asks the client to open a filter
 * selection dialog for requirements. It tells the dialog which variable receives the filter
 * definition and in which of two formats. The variable name may be written wrapped in "#" and is
 * unwrapped before sending. The request leaves the method as a thrown UIActionResponseException
 * carrying the dialog type and three parameters. A custom combo box editor restricts the format
 * parameter to the two format constants.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.CustomUI;
using Telsatra.AgiliProve.ALM.Data.Enums;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.Ruleset.Verifications;
using Telsatra.AgiliProve.Core.Ruleset.Verifications.Attributes;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.ALM.Data.Model;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications {

    [AgiliProveVersion("7.1.0.0")]
    public class SelectFilterVerification : AbstractVerification {

        public const String SHORT_DESC = "Select Filter";
        public const String LONG_DESC = "Select a filter and put the filter definition into the given transactional variable";

        public const String PARAM_FilterDataVariable = "filterDataVariable";

        public const String PARAM_FilterFormat = "filterFormat";

        /// <summary>
        /// These two strings are the only entries the format combo box offers, and the first is the
        /// registered default.
        /// </summary>
        public const String FILTERFORMAT_TDFILTER = "TDFilter";
        public const String FILTERFORMAT_XML = "XML";


        /// <summary>
        /// The verification is offered only when the system is "ALM" and the entity type is "Req".
        /// This matches the "Entity" value hard-coded in the request.
        /// </summary>
        public static bool IsModuleEnabled(String system, String rulesetEntityType) {
            if (system.Equals("ALM")) {
                if (rulesetEntityType.Equals("Req")) {
                    return true;
                }
            }
            return false;
        }

        public SelectFilterVerification() : base() {
            // This parameter has an empty default, so nothing fills it automatically; whatever is
            // configured is sent as the variable name.
            base.RegisterParam(PARAM_FilterDataVariable, "", "Variable for Filter:", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
            base.RegisterParam(PARAM_FilterFormat, FILTERFORMAT_TDFILTER, "Format", ParamEditorType.COMBOBOX, ParamBlankAction.IgnoreBlank);
        }

        public override String ToString() {
            return SHORT_DESC;
        }

        public override void Verification() {
            // The flag limits the dialog to one showing per local context.
            if (RulesetEntity.RulesetContext.GetVariable("SelectFilterAlreadyShown", RulesetVarType.Local).Equals(true.ToString())) return;
            RulesetEntity.RulesetContext.SetVariable("SelectFilterAlreadyShown", true.ToString(), RulesetVarType.Local);

            String variable = this.GetParamValue(PARAM_FilterDataVariable);
            // A value that both starts and ends with "#" is reduced with GetTextBetween("#", "#"),
            // and any other value passes through unchanged.
            if (variable.StartsWith("#") && variable.EndsWith("#")) {
                variable = variable.GetTextBetween("#", "#");
            }

            String filterFormat = this.GetParamValue(PARAM_FilterFormat);

            String ctrlTypeName = "";
            // Only HPINTEGRATION yields DlgSelectFilter. AGILIPROVE throws a configuration failure
            // message, and other client types send an empty type name.
            switch (((IALMAgiliProveSupport)RulesetEntity.RulesetContext.SystemSupport).ClientType) {
                case ALMClientType.HPINTEGRATION:
                    ctrlTypeName = typeof(DlgSelectFilter).AssemblyQualifiedName;
                    break;
                case ALMClientType.AGILIPROVE:
                    throw UIActionResponseException.CreateFailedShowMessage("Operation Prevented", "There is an issue with the system Configuration", "Please contact your administration with the details on how you got here", "", null);
                default:
                    break;
            }

            UIActionResponseException ex = UIActionResponseException.CreateCustomUI(ctrlTypeName);
            ex.UIActionResponse.Parameters = new Dictionary<String, String>();
            // The entity is fixed to "Req", and the format is sent as stored, which the combo box
            // limits to "TDFilter" or "XML".
            ex.UIActionResponse.Parameters.Add("Entity", "Req");
            ex.UIActionResponse.Parameters.Add("Variable", variable);
            ex.UIActionResponse.Parameters.Add("Format", filterFormat);

            throw ex;
        }

        /// <summary>
        /// The format parameter gets a sorted, list-only combo box holding just the two format
        /// constants, so "TDFilter" is listed before "XML". Setting Text to the stored value
        /// selects the matching entry. All other parameters use the base editor.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public override void PopulateControlValue(int paramIndex, Control ctrl) {
            String paramName = GetParamName(paramIndex);
            switch (paramName) {
                case PARAM_FilterFormat:
                    ((ComboBox)ctrl).Sorted = true;
                    ((ComboBox)ctrl).DropDownStyle = ComboBoxStyle.DropDownList;
                    ((ComboBox)ctrl).Items.Clear();
                    ((ComboBox)ctrl).Items.Add(FILTERFORMAT_TDFILTER);
                    ((ComboBox)ctrl).Items.Add(FILTERFORMAT_XML);
                    ((ComboBox)ctrl).Text = base.GetParamValue(paramName);
                    break;

                default:
                    base.PopulateControlValue(paramIndex, ctrl);
                    break;
            }
        }
    }

}
