using System;
using System.Windows.Forms;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.System;
using Telsatra.AgiliProve.Core.API.Interfaces.UI;
using System.Collections.Generic;
using Telsatra.AgiliProve.ALM.Data;

namespace Telsatra.AgiliProve.ALM.API.ScriptParams
{
	/// <summary>
	/// Script-facing wrapper for the test set the ruleset is running against. Each call goes to the
	/// shared TestSetSystemEntitySupport held by AP_Global, so every ScriptTestSet built on the
	/// same AP_Global works on the same current record.
	/// </summary>
	public class ScriptTestSet
	{
		/// <summary>
		/// Set once by the constructor and never replaced. A null here makes every member throw a
		/// NullReferenceException on first use.
		/// </summary>
		AP_Global _AP_Global = null;

		public ScriptTestSet(AP_Global apGlobal)
		{
            _AP_Global = apGlobal;
		}

        /// <summary>
        /// Removes the required flag from the field on the current test set. With ignoreError left
        /// true, the choice of what to do with an unknown field name is left to the support object.
        /// </summary>
        public void ClearFieldReqd(string fldName, bool ignoreError = true)
        {
            ITestSetSystemEntitySupport         testSetEntity  = _AP_Global._ALMSystemSupport.TestSetSystemEntitySupport;
            testSetEntity.ClearFieldReqd(fldName, ignoreError);
        }

        /// <summary>
        /// Marks the field as required on the current test set, with the same ignoreError handling
        /// as ClearFieldReqd.
        /// </summary>
        public void SetFieldReqd(string fldName, bool ignoreError = true)
        {
            ITestSetSystemEntitySupport         testSetEntity  = _AP_Global._ALMSystemSupport.TestSetSystemEntitySupport;
            testSetEntity.SetFieldReqd(fldName, ignoreError);
        }

        /// <summary>
        ///  Return the value of the field for the current test set.
        /// </summary>
        /// <param name="fieldName">Name of the field</param>
        /// <returns>value of the field</returns>
        public string GetFieldValue(string fieldName)
        {
            // The value is read before the log line is built, so the log records what the script
            // actually received.
            string    val = _AP_Global._ALMSystemSupport.TestSetSystemEntitySupport.GetFieldValue(fieldName);

            // The log text is only built when _autoLog is on, so turning logging off also skips
            // the string concatenation. A null value shows as '' in the log, the same as an empty
            // string.
            if (_AP_Global._autoLog) _AP_Global.AP_Helper.LogData("AL:  TestSet.GetFieldValue(\"" + fieldName + "\") = '" + val + "'");
            return val;
        }

        /// <summary>
        ///  Returns the fieldNames specified for all Defects linked to the selected test events.
        /// </summary>
        /// <param name="fieldNames">List of fields to get from defect</param>
        /// <param name="directOnly">True = only includes directly linked defects</param>
        /// <returns>A 'dictionary->dictionary' key=Defect ID, value = dictionary of field names/values</returns>
        public Dictionary<string, Dictionary<string, string>> GetLinkedDefectFields(List<string> fieldNames, bool directOnly)
        {
            // With _autoLog on, a null fieldNames list, or a null result, throws at the .Count
            // calls in the log line. This happens after the lookup has already run.
            Dictionary<string, Dictionary<string, string>>      defect = _AP_Global._ALMSystemSupport.TestSetSystemEntitySupport.GetLinkedDefectFields(fieldNames, directOnly);

            if (_AP_Global._autoLog) _AP_Global.AP_Helper.LogData(string.Format("AL:  TestSet.GetLinkedDefectFields(# of Fields: {0}, directOnly: {1}) = # of Defects: {2}", fieldNames.Count, directOnly.ToString(), defect.Count));
            return defect;
        }

        /// <summary>
        ///  Returns the fieldNames specified for all parent folders of the current test set.
        /// </summary>
        /// <param name="fieldNames">List of fields to get from parent folders</param>
        /// <returns>A 'dictionary->dictionary' key=Folder ID, value = dictionary of field names/values</returns>
        public Dictionary<string, Dictionary<string, string>> GetParentFolderFields(List<string> fieldNames)
        {
            // Reads the folders above the current test set without moving the support object off
            // it.
            Dictionary<string, Dictionary<string, string>>      folder = _AP_Global._ALMSystemSupport.TestSetSystemEntitySupport.GetParentFolderFields(fieldNames);

            if (_AP_Global._autoLog) _AP_Global.AP_Helper.LogData(string.Format("AL:  TestSet.GetParentFolderFields(# of Fields: {0}) = # of Folders: {1}", fieldNames.Count, folder.Count));
            return folder;
        }

