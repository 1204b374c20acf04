/*
 * Part of the ALM component wrapper that checks which component entity is selected, posts or
 * refreshes it, moves components between folders, and mails users about the component. Each member
 * works on component, folder, parameter or step objects held in fields declared elsewhere in the
 * class, and on the shared ALM connection in the helper. SendEmail either hands the whole
 * recipient list to the ruleset's email queue or mails it directly in batches, and reports mail
 * failures as post-processing messages instead of throwing.
 */
using log4net;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Models;
using Telsatra.Analyzer.Log;
using Mercury.TD.Client.Ota.QC9;
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmComponentData : IAlmComponentData, ISystemEntitySupportLockable
    {
        public bool IsEntitySelected(string subEntityType)
        {
            // A null type matches no case below and so reaches the default branch and throws.
            _logger.Trace("IsEntitySelected::subEntityType(" + subEntityType.LogParam() + ")");
            switch (subEntityType)
            {
                case "Component":
                    return otaComponent != null;
                case "ComponentFolder":
                    return otaComponentFolder != null;
                case "ComponentParam":
                    return otaComponentParam != null;
                case "ComponentStep":
                    return otaComponentStep != null;
                default:
                    ArgumentException argEx = new ArgumentException("Invalid Entity Type : entType<" + subEntityType + ">", "entType");
                    throw argEx;
            }
        }

        public bool IsFolder()
        {
            _logger.Trace("IsFolder::");
            // True either while a new folder is flagged or once an existing folder is selected.
            return isNewComponentFolder || otaComponentFolder != null;
        }

        public void MoveToFolder(string componentId, string folderId)
        {
            _logger.Trace("MoveToFolder::componentId(" + componentId.LogParam() + ")" + "  folderId(" + folderId.LogParam() + ")");
            // Works on the component fetched by id from the connection's factory, not on the
            // selected component field, and posts at once.
            TDConnection otaTDConn = _almHelper.otaTDConn;
            ComponentFactory cf = (ComponentFactory)otaTDConn.ComponentFactory;
            Component comp = (Component)cf[componentId];
            comp["CO_FOLDER_ID"] = folderId;
            comp.Post();
        }

        /// <summary>
        /// Throws a NullReferenceException when no component is selected.
        /// </summary>
        public string Name { get { return otaComponent.Name; } }

        public void Post(string subEntityType = null, bool keepLocked = false)
        {
            _logger.Trace("Post::subEntityType(" + subEntityType.LogParam() + ")" + "  keepLocked(" + keepLocked.LogParam() + ")");
            switch (subEntityType)
            {
                // A null type means the component itself; after posting, LockObject is called only
                // when the caller asks to keep the entity locked.
                case null:
                case "Component":
                    otaComponent.Post(); if (keepLocked) { otaComponent.LockObject(); } break;
                case "ComponentStep":
                    otaComponentStep.Post(); if (keepLocked) { otaComponentStep.LockObject(); } break;
                case "ComponentParam":
                    otaComponentParam.Post(); if (keepLocked) { otaComponentParam.LockObject(); } break;
                case "ComponentFolder":
                    otaComponentFolder.Post(); if (keepLocked) { otaComponentFolder.LockObject(); } break;
                default:
                    throw new ArgumentException("Entity Type <" + subEntityType + "> is not valid for Post in AlmComponentData");
            }
        }

        public void Refresh()
        {
            _logger.Trace("Refresh::");
            // Does nothing when no component is selected.
            if (otaComponent != null) otaComponent.Refresh();
        }

        public void SendEmail(string subject, string comment, string toUsers, string ccUsers, string groups, string addAttachments, bool queue, int maxCount)
        {
            _logger.Trace("SendEmail::subject(" + subject.LogParam() + ")" + "  comment(" + comment.LogParam() + ")" + "  toUsers(" + toUsers.LogParam() + ")" + "  ccUsers(" + ccUsers.LogParam() + ")" + "  groups(" + groups.LogParam() + ")" + "  addAttachments(" + addAttachments.LogParam() + ")" + "  queue(" + queue.LogParam() + ")" + "  maxCount(" + maxCount.LogParam() + ")");
            // The comma-joined string is used only by the queue path; direct mails use a
            // semicolon-joined string built per batch.
            var userList = _almHelper.GetUserListForEmail(toUsers, groups, queue);
            string userString = string.Join(",", userList);

            int stepsLeft = userList.Count;
            int sent = 0;
            var sb = new StringBuilder();
            string sep = String.Empty;
            
            // Queueing sends the full list and cc in one call, so maxCount and addAttachments
            // affect only the direct path.
            if (queue)
            {
                ((IALMSystemSupport)RulesetContext.SystemSupport).QueueEmail(userString, ccUsers, subject, comment, EntityType, Id, Name);
            }
            else
            {
                foreach (var user in userList)
                {
                    sb.Append(sep + user);
                    sep = ";";
                    sent++;
                    // A batch goes out when it reaches maxCount or holds the last remaining users.
                    // With 5 users and maxCount 2, stepsLeft goes 5, 3, 1, giving batches of 2, 2
                    // and 1. A maxCount of zero or less sends one user per mail.
                    if (sent >= maxCount || sent == stepsLeft)
                    {
                        try
                        {
                            bool addAttach = false;
                            // Null or any text other than a true or false value leaves addAttach
                            // false.
                            Boolean.TryParse(addAttachments, out addAttach);
                            int flags = 8;
                            if (addAttach)
                            {
                                // Bit 1 is added to the base flag value only when attachments were
                                // requested.
                                flags |= 1;
                            }

                            // Counters are reset before the mail call. If that call throws, the
                            // next batch still starts empty of counts, and the failed batch's
                            // names are cleared from sb so they do not go out with the next batch.
                            stepsLeft -= sent;
                            sent = 0;
                            sep = String.Empty;

                            ComponentFactory cf = ((ComponentFactory)_almHelper.otaTDConn.ComponentFactory);
                            cf.Mail(GetOtaComponent().ID.ToString(), sb.ToString(), ccUsers, flags, subject, comment);
                            sb.Clear();
                            // Cleared after the first successful mail, so later batches pass an
                            // empty cc list.
                            ccUsers = String.Empty;
                        }
                        catch (System.Runtime.InteropServices.COMException e)
                        {
                            // Dropping the failed batch lets the remaining users still be tried,
                            // and each failed batch adds its own message.
                            sb.Clear();
                            switch (e.ErrorCode)
                            {
                                // These three codes are reported with the missing-address message;
                                // any other code is reported with its number and text.
                                case unchecked((int)0x80040417):
                                case unchecked((int)0x80040419):
                                case unchecked((int)0x80040582):
                                    RulesetContext.AddPostProcessingMessage(new PostProcessMessage("Error sending email", "The email wasn't sent because the selected user doesn't have an email address configured.", ""));
                                    break;
                                default:
                                    RulesetContext.AddPostProcessingMessage(new PostProcessMessage("Error sending email", "Error sending email\nCode: " + e.ErrorCode.ToString() + "\nMessage:" + e.Message, ""));
                                    break;
                            }
                        }
                    }
                }
            }
        }
    }
}
