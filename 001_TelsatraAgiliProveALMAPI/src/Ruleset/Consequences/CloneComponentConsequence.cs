using System;
using System.Collections.Generic;
using log4net;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.Ruleset.Consequences;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Models;
using Telsatra.AgiliProve.Core.API.Interfaces.System;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Consequences
{
    /// <summary>
    /// Needs a live ALM session and selection, so it is kept out of coverage.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class CloneComponentConsequence : AbstractConsequence
    {
        public const string SHORT_DESC = "Clone Component";
        public const string LONG_DESC = "Clone the currently selected component.";
        public const string PARAM_CloneConsequences = "cloneConsequences";
        public const string PARAM_SourceCompIdVariable = "sourceCompIdVariable";
        public const string PARAM_ClonedCompIdVariable = "clonedCompIdVariable";
        private static ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);

        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            return rulesetEntityType == "Component";
        }

        public CloneComponentConsequence()
            : base()
        {
            RegisterParam(PARAM_SourceCompIdVariable, "CloneSourceCompId", "Source Comp Id Variable");
            RegisterParam(PARAM_ClonedCompIdVariable, "CloneNewCompId", "Cloned Comp Id Variable");
            RegisterParam(PARAM_CloneConsequences, "", "Clone Consequences", ParamEditorType.CONSEQUENCELIST, ParamBlankAction.IgnoreBlank);
        }

        public override string ToString()
        {
            return SHORT_DESC;
        }

        /// <summary>
        /// Stops the rule before Commit if no component is selected. The warning is logged and the
        /// exception shown to the user.
        /// </summary>
        public override void PreCommit()
        {
            IComponentSystemEntitySupport sese = (IComponentSystemEntitySupport)RulesetEntity.SystemEntitySupport;
            if (!sese.IsEntitySelected("Component"))
            {
                UIActionResponseException e = UIActionResponseException.CreateFailedShowMessage("Clone Component Failed", "No component selected for clone.", "", "");
                _logger.Warn(e.Message, e);
                throw e;
            }
        }

        public override void Commit()
        {

            IComponentSystemEntitySupport sese = (IComponentSystemEntitySupport)RulesetEntity.SystemEntitySupport;

            // Kept so the original component, and its step and param selection, can be restored at
            // the end.
            string cpId = sese.Id;
            string cpStepId = null;
            string cpParamId = null;

            // Store our current "steps" and "params" components

            if (sese.IsEntitySelected("ComponentStep"))
            {
                cpStepId = sese.GetEntityId("ComponentStep");
            }
            if (sese.IsEntitySelected("ComponentParam"))
            {
                cpParamId = sese.GetEntityId("ComponentParam");
            }


            string newId;
            try
            {
                // Any clone failure surfaces as a UI failure message carrying the inner message
                // and the full exception text.
                newId = sese.Clone("Component");
            }
            catch (Exception ex)
            {
                string innerMsg = ex.InnerException == null ? "" : ex.InnerException.Message;
                UIActionResponseException e = UIActionResponseException.CreateFailedShowMessage("Clone Component Failed", ex.Message, innerMsg, ex.ToString(), ex);
                throw e;
            }

            string sourceCompIdVarName = GetParamValue(PARAM_SourceCompIdVariable);
            string cloneCompIdVarName = GetParamValue(PARAM_ClonedCompIdVariable);

            // Both ids are stored as Local before the follow-up steps run, so those steps can use
            // them.
            RulesetEntity.RulesetContext.SetVariable(sourceCompIdVarName, cpId, RulesetVarType.Local);
            RulesetEntity.RulesetContext.SetVariable(cloneCompIdVarName, newId, RulesetVarType.Local);

            // Makes the clone the current entity, so the follow-up steps and the Post act on the
            // clone.
            sese.AlmOtaComponentSetup(newId, null, null, false);

            bool checkedOutByMe = false;
            // Check-in later happens only if this call did the checkout. An item already checked
            // out stays as it was.
            sese.CheckOut("Clone Process", true, out checkedOutByMe);

            List<IConsequence> cloneCsqs = (List<IConsequence>)GetParamExtData(PARAM_CloneConsequences);
            string cloneReturnMessage = "Clone Successful";
            try
            {
                // A failure here does not undo the clone. It is reported as a post-processing
                // message and the flow continues.
                ConsequenceUtil.RunCsqs(cloneCsqs);
            }
            catch (Exception ex)
            {
                RulesetEntity.RulesetContext.AddPostProcessingMessage(new PostProcessMessage("Error During Clone", "There was an error during post clone process: " + ex.Message, ""));
                _logger.Error("Error during Clone of Test Set: " + ex.Message, ex);
                cloneReturnMessage = "Clone Created with Problems";

            }

            // redudant call, but needed if there is data to commit to TDR/QC
            sese.Post("Component", false);
            if (checkedOutByMe)
            {
                sese.CheckIn("Clone Process", true);
            }

            // Runs before the original is restored, so CO_NAME is read from the clone.
            RulesetEntity.RulesetContext.AddPostProcessingMessage(new PostProcessMessage(cloneReturnMessage, "New Component ID: " + newId + System.Environment.NewLine + "New Name:" + RulesetEntity.GetFieldValue("CO_NAME"), ""));

            // Restores the original component with the step and param that were selected before
            // the clone.
            sese.AlmOtaComponentSetup(cpId, cpStepId, cpParamId, false);

        }
    }
}