        /// <summary>
        ///  Returns the fieldNames specified for all parent folders of the indicated test set.
        /// </summary>
        /// <param name="testSetId">ID of test set</param>
        /// <param name="fieldNames">List of fields to get from parent folders</param>
        /// <returns>A 'dictionary->dictionary' key=Folder ID, value = dictionary of field names/values</returns>
        public Dictionary<string, Dictionary<string, string>> GetParentFolderFields(string testSetId, List<string> fieldNames)
        {
            // This overload reads a different test set. It first saves the support object's
            // current state and restores it afterwards, so the script's current test set is the
            // same after the call as before it.
            ITestSetSystemEntitySupport       testSetEntity  = _AP_Global._ALMSystemSupport.TestSetSystemEntitySupport;

            // StashState must come before AlmOtaSetup. Setup repoints the shared support object at
            // testSetId, and without the stash there would be nothing for RecoverStash to return
            // to.
            testSetEntity.StashState();
            // From here until RecoverStash, every call on testSetEntity acts on testSetId and not
            // on the script's own test set.
            testSetEntity.AlmOtaSetup(testSetId, false);
            
            Dictionary<string, Dictionary<string, string>>      folder = testSetEntity.GetParentFolderFields(fieldNames);

            // Logged while still pointed at testSetId. The message does not include the id.
            if (_AP_Global._autoLog) _AP_Global.AP_Helper.LogData(string.Format("AL:  TestSet.GetParentFolderFields(# of Fields: {0}) = # of Folders: {1}", fieldNames.Count, folder.Count));

            // Restores the saved state before returning. The returned dictionary is already built,
            // so the restore does not change it.
            testSetEntity.RecoverStash();
            return folder;
        }

        /// <summary>
        ///  Returns the fieldNames specified for all test set folders (recursively from current test set folder) of the current test set.
        /// </summary>
        /// <param name="fieldNames">List of fields to get from child folders</param>
        /// <param name="depth">Depth to search under current test set folder (-1 for all folders)</param>
        /// <returns>A 'dictionary->dictionary' key=Folder ID, value = dictionary of field names/values</returns>
        public Dictionary<string, Dictionary<string, string>> GetChildFolderFields(List<string> fieldNames, int depth = 0)
        {
            // depth defaults to 0. The doc comment gives -1 as the value for searching all
            // folders.
            Dictionary<string, Dictionary<string, string>>      folder = _AP_Global._ALMSystemSupport.TestSetSystemEntitySupport.GetChildFolderFields(fieldNames, depth);

            if (_AP_Global._autoLog) _AP_Global.AP_Helper.LogData(string.Format("AL:  TestSet.GetChildFolderFields(# of Fields: {0}) = # of Test Set Folders: {1}", fieldNames.Count, folder.Count));
            return folder;
        }

        /// <summary>
        ///  Returns the fieldNames specified for all test set folders (recursively from specified test set folder).
        /// </summary>
        /// <param name="folderId">ID of test set folder</param>
        /// <param name="fieldNames">List of fields to get from child folders</param>
        /// <param name="depth">Depth to search under specified test set folder (-1 for all folders)</param>
        /// <returns>A 'dictionary->dictionary' key=Folder ID, value = dictionary of field names/values</returns>
        public Dictionary<string, Dictionary<string, string>> GetChildFolderFields(string folderId, List<string> fieldNames, int depth = 0)
        {
            // Same stash, point and restore pattern as GetParentFolderFields(testSetId, ...), but
            // the support object is pointed at a test lab folder rather than a test set.
            ITestSetSystemEntitySupport       testSetEntity  = _AP_Global._ALMSystemSupport.TestSetSystemEntitySupport;

            testSetEntity.StashState();
            // After this setup, the "current folder" that GetChildFolderFields starts from is
            // folderId.
            testSetEntity.AlmOtaTestLabFolderSetup(folderId, false);

            // This reads through the AP_Global property and not through testSetEntity. Both refer
            // to the same TestSetSystemEntitySupport, so the folder set up just above is the one
            // searched.
            Dictionary<string, Dictionary<string, string>>      folder = _AP_Global._ALMSystemSupport.TestSetSystemEntitySupport.GetChildFolderFields(fieldNames, depth);

            if (_AP_Global._autoLog) _AP_Global.AP_Helper.LogData(string.Format("AL:  TestSet.GetChildFolderFields(# of Fields: {0}) = # of Test Set Folders: {1}", fieldNames.Count, folder.Count));

            // Restores the script's own test set state, which folderId setup replaced.
            testSetEntity.RecoverStash();
            return folder;
        }

        /// <summary>
        ///  Returns the fieldNames specified for all tes sets recursively from current test set folder.
        /// </summary>
        /// <param name="fieldNames">List of fields to get from child folders</param>
        /// <param name="depth">Depth to search under current test set folder (-1 for all folders)</param>
        /// <returns>A 'dictionary->dictionary' key=RunId, value = dictionary of field names/values</returns>
        public Dictionary<string, Dictionary<string, string>> GetChildTestSetFields(List<string> fieldNames, int depth = 0)
        {
            // depth has the same meaning as in GetChildFolderFields. The keys of the result are
            // whatever the support object returns.
            Dictionary<string, Dictionary<string, string>>      testSets = _AP_Global._ALMSystemSupport.TestSetSystemEntitySupport.GetChildTestSetFields(fieldNames, depth);

            if (_AP_Global._autoLog) _AP_Global.AP_Helper.LogData(string.Format("AL:  TestSet.GetChildTestSetFields(# of Fields: {0}) = # of Test Sets: {1}", fieldNames.Count, testSets.Count));
            return testSets;
        }

        /// <summary>
        ///  Move test set to specified folder.
        /// </summary>
        /// <param name="testSetId">Id of test set</param>
        /// <param name="folderId">Id of folder for test set</param>
        public void MoveToFolder(string testSetId, string folderId)
        {
            ITestSetSystemEntitySupport       testSetEntity  = _AP_Global._ALMSystemSupport.TestSetSystemEntitySupport;
 
            // Runs without a stash, so any effect on the current record is left to the support
            // object. The log line is written only after the move returns without throwing.
            testSetEntity.MoveToFolder(testSetId, folderId);
 
            if (_AP_Global._autoLog) _AP_Global.AP_Helper.LogData("AL:  TestSet.MoveToFolder(\"" + testSetId + "\", \"" + folderId + "\")");
        }

