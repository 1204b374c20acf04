/*
 * Creates a re-execution run for a selected ALM run. PreCommit stops the action with a UI message
 * exception when no run is selected. Commit reads the JSON in the "SelectedStep" ruleset variable,
 * deserializes it into a DesStepInfo and passes it, with the approval status field name and value,
 * to RunReExecutionCreate on the run support object.
 */
using System;
using System.Windows.Forms;
using Telsatra.AgiliProve.Core.API.Enums;
using log4net;
using Telsatra.AgiliProve.Core.Ruleset.Consequences;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.Ruleset;
using Newtonsoft.Json;
using Telsatra.AgiliProve.ALM.Data.Model;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;


namespace Telsatra.AgiliProve.ALM.API.Ruleset.Consequences
{
    /// <summary>
    /// Declared without an access modifier, so the class is internal to its assembly.
    /// </summary>
    class RunReExecutionCreateConsequence : AbstractConsequence
    {
        public const string SHORT_DESC = "Run ReExecution Create";
        public const string LONG_DESC = "Create a new run";

        public const String PARAM_ApprovalStatusField = "approvalStatusField";
        public const String PARAM_ApprovalStatusValue = "approvalStatusValue";

        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            // Only the exact entity type "Run" enables this consequence; the system argument is
            // not read.
            if (rulesetEntityType == "Run")
            {
                return true;
            }
            else
            {
                return false;
            }           
        }

        public RunReExecutionCreateConsequence()
            : base()
        {
            // Unlike the repair consequences, this field parameter is passed to
            // RunReExecutionCreate as raw text, without going through GetFieldName.
            this.RegisterParam(PARAM_ApprovalStatusField, "APPROVAL_STATUS", "Approval Status Field", ParamEditorType.FIELDLIST, ParamBlankAction.IgnoreBlank);
            this.RegisterParam(PARAM_ApprovalStatusValue, "Open", "Approval Status Value", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);

        }
        
        public override String ToString()
        {
            return SHORT_DESC;
        }

        public override void PreCommit()
        {
            // The cast throws InvalidCastException if the support object does not implement
            // IRunSystemEntitySupport.
            IRunSystemEntitySupport runSysSupport = (IRunSystemEntitySupport)this.RulesetEntity.SystemEntitySupport;

            if(!runSysSupport.IsEntitySelected("Run"))
            {
                // Nothing is logged here before the exception is thrown.
                UIActionResponseException uiException = UIActionResponseException.CreateFailedShowMessage("Run Creation Failed", "No run selected for re-execution.", "", "", null);
                throw uiException;
            }
        }

        public override void Commit()
        {
            IRunSystemEntitySupport runSysSupport = (IRunSystemEntitySupport)this.RulesetEntity.SystemEntitySupport;

            // The variable name "SelectedStep" is fixed in code, so whatever sets that variable
            // must use exactly this name and JSON that DesStepInfo can be read from.
            string selectedStepJSON = this.RulesetEntity.RulesetContext.GetVariable("SelectedStep");
            DesStepInfo selectedStep = JsonConvert.DeserializeObject<DesStepInfo>(selectedStepJSON);

            runSysSupport.RunReExecutionCreate(selectedStep, GetParamValue(PARAM_ApprovalStatusField), GetParamValue(PARAM_ApprovalStatusValue));
        }
    }
}
