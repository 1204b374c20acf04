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
    public class CloneRequirementConsequence : AbstractConsequence
    {
        public const string SHORT_DESC = "Clone Requirement";
        public const string LONG_DESC = "Clone the currently selected requirement.";
        public const string PARAM_SourceReqIdVariable = "sourceReqIdVariable";
        public const string PARAM_ClonedReqIdVariable = "clonedReqIdVariable";
        public const string PARAM_CloneConsequences = "cloneConsequences";
        private static ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);

        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            return rulesetEntityType == "Req";
        }

        public CloneRequirementConsequence()
            : base()
        {
            RegisterParam(PARAM_SourceReqIdVariable, "CloneSourceReqId", "Source Req Id Variable");
            RegisterParam(PARAM_ClonedReqIdVariable, "CloneNewReqId", "Cloned Req Id Variable");
            RegisterParam(PARAM_CloneConsequences, "", "Clone Consequences", ParamEditorType.CONSEQUENCELIST, ParamBlankAction.IgnoreBlank);
        }

        public override string ToString()
        {
            return SHORT_DESC;
        }

        /// <summary>
        /// Stops the rule before Commit if no requirement is selected.
        /// </summary>
        public override void PreCommit()
        {
            IRequirementSystemEntitySupport sese = (IRequirementSystemEntitySupport)RulesetEntity.SystemEntitySupport;
            if (!sese.IsEntitySelected("Req"))
            {
                UIActionResponseException e = UIActionResponseException.CreateFailedShowMessage("Clone Requirement Failed", "No requirement selected for clone.", "", "");
                _logger.Warn(e.Message, e);
                throw e;
            }
        }

        public override void Commit()
        {

            IRequirementSystemEntitySupport sese = (IRequirementSystemEntitySupport)RulesetEntity.SystemEntitySupport;

            // Original id, used for the source variable and to restore the selection at the end.
            string cpId = sese.Id;

            string newId;
            try
            {
                // Any clone failure surfaces as a UI failure message with the inner message and
                // the full exception text.
                newId = sese.Clone("Req");
            }
            catch (Exception ex)
            {
                string innerMsg = ex.InnerException == null ? "" : ex.InnerException.Message;
                UIActionResponseException e = UIActionResponseException.CreateFailedShowMessage("Clone Requirement Failed", ex.Message, innerMsg, ex.ToString(), ex);
                throw e;
            }

            string sourceReqIdVarName = GetParamValue(PARAM_SourceReqIdVariable);
            string cloneReqIdVarName = GetParamValue(PARAM_ClonedReqIdVariable);

            // Both ids are stored as Local before the follow-up steps run, so those steps can use
            // them.
            RulesetEntity.RulesetContext.SetVariable(sourceReqIdVarName, cpId, RulesetVarType.Local);
            RulesetEntity.RulesetContext.SetVariable(cloneReqIdVarName, newId, RulesetVarType.Local);

            // Makes the clone current, so the follow-up steps and the Post act on it.
            sese.AlmOtaSetup(newId, false);

            bool checkedOutByMe = false;
            // Check-in later happens only if this call did the checkout.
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
                _logger.Error("Error during Clone of Req: " + ex.Message, ex);
                cloneReturnMessage = "Clone Created with Problems";

            }

            // redudant call, but needed if there is data to commit to TDR/QC
            sese.Post("Req", false);
            if (checkedOutByMe)
            {
                sese.CheckIn("Clone Process", true);
            }

            // Runs before the original is restored, so RQ_REQ_NAME is the clone's.
            RulesetEntity.RulesetContext.AddPostProcessingMessage(new PostProcessMessage(cloneReturnMessage, "New Requirement ID: " + newId + System.Environment.NewLine + "New Name:" + RulesetEntity.GetFieldValue("RQ_REQ_NAME"), ""));

            // Returns the selection to the original requirement.
            sese.AlmOtaSetup(cpId, false);

        }
    }
}