        /// <summary>
        ///  Parse the data for the current TestSetedinstances tokens substituting the value of tokens found.
        ///  Note: this is different from _AP_Global.ParseTokens because the data will be parsed within the
        ///  current test set.  If you call _AP_Global.ParseTokens any token that depend on the specific test
        ///  set will be left unconvert because it is assumed you want to replace it at a different time or
        ///  in a different test set instance.
        /// </summary>
        /// <param name="data">String to parse for TestSet Tokens</param>
        /// <returns>String with TestSet'ed tokens substituted by their current values</returns>
        public string ParseTokens(string data)
        {
            // Tokens are resolved through the ruleset's "TestSet" entity, so values come from the
            // test set in context rather than from AP_Global's general token parser.
            string val = _AP_Global._ALMSystemSupport.RulesetContext.GetRulesetEntity("TestSet").ParseTokens(data);

            // Both the raw input and the substituted result are logged, which lets a script author
            // see which tokens were left unresolved.
            if (_AP_Global._autoLog) _AP_Global.AP_Helper.LogData("AL:  TestSet.ParseTokens(\"" + data + "\") = '" + val + "'");
            return val;
        }

        /// <summary>
        ///  Set the value of the field for the current test set.
        /// </summary>
        /// <param name="fieldName">Name of the field</param>
        /// <param name="newValue">New value for the field</param>
        /// <param name="force">Force update even if AP Field Property prevents the change</param>
        /// <returns>true = field updated / false = field not updated due to AP Field Properties</returns>
        public bool SetFieldValue(string fieldName, string newValue, bool force = false)
        {
            // Acts on the current test set and does not call Post. The change is left for whatever
            // saves the current record later.
            ITestSetSystemEntitySupport       testSetEntity  = _AP_Global._ALMSystemSupport.TestSetSystemEntitySupport;

            // force skips FieldCanChange entirely. Otherwise the permission check decides, and
            // false means nothing was written.
            if (force || testSetEntity.FieldCanChange(fieldName, newValue))
            {
                // Nothing is logged for this call, even when _autoLog is on.
                testSetEntity.SetFieldValue(fieldName, newValue);
                return true;
            }
            return false;
        }

        /// <summary>
        ///  Set the value of the field in specified testSet.
        /// </summary>
        /// <param name="testSetId">Test Set ID of TestSet</param>
        /// <param name="fieldName">Name of the field</param>
        /// <param name="newValue">New value for the field</param>
        /// <param name="force">Force update even if AP Field Property prevents the change</param>
        /// <returns>true = field updated / false = field not updated due to AP Field Properties</returns>
        public bool SetFieldValue(string testSetId, string fieldName, string newValue, bool force = false)
        {
            // Unlike the current-record overload, this one points the support object at testSetId,
            // writes and posts, then restores the previous state.
            ITestSetSystemEntitySupport       testSetEntity  = _AP_Global._ALMSystemSupport.TestSetSystemEntitySupport;

            // Saved first, so that both the success and the refused paths can restore it.
            testSetEntity.StashState();
            testSetEntity.AlmOtaSetup(testSetId, false);

            // The permission check runs against testSetId's record, because setup has already
            // switched to it.
            if (force || testSetEntity.FieldCanChange(fieldName, newValue))
            {
                testSetEntity.SetFieldValue(fieldName, newValue);
                // This Post is needed because the record being changed is not the script's current
                // one. Nothing else would save it once the stash is recovered.
                testSetEntity.Post("TestSet", false);
                // Each return path calls RecoverStash, so the current test set is restored whether
                // or not the field was changed.
                testSetEntity.RecoverStash();
                return true;
            }
            // Refused path: nothing was set, so there is nothing to post. The stash is still
            // restored.
            testSetEntity.RecoverStash();
            return false;
        }

        /// <summary>
        ///  Set the value of the field for the indicated test in the current Test Set.
        /// </summary>
        /// <param name="tsTestId">TSTest ID</param>
        /// <param name="fieldName">Name of the field</param>
        /// <param name="newValue">New value for the field</param>
        /// <param name="force">Force update even if AP Field Property prevents the change</param>
        /// <returns>true = field updated / false = field not updated due to AP Field Properties</returns>
        public bool SetTSTestFieldValue(string tsTestId, string fieldName, string newValue, bool force = false)
        {
            // TSTest setup is not on ITestSetSystemEntitySupport, so the concrete class is reached
            // through a cast. Any other implementation makes the cast throw InvalidCastException
            // before anything is stashed.
            ITestSetSystemEntitySupport       testSetEntity  = _AP_Global._ALMSystemSupport.TestSetSystemEntitySupport;
            IAlmTestSetData                   testSetApiData = ((TestSetSystemEntitySupport)testSetEntity).AlmTestSetData;

            // Saved before AlmTSTestSetup moves the shared data object onto the TSTest record.
            testSetEntity.StashState();
            // Only the TSTest id is given, so the TSTest is looked up within the current test set,
            // as the summary states.
            testSetApiData.AlmTSTestSetup(tsTestId, false);

            // The check and the write go through testSetEntity, while setup went through
            // testSetApiData. This relies on both working on the same underlying data, which is
            // obtained from testSetEntity.AlmTestSetData.
            if (force || testSetEntity.FieldCanChange(fieldName, newValue))
            {
                testSetEntity.SetFieldValue(fieldName, newValue);
                // Posted as "TSTest", not "TestSet", because the record that was set up is a test
                // instance.
                testSetEntity.Post("TSTest", false);
                // Restored on both exits, as in SetFieldValue(testSetId, ...).
                testSetEntity.RecoverStash();
                return true;
            }
            testSetEntity.RecoverStash();
            return false;
        }

