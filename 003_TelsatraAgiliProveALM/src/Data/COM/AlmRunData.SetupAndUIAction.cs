using System;
using System.Collections.Generic;
using System.Net.Http;
using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.Core.API.Models;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces.DAL;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.ALM.API.Models;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Test = Mercury.TD.Client.Ota.QC9.Test;
using Newtonsoft.Json;

namespace Telsatra.AgiliProve.ALM.Data.COM {
    public partial class AlmRunData : IAlmRunData, ISystemEntitySupportLockable
    {
        public void AlmRunStepSetup(string stepId, bool doRefresh = false)
        {
            _logger.Trace("AlmRunStepSetup::stepId(" + stepId.LogParam() + ")  doRefresh(" + doRefresh.LogParam() + ")");
            var stepFactory = (Mercury.TD.Client.Ota.QC9.StepFactory)otaRun.StepFactory;
            // The step is fetched from the factory only when none is loaded or the loaded one has
            // a different ID; repeated calls for the same step reuse it. otaRun must already be
            // set.
            if (otaStep == null || otaStep.ID.ToString() != stepId) otaStep = stepFactory[stepId];
        }

        /// <summary>
        /// Wrapper for AlmSetup
        /// </summary>
        /// <remarks>
        /// Pass in the Test Planner Test Id and the system will manage the underlying data & connecivity for you
        /// </remarks>
        public void AlmSetup(string runId, bool doRefresh = false)
        {
            _logger.Trace("AlmSetup::runId(" + runId.LogParam() + ")  doRefresh(" + doRefresh.LogParam() + ")");

            // FYI - assumes that this.SelectedProject has been already been set
            if (String.IsNullOrEmpty(runId))
            {
                // A null or empty runId marks a new run and clears any previously loaded run.
                isNewRun = true;
                otaRun = null;
            }
            else
            {
                isNewRun = false;

                // Considered forcing a Refresh here; but since the only valid ids here are either brand-spanking-new, or have been pulled from the Data Layer,
                // we will leave this refresh decision to the calling application
                // only get this off the server if it's not already what we're looking at
                if (otaRun == null || otaRun.ID.ToString() != runId)
                {
                    var otaRunFactory = (Mercury.TD.Client.Ota.QC9.RunFactory)_almHelper.otaTDConn.RunFactory;

                    // now we have everything tid & tad
                    otaRun = otaRunFactory[runId];
                }
                // Refresh applies to a cached run too, which is the only way to reload server data
                // for the run already held.
                if (doRefresh) otaRun.Refresh();
            }
        }


        #region CRUD for ALM


        /// <summary>
        /// Wipes out the entity (and it's child) entities identified by the parameters
        /// </summary>
        /// <remarks>
        /// Note that this does not commit
        /// </remarks>
        public void DeleteCurrentEntity(string subEntityType = null)
        {
            _logger.Trace("DeleteCurrentEntity::subEntityType(" + subEntityType.LogParam() + ")");
            switch (subEntityType)
            {
                case "Run":
                    var runFactory = (Mercury.TD.Client.Ota.QC9.RunFactory)_almHelper.otaTDConn.RunFactory;
                    // Removes the run by this object's Id, not by otaRun, so Id must identify the
                    // run to delete.
                    runFactory.RemoveItem(Id);
                    break;

                // Deleting a single step is not supported; it falls through to the same error as
                // unknown types, including null.
                case "Step":
                default:
                    throw new ArgumentException("Entity Type <" + subEntityType + "> is not valid for DeleteCurrentEntity in RunSystemEntitySupport");
            }
        }

        #endregion CRUD for ALM


        #region UIAction

