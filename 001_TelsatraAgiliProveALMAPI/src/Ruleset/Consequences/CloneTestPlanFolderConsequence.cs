/*
 * Clones the selected test plan folder, then walks the cloned tree depth first: each test is set
 * up, checked out where possible, run through the configured clone consequences, posted and
 * recorded as a success or an error message. Commit does the clone and stores the source and new
 * folder ids as local ruleset variables. It then passes the new folder id to the recursive
 * ProcessClonedChildren. The two thread-static lists gather messages across the whole recursion.
 * Commit resets them first and, in its finally block, posts them with a count in their category
 * and sets the source folder back up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using log4net;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.System;
using Telsatra.AgiliProve.Core.API.Models;
using Telsatra.AgiliProve.Core.Ruleset.Consequences;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Consequences
{
    public class CloneTestPlanFolderConsequence : AbstractConsequence
    {
        public const string SHORT_DESC = "Clone Test Plan Folder";
        public const string LONG_DESC = "Clone the currently selected test plan folder.";

        public const string PARAM_CloneConsequences = "cloneConsequences";
        public const string PARAM_SourceTestPlanFolderIdVariable = "sourceTestPlanFolderIdVariable";
        public const string PARAM_ClonedTestPlanFolderIdVariable = "clonedTestPlanFolderIdVariable";

        private static log4net.ILog _logger = log4net.LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

        /// <summary>
        /// Each thread has its own list. ProcessClonedChildren appends to it at every recursion
        /// level, so Commit must create it before the recursion starts.
        /// </summary>
        [ThreadStatic]
        private static List<PostProcessMessage> errorMessages;

        [ThreadStatic]
        private static List<PostProcessMessage> successMessages;

        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            // Only the entity type is checked and the system argument is ignored, so this is
            // offered for "Test" entities in any system.
            return rulesetEntityType == "Test";
        }

        public CloneTestPlanFolderConsequence()
        {
            RegisterParam(PARAM_SourceTestPlanFolderIdVariable, "CloneSourceTestPlanFolderId", "Source Test Folder Id Variable", ParamEditorType.TEXTBOX, ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_ClonedTestPlanFolderIdVariable, "CloneNewTestPlanFolderId", "Cloned Test Folder Id Variable", ParamEditorType.TEXTBOX, ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_CloneConsequences, "", "Cloned Test Plan Consequences", ParamEditorType.CONSEQUENCELIST, ParamBlankAction.IgnoreBlank);
        }

        public override string ToString()
        {
            return SHORT_DESC;
        }

        public override void PreCommit()
        {
            ITestSystemEntitySupport tSupport = (ITestSystemEntitySupport)RulesetEntity.SystemEntitySupport;

            // Commit reads the selected folder's id with GetEntityId, so this check stops the run
            // before anything is cloned.
            if (!tSupport.IsEntitySelected("TestFolder"))
            {
                UIActionResponseException ex = UIActionResponseException.CreateFailedShowMessage("Clone Test Plan Folder Failed", "No test plan folder selected for clone.");
                _logger.Warn(ex.Message, ex);
                throw ex;
            }
        }

        public override void Commit()
        {
            ITestSystemEntitySupport tSupport = (ITestSystemEntitySupport)RulesetEntity.SystemEntitySupport;
            
            errorMessages = new List<PostProcessMessage>();
            successMessages = new List<PostProcessMessage>();

            // Read before Clone because the finally block needs it to set the source folder back
            // up after the cloned tree has been walked.
            string sourceFolderId = tSupport.GetEntityId("TestFolder");
            string newFolderId;
            //Clone test folder
            try
            {
                newFolderId = tSupport.Clone("TestFolder");
            }
            catch (Exception ex)
            {
                // A clone failure is rethrown as a UI message carrying the message, the inner
                // message (or "" if there is none) and the full exception text. Nothing has been
                // written to the ruleset context yet.
                string innerEx = (ex.InnerException == null) ? "" : ex.InnerException.Message;

                UIActionResponseException uiEx = UIActionResponseException.CreateFailedShowMessage(
                    "Clone Test Plan Folder Failed",
                    ex.Message,
                    innerEx,
                    ex.ToString(), ex);

                throw uiEx;
            }

            //Set Id Variables if provided
            string sourceIdVarName = GetParamValue(PARAM_SourceTestPlanFolderIdVariable);
            string clonedIdVarName = GetParamValue(PARAM_ClonedTestPlanFolderIdVariable);
            // Set before the children are processed, so both ids are already in the context when
            // the clone consequences run.
            RulesetEntity.RulesetContext.SetVariable(sourceIdVarName, sourceFolderId, RulesetVarType.Local);
            RulesetEntity.RulesetContext.SetVariable(clonedIdVarName, newFolderId, RulesetVarType.Local);

            // The clone id must be a numeric string for long.Parse, because ProcessClonedChildren
            // takes folder ids as longs.
            long rootClonedFidLong = long.Parse(newFolderId); //for use in the recusieve calls to process the entities under the clone

            List<IConsequence> cloneConsequences = (List<IConsequence>)GetParamExtData(PARAM_CloneConsequences);

            //We don't want to parse the clone fields - yes, there is a chance that something weird will happen in the lost process clone as we re-parse variables, but those should have been parsed
            //in the description field (rich text lookups etc for each test). This is actually preferable anyway since the text was parsed at runtime, and we want the commited value to capture that

            try
            {
                // Any exception that escapes the recursion ends the walk where it happened and
                // adds one extra error message. Messages gathered before that point are still
                // posted.
                ProcessClonedChildren(tSupport, rootClonedFidLong, @".\", cloneConsequences);
            }
            catch (Exception ex)
            {
                errorMessages.Add(new PostProcessMessage("Error During Clone", "There was an error during post-clone process: " + ex.Message, ""));
                _logger.Error("Error during Clone of Test Plan Folder: " + ex.Message,ex);
            }
            finally
            {
                // Counts are taken once before posting, so every message in a list gets the same
                // category. For example, three failed tests give "Clone Errors (Count: 3)".
                string resultErrorDesc = string.Format("Clone Errors (Count: {0})", errorMessages.Count());
                string resultSucccessDesc = string.Format("Clone Success (Count: {0})", successMessages.Count());
                foreach (PostProcessMessage msg in errorMessages)
                {
                    msg.Category = resultErrorDesc;
                    RulesetEntity.RulesetContext.AddPostProcessingMessage(msg);
                }

                foreach (PostProcessMessage msg in successMessages)
                {
                    msg.Category = resultSucccessDesc;
                    RulesetEntity.RulesetContext.AddPostProcessingMessage(msg);
                }

                //Restore Ruleset Environment to clone source
                tSupport.AlmOtaTestFolderSetup(sourceFolderId,false);
            }
        }


        /// <summary>
        /// Lists the children of parentId and sets that folder up to read its name and path. It
        /// handles each test, then recurses into each subfolder. Tests come before subfolders.
        /// </summary>
        void ProcessClonedChildren(ITestSystemEntitySupport testSupport, 
            long parentId, 
            string folderPath,
            List<IConsequence> cloneConsequences)
        {
            //Get Subfolders
            ITestTreeItems items = testSupport.GetTestPlanChildren(parentId);

            //Setup Test Folder Node
            testSupport.AlmOtaTestFolderSetup(parentId.ToString(), false);

            // Read after the folder setup so they describe the folder at parentId. The full path
            // is captured once and reused for every test message in this folder.
            string currFoldeName = RulesetEntity.GetFieldValue("AL_DESCRIPTION");
            string currentFolderFullPath = testSupport.GetPath();
            // With a root folder named Root and a subfolder Sub, the path grows from .\ to .\Root\
            // and then .\Root\Sub\.
            folderPath = folderPath + currFoldeName + @"\";


            //Process Tests
            foreach (ITestItem testItem in items.TestItems)
            {
                // Consequence failures and post failures are caught separately. A failed
                // consequence still lets the test be posted, and one test's errors never stop the
                // loop. Check-in happens only if this run's CheckOut reported a checkout.
                bool hasErrors = false;
                string errorDesc = "";
                //Setup Test Node
                testSupport.AlmOtaTestSetup(testItem.Id.ToString(), null, null, null, false);

                //Check out if we can.
                bool wasCheckedOut;
                ((ISystemEntitySupportLockable)testSupport).CheckOut("Clone Process", true, out wasCheckedOut);

                //Run clone consequences
                try
                {
                    ConsequenceUtil.RunCsqs(cloneConsequences);
                }
                catch (Exception ex)
                {
                    hasErrors = true;
                    errorDesc += "\r\nError running consequences: " + ex.Message;
                    _logger.Error("Error running consequences during clone of test plan folder: " + ex.Message, ex);
                }


                //Post Test
                try
                {
                    testSupport.Post("Test", false);   //Don't re-checkout
                }
                catch (Exception ex)
                {
                    hasErrors = true;
                    errorDesc += "\r\nError posting test: " + ex.Message;
                    _logger.Error("Error posting test during clone of test plan folder: " + ex.Message, ex);
                }

                //Check Test back in if we've checked it out before
                if (wasCheckedOut)
                {
                    ((ISystemEntitySupportLockable)testSupport).CheckIn("Clone Process", true);
                }


                //Generate Output Message
                string testName = RulesetEntity.GetFieldValue("TS_NAME");
                // A test named T1 in Sub gets the title .\Root\Sub\T1. The name is read after
                // posting and check-in, from the test node still set up.
                string error_path = folderPath + testName;
                string error_desc = "Test ID: " + testItem.Id.ToString() 
                    + "\r\n" + "Test Set Name: " + testName 
                    + "\r\n" + "Full Path: " + currentFolderFullPath;

                if (hasErrors)
                {
                    error_desc += errorDesc;
                    errorMessages.Add(new PostProcessMessage(error_path, error_desc, ""));
                }
                else
                {
                    successMessages.Add(new PostProcessMessage(error_path, error_desc, ""));
                }
            }

            foreach (ITestFolderItem folderItem in items.TestFolderItems)
            {
                // Passes the already extended folderPath, so each subfolder's name is appended
                // below its parent's.
                ProcessClonedChildren(testSupport, folderItem.Id, folderPath, cloneConsequences);
            }

        }

    }
}