        /// <summary>
        ///  Set the value of the field for the indicated TSTest.Test in the indicated Test Set.
        /// </summary>
        /// <param name="testSetId">Test Set ID</param>
        /// <param name="tsTestId">TSTest ID</param>
        /// <param name="fieldName">Name of the field</param>
        /// <param name="newValue">New value for the field</param>
        /// <param name="force">Force update even if AP Field Property prevents the change</param>
        /// <returns>true = field updated / false = field not updated due to AP Field Properties</returns>
        public bool SetTSTestFieldValue(string testSetId, string tsTestId, string fieldName, string newValue, bool force = false)
        {
            ITestSetSystemEntitySupport       testSetEntity  = _AP_Global._ALMSystemSupport.TestSetSystemEntitySupport;
            // Same cast as in SetTSTestFieldValue. It throws InvalidCastException if the support
            // object is not TestSetSystemEntitySupport.
            IAlmTestSetData                   testSetApiData = ((TestSetSystemEntitySupport)testSetEntity).AlmTestSetData;

            testSetEntity.StashState();
            // Selects both the test set and the TSTest within it, so this works outside the
            // current test set.
            testSetApiData.AlmTestSetSetup(testSetId, tsTestId, false);

            if (force || testSetEntity.FieldCanChange(fieldName, newValue))
            {
                testSetEntity.SetFieldValue(fieldName, newValue);
                // The TSTest is posted before the stash is recovered. After recovery, the data
                // object no longer points at it.
                testSetEntity.Post("TSTest", false);
                testSetEntity.RecoverStash();
                return true;
            }
            testSetEntity.RecoverStash();
            return false;
        }

        /// <summary>
        ///  Set the value of the Status for the indicated TSTest.Test in the indicated Test Set.
        /// </summary>
        /// <param name="testSetId">Test Set ID</param>
        /// <param name="tsTestId">TSTest ID</param>
        /// <param name="newStatus">New value for the Status</param>
        /// <returns>true = field updated / false = field not updated due to AP Field Properties</returns>
        public bool SetTSTestStatus(string testSetId, string tsTestId, string newStatus)
        {
            // Writes TC_STATUS directly, with no FieldCanChange call and no force parameter.
            ITestSetSystemEntitySupport       testSetEntity  = _AP_Global._ALMSystemSupport.TestSetSystemEntitySupport;
            IAlmTestSetData                   testSetApiData = ((TestSetSystemEntitySupport)testSetEntity).AlmTestSetData;

            testSetEntity.StashState();
            // Points the shared data object at tsTestId inside testSetId. The stash above lets the
            // current state be put back afterwards.
            testSetApiData.AlmTestSetSetup(testSetId, tsTestId, false);
            // The status column is written straight to the data object, without the permission
            // check the other setters use.
            testSetApiData.SetFieldValue("TC_STATUS", newStatus);
            // Posted as "TSTest" so the status change is saved before the state is recovered.
            testSetApiData.Post("TSTest", false);
            testSetEntity.RecoverStash();
            // Whenever this line is reached the result is true. No path in this method returns
            // false.
            return true;
        }

        /// <summary>
        /// Test if the user specified has an active signature.
        /// </summary>
        /// <param name="userName">User to check</param>
        /// <param name="activeSigsOnly">True = signatures must be active, false = include inactive signatures</param>
        /// <param name="ignoreMeanings">A string with a list of meanings this comparison should ignore, each pair seperated by a newline (char(10))</param>
        /// <returns>True = signature exists, False = no signature</returns>
        public bool UserHasSignature(string userName, bool activeSigsOnly, string ignoreMeanings)
        {
            // ignoreMeanings is passed on unchanged. According to the doc comment, entries are
            // separated by a newline character (char 10).
            bool foundSig = _AP_Global._ALMSystemSupport.TestSetSystemEntitySupport.HasSignature(userName, activeSigsOnly, ignoreMeanings);

            // A null ignoreMeanings is logged as an empty pair of quotes.
            if (_AP_Global._autoLog) _AP_Global.AP_Helper.LogData("AL:  TestSet.UserHasSignature(\"" + userName + "\", " + activeSigsOnly.ToString() + ", \"" + ignoreMeanings + "\") = '" + foundSig.ToString() + "'");
            return foundSig;
        }


        /// <summary>
        ///  Returns the fieldNames specified from all runs under the current test event or test set.
        /// </summary>
        /// <param name="fieldNames">List of fields to get from runs</param>
	    /// <param name="lastRunOnly">Only include last run for each test in unit</param>
        /// <returns>A 'dictionary->dictionary' key=RunId, value = dictionary of field names/values</returns>
        public Dictionary<string, Dictionary<string, string>> GetAllRunFields(List<string> fieldNames, bool lastRunOnly)
        {
            // lastRunOnly limits the result to the most recent run of each test.
            Dictionary<string, Dictionary<string, string>>      runs = _AP_Global._ALMSystemSupport.TestSetSystemEntitySupport.GetAllRunFields(fieldNames, lastRunOnly);

            if (_AP_Global._autoLog) _AP_Global.AP_Helper.LogData(string.Format("AL:  TestSet.GetAllRunFields(# of Fields: {0}) = # of Runs: {1}", fieldNames.Count, runs.Count));
            return runs;
        }

