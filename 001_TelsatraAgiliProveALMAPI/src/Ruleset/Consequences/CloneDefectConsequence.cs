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
    public class CloneDefectConsequence : AbstractConsequence
    {
        public const string SHORT_DESC = "Clone Defect";
        public const string LONG_DESC = "Clone the currently selected defect.";
        public const string PARAM_CloneConsequences = "cloneConsequences";
        public const string PARAM_SourceDefectIdVariable = "sourceDefectIdVariable";
        public const string PARAM_ClonedDefectIdVariable = "clonedDefectIdVariable";
        public const string PARAM_LinkToOrig = "linkToOrig";
        private static ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);

        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            return rulesetEntityType == "Defect";
        }

        public CloneDefectConsequence()
        {
            RegisterParam(PARAM_SourceDefectIdVariable, "CloneSourceDefectId", "Source Defect Id Variable");
            RegisterParam(PARAM_ClonedDefectIdVariable, "CloneNewDefectId", "Cloned Defect Id Variable");
            RegisterParam(PARAM_CloneConsequences, "", "Clone Consequences", ParamEditorType.CONSEQUENCELIST, ParamBlankAction.IgnoreBlank);
            // Any value starting with Y, 1 or T (any case) links the clone to the original.
            // Anything else, including blank, does not.
            RegisterParam(PARAM_LinkToOrig, "Y", "Link Defect (Y or N)");
        }

        public override string ToString()
        {
            return SHORT_DESC;
        }

        /// <summary>
        /// Stops the rule before Commit if no defect is selected.
        /// </summary>
        public override void PreCommit()
        {
            IDefectSystemEntitySupport sese = (IDefectSystemEntitySupport)RulesetEntity.SystemEntitySupport;
            if (!sese.IsEntitySelected("Defect"))
            {
                UIActionResponseException e = UIActionResponseException.CreateFailedShowMessage("Clone Defect Failed", "No defect selected for clone.", "", "");
                _logger.Warn(e.Message, e);
                throw e;
            }
        }

        public override void Commit()
        {

            IDefectSystemEntitySupport sese = (IDefectSystemEntitySupport)RulesetEntity.SystemEntitySupport;
            string cpId = RulesetEntity.SystemEntitySupport.Id;

            string newId;
            try
            {

                // ToUpper makes "yes", "true" and "1" all count as link.
                string linkToOriginal = GetParamValue(PARAM_LinkToOrig).ToUpper();
                bool doLinkToOrig = true;
                if (linkToOriginal.StartsWith("Y") || linkToOriginal.StartsWith("1") || linkToOriginal.StartsWith("T"))
                {
                    doLinkToOrig = true;
                }
                else
                {
                    doLinkToOrig = false;
                }

                // Linking is inside the same try, so a failed link is reported as a clone failure
                // even though the clone exists.
                newId = sese.Clone("Defect");
                if (doLinkToOrig)
                {
                    sese.AddDefectLink(newId);
                }
            }
            catch (Exception ex)
            {
                string innerMsg = ex.InnerException == null ? "" : ex.InnerException.Message;
                UIActionResponseException e = UIActionResponseException.CreateFailedShowMessage("Clone Defect Failed", ex.Message, innerMsg, ex.ToString(), ex);
                throw e;
            }

            string sourceDefectIdVarName = GetParamValue(PARAM_SourceDefectIdVariable);
            string cloneDefectIdVarName = GetParamValue(PARAM_ClonedDefectIdVariable);

            // Both ids are stored as Local before the follow-up steps run, so those steps can use
            // them.
            RulesetEntity.RulesetContext.SetVariable(sourceDefectIdVarName, cpId, RulesetVarType.Local);
            RulesetEntity.RulesetContext.SetVariable(cloneDefectIdVarName, newId, RulesetVarType.Local);

            // Makes the clone the current entity, so the follow-up steps and the Post act on it.
            // Unlike the other clone steps, no checkout is done.
            sese.AlmOtaDefectSetup(newId, false);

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
                _logger.Error("Error during Clone of Defect: " + ex.Message, ex);
                cloneReturnMessage = "Clone Created with Problems";

            }

            // redudant call, but needed if there is data to commit to TDR/QC
            sese.Post("Defect", false);

            // Runs before the original is restored, so BG_SUMMARY is the clone's.
            RulesetEntity.RulesetContext.AddPostProcessingMessage(new PostProcessMessage(cloneReturnMessage, "New Defect ID: " + newId + System.Environment.NewLine + "New Name:" + RulesetEntity.GetFieldValue("BG_SUMMARY"), ""));

            // Returns the selection to the original defect.
            sese.AlmOtaDefectSetup(cpId, false);

        }
    }
}
