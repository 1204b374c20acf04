/*
 * Two consequences that send email built from ruleset data. EmailConsequence, in Commit, can first
 * post the current entity. It then builds comma-joined user and group lists, a subject, a message
 * headed by the domain and project, an attachment flag and a recipient cap, and passes them to the
 * entity support's SendEmail; exceptions from that call propagate. EmailSimpleConsequence builds
 * the same inputs without posting or attachments and sends through the context's system support,
 * catching any exception and turning it into a post-processing message. Neither does anything in
 * PreCommit.
 */
using System;
using System.Windows.Forms;
using System.Text;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Models;
using Telsatra.AgiliProve.Core.Ruleset.Consequences;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Interfaces.System;
using Telsatra.AgiliProve.ALM.API.Const;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Consequences
{
    public class EmailConsequence : AbstractConsequence
    {
        public const string SHORT_DESC = "Send eMail <Entity Detail>";
        public const string LONG_DESC = "Send an eMail to specified Users, with specified Subject and Comment.\r\nNote: will show detial of entity.";

        public const string PARAM_GroupList = "groupList";
        public const string PARAM_UserList = "userList";
        public const string PARAM_CCUserList = "ccUserList";
        public const string PARAM_Subject = "subject";
        public const string PARAM_Comment = "comment";
        public const string PARAM_ForcePost = "forcePost";
        public const string PARAM_AddDomainProjectInfo = "addDomainProjectInfo";
        public const string PARAM_AddAttachments = "addAttachments";
        public const string PARAM_Queue = "queue";
        public const string PARAM_MaxCount = "maxCount";

        #region "Static section"
        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            return system.Equals("ALM");
        }
        #endregion

        public EmailConsequence()
        {
            RegisterParam(PARAM_GroupList, "", "Group List");
            RegisterParam(PARAM_UserList, "", "User List");
            RegisterParam(PARAM_CCUserList, "", "CC User List");
            RegisterParam(PARAM_Subject, "", "Subject");
            RegisterParam(PARAM_Comment, "", "Comment");
            // Force post defaults to on. The attachment flag is a plain text parameter, so it can
            // hold Y/N or True/False, and the queue flag defaults to "N".
            RegisterParam(PARAM_ForcePost, true.ToString(), "Force Post", ParamEditorType.CHECKBOX);
            RegisterParam(PARAM_AddDomainProjectInfo, true.ToString(), "Add Domain/Project Info", ParamEditorType.CHECKBOX);
            RegisterParam(PARAM_AddAttachments, true.ToString(), "Add Attachments");
            RegisterParam(PARAM_Queue, "N", "Allow Queue");
            RegisterParam(PARAM_MaxCount, "400", "Max Recipients for Email");
        }
        public override string ToString()
        {
            return SHORT_DESC;
        }
        public override void PreCommit()
        {
        }
        public override void Commit()
        {
            // Only the seven listed entity types are posted, each with its own type and
            // keep-locked false. Any other type skips the post but still sends the email.
            if (GetParamValueBool(PARAM_ForcePost))
            {
                switch (RulesetEntity.RulesetEntityType)
                {
                    case RulesetEntityType.Req:
                        RulesetEntity.SystemEntitySupport.Post(RulesetEntityType.Req, false);
                        break;
                    case RulesetEntityType.Component:
                        RulesetEntity.SystemEntitySupport.Post(RulesetEntityType.Component, false);
                        break;
                    case RulesetEntityType.Resource:
                        RulesetEntity.SystemEntitySupport.Post(RulesetEntityType.Resource, false);
                        break;
                    case RulesetEntityType.Test:
                        RulesetEntity.SystemEntitySupport.Post(RulesetEntityType.Test, false);
                        break;
                    case RulesetEntityType.TestSet:
                        RulesetEntity.SystemEntitySupport.Post(RulesetEntityType.TestSet, false);
                        break;
                    case RulesetEntityType.Run:
                        RulesetEntity.SystemEntitySupport.Post(RulesetEntityType.Run, false);
                        break;
                    case RulesetEntityType.Defect:
                        RulesetEntity.SystemEntitySupport.Post(RulesetEntityType.Defect, false);
                        break;
                }
            }
            //Since we could post the entity, then we have the information to send the email
            StringBuilder userList = new StringBuilder();
            StringBuilder groupList = new StringBuilder();
            string separator = "";
            // Unlike the list parameters, the cap passes through ParseTokens as a whole, so it can
            // come from a token.
            string maxCountStr = RulesetEntity.ParseTokens(GetParamValue(PARAM_MaxCount));
            int maxCount = 400;
            // A failed TryParse sets maxCount to 0, so this fallback restores 400. For example,
            // "abc" or a blank value gives 400, and "50" gives 50.
            if (!int.TryParse(maxCountStr, out maxCount)) maxCount = 400;
            // Split drops empty entries, and each name is token-parsed on its own before being
            // rejoined with commas; for example, "a,,b" becomes "a,b".
            string[] users = GetParamValue(PARAM_UserList).Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            foreach (var userItem in users)
            {
                userList.Append($"{separator}{RulesetEntity.ParseTokens(userItem)}");
                separator = ",";
            }
            // The separator is reset so the group list does not start with a comma left over from
            // the user loop.
            separator = "";
            string[] groups = GetParamValue(PARAM_GroupList).Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            foreach (var groupItem in groups)
            {
                groupList.Append($"{separator}{RulesetEntity.ParseTokens(groupItem)}");
                separator = ",";
            }
            // The CC list is not split, so its whole value is token-parsed as one string.
            string ccUserId = RulesetEntity.ParseTokens(GetParamValue(PARAM_CCUserList));
            string subject = RulesetEntity.ParseTokens(GetParamValue(PARAM_Subject));

            string queue = RulesetEntity.ParseTokens(GetParamValue(PARAM_Queue));
            string addAttachment = RulesetEntity.ParseTokens(GetParamValue(PARAM_AddAttachments));
            // Only the first letter is checked, case-insensitively. "yes" becomes "True", "no"
            // becomes "False", and anything else, such as "True", is passed on unchanged.
            if (addAttachment.ToUpper().StartsWith("Y")) addAttachment = "True";
            if (addAttachment.ToUpper().StartsWith("N")) addAttachment = "False";

            bool lineBreakNeeded = false;
            // Only an exact, case-insensitive "Y" turns on HTML line breaks; "yes" leaves the flag
            // false. The flag chooses the separator after the domain/project line and is also
            // passed on to SendEmail.
            if (!string.IsNullOrWhiteSpace(queue) &&
                queue.Equals("Y", StringComparison.OrdinalIgnoreCase)) lineBreakNeeded = true;

            // The header goes through ParseTokens separately, so #Domain#, #Project# and #CRLF#
            // are expanded before the comment is appended. For example, with queue "Y" the header
            // ends in <br/> instead of the CRLF token.
            string message = RulesetEntity.ParseTokens("Domain / Project : #Domain# / #Project#" + (lineBreakNeeded ? "<br/>" : "#CRLF#")) +
                             RulesetEntity.ParseTokens(GetParamValue(PARAM_Comment));

            ((IALMSystemEntitySupport)RulesetEntity.SystemEntitySupport).SendEmail(subject, message, userList.ToString(), ccUserId, groupList.ToString(), addAttachment, lineBreakNeeded, maxCount);
        }
    }
    /// <summary>
    /// Sends through the context-wide system support rather than the entity support, and does not
    /// post the entity first.
    /// </summary>
    public class EmailSimpleConsequence : AbstractConsequence
    {
        public const string SHORT_DESC = "Send Simple eMail";
        public const string LONG_DESC = "Send an eMail to specified Users, with specified Subject and Comment.";

        public const string PARAM_GroupList = "groupList";
        public const string PARAM_UserList = "userList";
        public const string PARAM_CCUserList = "ccUserList";
        public const string PARAM_Subject = "subject";
        public const string PARAM_Comment = "comment";
        public const string PARAM_AddDomainProjectInfo = "addDomainProjectInfo";
        public const string PARAM_Queue = "queue";
        public const string PARAM_MaxCount = "maxCount";

        #region "Static section"
        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            return system.Equals("ALM");
        }
        #endregion

        public EmailSimpleConsequence()
        {
            RegisterParam(PARAM_GroupList, "", "Group List");
            RegisterParam(PARAM_UserList, "", "User List");
            RegisterParam(PARAM_CCUserList, "", "CC User List");
            RegisterParam(PARAM_Subject, "", "Subject");
            RegisterParam(PARAM_Comment, "", "Comment");
            RegisterParam(PARAM_AddDomainProjectInfo, true.ToString(), "Add Domain/Project Info", ParamEditorType.CHECKBOX);
            RegisterParam(PARAM_Queue, "N", "Allow Queue");
            RegisterParam(PARAM_MaxCount, "400", "Max Recipients for Email");
        }
        public override string ToString()
        {
            return SHORT_DESC;
        }
        public override void PreCommit()
        {
        }
        public override void Commit()
        {
            //All we need to do is create the Simple Email string inputs
            StringBuilder userList = new StringBuilder();
            StringBuilder groupList = new StringBuilder();
            string separator = "";
            string maxCountStr = RulesetEntity.ParseTokens(GetParamValue(PARAM_MaxCount));
            // Unlike EmailConsequence, there is no fallback here. A blank or non-numeric cap
            // leaves maxCount at 0, and the registered default "400" gives 400.
            int.TryParse(maxCountStr, out int maxCount);
            // User and group lists are built the same way as in EmailConsequence: split on commas
            // with empty entries dropped, each name token-parsed, then rejoined with commas.
            string[] users = GetParamValue(PARAM_UserList).Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            foreach (var userItem in users)
            {
                userList.Append($"{separator}{RulesetEntity.ParseTokens(userItem)}");
                separator = ",";
            }
            separator = "";
            string[] groups = GetParamValue(PARAM_GroupList).Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            foreach (var groupItem in groups)
            {
                groupList.Append($"{separator}{RulesetEntity.ParseTokens(groupItem)}");
                separator = ",";
            }
            string subject = RulesetEntity.ParseTokens(GetParamValue(PARAM_Subject));
            string ccUserId = RulesetEntity.ParseTokens(GetParamValue(PARAM_CCUserList));

            string queue = RulesetEntity.ParseTokens(GetParamValue(PARAM_Queue));
            bool lineBreakNeeded = false;
            if (!string.IsNullOrWhiteSpace(queue) &&
                queue.Equals("Y", StringComparison.OrdinalIgnoreCase)) lineBreakNeeded = true;

            string message = RulesetEntity.ParseTokens("Domain / Project : #Domain# / #Project#" + (lineBreakNeeded ? "<br/>" : "#CRLF#")) +
                             RulesetEntity.ParseTokens(GetParamValue(PARAM_Comment));

            try
            {
                ((IALMSystemSupport)RulesetEntity.RulesetContext.SystemSupport).SendSimpleEmail(subject, message, userList.ToString(), ccUserId, groupList.ToString(), lineBreakNeeded, maxCount);
            }
            catch (Exception ex)
            {
                // The exception is not rethrown. Its message is queued as a post-processing
                // message, so Commit returns normally after a send failure.
                RulesetEntity.RulesetContext.AddPostProcessingMessage(new PostProcessMessage("Error Sending Email", ex.Message, ""));
            }
        }
    }
}
