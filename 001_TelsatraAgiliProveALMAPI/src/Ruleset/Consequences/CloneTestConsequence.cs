using log4net;
using System;
using System.Collections.Generic;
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
    public class CloneTestConsequence : AbstractConsequence
    {
        public const string SHORT_DESC = "Clone Test";
        public const string LONG_DESC = "Clone the currently selected test.";
        public const string PARAM_CloneConsequences = "cloneConsequences";
        public const string PARAM_SourceTestIdVariable = "sourceTestIdVariable";
        public const string PARAM_ClonedTestIdVariable = "clonedTestIdVariable";
        private static ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);

        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            return rulesetEntityType == "Test";
        }

        public CloneTestConsequence()
            : base()
        {
            RegisterParam(PARAM_SourceTestIdVariable, "CloneSourceTestId", "Source Test Id Variable");
            RegisterParam(PARAM_ClonedTestIdVariable, "CloneNewTestId", "Cloned Test Id Variable");
            RegisterParam(PARAM_CloneConsequences, "", "Clone Consequences", ParamEditorType.CONSEQUENCELIST, ParamBlankAction.IgnoreBlank);
        }

        public override string ToString()
        {
            return SHORT_DESC;
        }

        /// <summary>
        /// Stops the rule before Commit if no test is selected.
        /// </summary>
        public override void PreCommit()
        {
            ITestSystemEntitySupport sese = (ITestSystemEntitySupport)RulesetEntity.SystemEntitySupport;
            if (!sese.IsEntitySelected("Test"))
            {
                UIActionResponseException e = UIActionResponseException.CreateFailedShowMessage("Clone Test Failed", "No test selected for clone.", "", "");
                _logger.Warn(e.Message, e);
                throw e;
            }
        }

        public override void Commit()
        {

            ITestSystemEntitySupport sese = (ITestSystemEntitySupport)RulesetEntity.SystemEntitySupport;

            string cpId = RulesetEntity.SystemEntitySupport.Id;
            // Each stays null when nothing of that kind is selected. The final setup then restores
            // only the test itself.
            string cpStepId = null, cpConfigId = null, cpParamId = null;

            // Store our current "steps" and "params" components

            if (sese.IsEntitySelected("DesginStep"))
            {
                cpStepId = sese.GetEntityId("DesginStep");
            }
            if (sese.IsEntitySelected("TestConfiguration"))
            {
                cpConfigId = sese.GetEntityId("TestConfiguration");
            }
            if (sese.IsEntitySelected("TestParam"))
            {
                cpParamId = sese.GetEntityId("TestParam");
            }

            string newId;
            try
            {
                // Any clone failure surfaces as a UI failure message with the inner message and
                // the full exception text.
                newId = sese.Clone("Test");
            }
            catch (Exception ex)
            {
                string innerMsg = ex.InnerException == null ? "" : ex.InnerException.Message;
                UIActionResponseException e = UIActionResponseException.CreateFailedShowMessage("Clone Test Failed", ex.Message, innerMsg, ex.ToString(), ex);
                throw e;
            }

            string sourceTestIdVarName = GetParamValue(PARAM_SourceTestIdVariable);
            string cloneTestIdVarName = GetParamValue(PARAM_ClonedTestIdVariable);

            // Both ids are stored as Local before the follow-up steps run, so those steps can use
            // them.
            RulesetEntity.RulesetContext.SetVariable(sourceTestIdVarName, cpId, RulesetVarType.Local);
            RulesetEntity.RulesetContext.SetVariable(cloneTestIdVarName, newId, RulesetVarType.Local);

            // Makes the clone current with no step, configuration or param selected, so the
            // follow-up steps act on the clone.
            sese.AlmOtaTestSetup(newId, null, null, null, false);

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
                _logger.Error("Error during Clone of Test Set: " + ex.Message, ex);
                cloneReturnMessage = "Clone Created with Problems";
            }

            // redudant call, but needed if there is data to commit to TDR/QC
            sese.Post("Test", false);
            if (checkedOutByMe)
            {
                sese.CheckIn("Clone Process", true);
            }

            // Runs before the original is restored, so TS_NAME is the clone's.
            RulesetEntity.RulesetContext.AddPostProcessingMessage(new PostProcessMessage(cloneReturnMessage, "New Test ID: " + newId + System.Environment.NewLine + "New Name:" + RulesetEntity.GetFieldValue("TS_NAME"), ""));

            // Restores the original test with its step, configuration and param selection.
            sese.AlmOtaTestSetup(cpId, cpStepId, cpConfigId, cpParamId, false);

        }
    }
}
