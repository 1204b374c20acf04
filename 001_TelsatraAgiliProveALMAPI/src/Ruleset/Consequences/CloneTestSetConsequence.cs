using System;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.System;
using Telsatra.AgiliProve.Core.API.Models;
using Telsatra.AgiliProve.Core.Ruleset.Consequences;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Consequences
{
    /// <summary>
    /// Clones the selected test set, runs the configured consequences on the clone, saves it and
    /// reselects the source.
    /// </summary>
    public class CloneTestSetConsequence : AbstractConsequence
    {
        public const string SHORT_DESC = "Clone Test Set";
        public const string LONG_DESC = "Clone the currently selected test set.";

        public const string PARAM_CloneConsequences = "cloneConsequences";
        public const string PARAM_SourceTestSetIdVariable = "sourceTestSetIdVariable";
        public const string PARAM_ClonedTestSetIdVariable = "clonedTestSetIdVariable";

        private static log4net.ILog _logger = log4net.LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            return rulesetEntityType == "TestSet";
        }



        public CloneTestSetConsequence()
        {
            RegisterParam(PARAM_SourceTestSetIdVariable, "CloneSourceTestSetId","Source Test Set Id Variable",ParamEditorType.TEXTBOX,ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_ClonedTestSetIdVariable, "CloneNewTestSetId","Cloned Test Set Id Variable",ParamEditorType.TEXTBOX,ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_CloneConsequences, "", "Clone Consequences", ParamEditorType.CONSEQUENCELIST, ParamBlankAction.IgnoreBlank);
        }

        public override string ToString()
        {
            return SHORT_DESC;
        }

        public override void PreCommit()
        {
            ITestSetSystemEntitySupport tsSupport = (ITestSetSystemEntitySupport)RulesetEntity.SystemEntitySupport;

            if (!tsSupport.IsEntitySelected("TestSet"))
            {
                UIActionResponseException ex = UIActionResponseException.CreateFailedShowMessage("Clone Test Set Failed", "No test set selected for clone.");
                _logger.Warn(ex.Message, ex);
                throw ex;
            }
        }

        public override void Commit()
        {
            ITestSetSystemEntitySupport tsSupport = (ITestSetSystemEntitySupport)RulesetEntity.SystemEntitySupport;

            // The source test set id, plus the selected test instance when there is one, is kept
            // so the original selection can be restored at the end.
            string sourceTsId = tsSupport.Id; //Need this for later restore
            string tsTestId = null; //used only if included and will need to be reselected after clone process
            if (tsSupport.IsEntitySelected("TSTest"))
            {
                tsTestId = tsSupport.GetEntityId("TSTest");
            }

            //Clone
            string newTsId;
            try
            {
                // A clone failure is rethrown as a user-facing message with the inner cause, and
                // no variables are set.
                newTsId = tsSupport.Clone("TestSet");
            }
            catch (Exception ex)
            {
                string innerEx = (ex.InnerException == null) ? "" : ex.InnerException.Message;

                UIActionResponseException uiEx = UIActionResponseException.CreateFailedShowMessage(
                    "Clone Test Set Failed",
                    ex.Message,
                    innerEx,
                    ex.ToString(), ex);

                throw uiEx;
            }

            //Set Id Variables if provided
            string sourceIdVarName = GetParamValue(PARAM_SourceTestSetIdVariable);
            string clonedIdVarName = GetParamValue(PARAM_ClonedTestSetIdVariable);
            // Both variable names are required parameters, so neither is blank.
            RulesetEntity.RulesetContext.SetVariable(sourceIdVarName, sourceTsId, RulesetVarType.Local);
            RulesetEntity.RulesetContext.SetVariable(clonedIdVarName, newTsId, RulesetVarType.Local);

            //Selection new tskey so we have the good data for running the clone consequences
            tsSupport.AlmOtaTestSetSetup(newTsId, null, false);

            List<IConsequence> cloneConsequences = (List<IConsequence>)GetParamExtData(PARAM_CloneConsequences);

            //We don't want to parse the clone fields - yes, there is a chance that something weird will happen in the lost process clone as we re-parse variables, but those should have been parsed
            //in the description field (rich text lookups etc for each test set). This is actually preferable anyway since the text was parsed at runtime, and we want the commited value to capture that

            string resultTitle = "Clone Successful";
            // Consequence failures are reported but do not stop the save; the title only changes
            // to signal problems.
            try
            {
                ConsequenceUtil.RunCsqs(cloneConsequences);
            }
            catch (Exception ex)
            {
                RulesetEntity.RulesetContext.AddPostProcessingMessage(new PostProcessMessage("Error During Clone", "There was an error during post clone process: " + ex.Message, ""));
                _logger.Error("Error during Clone of Test Set: " + ex.Message,ex);
                resultTitle = "Clone Created with Problems";
            }

            //SAVE IT
            tsSupport.Post("TestSet", false);

            //Generate Post Report
            RulesetEntity.RulesetContext.AddPostProcessingMessage(new PostProcessMessage(resultTitle,
                "New Test Set ID: " + newTsId + "\r\nNew Name:" + RulesetEntity.GetFieldValue("CY_CYCLE"), ""));

            //Restore Ruleset Environment to clone source
            tsSupport.AlmOtaTestSetSetup(sourceTsId, tsTestId, false);
        }
    }
}
