/*
 * On its first run in a local rule-set context, this verification checks nothing and instead asks
 * the client to open a release and cycle selection dialog. It sets a local flag so that later runs
 * return at once. It then picks the dialog type from the client type and makes the request by
 * throwing a UIActionResponseException. That exception carries the dialog's assembly-qualified
 * type name and a string parameter map. The constructor registers the three configurable
 * parameters whose values Verification copies into that map.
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
    public class ReleaseCycleSelectionVerificaiton : AbstractVerification {

        public const String SHORT_DESC = "Release/Cycle Selection Dialog";
        public const String LONG_DESC = "";

        public const String PARAM_ReleaseCycleFieldValuesSV = "releaseCycleFieldValuesSV";
        public const String PARAM_ShowWindowChrome = "showWindowChrome";
        public const String PARAM_MultiSelect = "multiSelect";

        /// <summary>
        /// The check compares the system name to "ALM" with case-sensitive Equals. The entity type
        /// is ignored, so every ALM entity type qualifies.
        /// </summary>
        public static bool IsModuleEnabled(String system, String rulesetEntityType) {
            if (system.Equals("ALM")) {
                return true;
            }
            return false;
        }

        public ReleaseCycleSelectionVerificaiton() : base() {
            // RegisterParam takes the parameter key, default value, editor label, editor kind and
            // blank handling. The two checkbox defaults are "False", the text of false.ToString().
            base.RegisterParam(PARAM_ReleaseCycleFieldValuesSV, "SelReleaseCycleFieldValues", "Release Field Values SV:", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
            base.RegisterParam(PARAM_ShowWindowChrome, false.ToString(), "Show Window Chrome:", ParamEditorType.CHECKBOX, ParamBlankAction.IgnoreBlank);
            base.RegisterParam(PARAM_MultiSelect, false.ToString(), "Multiselect:", ParamEditorType.CHECKBOX, ParamBlankAction.IgnoreBlank);
        }

        public override String ToString() {
            return SHORT_DESC;
        }

        public override void Verification() {
            // The flag name is shared with ReleaseSelectionVerificaiton, so in the same context
            // whichever of the two runs first stops the other from showing. The stored value is
            // compared with "True", the text of true.ToString().
            if (base.RulesetEntity.RulesetContext.GetVariable("ReleaseSelectionShown", RulesetVarType.Local).Equals(true.ToString())) return;
            base.RulesetEntity.RulesetContext.SetVariable("ReleaseSelectionShown", true.ToString(), RulesetVarType.Local);

            IALMAgiliProveSupport support = (IALMAgiliProveSupport)this.RulesetEntity.RulesetContext.SystemSupport;

            // Only HPINTEGRATION gets a dialog type. AGILIPROVE is refused with a failure message,
            // and any other client type leaves the name empty but still reaches CreateCustomUI.
            String ctrlTypeName = "";
            switch (support.ClientType) {
                case ALMClientType.HPINTEGRATION:
                    ctrlTypeName = typeof(DlgReleaseCycleCombo).AssemblyQualifiedName;
                    break;
                case ALMClientType.AGILIPROVE:
                    throw UIActionResponseException.CreateFailedShowMessage("Operation Prevented", "There is an issue with the system Configuration", "Please contact your administration with the details on how you got here", "", null);
                default:
                    break;
            }

            // The request travels as a thrown exception, so the map must be filled before the
            // throw, and the method never returns normally past this point.
            UIActionResponseException ex = UIActionResponseException.CreateCustomUI(ctrlTypeName);
            ex.UIActionResponse.Parameters = new Dictionary<String, String>();
            ex.UIActionResponse.Parameters.Add(PARAM_ReleaseCycleFieldValuesSV, base.GetParamValue(PARAM_ReleaseCycleFieldValuesSV));
            // Only the field-values entry is keyed by its parameter name. The two flags go out
            // under the literal keys "ShowWindowChrome" and "Multi", each as "True" or "False"
            // from GetParamValueBool.
            ex.UIActionResponse.Parameters.Add("ShowWindowChrome", base.GetParamValueBool(PARAM_ShowWindowChrome).ToString());
            ex.UIActionResponse.Parameters.Add("Multi", base.GetParamValueBool(PARAM_MultiSelect).ToString());

            throw ex;
        }

    }

}