        /// <summary>
        ///  Returns the fieldNames specified for the indicated Test Set.
        /// </summary>
        /// <param name="testSetId">ID of Test Set</param>
        /// <param name="fieldNames">List of fields to get from test set</param>
        /// <returns>A 'key, dictionary->value' of field names/values</returns>
        public Dictionary<string, string> GetTestSetFields(string testSetId, List<string> fieldNames)
        {
            // testSetId is converted with int.Parse. A null id throws ArgumentNullException,
            // non-numeric text throws FormatException, and a value outside Int32 throws
            // OverflowException. All of these happen before the lookup runs.
            Dictionary<string, string>  values = _AP_Global._ALMSystemSupport.TestSetSystemEntitySupport.GetTestSetFields(int.Parse(testSetId), fieldNames);

            // The log reports only the field count and the id, not the values returned.
            if (_AP_Global._autoLog) _AP_Global.AP_Helper.LogData(string.Format("AL:  TestSet.GetTestSetFields(# of Fields: {0}) for Test Set {1}", fieldNames.Count, testSetId));
            return values;
        }
        

        /// <summary>
        ///  Returns the fieldNames specified for all test sets under current test set folder.
        /// </summary>
        /// <param name="fieldNames">List of fields to get from TSTest records</param>
        /// <returns>A 'dictionary->dictionary' key=Loop Index, value = dictionary of field names/values</returns>
        public Dictionary<string, Dictionary<string, string>> GetTSTestFields(List<string> fieldNames)
        {
            // Reads TSTest records of the current context. According to the doc comment, the outer
            // keys are loop indexes, not TSTest ids.
            Dictionary<string, Dictionary<string, string>>      TSTests = _AP_Global._ALMSystemSupport.TestSetSystemEntitySupport.GetTSTestFields(fieldNames);

            if (_AP_Global._autoLog) _AP_Global.AP_Helper.LogData(string.Format("AL:  TestSet.GetTSTestFields(# of Fields: {0}) = # of TSTests: {1}", fieldNames.Count, TSTests.Count));
            return TSTests;
        }

        /// <summary>
        ///  Returns the fieldNames specified for all TSTest records of the indicated test set.
        /// </summary>
        /// <param name="testSetId">ID of Test Set</param>
        /// <param name="fieldNames">List of fields to get from TSTest records</param>
        /// <returns>A 'dictionary->dictionary' key=Loop Index, value = dictionary of field names/values</returns>
        public Dictionary<string, Dictionary<string, string>> GetTSTestFields(string testSetId, List<string> fieldNames)
        {
            // Same int.Parse rules as GetTestSetFields. No stash is taken, because the id is
            // passed to the support object as a number rather than set up as the current record.
            Dictionary<string, Dictionary<string, string>>      TSTests = _AP_Global._ALMSystemSupport.TestSetSystemEntitySupport.GetTSTestFields(int.Parse(testSetId), fieldNames);

            if (_AP_Global._autoLog) _AP_Global.AP_Helper.LogData(string.Format("AL:  TestSet.GetTSTestFields(testSetId: {0} = # of Fields: {1}) = # of TSTests: {2}", testSetId, fieldNames.Count, TSTests.Count));
            return TSTests;
        }
    }


	/// <summary>
	/// Script-facing wrapper for the current run and its steps. It uses the shared
	/// RunSystemEntitySupport, with the same stash and restore rules as ScriptTestSet.
	/// </summary>
	public class ScriptRun
	{
		AP_Global _AP_Global = null;

		public ScriptRun(AP_Global apGlobal)
		{
            _AP_Global = apGlobal;
		    }

        /// <summary>
        /// Removes the required flag from the field on the current run.
        /// </summary>
        public void ClearFieldReqd(string fldName, bool ignoreError = true)
        {
            IRunSystemEntitySupport  runEntity = _AP_Global._ALMSystemSupport.RunSystemEntitySupport;
            runEntity.ClearFieldReqd(fldName, ignoreError);
        }

        /// <summary>
        /// Marks the field as required on the current run.
        /// </summary>
        public void SetFieldReqd(string fldName, bool ignoreError = true)
        {
            IRunSystemEntitySupport  runEntity = _AP_Global._ALMSystemSupport.RunSystemEntitySupport;
            runEntity.SetFieldReqd(fldName, ignoreError);
        }

        /// <summary>
        ///  Return the value of the field for the current run.
        /// </summary>
        /// <param name="fieldName">Name of the field</param>
        /// <returns>value of the field</returns>
        public string GetFieldValue(string fieldName)
        {
            string  val = _AP_Global._ALMSystemSupport.RunSystemEntitySupport.GetFieldValue(fieldName);

            if (_AP_Global._autoLog) _AP_Global.AP_Helper.LogData("AL:  Run.GetFieldValue(\"" + fieldName + "\") = '" + val + "'");
            return val;
        }


