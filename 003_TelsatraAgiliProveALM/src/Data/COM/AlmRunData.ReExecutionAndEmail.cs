using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.Data.Enums;
using Telsatra.AgiliProve.ALM.Data.Model;
using Telsatra.AgiliProve.Core.API.Models;
using Telsatra.Analyzer.Log;
using Mercury.TD.Client.Ota.QC9;
using Newtonsoft.Json;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmRunData : IAlmRunData, ISystemEntitySupportLockable
    {
        #region Management Methods

        #region Run ReExecution

        /// <summary>
        /// Creates a new ReRun of the current run
        /// </summary>
        /// <param name="startStep">Step that where ReRun will start</param>
        /// <param name="appStatusField">Run Status Field to be updated with the new ReRun Status</param>
        /// <param name="appStatusValue">Run Status Value for the new ReRun</param>
        /// <returns>True if the new ReRun was created, or false otherwise</returns>
        public bool RunReExecutionCreate(DesStepInfo startStep, string appStatusField, string appStatusValue)
        {
            _logger.Trace($@"RunReExecutionCreate::startStep({startStep.LogParam()})  appStatusField({appStatusField.LogParam()})  appStatusValue({appStatusValue.LogParam()})");
            ISupportParameterValues runParamVals = (ISupportParameterValues)otaRun;
            TSTestFactory tsTestFactory = (TSTestFactory)(_almHelper.otaTDConn.TSTestFactory);
            TSTest runTest = (TSTest)(tsTestFactory[otaRun.TestInstanceID]);
            RunFactory runFactory = (RunFactory)(runTest.RunFactory);
            // The run name joins the source run id and a second-resolution timestamp, for example
            // "ReRun-42-2024-01-31-14-05-09". Two re-runs of one run made in the same second get
            // the same name.
            Run newRun = (Run)(runFactory.AddItem("ReRun-" + Id + "-" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss")));
            ISupportParameterValues newParamVals = (ISupportParameterValues)newRun;
            // Each parameter value of the source run is copied into the matching slot of the new
            // run, looked up by the same parameter id.
            foreach (ParameterValue pv in runParamVals.ParameterValueFactory.NewList(""))
            {
                ParameterValue newParamVal = (ParameterValue)newParamVals.ParameterValueFactory[pv.ID];
                newParamVal.ActualValue = pv.ActualValue;
                newParamVal.Post();
            }
            newRun.CopyDesignSteps();
            newRun.Status = "Not Completed";
            ((IRun4)newRun)[runRulesetEntity.GetFieldName(appStatusField)] = appStatusValue;
            ((IRun4)newRun)["RN_TESTER_NAME"] = _almHelper.UserId;
            // The run must be posted and refreshed before its steps are read, or the step factory
            // has no copied steps to return.
            newRun.Post();
            newRun.Refresh();

            StepFactory sFactory = (StepFactory)(newRun.StepFactory);
            // The "[force_refresh]" filter makes the list include the steps just copied from the
            // design and posted.
            List allSteps = sFactory.NewList("[force_refresh]");
            // Steps before the chosen start step are marked N/A; the loop stops at the first step
            // whose id matches, so that step and all later ones keep the status copied from the
            // design. If no step matches, every step ends up N/A.
            for (int i = 1; i <= allSteps.Count; ++i)
            {
                // The OTA List is 1-based, so the index runs from 1 to Count inclusive.
                Step iter = (Step)allSteps[i];
                // For a call-test start step the match is on the called test id (ST_TEST_ID); for
                // any other step it is on the design step id (ST_DESSTEP_ID).
                if (startStep.StepType == EnumStepVerificationType.CallTest)
                {
                    if (int.Parse(iter["ST_TEST_ID"].ToString()) != startStep.Id)
                    {
                        iter.Status = "N/A";
                        ((IStep2)iter)["ST_ACTUAL"] = "Run ReExecution for Run Id: " + Id;
                        iter.Post();
                    }
                    else
                    {
                        break;
                    }
                }
                else
                {
                    if (int.Parse(iter["ST_DESSTEP_ID"].ToString()) != startStep.Id)
                    {
                        iter.Status = "N/A";
                        ((IStep2)iter)["ST_ACTUAL"] = "Run ReExecution for Run Id: " + Id;
                        iter.Post();
                    }
                    else
                    {
                        break;
                    }
                }
            }

            RulesetContext.AddPostProcessingMessage(new PostProcessMessage(string.Format("Added new run : Run Id {0}", newRun.ID.ToString()), "", "Run Created"));

            return true;
        }
        #endregion
        #endregion

        #region Data Management Methods

        /// <summary>
        /// Retrieves a list of Run Schema Fields 
        /// </summary>
        /// <param name="entityType">"Run" or "Step"</param>
        /// <returns>A list of IAlmSchemaFields</returns>
        public List<IALMSchemaField> GetSchema(string entityType)
        {
            _logger.Trace($@"GetSchema::entityType({entityType.LogParam()})");
            // Both checks must pass before any schema lookup, as the field factory needs a live
            // project connection.
            if (_almHelper.otaTDConn == null) throw new InvalidOperationException("No TDConnection for Service");
            if (!_almHelper.otaTDConn.Connected) throw new InvalidOperationException("Not connected to a project");
            string sourceType = "";
            string sortedFields = "";

            switch (entityType)
            {
                case "Run":
                    {
                        sourceType = "RUN";
                        sortedFields = RulesetContext.GetVariable("RUN_SORTED_FIELDS");
                        break;
                    }
                case "Step":
                    {
                        sourceType = "STEP";
                        sortedFields = RulesetContext.GetVariable("RUN_STEP_SORTED_FIELDS");
                        break;
                    }
                default:
                    {
                        throw new ArgumentException("Entity type " + entityType + " is invalid for Run");
                    }
            }
            // Field names come from a comma-separated ruleset variable. An empty variable still
            // yields a single empty entry.
            List<IALMSchemaField> lstItems = _almHelper.GetSortedSchema(sourceType, schemaFieldFactory, sortedFields.Split(',').ToList());

            if (_logger.IsDebugEnabled)
            {
                _logger.DebugFormat("Success :: lstItems\n{0}", JsonConvert.SerializeObject(lstItems));
            }
            return lstItems;
        }

        /// <summary>
        /// Send an email for a run
        /// </summary>
        /// <param name="subject">Email subject</param>
        /// <param name="comment">Email content</param>
        /// <param name="toUsers">Comma(,) separated usernames</param>
        /// <param name="ccUsers">Comma(,) separated usernames</param>
        /// <param name="groups">Comma(,) separated user group names</param>
        /// <param name="addAttachments">True to attach screenshots, run steps attachments and run attachments</param>
        /// <param name="queue">single true or false: false will send an email directly and true will queue it</param>
        /// <param name="maxCount">The maximum email addreses to send in a single email</param>
        public void SendEmail(string subject, string comment, string toUsers, string ccUsers, string groups, string addAttachments, bool queue, int maxCount)
        {
            _logger.Trace($@"SendEmail::subject({subject.LogParam()})  comment({comment.LogParam()})  toUsers({toUsers.LogParam()})  ccUsers({ccUsers.LogParam()})  groups({groups.LogParam()})  addAttachments({addAttachments.LogParam()})  queue({queue.LogParam()})  maxCount({maxCount.LogParam()})");
            List<string> userList = _almHelper.GetUserListForEmail(toUsers, groups, queue);
            var userListString = String.Join(",", userList);
            int emailsLeft = userList.Count;
            int emailsSentInEmail = 0;
            StringBuilder recipients = new StringBuilder();
            string toUsersSeperator = String.Empty;

            // When queue is true, the whole joined list goes to the queue in one call and maxCount
            // is not used.
            if (!queue)
                foreach (string emailTo in userList)
                {
                    recipients.Append(toUsersSeperator + emailTo);
                    toUsersSeperator = ";";
                    emailsSentInEmail++;

                    // A message goes out once maxCount recipients have gathered, or when the batch
                    // holds every address still left. With 7 users and maxCount 3, mails go to 3,
                    // 3 and then 1 recipients.
                    if (emailsSentInEmail >= maxCount || emailsSentInEmail == emailsLeft)
                    {
                        try
                        {
                            bool boolAddAttachments = false;
                            bool.TryParse(addAttachments, out boolAddAttachments);
                            // This flag is always set; bit 1 is added only when addAttachments
                            // parses as true. A value that does not parse counts as false.
                            int includeAttachments = 8;
                            if (boolAddAttachments)
                            {
                                includeAttachments = includeAttachments | 1;
                            }
                            // The counters and separator are reset before Mail is called, so a
                            // failed send still starts the next batch clean. Recipients are
                            // cleared after the send, whether it succeeds or fails with a COM
                            // error, so the next batch carries only its own addresses.
                            emailsLeft = emailsLeft - emailsSentInEmail;
                            emailsSentInEmail = 0;
                            toUsersSeperator = String.Empty;
                            ((IMailableEntity)GetOtaRun()).Mail(recipients.ToString(), ccUsers, includeAttachments, subject, comment);
                            recipients.Clear();
                            // The CC list is cleared only after a send that succeeds, so CC
                            // addresses get just one message no matter how many batches go out.
                            ccUsers = String.Empty;
                        }
                        catch (COMException ex)
                        {
                            recipients.Clear();
                            switch (ex.ErrorCode)
                            {
                                // These codes all mean an address is empty or invalid, which is
                                // reported as a user with no email address configured.
                                case -2147220457: // COMException (0x80042217): One of the addressees specified is empty.
                                case -2147220455: // COMException (0x80042219): One of the addressees specified is invalid.
                                case -2147220094: // COMException (0x80042382): Invalid e-mail address.
                                    RulesetContext.AddPostProcessingMessage(new PostProcessMessage("Error sending email", "The email wasn't sent because the selected user doesn't have an email address configured.", ""));
                                    break;
                                default:
                                    RulesetContext.AddPostProcessingMessage(new PostProcessMessage("Error sending email", "Error sending email\nCode: " + ex.ErrorCode + "\nMessage:" + ex.Message, ""));
                                    break;
                            }
                        }
                    }
                }
            else
                ((IALMSystemSupport)RulesetContext.SystemSupport).QueueEmail(userListString, ccUsers, subject, comment, EntityType, Id, Name);
        }

        #endregion
    }
}
