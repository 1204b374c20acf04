/*
 * On its first run in a local rule-set context, this verification asks the client to open a
 * release selection dialog, and on later runs it does nothing. It records a local flag and chooses
 * the dialog type by client type. It then throws a UIActionResponseException whose parameter map
 * carries the configured field-values name and three boolean options. The exception is how the
 * request leaves the method; nothing else is returned. The constructor registers the four
 * parameters that Verification reads back when it builds that map.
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

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications {

    [AgiliProveVersion("7.1.0.0")]
    public class ReleaseSelectionVerificaiton : AbstractVerification {

        public const String SHORT_DESC = "Release Selection Dialog";
        public const String LONG_DESC = "";

        public const String PARAM_ReleaseCycleFieldValuesSV = "releaseCycleFieldValuesSV";
        public const String PARAM_ShowWindowChrome = "showWindowChrome";
        public const String PARAM_MultiSelect = "multiSelect";
        public const String PARAM_Folder = "folder";

        /// <summary>
        /// The check is a case-sensitive match on the system name "ALM". The entity type is not
        /// consulted, so the verification is offered for every ALM entity type.
        /// </summary>
        public static bool IsModuleEnabled(String system, String rulesetEntityType) {
            if (system.Equals("ALM")) {
                return true;
            }
            return false;
        }

        public ReleaseSelectionVerificaiton() : base() {
            base.RegisterParam(PARAM_ReleaseCycleFieldValuesSV, "SelReleaseCycleFieldValues", "Release Field Values SV:", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
            base.RegisterParam(PARAM_ShowWindowChrome, false.ToString(), "Show Window Chrome:", ParamEditorType.CHECKBOX, ParamBlankAction.IgnoreBlank);
            base.RegisterParam(PARAM_MultiSelect, false.ToString(), "Multiselect:", ParamEditorType.CHECKBOX, ParamBlankAction.IgnoreBlank);
            // Folder is a checkbox defaulting to "False", and like the other flags it is read back
            // with GetParamValueBool, so a stored value always reaches the dialog as "True" or
            // "False".
            base.RegisterParam(PARAM_Folder, false.ToString(), "Folder:", ParamEditorType.CHECKBOX, ParamBlankAction.IgnoreBlank);
        }

        public override String ToString() {
            return SHORT_DESC;
        }

        public override void Verification() {
            // The flag name "ReleaseSelectionShown" is also used by
            // ReleaseCycleSelectionVerificaiton, so in one context only the first of the two
            // verifications to run shows its dialog.
            if (base.RulesetEntity.RulesetContext.GetVariable("ReleaseSelectionShown", RulesetVarType.Local).Equals(true.ToString())) return;
            base.RulesetEntity.RulesetContext.SetVariable("ReleaseSelectionShown", true.ToString(), RulesetVarType.Local);

            IALMAgiliProveSupport support = (IALMAgiliProveSupport)this.RulesetEntity.RulesetContext.SystemSupport;

            String ctrlTypeName = "";
            // HPINTEGRATION selects DlgReleaseCombo. AGILIPROVE throws a configuration failure
            // message instead, and other client types fall through with an empty type name.
            switch (support.ClientType) {
                case ALMClientType.HPINTEGRATION:
                    ctrlTypeName = typeof(DlgReleaseCombo).AssemblyQualifiedName;
                    break;
                case ALMClientType.AGILIPROVE:
                    throw UIActionResponseException.CreateFailedShowMessage("Operation Prevented", "There is an issue with the system Configuration", "Please contact your administration with the details on how you got here", "", null);
                default:
                    break;
            }

            // The parameter map is created fresh on the exception's response and filled before the
            // throw; the dialog receives only what is added here.
            UIActionResponseException ex = UIActionResponseException.CreateCustomUI(ctrlTypeName);
            ex.UIActionResponse.Parameters = new Dictionary<String, String>();
            ex.UIActionResponse.Parameters.Add(PARAM_ReleaseCycleFieldValuesSV, base.GetParamValue(PARAM_ReleaseCycleFieldValuesSV));
            // Apart from the field-values entry, the keys are the literals "Multi", "Folder" and
            // "ShowWindowChrome" rather than the registered parameter names.
            ex.UIActionResponse.Parameters.Add("Multi", base.GetParamValueBool(PARAM_MultiSelect).ToString());
            ex.UIActionResponse.Parameters.Add("Folder", base.GetParamValueBool(PARAM_Folder).ToString());
            ex.UIActionResponse.Parameters.Add("ShowWindowChrome", base.GetParamValueBool(PARAM_ShowWindowChrome).ToString());

            throw ex;
        }

    }

}
