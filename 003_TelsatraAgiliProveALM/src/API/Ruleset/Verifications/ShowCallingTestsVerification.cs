/*
 * Gathers the tests that call the current ALM test and hands them to a custom dialog by throwing a
 * UIActionResponseException that carries string parameters. Verification runs once per local
 * ruleset context, guarded by a local flag variable. It collects the current test's ID, name and
 * covered requirements. GetCallingTests then points the shared test entity support at each calling
 * test in turn, reading its approval status and which of the current test's requirements it does
 * not cover, and restores the original test afterwards. The calling-test list reaches the dialog
 * as JSON.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.CustomUI;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.Data.Enums;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.Ruleset.Verifications;
using System.Text;
using Telsatra.AgiliProve.Core.API.Interfaces.System;
using Newtonsoft.Json;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications {
    public class ShowCallingTestsVerification : AbstractVerification {
        public const string SHORT_DESC = "Show Calling Tests";
        public const string LONG_DESC = "Show Tests that call the currently selected test";
        public const string PARAM_ApprStatusField = "apprStatusField";
        public const string PARAM_ShowMissingReqCoverage = "showMissingReqCoverage";
        public const string PARAM_AllowCopyReqCoverage = "allowCopyReqCoverage";
        public const string PASS_TestId = "testId";
        public const string PASS_TestName = "testName";
        public const string PASS_CoveringReqs = "coveringReqs";
        public const string PASS_CallingTests = "callingTests";
        public const string PASS_UpdateTestsVarName = "updateTestsVarName";

        /// <summary>
        /// Enabled only for the "ALM" system with the "Test" entity type. Both comparisons are
        /// exact and case-sensitive.
        /// </summary>
        public static bool IsModuleEnabled(string system, string rulesetEntityType) {
            if (system.Equals("ALM")) {
                if (rulesetEntityType.Equals("Test")) {
                    return true;
                }
            }
            return false;
        }
        public ShowCallingTestsVerification() {
            RegisterParam(PARAM_ApprStatusField, "", "Approval Status Field:", ParamEditorType.FIELDLIST, ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_ShowMissingReqCoverage, true.ToString(), "Show Missing Req Coverage:", ParamEditorType.TEXTBOX, ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_AllowCopyReqCoverage, true.ToString(), "Allow Copy Req Coverage:", ParamEditorType.TEXTBOX, ParamBlankAction.ErrorOnBlank);
        }

        public override string ToString() {
            return SHORT_DESC;
        }

        public override void Verification() {
            // The flag holds the text of true.ToString(), so once it is set, later runs in the
            // same local context return without building the dialog again.
            if (RulesetEntity.RulesetContext.GetVariable("ShowCallingTestsAlreadyShown", RulesetVarType.Local).Equals(true.ToString())) return;
            // The flag is set before any work, so the thrown response at the end still leaves it
            // marked as shown.
            RulesetEntity.RulesetContext.SetVariable("ShowCallingTestsAlreadyShown", true.ToString(), RulesetVarType.Local);

            // get the variables we need
            ITestSystemEntitySupport testSystemEntitySupport = (ITestSystemEntitySupport)RulesetEntity.SystemEntitySupport;
            bool showMissingReqCoverage = true;
            // TryParse writes false to the out variable when parsing fails, so the initial true is
            // not a fallback: text such as "yes" gives false.
            Boolean.TryParse(RulesetEntity.ParseTokens(GetParamValue(PARAM_ShowMissingReqCoverage)), out showMissingReqCoverage);
            bool allowCopyReqCoverage = false;
            Boolean.TryParse(RulesetEntity.ParseTokens(GetParamValue(PARAM_AllowCopyReqCoverage)), out allowCopyReqCoverage);
            string customUI = "";
            // Client types other than these two leave customUI empty, and CreateCustomUI is then
            // called with an empty string.
            switch (((IALMSystemSupport)RulesetEntity.RulesetContext.SystemSupport).ClientType) {
                case ALMClientType.HPINTEGRATION:
                    customUI = typeof(DlgShowCallingTests).AssemblyQualifiedName;
                    break;
                case ALMClientType.AGILIPROVE:
                    throw UIActionResponseException.CreateFailedShowMessage("Operation Prevented", "There is an issue with the system Configuration", "Please contact your administration with the details on how you got here");
            }
            // set up the response from the UI
            UIActionResponseException uiException = UIActionResponseException.CreateCustomUI(customUI);
            // Every value passed to the dialog is a string, so booleans and the list below are
            // converted to text.
            uiException.UIActionResponse.Parameters = new Dictionary<string, string>();
            uiException.UIActionResponse.Parameters.Add(PARAM_ShowMissingReqCoverage, showMissingReqCoverage.ToString());
            uiException.UIActionResponse.Parameters.Add(PARAM_AllowCopyReqCoverage, allowCopyReqCoverage.ToString());
            uiException.UIActionResponse.Parameters.Add(PASS_TestId, testSystemEntitySupport.Id);
            uiException.UIActionResponse.Parameters.Add(PASS_TestName, testSystemEntitySupport.Name);
            StringBuilder coveringReqsBuilder = new StringBuilder();
            string separator = "";
            // get the covered requirement IDs & names
            Dictionary<string, Dictionary<string, string>> coveredRequirements = testSystemEntitySupport.GetCoveredRequirementFields(new List<string>() { "RQ_REQ_NAME" });
            Dictionary<string, string> currentReqs = new Dictionary<string, string>();
            foreach (KeyValuePair<string, Dictionary<string, string>> reqData in coveredRequirements) {
                // currentReqs is reused by GetCallingTests to find the coverage each calling test
                // lacks.
                currentReqs.Add(reqData.Key, reqData.Value["RQ_REQ_NAME"]);
                // Example: requirements 12 "Login" and 15 "Logout" give "12 : Login, 15 : Logout".
                // The separator is empty only before the first entry.
                coveringReqsBuilder.Append(separator + reqData.Key + " : " + reqData.Value["RQ_REQ_NAME"]);
                separator = ", ";
            }
            uiException.UIActionResponse.Parameters.Add(PASS_CoveringReqs, coveringReqsBuilder.ToString());
            // get the calling tests
            string apprStatusField = RulesetEntity.GetFieldName(GetParamValue(PARAM_ApprStatusField));
            List<CallingTest> callingTests = GetCallingTests(testSystemEntitySupport, apprStatusField, currentReqs);
            uiException.UIActionResponse.Parameters.Add(PASS_CallingTests, JsonConvert.SerializeObject(callingTests));

            // throw the response
            throw uiException;
        }

        /// <summary>
        /// Returns one CallingTest per ID from GetCallingTests, in that order. An empty ID list
        /// gives an empty list.
        /// </summary>
        private List<CallingTest> GetCallingTests(ITestSystemEntitySupport testSystemEntitySupport, string apprStatusField, Dictionary<string, string> dictCurrentReqList) {
            List<CallingTest> list = new List<CallingTest>();
            // get tests that call this one
            List<int> callingTestIds = testSystemEntitySupport.GetCallingTests();
            // Id, Name and field reads refer to whichever test AlmOtaSetup last loaded, so the
            // current test's state is stashed before the loop and recovered after it.
            testSystemEntitySupport.StashState();
            foreach (int callingTestId in callingTestIds) {
                testSystemEntitySupport.AlmOtaSetup(callingTestId.ToString(), false);
                // get the covered requirement IDs & names
                Dictionary<string, Dictionary<string, string>> dictCoveredReqs =
                    testSystemEntitySupport.GetCoveredRequirementFields(new List<string>() { "RQ_REQ_NAME" });
                // add this test to the list of calling tests
                CallingTest callingTest = new CallingTest();
                // After AlmOtaSetup, these values describe the calling test, not the test being
                // verified.
                callingTest.TestId = testSystemEntitySupport.Id;
                callingTest.TestName = testSystemEntitySupport.Name;
                callingTest.ApprovalStatus = testSystemEntitySupport.GetFieldValue(apprStatusField);
                // determine list of requirements NOT covered by calling test
                foreach (KeyValuePair<string, string> currentReq in dictCurrentReqList) {
                    // Example: the current test covers 12 and 15, and a calling test covers only
                    // 12, so NeededReqCoverage becomes {15: Logout}. If the current test covers
                    // nothing, every NeededReqCoverage stays empty.
                    if (!dictCoveredReqs.ContainsKey(currentReq.Key)) {
                        callingTest.NeededReqCoverage.Add(currentReq.Key, currentReq.Value);
                    }
                }
                list.Add(callingTest);
            }
            testSystemEntitySupport.RecoverStash();
            return list;
        }
    }
}