        public IUIActionResponse DoUIAction(String UIActionName)
        {
            _logger.Trace("DoUIAction::UIActionName(" + UIActionName.LogParam() + ")");
            IUIActionResponse retResponse = new UIActionResponse();

            retResponse.CalledByAction = UIActionName;
            try
            {
                // Only actions flagged EntityExclusive lock the run; the lock is taken before
                // ExecuteAction so the action works on a run no other session can change
                // meanwhile.
                if (runRulesetEntity.GetActionByName(UIActionName).EntityExclusive) otaRun.LockObject();
                bool actionWorked = runRulesetEntity.ExecuteAction(UIActionName);
                if (actionWorked)
                {
                    // A successful action that left post-processing messages reports Notification
                    // instead of Success, with the messages serialized as JSON into AddlInfo.
                    if (RulesetContext.GetPostProcessingMessageCount() > 0)
                    {
                        retResponse.Status = UIActionResponseType.CompletePostProcessing;
                        retResponse.AddlInfo = JsonConvert.SerializeObject(RulesetContext.GetPostProcessingMessages());
                    }
                    else
                    {
                        retResponse.Status = UIActionResponseType.Complete;
                    }
                    retResponse.Name = UIActionName;
                }
                else
                {
                    retResponse.Status = UIActionResponseType.FailedSilent;
                    retResponse.Name = UIActionName;
                    retResponse.Message = "ExecuteAgiliProveAction failed without proper exception";
                }
            }
            catch (UIActionResponseException e)
            {
                // A UIActionResponseException carries its own prepared response, which replaces
                // the one built here; CalledByAction is set again because the replacement does not
                // inherit it.
                retResponse = e.UIActionResponse;
                retResponse.CalledByAction = UIActionName;
            }
            catch (Exception e)
            {
                // Any other exception is turned into a UnhandledException response instead of
                // propagating, so callers always get a response object back.
                retResponse.Status = UIActionResponseType.UnhandledException;
                retResponse.Name = UIActionName;
                retResponse.ErrorMessage = "Problem running action <" + UIActionName + ">";
                retResponse.ErrorDetails = e.GetType().Name + " :: " + e.Message;
                retResponse.AddlInfo = e.ToString();
            }

            // Add any EntityVariables to the Return Package
            try
            {
                // Variables the action already put into Parameters win over transaction variables
                // with the same key; only missing keys are copied across.
                if (retResponse.Parameters != null)
                {
                    var transactionVariables = RulesetContext.PullTransactionVariables(null);
                    foreach(var variable in transactionVariables)
                    {
                        if (!retResponse.Parameters.ContainsKey(variable.Key))
                        {
                            retResponse.Parameters.Add(variable.Key, variable.Value);
                        }
                    }                    
                }
                else
                {
                    retResponse.Parameters = RulesetContext.PullTransactionVariables(null);
                }
            }
            catch { }

            // Runs after both catch blocks, so the run is released whether the action succeeded,
            // failed or threw, and even when EntityExclusive was false and no lock was taken.
            otaRun.UnLockObject();
            return retResponse;
        }
        #endregion UIAction


        #region RulesetContext Filler

        /// <summary>
        /// Custom nuance on the permitted incoming type for this function
        /// </summary>
        public void FillDBEntity(ISignatureEntity entity)
        {
            _logger.Trace("FillDBEntity::entity(" + entity.LogParam() + ")");
            // Both schemas are passed because the helper fills the signature entity from the run
            // and its steps.
            var runSchema = GetSchema("Run");
            var stepSchema = GetSchema("Step");

            _almHelper.FillDBEntity_Run(entity, otaRun, runSchema, stepSchema);
        }

        #endregion RulesetContext Filler


        #region Methods to support theISystemEntitySupport interface

        /// <summary>
        /// support paged/hybrid search capability/paradigm
        /// </summary>
        public List<IApproverViewEntityItem> GetApproverList(string approvalPendingFieldName, string approvalStatusFieldName,
            Dictionary<string, string> FieldValues, int limit, string firstKey, string lastKey,
            int direction, string uiActionName)
        {
            _logger.Trace("GetApproverList::approvalPendingFieldName(" + approvalPendingFieldName.LogParam() + ")  approvalStatusFieldName(" + approvalStatusFieldName.LogParam() + ")  FieldValues(" + FieldValues.LogParam() + ")  limit(" + limit.LogParam() + ")  firstKey(" + firstKey.LogParam() + ")  lastKey(" + lastKey.LogParam() + ")  direction(" + direction.LogParam() + ")  uiActionName(" + uiActionName.LogParam() + ")");
            throw new NotImplementedException("First GetApproverList is not implemented");
        }
        #endregion Methods to support the IALMItemSystemEntitySupport interface
    }

}
