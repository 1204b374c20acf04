/*
 * Exposes operations on the current test, its folders, steps and related entities to scripts,
 * handing each call to the TestSystemEntitySupport that the shared AP_Global holds. Most methods
 * write an "AL:" line through AP_Helper.LogData when _autoLog is set. Overloads without an id act
 * on whatever entity the support object currently targets. Overloads that take a test, folder or
 * step id first call StashState, retarget the shared support object, do the work, then call
 * RecoverStash, so the caller's entity is targeted again afterwards. The id-based setters also
 * wrap the write in a check-out, Post and check-in when the test is under version control.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Ruleset;
using Telsatra.AgiliProve.ALM.Data;
using Telsatra.AgiliProve.Core.API.Interfaces.System;
using System;
using System.Collections.Generic;

namespace Telsatra.AgiliProve.ALM.API.ScriptParams
{
    public class ScriptTest
    {
        /// <summary>
        /// Shared script context; every member reads _ALMSystemSupport and _autoLog from it at call
        /// time rather than caching them.
        /// </summary>
        private AP_Global _AP_Global = null;

        /// <summary>
        /// Only the reference is kept, so later changes made through the same AP_Global are seen by
        /// every call here.
        /// </summary>
        public ScriptTest(AP_Global apGlobal) => this._AP_Global = apGlobal;

        /// <summary>
        /// Acts on the test the support object currently targets; the testId overload below is the
        /// form to use for any other test.
        /// </summary>
        public void CheckIn(string comment)
        {
            ITestSystemEntitySupport testSystemEntitySupport = this._AP_Global._ALMSystemSupport.TestSystemEntitySupport;
            // Check-in runs only when the entity is checked out, so calling this on a checked-in
            // test changes nothing, though the log line is still written.
            if (testSystemEntitySupport.IsCheckedOut())
                testSystemEntitySupport.CheckIn(comment, true);
            if (!this._AP_Global._autoLog)
                return;
            this._AP_Global.AP_Helper.LogData("AL:  Test.CheckIn()");
        }

        /// <summary>
        /// Stash, retarget and restore: StashState saves the current target and AlmOtaSetup points
        /// the support object at testId. RecoverStash must run last or later id-less calls would
        /// act on testId instead of the caller's test.
        /// </summary>
        public void CheckIn(string testId, string comment)
        {
            ITestSystemEntitySupport testSystemEntitySupport = this._AP_Global._ALMSystemSupport.TestSystemEntitySupport;
            testSystemEntitySupport.StashState();
            testSystemEntitySupport.AlmOtaSetup(testId, false);
            if (testSystemEntitySupport.IsCheckedOut())
                testSystemEntitySupport.CheckIn(comment, true);
            if (this._AP_Global._autoLog)
            {
                this._AP_Global.AP_Helper.LogData("AL:  Test.CheckIn()");
            }
            testSystemEntitySupport.RecoverStash();
        }

        /// <summary>
        /// The result is whatever CheckOut reports through its out parameter; false is returned
        /// unchanged, with no exception thrown here.
        /// </summary>
        public bool CheckOut(string comment)
        {
            ITestSystemEntitySupport testSystemEntitySupport = this._AP_Global._ALMSystemSupport.TestSystemEntitySupport;
            bool testCheckedOut = false;
            testSystemEntitySupport.CheckOut(comment, true, out testCheckedOut);
            if (this._AP_Global._autoLog)
            {
                this._AP_Global.AP_Helper.LogData(string.Format("AL:  Test.CheckOut(comment) = {0}", testCheckedOut));
            }
            return testCheckedOut;
        }

        /// <summary>
        /// Same check-out as above, but on testId, with the caller's target stashed before
        /// AlmOtaSetup and restored before returning.
        /// </summary>
        public bool CheckOut(string testId, string comment)
        {
            ITestSystemEntitySupport testSystemEntitySupport = this._AP_Global._ALMSystemSupport.TestSystemEntitySupport;
            testSystemEntitySupport.StashState();
            testSystemEntitySupport.AlmOtaSetup(testId, false);
            bool testCheckedOut = false;
            testSystemEntitySupport.CheckOut(comment, true, out testCheckedOut);
            if (this._AP_Global._autoLog)
            {
                this._AP_Global.AP_Helper.LogData(string.Format("AL:  Test.CheckOut(comment) = {0}", testCheckedOut));
            }
            testSystemEntitySupport.RecoverStash();
            return testCheckedOut;
        }

        /// <summary>
        /// Passes straight through with ignoreError defaulting to true, and writes no log line,
        /// unlike most methods here.
        /// </summary>
        public void ClearFieldReqd(string fldName, bool ignoreError = true)
        {
            ITestSystemEntitySupport testSystemEntitySupport = this._AP_Global._ALMSystemSupport.TestSystemEntitySupport;
            testSystemEntitySupport.ClearFieldReqd(fldName, ignoreError);
        }

        public void SetFieldReqd(string fldName, bool ignoreError = true)
        {
            ITestSystemEntitySupport testSystemEntitySupport = this._AP_Global._ALMSystemSupport.TestSystemEntitySupport;
            testSystemEntitySupport.SetFieldReqd(fldName, ignoreError);
        }

        /// <summary>
        /// The result maps each returned entry to a field-name/value map. The log reports how many
        /// field names were requested and how many outer entries came back.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> GetContainingTestSetFields(List<string> fieldNames)
        {
            Dictionary<string, Dictionary<string, string>> containingTestSetFields = this._AP_Global._ALMSystemSupport.TestSystemEntitySupport.GetContainingTestSetFields(fieldNames);
            if (this._AP_Global._autoLog)
            {
                this._AP_Global.AP_Helper.LogData(string.Format("AL:  Test.GetContainingTestSetFields(# of Fields: {0}) = # of Test Sets: {1}", fieldNames.Count, containingTestSetFields.Count));
            }
            return containingTestSetFields;
        }

        public Dictionary<string, Dictionary<string, string>> GetCoveredRequirementFields(List<string> fieldNames)
        {
            Dictionary<string, Dictionary<string, string>> requirementFields = this._AP_Global._ALMSystemSupport.TestSystemEntitySupport.GetCoveredRequirementFields(fieldNames);
            if (this._AP_Global._autoLog)
            {
                this._AP_Global.AP_Helper.LogData(string.Format("AL:  Test.GetCoveredRequirementFields(# of Fields: {0}) = # of Reqs: {1}", fieldNames.Count, requirementFields.Count));
            }
            return requirementFields;
        }

        /// <summary>
        /// The value is logged in quotes, so an empty result appears as '' in the log.
        /// </summary>
        public string GetFieldValue(string fieldName)
        {
            string fieldValue = this._AP_Global._ALMSystemSupport.TestSystemEntitySupport.GetFieldValue(fieldName);
            if (this._AP_Global._autoLog)
            {
                this._AP_Global.AP_Helper.LogData("AL:  Test.GetFieldValue(\"" + fieldName + "\") = '" + fieldValue + "'");
            }
            return fieldValue;
        }

        /// <summary>
        /// directOnly is passed through unchanged and also written to the log line.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> GetLinkedDefectFields(List<string> fieldNames, bool directOnly)
        {
            Dictionary<string, Dictionary<string, string>> linkedDefectFields = this._AP_Global._ALMSystemSupport.TestSystemEntitySupport.GetLinkedDefectFields(fieldNames, directOnly);
            if (this._AP_Global._autoLog)
            {
                this._AP_Global.AP_Helper.LogData(string.Format("AL:  Test.GetLinkedDefectFields(# of Fields: {0}, directOnly: {1}) = # of Defects: {2}", fieldNames.Count, directOnly.ToString(), linkedDefectFields.Count));
            }
            return linkedDefectFields;
        }

        public Dictionary<string, Dictionary<string, string>> GetParentFolderFields(List<string> fieldNames)
        {
            Dictionary<string, Dictionary<string, string>> parentFolderFields = this._AP_Global._ALMSystemSupport.TestSystemEntitySupport.GetParentFolderFields(fieldNames);
            if (this._AP_Global._autoLog)
            {
                this._AP_Global.AP_Helper.LogData(string.Format("AL:  Test.GetParentFolderFields(# of Fields: {0}) = # of Folders: {1}", fieldNames.Count, parentFolderFields.Count));
            }
            return parentFolderFields;
        }

        /// <summary>
        /// Reads parent-folder fields for testId without disturbing the caller's target, using the
        /// same stash, AlmOtaSetup and RecoverStash sequence as the other id overloads.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> GetParentFolderFields(
          string testId,
          List<string> fieldNames)
        {
            ITestSystemEntitySupport testSystemEntitySupport = this._AP_Global._ALMSystemSupport.TestSystemEntitySupport;
            testSystemEntitySupport.StashState();
            testSystemEntitySupport.AlmOtaSetup(testId, false);
            Dictionary<string, Dictionary<string, string>> parentFolderFields = testSystemEntitySupport.GetParentFolderFields(fieldNames);
            if (this._AP_Global._autoLog)
            {
                this._AP_Global.AP_Helper.LogData(string.Format("AL:  Test.GetParentFolderFields(# of Fields: {0}) = # of Folders: {1}", fieldNames.Count, parentFolderFields.Count));
            }
            testSystemEntitySupport.RecoverStash();
            return parentFolderFields;
        }

        /// <summary>
        /// depth defaults to 0 and is passed through unchanged to the support object.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> GetChildFolderFields(
          List<string> fieldNames,
          int depth = 0)
        {
            Dictionary<string, Dictionary<string, string>> childFolderFields = this._AP_Global._ALMSystemSupport.TestSystemEntitySupport.GetChildFolderFields(fieldNames, depth);
            if (this._AP_Global._autoLog)
            {
                this._AP_Global.AP_Helper.LogData(string.Format("AL:  Test.GetChildFolderFields(# of Fields: {0}) = # of Test Folders: {1}", fieldNames.Count, childFolderFields.Count));
            }
            return childFolderFields;
        }

        public Dictionary<string, Dictionary<string, string>> GetChildFolderFields(
          string testFolderId,
          List<string> fieldNames,
          int depth = 0)
        {
            // Folder ids are retargeted with AlmOtaTestFolderSetup rather than AlmOtaSetup, which
            // is used for test ids.
            ITestSystemEntitySupport testSystemEntitySupport = this._AP_Global._ALMSystemSupport.TestSystemEntitySupport;
            testSystemEntitySupport.StashState();
            testSystemEntitySupport.AlmOtaTestFolderSetup(testFolderId, false);
            Dictionary<string, Dictionary<string, string>> childFolderFields = this._AP_Global._ALMSystemSupport.TestSystemEntitySupport.GetChildFolderFields(fieldNames, depth);
            if (this._AP_Global._autoLog)
            {
                this._AP_Global.AP_Helper.LogData(string.Format("AL:  Test.GetChildFolderFields(# of Fields: {0}) = # of Test Folders: {1}", fieldNames.Count, childFolderFields.Count));
            }
            testSystemEntitySupport.RecoverStash();
            return childFolderFields;
        }

        public Dictionary<string, Dictionary<string, string>> GetChildTestFields(
          List<string> fieldNames,
          int depth = 0)
        {
            Dictionary<string, Dictionary<string, string>> childTestFields = this._AP_Global._ALMSystemSupport.TestSystemEntitySupport.GetChildTestFields(fieldNames, depth);
            if (this._AP_Global._autoLog)
            {
                this._AP_Global.AP_Helper.LogData(string.Format("AL:  Test.GetChildTestFields(# of Fields: {0}) = # of Tests: {1}", fieldNames.Count, childTestFields.Count));
            }
            return childTestFields;
        }

        public Dictionary<string, Dictionary<string, string>> GetStepFields(
          List<string> fieldNames)
        {
            Dictionary<string, Dictionary<string, string>> stepFields = this._AP_Global._ALMSystemSupport.TestSystemEntitySupport.GetStepFields(fieldNames);
            if (this._AP_Global._autoLog)
            {
                this._AP_Global.AP_Helper.LogData(string.Format("AL:  Test.GetStepFields(# of Fields: {0}) = # of Steps: {1}", fieldNames.Count, stepFields.Count));
            }
            return stepFields;
        }

        public Dictionary<string, Dictionary<string, string>> GetConfigFields(
          List<string> fieldNames)
        {
            Dictionary<string, Dictionary<string, string>> configFields = this._AP_Global._ALMSystemSupport.TestSystemEntitySupport.GetConfigFields(fieldNames);
            if (this._AP_Global._autoLog)
            {
                this._AP_Global.AP_Helper.LogData(string.Format("AL:  Test.GetConfigFields(# of Fields: {0}) = # of Configs: {1}", fieldNames.Count, configFields.Count));
            }
            return configFields;
        }

        /// <summary>
        /// Unlike the other id overloads, the id here goes straight to the support call as an int,
        /// so no stash or retarget is needed.
        /// </summary>
        public Dictionary<string, string> GetTestFields(
          string testId,
          List<string> fieldNames)
        {
            // int.Parse throws FormatException for a non-numeric testId, OverflowException for one
            // outside Int32 and ArgumentNullException for null; "42" becomes 42.
            Dictionary<string, string> testFields = this._AP_Global._ALMSystemSupport.TestSystemEntitySupport.GetTestFields(int.Parse(testId), fieldNames);
            if (this._AP_Global._autoLog)
            {
                this._AP_Global.AP_Helper.LogData(string.Format("AL:  Test.GetTestFields(# of Fields: {0}) for Test {1}", fieldNames.Count, testId));
            }
            return testFields;
        }

        public Dictionary<string, string> GetTestFieldsForVersion(
          string testId,
          string version,
          List<string> fieldNames)
        {
            // Both testId and version go through int.Parse, so "42" and "3" become 42 and 3, and
            // either one failing to parse throws before anything is read or logged.
            Dictionary<string, string> fieldsForVersion = this._AP_Global._ALMSystemSupport.TestSystemEntitySupport.GetTestFieldsForVersion(int.Parse(testId), int.Parse(version), fieldNames);
            if (this._AP_Global._autoLog)
            {
                this._AP_Global.AP_Helper.LogData(string.Format("AL:  Test.GetTestFieldsForVersion(# of Fields: {0}) for Test {1}:{2}", fieldNames.Count, testId, version));
            }
            return fieldsForVersion;
        }

        public bool IsCheckedOut()
        {
            ITestSystemEntitySupport testSystemEntitySupport = this._AP_Global._ALMSystemSupport.TestSystemEntitySupport;
            bool isCheckedOut = testSystemEntitySupport.IsCheckedOut();
            if (this._AP_Global._autoLog)
            {
                this._AP_Global.AP_Helper.LogData(string.Format("AL:  Test.IsCheckedOut() = {0}", isCheckedOut));
            }
            return isCheckedOut;
        }

        /// <summary>
        /// Reports the check-out state of testId; the log line does not include the id, so it reads
        /// the same as the id-less overload.
        /// </summary>
        public bool IsCheckedOut(string testId)
        {
            ITestSystemEntitySupport testSystemEntitySupport = this._AP_Global._ALMSystemSupport.TestSystemEntitySupport;
            testSystemEntitySupport.StashState();
            testSystemEntitySupport.AlmOtaSetup(testId, false);
            bool isCheckedOut = testSystemEntitySupport.IsCheckedOut();
            if (this._AP_Global._autoLog)
            {
                this._AP_Global.AP_Helper.LogData(string.Format("AL:  Test.IsCheckedOut() = {0}", isCheckedOut));
            }
            testSystemEntitySupport.RecoverStash();
            return isCheckedOut;
        }

        /// <summary>
        /// Both ids are passed directly to the support object, so the current target is neither
        /// stashed nor changed here.
        /// </summary>
        public void MoveToFolder(string testId, string folderId)
        {
            ITestSystemEntitySupport testSystemEntitySupport = this._AP_Global._ALMSystemSupport.TestSystemEntitySupport;
            testSystemEntitySupport.MoveToFolder(testId, folderId);
            if (!this._AP_Global._autoLog)
                return;
            this._AP_Global.AP_Helper.LogData("AL:  Test.MoveToFolder(\"" + testId + "\", \"" + folderId + "\")");
        }

        public string ParseTokens(string data)
        {
            // Tokens are resolved through the ruleset entity registered as "Test" rather than
            // through the test support object; the input and result are both logged.
            string tokens = this._AP_Global._ALMSystemSupport.RulesetContext.GetRulesetEntity("Test").ParseTokens(data);
            if (this._AP_Global._autoLog)
            {
                this._AP_Global.AP_Helper.LogData("AL:  Test.ParseTokens(\"" + data + "\") = '" + tokens + "'");
            }
            return tokens;
        }

        /// <summary>
        /// force skips the FieldCanChange check entirely. Without it, false is returned and nothing
        /// is written when the field may not take newValue. This overload neither checks out nor
        /// posts, and writes no log line.
        /// </summary>
        public bool SetFieldValue(string fieldName, string newValue, bool force = false)
        {
            ITestSystemEntitySupport testSystemEntitySupport = this._AP_Global._ALMSystemSupport.TestSystemEntitySupport;
            if (!force && !testSystemEntitySupport.FieldCanChange(fieldName, newValue))
                return false;
            testSystemEntitySupport.SetFieldValue(fieldName, newValue);
            return true;
        }

        public bool SetStepFieldValue(
          string stepId,
          string fieldName,
          string newValue,
          bool force = false)
        {
            // The cast to the concrete TestSystemEntitySupport is needed to reach AlmTestData, and
            // throws InvalidCastException if the support object is another implementation.
            TestSystemEntitySupport atss = (TestSystemEntitySupport)this._AP_Global._ALMSystemSupport.TestSystemEntitySupport;
            IAlmTestData almTestData = atss.AlmTestData;
            atss.StashState();
            // After this setup, FieldCanChange and SetFieldValue on atss apply to the step with
            // stepId rather than to the test.
            almTestData.AlmTestStepSetup(stepId, false);
            bool changed = false;
            if (force || atss.FieldCanChange(fieldName, newValue))
            {
                atss.SetFieldValue(fieldName, newValue);
                changed = true;
            }
            // Post runs whether or not the value changed, and it runs before RecoverStash so the
            // write goes to the step and not to the restored target.
            atss.Post("DesginStep", false);
            atss.RecoverStash();
            return changed;
        }

        public bool SetFieldValue(
          string testId,
          string fieldName,
          string newValue,
          bool force = false)
        {
            // Stays false unless CheckOut reports a successful check-out, and that flag alone
            // decides whether this method checks the test back in.
            bool testCheckedOut = false;
            ITestSystemEntitySupport testSystemEntitySupport = this._AP_Global._ALMSystemSupport.TestSystemEntitySupport;
            testSystemEntitySupport.StashState();
            // Version control is queried before AlmOtaSetup retargets the support object, and the
            // token comment is parsed at the same point.
            bool isVersionControlled = testSystemEntitySupport.IsVersionControl();
            // The raw token string is kept as the comment when the test is not version controlled;
            // it is then never used, because check-out and check-in are skipped.
            string testCheckoutComment = "#ScriptVersionControlComment#";
            if (isVersionControlled)
                testCheckoutComment = testSystemEntitySupport.RulesetContext.ParseTokens("#ScriptVersionControlComment#");
            testSystemEntitySupport.AlmOtaSetup(testId, false);
            // On a refused change the stash is restored before the early return, so the caller's
            // target stays intact even though nothing was written.
            if (!force && !testSystemEntitySupport.FieldCanChange(fieldName, newValue))
            {
                testSystemEntitySupport.RecoverStash();
                return false;
            }
            // The check-out happens only after the FieldCanChange check passes, so a refused
            // change never leaves the test checked out.
            if (isVersionControlled)
                testSystemEntitySupport.CheckOut(testCheckoutComment, true, out testCheckedOut);
            testSystemEntitySupport.SetFieldValue(fieldName, newValue);
            // The value is posted before check-in, so the check-in includes the new value.
            testSystemEntitySupport.Post("Test", false);
            // Check-in happens only when this call's CheckOut reported success. A test that was
            // not checked out here is left in the state it was found in.
            if (isVersionControlled & testCheckedOut)
                testSystemEntitySupport.CheckIn(testCheckoutComment, true);
            testSystemEntitySupport.RecoverStash();
            return true;
        }

        /// <summary>
        /// Combines the step write above with the version-control handling of the id-based
        /// SetFieldValue. The test and step are both targeted before the change check, and
        /// RecoverStash runs on both return paths.
        /// </summary>
        public bool SetStepFieldValue(
          string testId,
          string stepId,
          string fieldName,
          string newValue,
          bool force = false)
        {
            bool testCheckedOut = false;
            ITestSystemEntitySupport testSystemEntitySupport = this._AP_Global._ALMSystemSupport.TestSystemEntitySupport;
            // This also relies on the concrete TestSystemEntitySupport type to reach AlmTestData;
            // any other implementation fails this cast.
            IAlmTestData almTestData = ((TestSystemEntitySupport)testSystemEntitySupport).AlmTestData;
            testSystemEntitySupport.StashState();
            bool isVersionControlled = testSystemEntitySupport.IsVersionControl();
            string testCheckoutComment = "#ScriptVersionControlComment#";
            if (isVersionControlled)
                testCheckoutComment = testSystemEntitySupport.RulesetContext.ParseTokens("#ScriptVersionControlComment#");
            // Targets the test and its step in one call, with the remaining arguments passed as
            // null, so the field check, write and Post below apply to the step.
            almTestData.AlmTestSetup(testId, stepId, null, null, false);
            if (!force && !testSystemEntitySupport.FieldCanChange(fieldName, newValue))
            {
                testSystemEntitySupport.RecoverStash();
                return false;
            }
            if (isVersionControlled)
                testSystemEntitySupport.CheckOut(testCheckoutComment, true, out testCheckedOut);
            testSystemEntitySupport.SetFieldValue(fieldName, newValue);
            // Posting under the step entity name, before check-in, makes the step change part of
            // the checked-in test.
            testSystemEntitySupport.Post("DesginStep", false);
            if (isVersionControlled & testCheckedOut)
                testSystemEntitySupport.CheckIn(testCheckoutComment, true);
            testSystemEntitySupport.RecoverStash();
            return true;
        }

        /// <summary>
        /// Always passes true to UndoCheckOut and logs afterwards; the check-out state is not
        /// checked first, unlike CheckIn.
        /// </summary>
        public void UndoCheckOut()
        {
            ITestSystemEntitySupport testSystemEntitySupport = this._AP_Global._ALMSystemSupport.TestSystemEntitySupport;
            testSystemEntitySupport.UndoCheckOut(true);
            if (!this._AP_Global._autoLog)
                return;
            this._AP_Global.AP_Helper.LogData("AL:  Test.UndoCheckOut()");
        }

        /// <summary>
        /// Same undo on testId, bracketed by StashState and RecoverStash so the caller's target is
        /// restored.
        /// </summary>
        public void UndoCheckOut(string testId)
        {
            ITestSystemEntitySupport testSystemEntitySupport = this._AP_Global._ALMSystemSupport.TestSystemEntitySupport;
            testSystemEntitySupport.StashState();
            testSystemEntitySupport.AlmOtaSetup(testId, false);
            testSystemEntitySupport.UndoCheckOut(true);
            if (this._AP_Global._autoLog)
            {
                this._AP_Global.AP_Helper.LogData("AL:  Test.UndoCheckOut()");
            }
            testSystemEntitySupport.RecoverStash();
        }

        public bool UserHasSignature(
          string userName,
          bool activeSigsOnly,
          string ignoreMeanings)
        {
            // ignoreMeanings is passed as one string, and the arguments and result are all written
            // to the log.
            bool hasSignature = this._AP_Global._ALMSystemSupport.TestSystemEntitySupport.HasSignature(userName, activeSigsOnly, ignoreMeanings);
            if (this._AP_Global._autoLog)
            {
                this._AP_Global.AP_Helper.LogData("AL:  Test.UserHasSignature(\"" + userName + "\", " + activeSigsOnly.ToString() + ", \"" + ignoreMeanings + "\") = " + hasSignature.ToString());
            }
            return hasSignature;
        }

        /// <summary>
        /// Reports runs for the currently targeted test, with no logging and no retargeting.
        /// </summary>
        public bool TestHasRuns() => this._AP_Global._ALMSystemSupport.TestSystemEntitySupport.TestHasRuns();

        /// <summary>
        /// Asks ConfigHasRuns on the current target rather than TestHasRuns, and writes no log
        /// line.
        /// </summary>
        public bool TestConfigHasRuns() => this._AP_Global._ALMSystemSupport.TestSystemEntitySupport.ConfigHasRuns();
    }
}