        /// <summary>
        ///  Returns the fieldNames specified for all Defects linked to the Run or its Steps.
        /// </summary>
        /// <param name="fieldNames">List of fields to get from defect</param>
        /// <param name="includeStepDefects">True = include all Defects linked from steps</param>
        /// <returns>A 'dictionary->dictionary' key=Defect ID, value = dictionary of field names/values</returns>
        public Dictionary<string, Dictionary<string, string>> GetLinkedDefectFields(List<string> fieldNames, bool includeStepDefects)
        {
            // includeStepDefects widens the result from defects linked to the run itself to also
            // include defects linked from its steps.
            Dictionary<string, Dictionary<string, string>>      defect = _AP_Global._ALMSystemSupport.RunSystemEntitySupport.GetLinkedDefectFields(fieldNames, includeStepDefects);

            if (_AP_Global._autoLog) _AP_Global.AP_Helper.LogData(string.Format("AL:  Run.GetLinkedDefectFields(# of Fields: {0}, includeStepDefects: {1}) = # of Defects: {2}", fieldNames.Count, includeStepDefects.ToString(), defect.Count));
            return defect;
        }

        /// <summary>
        ///  Returns the fieldNames specified for the indicated Run events.
        /// </summary>
        /// <param name="runId">ID of Test instance run</param>
        /// <param name="fieldNames">List of fields to get from test instance run</param>
        /// <returns>A 'key, dictionary->value' of field names/values</returns>
        public Dictionary<string, string> GetRunFields(string runId, List<string> fieldNames)
        {
            // runId is converted with int.Parse. A null, non-numeric or out-of-range id throws
            // before the lookup runs.
            Dictionary<string, string>  values = _AP_Global._ALMSystemSupport.RunSystemEntitySupport.GetRunFields(int.Parse(runId), fieldNames);

            if (_AP_Global._autoLog) _AP_Global.AP_Helper.LogData(string.Format("AL:  Run.GetRunFields(# of Fields: {0}) for Run {1}", fieldNames.Count, runId));
            return values;
        }

        /// <summary>
        ///  Returns the fieldNames specified for the Steps under the current Run.
        /// </summary>
        /// <param name="fieldNames">List of fields to get from each step</param>
        /// <returns>A 'dictionary->dictionary' key=StepId, value = dictionary of field names/values</returns>
        public Dictionary<string, Dictionary<string, string>> GetStepFields(List<string> fieldNames)
        {
            // Returns the steps of the current run only. The keys are step ids.
            Dictionary<string, Dictionary<string, string>>      steps = _AP_Global._ALMSystemSupport.RunSystemEntitySupport.GetStepFields(fieldNames);

            if (_AP_Global._autoLog) _AP_Global.AP_Helper.LogData(string.Format("AL:  Run.GetStepFields(# of Fields: {0}) = # of Steps: {1}", fieldNames.Count, steps.Count));
            return steps;
        }

        /// <summary>
        ///  Parse the data for the current Runed instances tokens substituting the value of tokens found.
        ///  Note: this is different from _AP_Global.ParseTokens because the data will be parsed within the
        ///  current run.  If you call _AP_Global.ParseTokens any token that depend on the specific run
        ///  will be left unconvert because it is assumed you want to replace it at a different time or
        ///  in a different run instance.
        /// </summary>
        /// <param name="data">String to parse for Run Tokens</param>
        /// <returns>String with Run'ed tokens substituted by their current values</returns>
        public string ParseTokens(string data)
        {
            // Tokens are resolved through the ruleset's "Run" entity, so run-specific tokens are
            // filled in from the run in context.
            string val =_AP_Global._ALMSystemSupport.RulesetContext.GetRulesetEntity("Run").ParseTokens(data);

            if (_AP_Global._autoLog) _AP_Global.AP_Helper.LogData("AL:  Run.ParseTokens(\"" + data + "\") = '" + val + "'");
            return val;
        }

        /// <summary>
        ///  Set the value of the field for the current run.
        /// </summary>
        /// <param name="fieldName">Name of the field</param>
        /// <param name="newValue">New value for the field</param>
        /// <param name="force">Force update even if AP Field Property prevents the change</param>
        /// <returns>true = field updated / false = field not updated due to AP Field Properties</returns>
        public bool SetFieldValue(string fieldName, string newValue, bool force = false)
        {
            // Changes the current run without posting it.
            IRunSystemEntitySupport       runEntity = _AP_Global._ALMSystemSupport.RunSystemEntitySupport;

            // force bypasses the permission check. Otherwise false means the value was left
            // unchanged.
            if (force || runEntity.FieldCanChange(fieldName, newValue))
            {
                runEntity.SetFieldValue(fieldName, newValue);
                return true;
            }
            return false;
        }

        /// <summary>
        ///  Set the value of the field for the indicated run.
        /// </summary>
        /// <param name="runId">Run ID of Run</param>
        /// <param name="fieldName">Name of the field</param>
        /// <param name="newValue">New value for the field</param>
        /// <param name="force">Force update even if AP Field Property prevents the change</param>
        /// <returns>true = field updated / false = field not updated due to AP Field Properties</returns>
        public bool SetFieldValue(string runId, string fieldName, string newValue, bool force = false)
        {
            // Points the shared run support at runId, then restores the previous state on both
            // return paths.
            IRunSystemEntitySupport       runEntity = _AP_Global._ALMSystemSupport.RunSystemEntitySupport;

            // StashState must come before AlmOtaSetup, or the script's current run would be lost.
            runEntity.StashState();
            runEntity.AlmOtaSetup(runId, false);

            if (force || runEntity.FieldCanChange(fieldName, newValue))
            {
                runEntity.SetFieldValue(fieldName, newValue);
                // Posted because runId may not be the current run, and after the stash is
                // recovered nothing else would save it.
                runEntity.Post("Run", false);
                runEntity.RecoverStash();
                return true;
            }
            runEntity.RecoverStash();
            return false;
        }

