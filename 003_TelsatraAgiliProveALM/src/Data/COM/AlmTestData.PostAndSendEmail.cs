/*
 * Wraps an ALM test held through the OTA COM client: reading its resource relations, id and name,
 * checking which sub-entity is loaded, moving a test to a folder, posting sub-entities, mailing
 * recipients in batches and removing requirement coverage. Most methods read the shared fields
 * otaTest, otaDesignStep, otaTestConfig, otaTestParameter and otaTestFolder and the flags
 * isNewTest and isNewTestFolder. Post and IsEntitySelected accept the same sub-entity type
 * strings. Mail errors are caught and turned into post-processing messages on RulesetContext
 * instead of being thrown. RemoveReqCoverage can record what it removed in the TS_DEV_COMMENTS
 * field.
 */
using Telsatra.Analyzer.Log;
using System;
using System.Collections.Generic;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Mercury.TD.Client.Ota.QC9;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Models;
using Telsatra.AgiliProve.Core.API.Extensions;
using System.Text.RegularExpressions;
using System.Text;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmTestData : IAlmTestData, ISystemEntitySupportLockable
    {
        public List<string> GetUsingResources()
        {
            _logger.Trace("GetUsingResources::");

            List<string> usings = new List<string>();
           
            // The cast gives access to the test's Using relations; OTA lists are 1-based, so the
            // loop runs from 1 to Count inclusive.
            ISupportAssetRelations2 otaTest2 = (ISupportAssetRelations2)otaTest;
            List resourceAssets = otaTest2.Using;
            for (int usings_index = 1; usings_index <= resourceAssets.Count; usings_index++)
            {
                AssetRelation otaAssetRelation = (AssetRelation)resourceAssets[usings_index];
                string urType = otaAssetRelation["ASR_RELATED_TYPE"].ToString();
                // Only relations whose related type is exactly "RESOURCES" (case-sensitive) are
                // kept, and their related id is returned as a string, so a test without resource
                // relations yields an empty list.
                if (urType.Equals("RESOURCES"))
                {
                    var relatedId = otaAssetRelation["ASR_RELATED_ID"].ToString();
                    usings.Add(relatedId);
                }
            }
            
            return usings;
        }

        public string Id
        {
            get
            {
                // A test not yet posted has no id, so an empty string is returned instead of
                // reading otaTest.
                return isNewTest ? "" : otaTest.ID.ToString();
            }
        }
        public bool IsEntitySelected()
        {
            _logger.Trace("IsEntitySelected::");
            // The parameterless form checks only the test itself.
            return IsEntitySelected("Test");
        }

        public bool IsEntitySelected(string subEntityType)
        {
            _logger.Trace("IsEntitySelected::subEntityType(" + Log4NetExtensions.LogParam(subEntityType) + ")");
            // Post accepts the same type strings, including the spelling "DesginStep"; any other
            // value, null included, falls to default and throws an ArgumentException naming
            // "entType".
            switch (subEntityType)
            {
                case "Test":
                    return otaTest != null;
                case "DesginStep":
                    return otaDesignStep != null;
                case "TestConfiguration":
                    return otaTestConfig != null;
                case "TestParam":
                    return otaTestParameter != null;
                case "TestFolder":
                    return otaTestFolder != null;
                default:
                    ArgumentException e = new ArgumentException("Invalid Entity Type : entType<" + subEntityType + ">", "entType");
                    throw e;
            }
        }

        public bool IsFolder()
        {
            _logger.Trace("IsFolder::");
            // A folder counts as selected both when one is loaded and when a new one is flagged by
            // isNewTestFolder.
            return otaTestFolder != null || isNewTestFolder;
        }

        public void MoveToFolder(string testId, string folderId)
        {
            _logger.Trace("MoveToFolder::testId(" + Log4NetExtensions.LogParam(testId) + ")  folderId(" + Log4NetExtensions.LogParam(folderId) + ")");

            // Both objects are fetched by id from the connection's factories, independently of
            // otaTest; the folder object is assigned to the test's TS_SUBJECT field, and Post
            // writes the change.
            TDConnection conn = _almHelper.otaTDConn;
            TestFolderFactory otaTstFactory = (TestFolderFactory)conn.TestFolderFactory;
            TestFactory otaTestFactory = (TestFactory)conn.TestFactory;
            TestFolder otaFolder = (TestFolder)otaTstFactory[folderId];
            Test otaInnerTest = (Test)otaTestFactory[testId];
            otaInnerTest["TS_SUBJECT"] = otaFolder;
            otaInnerTest.Post();
        }

        public string Name
        {
            // As with Id, a new test reports an empty name.
            get { return isNewTest ? "" : otaTest.Name; }
        }

        public void Post(string subEntityType = null, bool keepLocked = false)
        {
            _logger.Trace("Post::subEntityType(" + Log4NetExtensions.LogParam(subEntityType) + ")  keepLocked(" + Log4NetExtensions.LogParam(keepLocked) + ")");
            // A null type is treated like "Test". With keepLocked, LockObject runs only after Post
            // returns, so a Post that throws leaves the object unlocked by this call.
            switch (subEntityType)
            {
                case null:
                case "Test":
                    otaTest.Post();
                    if(keepLocked)otaTest.LockObject();
                    break;
                case "DesginStep":
                    otaDesignStep.Post();
                    if (keepLocked) otaDesignStep.LockObject();
                    break;
                case "TestConfiguration":
                    otaTestConfig.Post();
                    if (keepLocked) otaTestConfig.LockObject();
                    break;
                case "TestParam":
                    otaTestParameter.Post();
                    if (keepLocked) otaTestParameter.LockObject();
                    break;
                case "TestFolder":
                    otaTestFolder.Post();
                    if (keepLocked) otaTestFolder.LockObject();
                    break;
                default:
                    throw new ArgumentException("Entity Type <" + subEntityType + "> is not valid for Post in AlmTestData");
            }
        }

        public void Refresh()
        {
            _logger.Trace("Refresh::");
            // Does nothing when no test is loaded.
            if (otaTest != null)
                otaTest.Refresh();
        }

        public void SendEmail(string subject, string comment, string toUsers, string ccUsers, string groups, string addAttachments, bool queue, int maxCount)
        {
            _logger.Trace("SendEmail::subject(" + Log4NetExtensions.LogParam(subject) + ")  comment(" + Log4NetExtensions.LogParam(comment) + ")  toUsers(" + Log4NetExtensions.LogParam(toUsers) + ")  ccUsers(" + Log4NetExtensions.LogParam(ccUsers) + ")  groups(" + Log4NetExtensions.LogParam(groups) + ")  addAttachments(" + Log4NetExtensions.LogParam(addAttachments) + ")  queue(" + Log4NetExtensions.LogParam(queue) + ")  maxCount(" + Log4NetExtensions.LogParam(maxCount) + ")");
            // queue is also passed to the helper, which builds the recipient list from toUsers and
            // groups.
            List<string> users = _almHelper.GetUserListForEmail(toUsers, groups, queue);

            string emailTo = string.Join(",", users);

            int allRecipCount = users.Count;
            int recipientCount = 0;
            System.Text.StringBuilder trackComment = new System.Text.StringBuilder();
            string trackCommentPrefix = string.Empty;

            // In queued mode the whole list goes out as one comma-joined string through the system
            // support, with no batching and no attachment flag.
            if (queue)
            {
                ((IALMSystemSupport)RulesetContext.SystemSupport).QueueEmail(emailTo, ccUsers, subject, comment, EntityType, Id, Name);
                return;
            }

            // Recipients are collected into a semicolon-separated batch, which is mailed when it
            // reaches maxCount or holds every recipient still unsent. Example: five users with
            // maxCount 2 give batches of 2, 2 and 1; after the second batch allRecipCount is 1, so
            // the fifth user alone matches it. A maxCount of zero or less sends each recipient
            // separately, and an empty list sends nothing.
            foreach (string recipient in users)
            {
                trackComment.Append(trackCommentPrefix + recipient);
                trackCommentPrefix = ";";
                recipientCount++;
                if (recipientCount >= maxCount || recipientCount == allRecipCount)
                {
                    try
                    {
                        bool addAttchments = false;
                        // An unparseable or null value leaves addAttchments false; TryParse
                        // ignores case, so "True" and "true" both set bit 1.
                        bool.TryParse(addAttachments, out addAttchments);
                        int mailFlag = 8;
                        if (addAttchments)
                        {
                            mailFlag |= 1; //add attachments
                        }

                        // Counters and buffer are reset before Mail is called, so a failed send
                        // still lets the next batch start empty.
                        allRecipCount -= recipientCount;
                        recipientCount = 0;
                        trackCommentPrefix = string.Empty;
                        string batchRecipients = trackComment.ToString();
                        trackComment.Clear();
                        GetOtaTest().Mail(batchRecipients, ccUsers, mailFlag, subject, comment);
                        // Clearing ccUsers after a send returns means only the first batch that
                        // succeeds carries the CC list; if Mail throws, this line is skipped and
                        // the next batch repeats it.
                        ccUsers = string.Empty;
                    }
                    catch (System.Runtime.InteropServices.COMException ex)
                    {
                        // These three codes are reported with the missing-address message, and any
                        // other COM error with its code and message. Either way the loop goes on
                        // to the next batch. Exceptions that are not COMException are not caught
                        // here.
                        switch (ex.ErrorCode)
                        {
                            case -2147220457:
                            case -2147220455:
                            case -2147220094:
                                RulesetContext.AddPostProcessingMessage(new PostProcessMessage("Error sending email", "The email wasn't sent because the selected user doesn't have an email address configured.", ""));
                                break;
                            default:
                                RulesetContext.AddPostProcessingMessage(new PostProcessMessage("Error sending email", "Error sending email\nCode: " + ex.ErrorCode.ToString() + "\nMessage:" + ex.Message, ""));
                                break;
                        }
                    }
                }
            }

        }

        public void RemoveReqCoverage(bool addComment, bool prepend)
        {
            _logger.Trace("RemoveReqCoverage::addComment(" + Log4NetExtensions.LogParam(addComment) + ")  prepend(" + Log4NetExtensions.LogParam(prepend) + ")");
            // With no test loaded, nothing is removed and no comment is written.
            if (otaTest == null)
                return;


            //***** get coverage list
            List reqList = otaTest.GetCoverList();
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            //***** build developer comment for removal,rem coverage
            if (addComment)
            {
                // RulesetContext.ParseTokens resolves the tokens into a header with the current
                // user and time.
                sb.AppendLine(RulesetContext.ParseTokens("#UserFullName# (#UserId#) - #DTTM#"));
                sb.AppendLine(RulesetContext.ParseTokens("----------------------------------------"));
            }

            // The coverage list is 1-based. Each requirement is logged before its coverage of this
            // test is removed.
            for (int i = 1; i <= reqList.Count; i++)
            {
                Req otaReq = (Req)reqList[i];
                if (addComment)
                {
                    sb.AppendLine(string.Format("Removed Requirement Coverage : [{0}] - {1}", otaReq.ID, otaReq.Name));
                }
                otaReq.RemoveCoverage(otaTest, false);
            }
            //***** add the removal comment to the dev comments
            if (addComment)
            {

                var currentDevComment = GetFieldValue("TS_DEV_COMMENTS");
                sb.AppendLine(RulesetContext.ParseTokens("========================================"));
                // The line breaks that AppendLine writes on Windows are turned into HTML breaks,
                // so the text fits the HTML comment field.
                string replStr = sb.ToString().Replace("\r\n", "<br />");
                // The existing comment counts as HTML only when it starts with <html>, optional
                // whitespace and <body>, ignoring case.
                var hasCommentHTML = Regex.IsMatch(currentDevComment, "^<html>[\\r\\n\\s]*<body>", RegexOptions.IgnoreCase);
                var newDevComment = "";
                // There are four cases. Prepend into HTML puts the new text after fresh opening
                // tags, followed by what GetTextAfter returns after "<body>". Prepend onto plain
                // text wraps the new text and then the old in new tags. Append into HTML inserts
                // before the last "</body>". Append onto plain text wraps the old text and then
                // the new. Example: plain "abc" appended becomes "<html><body>abc", then the new
                // text, then "</body></html>".
                if (prepend)
                {
                    if (hasCommentHTML)
                    {
                        newDevComment = "<html><body>" + replStr + currentDevComment.GetTextAfter("<body>");
                    }
                    else
                    {
                        newDevComment = "<html><body>" + replStr + currentDevComment + "</body></html>";
                    }
                }
                else
                {
                    if (hasCommentHTML)
                    {
                        newDevComment = currentDevComment.GetTextBeforeLast("</body>")
                            + replStr + "</body></html>";
                    }
                    else
                    {
                        newDevComment = "<html><body>" + currentDevComment
                            + replStr
                          + "</body></html>";
                    }
                }
                // The rebuilt text replaces the whole field value.
                SetFieldValue("TS_DEV_COMMENTS", newDevComment);
            }
        }
    }
}
