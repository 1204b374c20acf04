/*
 * Works with one ALM test set through the OTA COM client: it creates runs, dispatches clone and
 * delete requests by entity-type string, runs ruleset UI actions, fills a signature entity and
 * gathers run field values. The shared otaTestSet and _almHelper.otaTDConn objects give access to
 * ALM. DoUIAction may lock otaTestSet before running an action and unlocks it afterwards. Once the
 * action has run, it reads post-processing messages and transaction variables from RulesetContext,
 * so that context must be filled by the action itself. GetApproverList is a stub that only traces
 * its parameters.
 */
using System;
using System.Collections.Generic;

using Telsatra.AgiliProve.Core.API.Interfaces.DAL;
using Telsatra.Analyzer.Log;
using Mercury.TD.Client.Ota.QC9;
using log4net;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Models;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmTestSetData : IAlmTestSetData, API.Interfaces.Ruleset.ISystemEntitySupportLockable
    {
        /// <summary>
        /// Implements Interface method CreateRunForTSTest
        /// </summary>
        /// <param name="tsTestId">String of TSTest id on which to create  run</param>
        public string CreateRunForTSTest(string tsTestId)
        {
            _logger.Trace("CreateRunForTSTest::tsTestId(" + tsTestId.LogParam() + ")");

            // The id string is used directly as the key of the connection's TSTestFactory indexer,
            // and the result is cast to TSTest.
            TSTest tstest = (TSTest)_almHelper.otaTDConn.TSTestFactory[tsTestId];
            // The run name is the test instance name plus the current time with no leading zeros,
            // e.g. a test named Login at 14:07:09 on 5 March gives "Login_3-5_14-7-9".
            Run theRun = tstest.RunFactory.AddItem(string.Format("{0}_{1:M-d_H-m-s}", tstest.Name, DateTime.Now));
            // The test's design steps are copied into the run before Post, so they are saved
            // together with the new run.
            theRun.CopyDesignSteps();
            theRun.Post();
            // The ID is only read after Post, which writes the run to the server.
            return theRun.ID.ToString();
        }

        public string Clone(string entType)
        {
            _logger.Trace("Clone::entType(" + entType.LogParam() + ")");

            // Only the exact, case-sensitive strings "TestSet" and "TestLabFolder" are accepted.
            // Any other value is logged with its exception and then thrown as an ArgumentException
            // that names the entType parameter.
            switch (entType)
            {
                case "TestSet":
                    return CloneTestSet();
                case "TestLabFolder":
                    return CloneTestLabFolder();
                default:
                    ArgumentException _ex = new ArgumentException("Invalid entity type for clone: " + entType.ToString() + ".", "entType");
                    _logger.Error(_ex.Message, _ex);
                    throw _ex;
            }
        }

        public void DeleteCurrentEntity(string subEntityType = null)
        {
            _logger.Trace("DeleteCurrentEntity::subEntityType(" + subEntityType.LogParam() + ")");

            // Only "TestSet" deletes anything: it removes the item whose key is this object's Id
            // from the connection-wide TestSetFactory. "TSTest" and "TestLabFolder" throw
            // NotImplementedException, and any other value, including the null default, throws
            // ArgumentException.
            switch (subEntityType)
            {
                case "TestSet":
                    TestSetFactory testSetFactory = _almHelper.otaTDConn.TestSetFactory;
                    testSetFactory.RemoveItem(Id);
                    break;
                case "TSTest":
                    throw new NotImplementedException("DeleteCurrentEntity not implemented for subEntityType <" + subEntityType + ">");
                case "TestLabFolder":
                    throw new NotImplementedException("DeleteCurrentEntity not implemented for subEntityType <" + subEntityType + ">");
                default:
                    throw new ArgumentException("Entity Type <" + subEntityType + "> is not valid for DeleteCurrentEntity in TestSetSystemEntitySupport");
            }

        }

        public IUIActionResponse DoUIAction(string UIActionName)
        {
            _logger.Trace("DoUIAction::UIActionName(" + UIActionName.LogParam() + ")");

            IUIActionResponse actionResponse = new UIActionResponse();
            actionResponse.CalledByAction = UIActionName;
            try
            {
                // An action flagged EntityExclusive in the ruleset runs with the OTA test set
                // object locked. Non-exclusive actions run without a lock.
                if (testSetRulesetEntity.GetActionByName(UIActionName).EntityExclusive)
                    otaTestSet.LockObject();

                // A false return that raises no exception is reported as FailedSilent with a fixed
                // message rather than treated as an error.
                bool returnValue = testSetRulesetEntity.ExecuteAction(UIActionName);
                if (returnValue)
                {
                    // Messages queued for post-processing turn a plain success into
                    // CompletePostProcessing and are passed back as JSON in AddlInfo.
                    if (RulesetContext.GetPostProcessingMessageCount() > 0)
                    {
                        actionResponse.Status = UIActionResponseType.CompletePostProcessing;
                        actionResponse.AddlInfo = Newtonsoft.Json.JsonConvert.SerializeObject(RulesetContext.GetPostProcessingMessages());
                    } else
                    {
                        actionResponse.Status = UIActionResponseType.Complete;
                    }
                    actionResponse.Name = UIActionName;
                } else
                {
                    actionResponse.Status = UIActionResponseType.FailedSilent;
                    actionResponse.Name = UIActionName;
                    actionResponse.Message = "ExecuteAgiliProveAction failed without proper exception";
                }
            }
            catch (UIActionResponseException ex)
            {
                // A UIActionResponseException carries a ready-made response that fully replaces
                // the local one. CalledByAction is therefore set again on it.
                actionResponse = ex.UIActionResponse;
                actionResponse.CalledByAction = UIActionName;
            }
            catch (Exception ex)
            {
                // Every other exception becomes an UnhandledException response: the type name and
                // message go in ErrorDetails and the full ToString text in AddlInfo.
                actionResponse.Status = UIActionResponseType.UnhandledException;
                actionResponse.Name = UIActionName;
                actionResponse.ErrorMessage = "Problem running action <" + UIActionName + ">";
                actionResponse.ErrorDetails = ex.GetType().Name + " :: " + ex.Message;
                actionResponse.AddlInfo = ex.ToString();
            }

            // add transactionvariables to response parameters - add only if key doesn't exist
            try
            {
                // Keys already in the response win over transaction variables. For example,
                // Parameters {id=5} merged with variables {id=7, user=x} gives {id=5, user=x}. Any
                // failure while merging is swallowed, so the response is still returned.
                if (actionResponse.Parameters != null)
                {
                    Dictionary<string, string> transvars = RulesetContext.PullTransactionVariables();
                    foreach(KeyValuePair<string, string> kv in transvars)
                    {
                        if (!actionResponse.Parameters.ContainsKey(kv.Key))
                        {
                            actionResponse.Parameters.Add(kv.Key, kv.Value);
                        }
                    }
                } else
                {
                    actionResponse.Parameters = RulesetContext.PullTransactionVariables();
                }
            }
            catch { }

            // UnLockObject is reached after the success path and after both catch blocks, whether
            // or not LockObject was called.
            otaTestSet.UnLockObject();
            return actionResponse;
        }

        /// <summary>
        /// FillDBEntity
        /// </summary>
        /// <param name="entity">Telsatra.AgiliProve.Core.API.Interfaces.DAL.ISignatureEntity</param>
        public void FillDBEntity(ISignatureEntity entity)
        {
            _logger.Trace("FillDBEntity::entity(" + entity.LogParam() + ")");

            // Both the test set schema and the test instance schema are fetched here and handed to
            // the helper along with otaTestSet, which does the actual filling.
            List<IALMSchemaField> tsSchema = GetSchema("TestSet");
            List<IALMSchemaField> tsTestSchema = GetSchema("TSTest");

            _almHelper.FillDBEntity_TestSet(entity, this.otaTestSet, tsSchema, tsTestSchema);
        }

        /// <summary>
        /// The result maps each run ID to a dictionary that maps each requested field name to that
        /// field's string value.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> GetAllRunFields(List<string> fieldNames, bool lastRunOnly)
        {
            _logger.Trace("GetAllRunFields::" + "fieldNames("+fieldNames.LogParam()+")  lastRunOnly(" + lastRunOnly.LogParam() + ")");

            Dictionary<string, Dictionary<string, string>> fieldValues = new Dictionary<string, Dictionary<string, string>>();
            // If no test set is loaded, an empty dictionary is returned.
            if (otaTestSet != null)
            {
                // force refresh
                TSTestFactory tstFactory = otaTestSet.TSTestFactory;
                List tstList = tstFactory.NewList("[force_refresh]");
                // OTA lists are indexed from 1, so the loop runs from 1 up to and including Count.
                for (int i = 1; i <= tstList.Count; i++)
                {
                    TSTest tst = tstList[i];
                    // In last-run mode only each test instance's LastRun is read, and instances
                    // with no run add nothing.
                    if (lastRunOnly)
                    {
                        Run tstRun = (Run)tst.LastRun;
                        if (tstRun != null)
                        {
                            Dictionary<string, string> tstRunFieldValues = new Dictionary<string, string>();
                            foreach (string fieldName in fieldNames)
                            {
                                // Each field is read through the run's indexer and converted to
                                // text by the helper. A name repeated in fieldNames makes
                                // Dictionary.Add throw.
                                tstRunFieldValues.Add(fieldName, _almHelper.GetFieldStringRepresentation(tstRun[fieldName]));
                            }
                            // Keying on run ID means a run ID seen twice would make Add throw.
                            fieldValues.Add(tstRun.ID.ToString(), tstRunFieldValues);
                        }
                    }
                    else
                    {
                        RunFactory rnFactory = tst.RunFactory;
                        // Without lastRunOnly, every run of every test instance is listed, again
                        // requested with the "[force_refresh]" filter.
                        List rnList = rnFactory.NewList("[force_refresh]");
                        for (int j = 1; j <= rnList.Count; j++)
                        {
                            Run rn = rnList[j];
                            if (rn != null)
                            {
                                Dictionary<string, string> tstRunFieldValues = new Dictionary<string, string>();
                                foreach (string fieldName in fieldNames)
                                {
                                    tstRunFieldValues.Add(fieldName, _almHelper.GetFieldStringRepresentation(rn[fieldName]));
                                }
                                fieldValues.Add(rn.ID.ToString(), tstRunFieldValues);
                            }
                        }
                    }
                }
            }
            return fieldValues;
        }

        public List<IApproverViewEntityItem> GetApproverList(string approvalPendingFieldName, string approvalStatusFieldName, Dictionary<string, string> FieldValues, int limit = 10, string firstKey = null, string lastKey = null, int direction = 0, string uiActionName = null)
        {
            _logger.Trace("GetApproverList::approvalPendingFieldName(" + approvalPendingFieldName.LogParam() + ")  approvalStatusFieldName(" + approvalStatusFieldName.LogParam() + ")  FieldValues(" + FieldValues.LogParam() + ")  limit(" + limit.LogParam() + ")  firstKey(" + firstKey.LogParam() + ")  lastKey(" + lastKey.LogParam() + ")  direction(" + direction.LogParam() + ")  uiActionName(" + uiActionName.LogParam() + ")");

            // Whatever arguments are passed, the call always throws NotImplementedException after
            // the trace.
            throw new NotImplementedException("First GetApproverList is not implemented");
        }
    }
}