        /// <summary>
        ///  Set the value of the field for the indicated run step.
        /// </summary>
        /// <param name="stepId">StepId of run</param>
        /// <param name="fieldName">Name of the field</param>
        /// <param name="newValue">New value for the field</param>
        /// <param name="force">Force update even if AP Field Property prevents the change</param>
        /// <returns>true = field updated / false = field not updated due to AP Field Properties</returns>
        public bool SetStepFieldValue(string stepId, string fieldName, string newValue, bool force = false)
        {
            IRunSystemEntitySupport       runEntity = _AP_Global._ALMSystemSupport.RunSystemEntitySupport;
            // Step setup lives on the concrete RunSystemEntitySupport's AlmRunData, so the cast is
            // required. Another implementation makes it throw InvalidCastException.
            IAlmRunData                   runApiData = ((RunSystemEntitySupport)runEntity).AlmRunData;

            runEntity.StashState();
            // Finds the step by id only, under the run currently in context.
            runApiData.AlmRunStepSetup(stepId, false);

            // The check goes through runEntity, but the write and the post below go through
            // runApiData, which was obtained from runEntity.
            if (force || runEntity.FieldCanChange(fieldName, newValue))
            {
                runApiData.SetFieldValue(fieldName, newValue);
                // Posted as "Step". The second argument is true here, while every other Post call
                // in this file passes false.
                runApiData.Post("Step", true);
                // Restores the current run on the success path. The refused path below also
                // restores it.
                runEntity.RecoverStash();
                return true;
            }
            runEntity.RecoverStash();
            return false;
        }

        /// <summary>
        ///  Set the value of the field for the indicated step in the indicated run.
        /// </summary>
        /// <param name="runId">Run ID of run</param>
        /// <param name="stepId">StepId of run</param>
        /// <param name="fieldName">Name of the field</param>
        /// <param name="newValue">New value for the field</param>
        /// <param name="force">Force update even if AP Field Property prevents the change</param>
        /// <returns>true = field updated / false = field not updated due to AP Field Properties</returns>
        public bool SetStepFieldValue(string runId, string stepId, string fieldName, string newValue, bool force = false)
        {
            IRunSystemEntitySupport       runEntity = _AP_Global._ALMSystemSupport.RunSystemEntitySupport;
            IAlmRunData                   runApiData = ((RunSystemEntitySupport)runEntity).AlmRunData;

            runEntity.StashState();
            // Selects both the run and the step within it, so the step need not belong to the
            // current run.
            runApiData.AlmRunSetup(runId, stepId, false);

            if (force || runEntity.FieldCanChange(fieldName, newValue))
            {
                runEntity.SetFieldValue(fieldName, newValue);
                // Posted as "Step" before recovery, while the support object still points at
                // stepId.
                runEntity.Post("Step", false);
                runEntity.RecoverStash();
                return true;
            }
            runEntity.RecoverStash();
            return false;
        }

        /// <summary>
        /// Test if the user specified has an active signature.
        /// </summary>
        /// <param name="userName">User to check</param>
        /// <param name="activeSigsOnly">True = signatures must be active, false = include inactive signatures</param>
        /// <param name="ignoreMeanings">A string with a list of meanings this comparison should ignore, each pair seperated by a newline (char(10))</param>
        /// <returns>True = signature exists, False = no signature</returns>
        public bool UserHasSignature(string userName, bool activeSigsOnly, string ignoreMeanings)
        {
            // Checked against the run support object rather than the test set or defect support
            // object.
            bool foundSig = _AP_Global._ALMSystemSupport.RunSystemEntitySupport.HasSignature(userName, activeSigsOnly, ignoreMeanings);

            if (_AP_Global._autoLog) _AP_Global.AP_Helper.LogData("AL:  Run.UserHasSignature(\"" + userName + "\", " + activeSigsOnly.ToString() + ", \"" + ignoreMeanings + "\") = '" + foundSig.ToString() + "'");
            return foundSig;
        }
    }

    /// <summary>
    /// Script-facing wrapper for the current defect. It uses the shared DefectSystemEntitySupport,
    /// with the same stash and restore pattern as the other wrappers.
    /// </summary>
    public class ScriptDefect
    {
        AP_Global _AP_Global = null;

        public ScriptDefect(AP_Global apGlobal)
        {
            _AP_Global = apGlobal;
        }

        /// <summary>
        /// Removes the required flag from the field on the current defect.
        /// </summary>
        public void ClearFieldReqd(string fldName, bool ignoreError = true)
        {
            IDefectSystemEntitySupport  defEntity = _AP_Global._ALMSystemSupport.DefectSystemEntitySupport;
            defEntity.ClearFieldReqd(fldName, ignoreError);
        }

        /// <summary>
        /// Marks the field as required on the current defect.
        /// </summary>
        public void SetFieldReqd(string fldName, bool ignoreError = true)
        {
            IDefectSystemEntitySupport  defEntity = _AP_Global._ALMSystemSupport.DefectSystemEntitySupport;
            defEntity.SetFieldReqd(fldName, ignoreError);
        }

