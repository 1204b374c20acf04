/*
 * Reads, queries and updates ALM test lab entities through the OTA COM API: test instance fields
 * and IDs, available ruleset actions, which entity is currently held, folder moves, posting edits
 * and mailing a test set. Most members work on the shared fields otaTestSet, otaTSTest,
 * otaTestLabFolder and isNewTestLabFolder, so their results depend on which entity is currently
 * loaded. GetUIActions runs a setup call first so that testSetRulesetEntity reflects the requested
 * entity before its actions are checked. SendEmail either queues one message for all recipients or
 * mails the test set directly in batches of at most maxCount recipients.
 */
using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Models;
using Mercury.TD.Client.Ota.QC9;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmTestSetData : IAlmTestSetData, ISystemEntitySupportLockable
    {
        /// <summary>
        /// Builds a map from each test instance ID in the given test set to its requested field
        /// values as strings. The test set is looked up by ID on the connection rather than taken
        /// from otaTestSet, and a missing set is logged and raised as ArgumentException. A name
        /// repeated in fieldNames makes Dictionary.Add throw.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> GetTSTestFields(int testSetId, List<string> fieldNames)
        {
            _logger.Trace(() => $"GetTSTestFields::testSetId({testSetId})  fieldNames({fieldNames})");

            TestSetFactory tsFact = (TestSetFactory)_almHelper.otaTDConn.TestSetFactory;
            TestSet testSet = (TestSet)tsFact[testSetId];
            if (testSet == null)
            {
                ArgumentException ex = new ArgumentException(string.Format("Unable to find test set ID <{0}>", testSetId), "testSetId");
                _logger.Error(ex.Message, ex);
                throw ex;
            }

            Dictionary<string, Dictionary<string, string>> result = new Dictionary<string, Dictionary<string, string>>();
            List tsTestList = ((TSTestFactory)testSet.TSTestFactory).NewList("");
            // The OTA List is indexed from 1, so the loop runs from 1 to Count inclusive.
            for (int i = 1; i <= tsTestList.Count; i++)
            {
                TSTest tsTest = (TSTest)tsTestList[i];
                Dictionary<string, string> fields = new Dictionary<string, string>();
                foreach (string fieldName in fieldNames)
                {
                    dynamic value = tsTest[fieldName];
                    // A null field value is stored as an empty string, so every instance has an
                    // entry for every requested name.
                    if (value != null)
                    {
                        fields.Add(fieldName, _almHelper.GetFieldStringRepresentation(value));
                    }
                    else
                    {
                        fields.Add(fieldName, "");
                    }
                }
                result.Add(tsTest.ID.ToString(), fields);
            }
            return result;
        }

        /// <summary>
        /// Unlike GetTSTestFields, this reads from the currently selected otaTestSet and throws
        /// InvalidOperationException when none is held.
        /// </summary>
        public List<string> GetTSTestIds()
        {
            _logger.Trace(() => $"GetTSTestIds::");

            if (otaTestSet == null)
            {
                InvalidOperationException ex = new InvalidOperationException("No test set selected to retrieve test instance IDs.");
                _logger.Error(ex.Message, ex);
                throw ex;
            }

            TSTestFactory tsTestFact = otaTestSet.TSTestFactory;
            // Uses the same "[force_refresh]" filter as FolderHasContents.
            List tsTestList = tsTestFact.NewList("[force_refresh]");
            List<string> ids = new List<string>();
            foreach (TSTest tsTest in tsTestList)
            {
                ids.Add(tsTest.ID);
            }
            return ids;
        }

        /// <summary>
        /// Loads the requested entity first, then returns only the actions whose CheckRules(false)
        /// passes. An unknown entityType throws before any setup runs. A null almId becomes an
        /// empty string through Nullable.ToString.
        /// </summary>
        public List<IUIAction> GetUIActions(string entityType, long? almId)
        {
            _logger.Trace(() => $"GetUIActions::entityType({entityType})  almId({almId})");

            switch (entityType)
            {
                case "TestSet":
                    AlmTestSetSetup(almId.ToString(), "", true);
                    break;
                case "TestLabFolder":
                    AlmTestLabFolderSetup(almId.ToString(), true);
                    break;
                default:
                    throw new ArgumentException("Invalid Entity Type : entType<" + entityType + ">", "entType");
            }

            List<IUIAction> uiActions = new List<IUIAction>();
            // testSetRulesetEntity is read after setup, so the setup call must come first.
            foreach (IAction action in testSetRulesetEntity.ActionList)
            {
                if (action.ExecutableSupport.CheckRules(false))
                {
                    uiActions.Add(new UIAction() { Name = action.Name, DisplayText = action.DisplayText });
                }
            }
            return uiActions;
        }

        /// <summary>
        /// Returns an empty string while a new test lab folder is pending, otherwise the held test
        /// set's ID. SendEmail passes this value to the queue.
        /// </summary>
        public string Id
        {
            get
            {
                return (isNewTestLabFolder ? "" : otaTestSet.ID.ToString());
            }
        }

        /// <summary>
        /// Treats the test set as the default sub-entity.
        /// </summary>
        public bool IsEntitySelected()
        {
            _logger.Trace(() => $"IsEntitySelected::");

            return IsEntitySelected("TestSet");
        }

        /// <summary>
        /// Reports whether the OTA object for the given sub-entity is currently held. Unknown names
        /// throw ArgumentException.
        /// </summary>
        public bool IsEntitySelected(string subEntityType)
        {
            _logger.Trace(() => $"IsEntitySelected::subEntityType({subEntityType})");

            switch (subEntityType)
            {
                case "TestSet":
                    return otaTestSet != null;
                case "TSTest":
                    return otaTSTest != null;
                case "TestLabFolder":
                    return otaTestLabFolder != null;
                default:
                    throw new ArgumentException("Invalid Entity Type : entType<" + subEntityType + ">", "entType");
            }
        }

        /// <summary>
        /// A folder that is only pending creation still counts as a folder.
        /// </summary>
        public bool IsFolder()
        {
            _logger.Trace(() => $"IsFolder::");

            return (otaTestLabFolder != null || isNewTestLabFolder);
        }

        /// <summary>
        /// Reports false when no folder is held. Child test sets are checked before subfolders, so
        /// the second list is fetched only when the first is empty.
        /// </summary>
        public bool FolderHasContents()
        {
            _logger.Trace(() => $"FolderHasContents::");

            if (otaTestLabFolder == null) return false;

            TestSetFactory tsFact = (TestSetFactory)otaTestLabFolder.TestSetFactory;
            if (tsFact.NewList("[force_refresh]").Count > 0) return true;

            TestLabFolderFactory folderFact = (TestLabFolderFactory)otaTestLabFolder.TestLabFolderFactory;
            return folderFact.NewList("[force_refresh]").Count > 0;
        }

        /// <summary>
        /// Works on any test set ID, independent of the held otaTestSet. The folder ID goes through
        /// Int32.Parse, so non-numeric input throws FormatException before anything is changed. The
        /// move is posted immediately.
        /// </summary>
        public void MoveToFolder(string testSetId, string folderId)
        {
            _logger.Trace(() => $"MoveToFolder::testSetId({testSetId})  folderId({folderId})");

            TDConnection connection = _almHelper.otaTDConn as TDConnection;
            TestSetFactory tsFact = connection.TestSetFactory;
            dynamic ts = tsFact[testSetId];
            TestSetTreeManager tsFoldMgr = connection.TestSetTreeManager;
            dynamic fol = tsFoldMgr[Int32.Parse(folderId)];
            ts.TestSetFolder = fol;
            ts.Post();
        }

        /// <summary>
        /// Reads otaTestSet with no null check, so a test set must be loaded.
        /// </summary>
        public string Name
        {
            get
            {
                return otaTestSet.Name;
            }
        }

        /// <summary>
        /// This method should only be called if we have the lock
        /// </summary>
        public void Post(string subEntityType = null, bool keepLocked = false)
        {
            _logger.Trace(() => $"Post::subEntityType({subEntityType})  keepLocked({keepLocked})");

            // A null subEntityType posts the test set. When keepLocked is set, LockObject is
            // called again right after Post on the same object.
            switch (subEntityType)
            {
                case null:
                case "TestSet":
                    otaTestSet.Post();
                    if (keepLocked) otaTestSet.LockObject();
                    break;
                case "TSTest":
                    otaTSTest.Post();
                    if (keepLocked) otaTSTest.LockObject();
                    break;
                case "TestLabFolder":
                    otaTestLabFolder.Post();
                    if (keepLocked) otaTestLabFolder.LockObject();
                    break;
                default:
                    throw new ArgumentException("Entity Type <" + subEntityType + "> is not valid for Post in AlmTestSetData");
            }
        }

        public void Refresh()
        {
            _logger.Trace(() => $"Refresh::");

            // Does nothing when no test set is loaded.
            if (otaTestSet != null) otaTestSet.Refresh();
        }

        /// <summary>
        /// Resolves recipients through the helper, then either queues one message or sends direct
        /// mails in batches. A batch is sent when it reaches maxCount or holds the last remaining
        /// recipient. Example: 5 recipients with maxCount 2 send batches of 2, 2 and 1, with
        /// totalRecipients going 5, 3, 1. A maxCount of 0 or less sends one mail per recipient.
        /// </summary>
        public void SendEmail(string subject, string comment, string toUsers, string ccUsers, string groups, string addAttachments, bool queue, int maxCount)
        {
            _logger.Trace(() => $"SendEmail::subject({subject})  comment({comment})  toUsers({toUsers})  ccUsers({ccUsers})  groups({groups})  addAttachments({addAttachments})  queue({queue})  maxCount({maxCount})");

            List<string> emailToUserList = _almHelper.GetUserListForEmail(toUsers, groups, queue);

            // The comma-joined list is used only by the queue path.
            string emailAllTo = string.Join(",", emailToUserList);
            int totalRecipients = emailToUserList.Count;
            int entryCnt = 0;

            StringBuilder sb = new StringBuilder();
            string separator = String.Empty;

            // The queue path sends everyone in one call and ignores maxCount and addAttachments.
            if (queue)
            {
                ((IALMSystemSupport)RulesetContext.SystemSupport).QueueEmail(emailAllTo, ccUsers, subject, comment, EntityType, this.Id, this.Name);
            }
            else
            {
                foreach (string userId in emailToUserList)
                {
                    // The direct Mail path separates recipients with semicolons, unlike the comma
                    // list used for the queue.
                    sb.Append(separator + userId);
                    separator = ";";
                    entryCnt++;
                    if (entryCnt >= maxCount || entryCnt == totalRecipients)
                    {
                        try
                        {
                            const int MAIL_HTML = 8;
                            const int MAIL_DATABASE = 1;
                            bool boolAddAttachments = false;
                            // A value that doesn't parse as a boolean leaves attachments off.
                            Boolean.TryParse(addAttachments, out boolAddAttachments);
                            int formatMask = MAIL_HTML;

                            if (boolAddAttachments)
                            {
                                // HTML format is always set, and the MAIL_DATABASE flag is OR-ed
                                // in only when attachments are requested.
                                formatMask = formatMask | MAIL_DATABASE;
                            }
                            // The counters and sb are reset before Mail is called, so a COMException
                            // still leaves the next batch counting correctly and holding only its
                            // own recipients.
                            totalRecipients -= entryCnt;
                            entryCnt = 0;
                            separator = String.Empty;

                            string batchRecipients = sb.ToString();
                            sb.Clear();
                            ((IMailableEntity)GetOtaTestSet()).Mail(batchRecipients, ccUsers, formatMask, subject, comment);
                            // CC recipients are cleared only after a successful Mail, so only the
                            // first delivered batch carries them. If Mail throws, the next batch
                            // still includes them.
                            ccUsers = string.Empty;
                        }
                        catch(COMException ex)
                        {
                            // The exception is swallowed and reported as a post-processing
                            // message, so later batches are still sent. The three listed codes
                            // produce a message about a missing email address. Any other code is
                            // shown with its code and text.
                            switch (ex.ErrorCode)
                            {
                                case -2147220457: //No Email Address for user
                                case -2147220455: //No Email Address in group
                                case -2147220094: //No Email Adress for destination user
                                    RulesetContext.AddPostProcessingMessage(new Core.API.Models.PostProcessMessage("Error sending email", "The email wasn't sent because the selected user doesn't have an email address configured.", ""));
                                    break;
                                default:
                                    RulesetContext.AddPostProcessingMessage(new Core.API.Models.PostProcessMessage("Error sending email", "Error sending email\nCode: " + ex.ErrorCode.ToString() + "\nMessage:" + ex.Message, ""));
                                    break;
                            }
                        }
                    }
                }
            }
        }
    }
}
