/*
 * A ruleset condition that compares the design steps of a run's base test with the run's executed
 * steps and records, for each design step, whether it may be skipped on re-execution.
 * CheckCondition points the Test entity support at the run's test and collects design steps and
 * run steps, each sorted by order. It walks the two lists together with VerifyCalledTest and
 * CheckRunSteps, then restores the Test support. The result is serialized to JSON and stored in a
 * ruleset variable whose name and scope come from the parameters. Every path that completes
 * returns true; the stored variable is the real output.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Forms;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.Data.Enums;
using Telsatra.AgiliProve.ALM.Data.Model;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.Ruleset.Conditions;
using Newtonsoft.Json;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Conditions
{
    public class RunReExecutionVerifyTestCondition : AbstractCondition
    {
        public const string SHORT_DESC = "Run ReExecution Verify Test";
        public const string LONG_DESC = "Will verify a test can be sync'd up with the current run for re-execution";

        public const string PARAM_VariableName = "variableName";
        public const string PARAM_VariableScope = "variableScope";

        public const string SCOPE_Global = "Global";
        public const string SCOPE_Local = "Local";
        public const string SCOPE_Transaction = "Transaction";

        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            if (system.Equals("ALM"))
            {
                if (rulesetEntityType.Equals("Run"))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// By default the result goes into a Transaction-scoped variable named RunReExecutionInfo.
        /// </summary>
        public RunReExecutionVerifyTestCondition()
        {
            RegisterParam(PARAM_VariableName, "RunReExecutionInfo", "Variable Name:", ParamEditorType.TEXTBOX);
            RegisterParam(PARAM_VariableScope, SCOPE_Transaction, "Scope:", ParamEditorType.COMBOBOX);
        }

        public override string Name
        {
            get { return SHORT_DESC; }
        }

        public override string ToString()
        {
            return SHORT_DESC;
        }

        public override bool CheckCondition()
        {
            IRunSystemEntitySupport support = (IRunSystemEntitySupport)RulesetEntity.SystemEntitySupport;
            // StashState and RecoverStash bracket the repointing of the Test support to the run's
            // base test, so its earlier state comes back once the steps have been read.
            ITestSystemEntitySupport testSupport = (ITestSystemEntitySupport)support.RulesetContext.GetRulesetEntity("Test").SystemEntitySupport;
            // RN_TEST_ID must hold an integer, or int.Parse throws.
            int baseTestId = int.Parse(support.GetFieldValue("RN_TEST_ID"));

            testSupport.StashState();
            testSupport.AlmOtaSetup(baseTestId.ToString(), false);

            // load the ALM design steps in the order found
            List<string> desStepFldList = new List<string> { "DS_LINK_TEST", "DS_ID", "DS_STEP_ORDER", "DS_STEP_NAME" };
            List<DesStepInfo> desStepInfos = new List<DesStepInfo>();
            // Only each row's field dictionary is used; the keys of the outer collection are
            // ignored.
            var desFields = testSupport.GetStepFields(desStepFldList);
            foreach (var dict in desFields.Values)
            {
                DesStepInfo desStepInfo = new DesStepInfo { Order = int.Parse(dict["DS_STEP_ORDER"]), Name = dict["DS_STEP_NAME"] };
                var linkTest = dict["DS_LINK_TEST"];
                if (string.IsNullOrWhiteSpace(linkTest))
                {
                    desStepInfo.StepType = EnumStepVerificationType.Step;
                    desStepInfo.Id = int.Parse(dict["DS_ID"]);
                }
                else
                {
                    desStepInfo.StepType = EnumStepVerificationType.CallTest;
                    desStepInfo.Id = int.Parse(linkTest.ToString());
                    desStepInfo.RunStepCount = testSupport.GetCalledTestStepCount(desStepInfo.Id);
                }
                desStepInfos.Add(desStepInfo);
            }
            // Sorting by DS_STEP_ORDER lines the design steps up with the run steps, which are
            // sorted by ST_STEP_ORDER; the index walk below relies on both orders.
            desStepInfos = desStepInfos.OrderBy(o => o.Order).ToList();

            // load the ALM run steps in the order found
            List<string> runStepFldList = new List<string> { "ST_TEST_ID", "ST_DESSTEP_ID", "ST_STEP_ORDER", "ST_STATUS" };
            var runFields = support.GetStepFields(runStepFldList);
            List<RunStepInfo> runStepInfos = new List<RunStepInfo>();
            foreach (var dict in runFields.Values)
            {
                // ST_TEST_ID tells whether a run step came from the base test or from a called
                // test, and VerifyCalledTest relies on that.
                RunStepInfo runStepInfo = new RunStepInfo { Order = int.Parse(dict["ST_STEP_ORDER"]), DesStepId = int.Parse(dict["ST_DESSTEP_ID"]), TestId = int.Parse(dict["ST_TEST_ID"]), Status = dict["ST_STATUS"] };
                runStepInfos.Add(runStepInfo);
            }
            runStepInfos = runStepInfos.OrderBy(o => o.Order).ToList();

            // verify that the run steps match the des steps - mark the des steps to AllowSkip if statusFailed is false
            int idxStart = 0;
            bool stepsFailed = false;
            // The loop stops one short of the end because each step is checked against its
            // successor. idxStart advances by each step's RunStepCount, so it points at the run
            // steps of the next design step.
            for (int i = 0; i < desStepInfos.Count - 1; ++i)
            {
                DesStepInfo desStepInfo = desStepInfos[i];
                // if a previous step failed, we can't allow any more skipping - if the statuses or steps don't match, we can't allow skipping
                if (stepsFailed)
                {
                    desStepInfo.AllowSkip = false;
                    continue;
                }

                var desStepNext = desStepInfos[i + 1];
                // Example: a call step with RunStepCount 3 starting at index 0 needs the run step
                // at index 3 to belong to the next design step. If it does, indexes 0 to 2 must
                // all be Passed or N/A for the call step to be skippable.
                bool match = VerifyCalledTest(runStepInfos, idxStart, desStepInfo, desStepNext, baseTestId);
                if (match)
                {
                    desStepInfo.AllowSkip = CheckRunSteps(runStepInfos, idxStart, desStepInfo.RunStepCount);
                    // After the first step that cannot be skipped, every later step is also marked
                    // unskippable, so skipping only covers a leading stretch of completed steps.
                    if (!desStepInfo.AllowSkip)
                        stepsFailed = true;
                }
                else
                {
                    desStepInfo.AllowSkip = false;
                    stepsFailed = true;
                }
                // move the idxStart to the start of the next test after verify
                idxStart += desStepInfo.RunStepCount;
            }
            // The last design step has no successor to check, so only its run-step statuses decide
            // whether it may be skipped. A test without design steps has nothing to mark.
            if (desStepInfos.Count > 0)
            {
                if (stepsFailed)
                    desStepInfos[desStepInfos.Count - 1].AllowSkip = false;
                else
                {
                    desStepInfos[desStepInfos.Count - 1].AllowSkip = CheckRunSteps(runStepInfos, idxStart, desStepInfos[desStepInfos.Count - 1].RunStepCount);
                }
            }

            // The stash is recovered before the variable is written, so the Test support returns
            // to its earlier state whatever the result.
            testSupport.RecoverStash();

            // The JSON keeps the design steps in sorted order, each with its AllowSkip flag.
            string output = JsonConvert.SerializeObject(desStepInfos);
            RulesetVarType varType = RulesetVarType.Local;
            // Local is the fallback, so any scope text other than Transaction or Global, blank
            // included, stores a local variable.
            switch (GetParamValue(PARAM_VariableScope))
            {
                case SCOPE_Transaction:
                    varType = RulesetVarType.Transaction;
                    break;
                case SCOPE_Global:
                    varType = RulesetVarType.Global;
                    break;
            }
            RulesetEntity.RulesetContext.SetVariable(GetParamValue(PARAM_VariableName), output, varType);

            return true;
        }

        /// <summary>
        /// Looks at the run step just past this design step's run steps. It must match the next
        /// design step by the base test and design-step id, or by the called test id. An index past
        /// the end returns false.
        /// </summary>
        private bool VerifyCalledTest(List<RunStepInfo> runSteps, int idxRunStart, DesStepInfo desStepInfo, DesStepInfo desStepNext, int baseTestId)
        {
            int idxRunStop = idxRunStart + desStepInfo.RunStepCount;
            // An index at or past the end means the run stopped before the next design step began,
            // so there is nothing to compare.
            if (idxRunStop >= runSteps.Count)
                return false;
            RunStepInfo runStepEnd = runSteps[idxRunStop];
            // An ordinary step must come from the base test and match the design-step id. A called
            // test is matched by test id alone, so its first run step is enough.
            if (desStepNext.StepType == EnumStepVerificationType.Step)
            {
                // check if the test id and desStepId match
                if ((baseTestId == runStepEnd.TestId) && (runStepEnd.DesStepId == desStepNext.Id))
                    return true;
                else
                    return false;
            }
            else
            {
                // check if the test id and desStepId match
                if (runStepEnd.TestId == desStepNext.Id)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Only "Passed" and "N/A" count as complete, compared case-sensitively. A count of 0
        /// returns true; a run step missing from the run returns false.
        /// </summary>
        private bool CheckRunSteps(List<RunStepInfo> runSteps, int idxRunStart, int count)
        {
            for (int i = 0; i < count; ++i)
            {
                // Fewer run steps than expected means the step did not finish, so it cannot be
                // skipped.
                if (idxRunStart + i >= runSteps.Count)
                    return false;
                RunStepInfo runStepInfo = runSteps[idxRunStart + i];
                if ((!runStepInfo.Status.Equals("Passed")) && (!runStepInfo.Status.Equals("N/A")))
                {

                    return false;
                }
            }
            return true;
        }

        private static (bool, int) VerifyNext(List<RunStepInfo> runSteps, int idxRunStart, DesStepInfo desStepInfo, int RootTestId)
        {
            // start idx at start of a found called test
            int idx = idxRunStart;
            while (runSteps.Count > idx)
            {
                RunStepInfo runStepInfo = runSteps[idx];
                if ((!runStepInfo.Status.Equals("Passed")) && (!runStepInfo.Status.Equals("N/A")))
                {
                    desStepInfo.AllowSkip = false;
                }
                int testId = runStepInfo.TestId;
                if (desStepInfo.StepType == EnumStepVerificationType.CallTest)
                {
                    if (testId == RootTestId)
                        return (false, idx);
                    if (testId == desStepInfo.Id)
                        return (true, idx = idx + 1);
                    ++idx;
                }
                else
                {
                    if (testId != RootTestId)
                    {
                        ++idx;
                        continue;
                    }
                    if (runStepInfo.DesStepId == desStepInfo.Id)
                        return (true, idx = idx + 1);
                    ++idx;
                }
            }
            return (false, idx++);
        }

        [ExcludeFromCodeCoverage]
        public override void PopulateControlValue(int paramIndex, Control ctrl, bool diffEnabled)
        {
            string paramName = GetParamName(paramIndex);

            switch (paramName)
            {
                // DropDownList restricts a picked scope to the three constants that
                // CheckCondition's switch recognizes.
                case PARAM_VariableScope:
                    ((ComboBox)ctrl).DropDownStyle = ComboBoxStyle.DropDownList;
                    ((ComboBox)ctrl).Items.Clear();
                    ((ComboBox)ctrl).Items.Add(SCOPE_Global);
                    ((ComboBox)ctrl).Items.Add(SCOPE_Local);
                    ((ComboBox)ctrl).Items.Add(SCOPE_Transaction);
                    ((ComboBox)ctrl).Text = GetParamValue(paramName);
                    break;
                default:
                    base.PopulateControlValue(paramIndex, ctrl, diffEnabled);
                    break;
            }
        }
    }
}
