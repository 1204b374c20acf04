/*
 * Clones the selected test set folder, then walks the cloned tree depth first. Each test set in it
 * is set up, run through the configured clone consequences, posted and recorded as a success or an
 * error message. Commit performs the clone and stores the source and new folder ids as local
 * ruleset variables. It then starts the recursive ProcessClonedChildren at the new folder. The
 * thread-static message lists are shared by every recursion level. Commit recreates them first
 * and, in its finally block, posts them with a count in their category and sets the source folder
 * back up.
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
    public class CloneTestSetFolderConsequence : AbstractConsequence
    {
        public const string SHORT_DESC = "Clone Test Set Folder";
        public const string LONG_DESC = "Clone the currently selected test set folder.";

        public const string PARAM_CloneConsequences = "cloneConsequences";
        public const string PARAM_SourceTestSetFolderIdVariable = "sourceTestSetFolderIdVariable";
        public const string PARAM_ClonedTestSetFolderIdVariable = "clonedTestSetFolderIdVariable";

        private static log4net.ILog _logger = log4net.LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

        /// <summary>
        /// Filled by ProcessClonedChildren at every level and read only in Commit's finally block.
        /// Each thread has its own copy, created anew at the start of Commit.
        /// </summary>
        [ThreadStatic]
        private static List<PostProcessMessage> errorMessages;

        [ThreadStatic]
        private static List<PostProcessMessage> successMessages;

        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            // Only the entity type is checked and the system argument is ignored, so this is
            // offered for "TestSet" entities.
            return rulesetEntityType == "TestSet";
        }

        public CloneTestSetFolderConsequence()
        {
            RegisterParam(PARAM_SourceTestSetFolderIdVariable, "CloneSourceTestSetFolderId", "Source Test Set Folder Id Variable", ParamEditorType.TEXTBOX, ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_ClonedTestSetFolderIdVariable, "CloneNewTestSetFolderId", "Cloned Test Set Id Variable", ParamEditorType.TEXTBOX, ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_CloneConsequences, "", "Cloned Test Sets Consequences", ParamEditorType.CONSEQUENCELIST, ParamBlankAction.IgnoreBlank);
        }

        public override string ToString()
        {
            return SHORT_DESC;
        }

        public override void PreCommit()
        {
            ITestSetSystemEntitySupport tSupport = (ITestSetSystemEntitySupport)RulesetEntity.SystemEntitySupport;

            // Commit reads the selected folder's id with GetEntityId, so an empty selection is
            // rejected here before anything is cloned.
            if (!tSupport.IsEntitySelected("TestLabFolder"))
            {
                UIActionResponseException ex = UIActionResponseException.CreateFailedShowMessage("Clone Test Set Folder Failed", "No test set folder selected for clone.");
                _logger.Warn(ex.Message, ex);
                throw ex;
            }
        }

        public override void Commit()
        {
            ITestSetSystemEntitySupport tSupport = (ITestSetSystemEntitySupport)RulesetEntity.SystemEntitySupport;

            errorMessages = new List<PostProcessMessage>();
            successMessages = new List<PostProcessMessage>();

            // Captured before cloning so the finally block can set the source folder back up after
            // the walk.
            string sourceFolderId = tSupport.GetEntityId("TestLabFolder");
            string newFolderId;
            //Clone test folder
            try
            {
                newFolderId = tSupport.Clone("TestLabFolder");
            }
            catch (Exception ex)
            {
                // A clone failure becomes a UI message with the message, the inner message (or ""
                // if absent) and the full exception text. The id variables are not set in that
                // case.
                string innerEx = (ex.InnerException == null) ? "" : ex.InnerException.Message;

                UIActionResponseException uiEx = UIActionResponseException.CreateFailedShowMessage(
                    "Clone Test Set Folder Failed",
                    ex.Message,
                    innerEx,
                    ex.ToString(), ex);

                throw uiEx;
            }

            //Set Id Variables if provided
            string sourceIdVarName = GetParamValue(PARAM_SourceTestSetFolderIdVariable);
            string clonedIdVarName = GetParamValue(PARAM_ClonedTestSetFolderIdVariable);
            // Stored before any child is processed, so the clone consequences can already see both
            // ids in the context.
            RulesetEntity.RulesetContext.SetVariable(sourceIdVarName, sourceFolderId, RulesetVarType.Local);
            RulesetEntity.RulesetContext.SetVariable(clonedIdVarName, newFolderId, RulesetVarType.Local);

            // The clone id must be numeric for long.Parse, because the recursion takes folder ids
            // as longs.
            long rootClonedFidLong = long.Parse(newFolderId); //for use in the recusieve calls to process the entities under the clone

            List<IConsequence> cloneConsequences = (List<IConsequence>)GetParamExtData(PARAM_CloneConsequences);

            //We don't want to parse the clone fields - yes, there is a chance that something weird will happen in the lost process clone as we re-parse variables, but those should have been parsed
            //in the description field (rich text lookups etc for each test set). This is actually preferable anyway since the text was parsed at runtime, and we want the commited value to capture that

            try
            {
                // Any exception escaping the recursion stops the rest of the walk and adds one
                // extra error message. Messages already gathered are posted anyway.
                ProcessClonedChildren(tSupport, rootClonedFidLong, @".\", cloneConsequences);
            }
            catch (Exception ex)
            {
                errorMessages.Add(new PostProcessMessage("Error During Clone", "There was an error during post-clone process: " + ex.Message, ""));
                _logger.Error("Error during Clone of Test Set Folder: " + ex.Message, ex);
            }
            finally
            {
                // Computed once before the loops, so all messages in a list share one category.
                // For example, two successes give "Clone Success (Count: 2)".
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
                tSupport.AlmOtaTestLabFolderSetup(sourceFolderId, false);
            }
        }



        /// <summary>
        /// Lists the children of parentId and sets that folder up to read its name and path. It
        /// handles its test sets, then recurses into each subfolder with the extended path.
        /// </summary>
        void ProcessClonedChildren(ITestSetSystemEntitySupport testSetSupport, long parentId, string folderPath, List<IConsequence> cloneConsequences)
        {
            //Get Subfolders
            ITestSetTreeItems items = testSetSupport.GetTestLabChildren(parentId);

            //Setup Test Folder Node
            testSetSupport.AlmOtaTestLabFolderSetup(parentId.ToString(),  false);

            // Read after the folder setup so they belong to the folder at parentId. The full path
            // is taken once and reused in every test set message of this folder.
            string currFoldeName = RulesetEntity.GetFieldValue("CF_ITEM_NAME");
            string currentFolderFullPath = testSetSupport.GetPath();
            // With a root named Lab and a subfolder Run, the path grows from .\ to .\Lab\ and then
            // .\Lab\Run\.
            folderPath = folderPath + currFoldeName + @"\";


            //Process Tests
            foreach (ITestSetItem testSetItem in items.TestSetItems)
            {
                // Test sets are not checked out or in. Consequence and post failures are caught
                // separately, so a failed consequence still lets the test set be posted and the
                // loop always continues.
                bool hasErrors = false;
                string errorDesc = "";
                //Setup Test Node
                testSetSupport.AlmOtaTestSetSetup(testSetItem.Id.ToString(), null, false);

                //This has no Check out functionality, so can't use ISystemEntitySupportLockable

                //Run clone consequences
                try
                {
                    ConsequenceUtil.RunCsqs(cloneConsequences);
                }
                catch (Exception ex)
                {
                    hasErrors = true;
                    errorDesc += "\r\nError running consequences: " + ex.Message;
                    _logger.Error("Error running consequences during clone of test set folder: " + ex.Message, ex);
                }


                //Post Test
                try
                {
                    testSetSupport.Post("TestSet", false);   //Don't re-checkout
                }
                catch (Exception ex)
                {
                    hasErrors = true;
                    errorDesc += "\r\nError posting test set: " + ex.Message;
                    _logger.Error("Error posting test set during clone of test set folder: " + ex.Message, ex);
                }

                //####### No Check In of Test Sets as Test Set tree doesn't use check out/check in


                //Generate Output Message
                string testSetName = RulesetEntity.GetFieldValue("CY_CYCLE");
                // A test set named S1 under Run gets the title .\Lab\Run\S1. Its name is read
                // after posting, from the test set still set up.
                string error_path = folderPath + testSetName;
                string error_desc = "Test Set ID: " + testSetItem.Id.ToString()
                    + "\r\n" + "Test Set Name: " + testSetName
                    + "\r\n" + "Full Path: " + currentFolderFullPath;

                // Both outcomes use the same description, and only an error appends the collected
                // failure lines.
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

            //Process Test Sunfolders (recursive)
            foreach (ITestLabFolderItem folderItem in items.TestLabFolderItems)
            {
                // Passes the extended folderPath, so each subfolder's name is appended below its
                // parent's.
                ProcessClonedChildren(testSetSupport, folderItem.Id, folderPath, cloneConsequences);
            }

        }

    }
}