        /// <summary>
        ///  Returns the fieldNames specified for the indicated defect.
        /// </summary>
        /// <param name="defectId">ID of Defect</param>
        /// <param name="fieldNames">List of fields to get from defect</param>
        /// <returns>A 'key, dictionary->value' of field names/values</returns>
        public Dictionary<string, string> GetDefectFields(string defectId, List<string> fieldNames)
        {
            // defectId is converted with int.Parse. A null, non-numeric or out-of-range id throws
            // before the lookup runs.
            Dictionary<string, string>  values = _AP_Global._ALMSystemSupport.DefectSystemEntitySupport.GetDefectFields(int.Parse(defectId), fieldNames);

            if (_AP_Global._autoLog) _AP_Global.AP_Helper.LogData(string.Format("AL:  Defect.GetDefectFields(# of Fields: {0}) for Defect {1}", fieldNames.Count, defectId));
            return values;
        }

        /// <summary>
        ///  Return the value of the field for the current defect.
        /// </summary>
        /// <param name="fieldName">Name of the field</param>
        /// <returns>value of the field</returns>
        public string GetFieldValue(string fieldName)
        {
            string  val = _AP_Global._ALMSystemSupport.DefectSystemEntitySupport.GetFieldValue(fieldName);

            if (_AP_Global._autoLog) _AP_Global.AP_Helper.LogData("AL:  Defect.GetFieldValue(\"" + fieldName + "\") = '" + val + "'");
            return val;
        }

        /// <summary>
        ///  Parse the data for the current Defected instances tokens substituting the value of tokens found.
        ///  Note: this is different from _AP_Global.ParseTokens because the data will be parsed within the
        ///  current defect.  If you call _AP_Global.ParseTokens any token that depend on the specific defect
        ///  will be left unconvert because it is assumed you want to replace it at a different time or
        ///  in a different defect instance.
        /// </summary>
        /// <param name="data">String to parse for Defect Tokens</param>
        /// <returns>String with Defect'ed tokens substituted by their current values</returns>
        public string ParseTokens(string data)
        {
            // Tokens are resolved through the ruleset's "Defect" entity.
            string val =_AP_Global._ALMSystemSupport.RulesetContext.GetRulesetEntity("Defect").ParseTokens(data);

            if (_AP_Global._autoLog) _AP_Global.AP_Helper.LogData("AL:  Defect.ParseTokens(\"" + data + "\") = '" + val + "'");
            return val;
        }

        /// <summary>
        ///  Set the value of the field for the current defect.
        /// </summary>
        /// <param name="fieldName">Name of the field</param>
        /// <param name="newValue">New value for the field</param>
        /// <param name="force">Force update even if AP Field Property prevents the change</param>
        /// <returns>true = field updated / false = field not updated due to AP Field Properties</returns>
        public bool SetFieldValue(string fieldName, string newValue, bool force = false)
        {
            // Changes the current defect without posting it.
            IDefectSystemEntitySupport       defectEntity = _AP_Global._ALMSystemSupport.DefectSystemEntitySupport;

            // force skips FieldCanChange. Otherwise false means nothing was written.
            if (force || defectEntity.FieldCanChange(fieldName, newValue))
            {
                defectEntity.SetFieldValue(fieldName, newValue);
                return true;
            }
            return false;
        }

        /// <summary>
        ///  Set the value of the field for the indicated defect.
        /// </summary>
        /// <param name="defectId">Defect ID of Defect</param>
        /// <param name="fieldName">Name of the field</param>
        /// <param name="newValue">New value for the field</param>
        /// <param name="force">Force update even if AP Field Property prevents the change</param>
        /// <returns>true = field updated / false = field not updated due to AP Field Properties</returns>
        public bool SetFieldValue(string defectId, string fieldName, string newValue, bool force = false)
        {
            // Points the shared defect support at defectId, then restores the previous state on
            // both return paths.
            IDefectSystemEntitySupport       defectEntity = _AP_Global._ALMSystemSupport.DefectSystemEntitySupport;

            // Saved before setup, so that the script's current defect comes back afterwards.
            defectEntity.StashState();
            defectEntity.AlmOtaSetup(defectId, false);

            if (force || defectEntity.FieldCanChange(fieldName, newValue))
            {
                defectEntity.SetFieldValue(fieldName, newValue);
                // Posted before RecoverStash, while still pointed at defectId. The entity name
                // passed to Post is "Defect".
                defectEntity.Post("Defect", false);
                defectEntity.RecoverStash();
                return true;
            }
            // Refused path: nothing was written, and the stash is still restored.
            defectEntity.RecoverStash();
            return false;
        }

        /// <summary>
        /// Test if the user specified has an active signature.
        /// </summary>
        /// <param name="userName">User to check</param>
        /// <param name="activeSigsOnly">True = signatures must be active, false = include inactive signatures</param>
        /// <param name="ignoreMeanings">A string with a list of meanings this comparison should ignore, each pair seperated by a newline (char(10))</param>
        /// <returns>True = signature exists, False = no signature</returns>
        public bool UserHasSignature(string userName, bool activeSigsOnly, string ignoreMeanings)
        {
            // Checked against the defect support object. ignoreMeanings is passed on unchanged.
            bool foundSig = _AP_Global._ALMSystemSupport.DefectSystemEntitySupport.HasSignature(userName, activeSigsOnly, ignoreMeanings);

            if (_AP_Global._autoLog) _AP_Global.AP_Helper.LogData("AL:  Defect.UserHasSignature(\"" + userName + "\", " + activeSigsOnly.ToString() + ", \"" + ignoreMeanings + "\") = '" + foundSig.ToString() + "'");
            return foundSig;
        }
    }
}
