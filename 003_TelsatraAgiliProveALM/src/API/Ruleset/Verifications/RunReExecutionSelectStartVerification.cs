/*
 * On its first run in a local context, this verification asks the client to open a dialog for
 * choosing the step where a run re-execution starts. It is offered only on ALM Run entities and is
 * guarded by a local flag. The request is a thrown UIActionResponseException naming the dialog
 * type. Its single parameter is the current value of a context variable whose name is configured
 * on the verification.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.CustomUI;
using Telsatra.AgiliProve.ALM.Data.Enums;
using Telsatra.AgiliProve.ALM.Data.Model;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.Ruleset.Verifications;
using Telsatra.AgiliProve.Core.Ruleset.Verifications.Attributes;
using System;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;


namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications {

    [AgiliProveVersion("7.1.0.0")]
    public class RunReExecutionSelectStartVerification : AbstractVerification {

        public const String SHORT_DESC = "Run ReExecution Select Start";
        public const String LONG_DESC = "Select the starting step for the Run ReExecution";

        public const String PARAM_VariableName = "variableName";


        /// <summary>
        /// Both checks are case-sensitive. For example, system "ALM" with entity type "Run" returns
        /// true, while "ALM" with "Test" returns false.
        /// </summary>
        public static bool IsModuleEnabled(String system, String rulesetEntityType) {
            if (system.Equals("ALM")) {
                if (rulesetEntityType.Equals("Run")) {
                    return true;
                }
            }
            return false;
        }

        public RunReExecutionSelectStartVerification() : base() {
            // The default "RunReExecutionInfo" is the name of the context variable to read, not a
            // value passed on directly.
            base.RegisterParam(PARAM_VariableName, "RunReExecutionInfo", "Variable Name:", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);


        }

        public override String ToString() {
            return SHORT_DESC;
        }

        public override void Verification() {
            // Once the flag holds "True", later runs in the same local context skip the dialog
            // entirely.
            if (RulesetEntity.RulesetContext.GetVariable("RunReExecutionSelectStartAlreadyShown", RulesetVarType.Local).Equals(true.ToString())) return;
            RulesetEntity.RulesetContext.SetVariable("RunReExecutionSelectStartAlreadyShown", true.ToString(), RulesetVarType.Local);

            String infoVariableValue = "";
            if (((IALMAgiliProveSupport)RulesetEntity.RulesetContext.SystemSupport).ClientType == ALMClientType.HPINTEGRATION) {

                Assembly thisAssembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(m => m.FullName.Contains("AgiliProve.ALM.COM"));
                infoVariableValue = thisAssembly.GetName().Version.ToString() + " : ";
            }

            String ctrlTypeName = "";
            // HPINTEGRATION selects DlgRunRexecutionSelectStart. AGILIPROVE throws a configuration
            // failure message, and other types carry on with an empty type name.
            switch (((IALMAgiliProveSupport)RulesetEntity.RulesetContext.SystemSupport).ClientType) {
                case ALMClientType.HPINTEGRATION:
                    ctrlTypeName = typeof(DlgRunRexecutionSelectStart).AssemblyQualifiedName;
                    break;
                case ALMClientType.AGILIPROVE:
                    throw UIActionResponseException.CreateFailedShowMessage("Operation Prevented", "There is an issue with the system Configuration", "Please contact your administration with the details on how you got here", "", null);
                default:
                    break;
            }

            UIActionResponseException ex = UIActionResponseException.CreateCustomUI(ctrlTypeName);
            ex.UIActionResponse.Parameters = new Dictionary<String, String>();
            // The configured name is looked up in the context with "" as the second argument, and
            // its value, not the name, is sent under the "variableName" key. For example, with the
            // default setting, the dialog receives whatever RunReExecutionInfo currently holds.
            String variableName = RulesetEntity.RulesetContext.GetVariable(GetParamValue(PARAM_VariableName), "");
            ex.UIActionResponse.Parameters.Add(PARAM_VariableName, variableName);

            throw ex;
        }

    }

}
