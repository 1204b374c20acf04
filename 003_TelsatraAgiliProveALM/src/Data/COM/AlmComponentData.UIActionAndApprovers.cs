using Telsatra.AgiliProve.Core.API.Enums;



using Telsatra.AgiliProve.ALM.API.Models;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.Data.COM;
using Telsatra.AgiliProve.Core.API.Extensions;

using Newtonsoft.Json;



using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Telsatra.Analyzer.Log;
using log4net;

using Mercury.TD.Client.Ota.QC9;

using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Models;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces.DAL;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.Data;
using Telsatra.AgiliProve.ALM.API.Exceptions;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using IList = System.Collections.IList;


namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmComponentData : IAlmComponentData, ISystemEntitySupportLockable
    {
        public IUIActionResponse DoUIAction(string UIActionName)
        {

            _logger.Trace("DoUIAction::UIActionName(" + UIActionName.LogParam() + ")");
            IUIActionResponse response = new UIActionResponse();
            response.CalledByAction = UIActionName;



            // Lock only when no hard lock is held yet and the named action is marked
            // EntityExclusive; otherwise the ruleset runs without taking a new object lock.
            try
            {
                // Do not lock if we already have a lock on this item
                if (!IsHardLocked())
                {
                    if (componentRulesetEntity.GetActionByName(UIActionName).EntityExclusive)
                        otaComponent.LockObject();
                }

                bool rulesetResult = componentRulesetEntity.ExecuteAction(UIActionName);
                if (rulesetResult)
                {
                    // check for post processing messages
                    if (RulesetContext.GetPostProcessingMessageCount() > 0)
                    {
                        response.Status = UIActionResponseType.CompletePostProcessing;
                        // The post-processing messages are passed to the caller as a JSON string
                        // in AddlInfo, and the status tells the caller to read them.
                        response.AddlInfo = JsonConvert.SerializeObject(RulesetContext.GetPostProcessingMessages());
                    }
                    else
                    {
                        response.Status = UIActionResponseType.Complete;
                    }
                    response.Name = UIActionName;
                }
                else
                {
                    // Exectution failed
                    response.Status = UIActionResponseType.FailedSilent;
                    response.Name = UIActionName;
                    response.Message = "ExecuteAgiliProveAction failed without proper exception";
                }

            }
            catch (UIActionResponseException urEx)
            {
                // The exception carries a complete response built by the ruleset, and it replaces
                // the one prepared here. Its status, name and messages are kept as thrown, and
                // only CalledByAction is set again.
                response = urEx.UIActionResponse;
                response.CalledByAction = UIActionName;

            }
            catch (Exception e)
            {
                // UnhandledException marks an unexpected exception. This is distinct from Error,
                // which means the ruleset returned false without throwing.
                response.Status = UIActionResponseType.UnhandledException;
                response.Name = UIActionName;
                response.ErrorMessage = "Problem running action <" + UIActionName + ">";
                response.ErrorDetails = e.GetType().Name + " :: " + e.Message;
                response.AddlInfo = e.ToString();

            }

            // Transaction variables are pulled on every path, including after an exception. Keys
            // already in the response's Parameters win over pulled values with the same key. Any
            // failure while merging is ignored, so the response is still returned.
            try {
                if (response.Parameters != null)
                {
                    Dictionary<string, string> v = RulesetContext.PullTransactionVariables(null);
                    foreach (var item in v)
                    {
                        if (!response.Parameters.ContainsKey(item.Key))
                        {
                            response.Parameters.Add(item.Key, item.Value);
                        }
                    }
                }
                else
                {
                    response.Parameters = RulesetContext.PullTransactionVariables(null);
                }
            }
            catch
            {
            }
            // This runs after both the success and the exception paths, before the response is
            // returned.
            if (otaComponent != null)
            {
                otaComponent.UnLockObject();
            }
            return response;
        }

        public void FillDBEntity(ISignatureEntity entity)
        {
            _logger.Trace("FillDBEntity::entity(" + entity.LogParam() + ")");
            // GetSchemas is expected to return at least three schema lists. Indexes 0 to 2 are
            // passed in this order.
            List<List<IALMSchemaField>> almFieldsTemp = GetSchemas();
            _almHelper.FillDBEntity_Component(entity, otaComponent, almFieldsTemp[0], almFieldsTemp[1], almFieldsTemp[2]);
        }

        /// <summary>
        /// Check to see if this component folder has contents
        /// </summary>
        public bool FolderHasContents()
        {
            _logger.Trace("FolderHasContents::"); if (otaComponentFolder == null)
            {
                return false;
            }

            var cFact = (ComponentFactory)otaComponentFolder.ComponentFactory;

            // Components are checked first. Subfolders are queried only when the folder holds no
            // components.
            var cList = cFact.NewList("[force_refresh]");
            if (cList.Count > 0)
            {
                return true;
            }

            var cFFact = (ComponentFolderFactory)otaComponentFolder.ComponentFolderFactory;

            var cFList = cFFact.NewList("[force_refresh]");
            if (cFList.Count > 0)
            {
                return true;
            }
            return false;
        }


        public List<IApproverViewEntityItem> GetApproverList(string approvalPendingFieldName, string approvalStatusFieldName, Dictionary<string, string> FieldValues, int limit, string firstKey, string lastKey, int direction, string uiActionName)
        {
            _logger.Trace("GetApproverList::approvalPendingFieldName(" + approvalPendingFieldName.LogParam() + ")  approvalStatusFieldName(" + approvalStatusFieldName.LogParam() + ")  FieldValues(" + FieldValues.LogParam() + ")  limit(" + limit.LogParam() + ")  firstKey(" + firstKey.LogParam() + ")  lastKey(" + lastKey.LogParam() + ")  direction(" + direction.LogParam() + ")  uiActionName(" + uiActionName.LogParam() + ")");
            throw new NotImplementedException("First GetApproverList is not implemented");
        }

        /// <summary>
        /// Get the approver list
        /// </summary>
        public List<IApproverViewEntityItem> GetApproverList(List<string> fields, string approvalPendingFieldName, string approvalStatusFieldName, Dictionary<string, string> FieldValues, int perPage, int pageNumber, string uiActionName)
        {
            _logger.Trace("GetApproverList::fields(" + fields.LogParam() + ")  approvalPendingFieldName(" + approvalPendingFieldName.LogParam() + ")  approvalStatusFieldName(" + approvalStatusFieldName.LogParam() + ")  FieldValues(" + FieldValues.LogParam() + ")  perPage(" + perPage.LogParam() + ")  pageNumber(" + pageNumber.LogParam() + ")  uiActionName(" + uiActionName.LogParam() + ")");
            List<IApproverViewEntityItem> entityItems = new List<IApproverViewEntityItem>();
            Mercury.TD.Client.Ota.QC9.TestFolderFactory otaTestFolderFactory = (Mercury.TD.Client.Ota.QC9.TestFolderFactory)_almHelper.otaTDConn.TestFolderFactory;
            List tlist = null;
            // Build filter based on the field values provided
            try
            {
                // Any failure while building or running the filter surfaces as AlmFilterException.
                // Only the original message is kept.
                TDFilter testFilter = GetTDFilter(FieldValues);
                tlist = testFilter.NewList();
            }
            catch (Exception ex)
            {
                throw new AlmFilterException(ex.Message);
            }

            string userName = "";
            if (FieldValues.ContainsKey(approvalPendingFieldName))
            {
                // The pending user name is the text between asterisks in the filter value, so
                // "*abc*" gives "abc". When the field is absent, userName stays empty and no
                // per-user check is made.
                userName = FieldValues[approvalPendingFieldName].GetTextBetween("*", "*");
            }

            // Offset here takes into account the jump of 1 for the row numbers. With a user name,
            // the scan starts at the first row and the matching rows of earlier pages are skipped
            // instead, so rows rejected by the user check do not shift later pages.
            int offset = userName.Length > 0 ? 0 : (perPage * (pageNumber - 1));
            int skip = userName.Length > 0 ? (perPage * (pageNumber - 1)) : 0;

            int j = 0;
            // Items rejected by the user check still advance offset but not j. A page may
            // therefore scan past perPage list entries, and the loop stops early when the list
            // runs out.
            while ((j < perPage) && (offset < tlist.Count))
            {
                offset += 1;
                Component f = (Component)tlist[offset];
                IApproverViewEntityItem approverViewEntityItem;
                List<string> elements;
                // Parse remose approval list
                if (userName.Length > 0)
                {
                    // We have a pending approval list, check the string for the user name...remove the *
                    string v = (string)_almHelper.GetFieldStringRepresentation(f[approvalPendingFieldName]);
                    // The pending field is split on commas with empty entries dropped. Matching is
                    // exact and case-sensitive, and surrounding spaces are not trimmed, so "abc,
                    // def" yields " def".
                    string[] pendingApprovalUsers = v.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    if (!pendingApprovalUsers.Contains(userName))
                    {
                        // This isn't in our approval list, skip it
                        continue;
                    }
                }
                if (skip > 0)
                {
                    skip--;
                    continue;
                }
                // Only items that pass the user check count toward the page size.
                j += 1;

                approverViewEntityItem = new ApproverViewEntityItem();

                elements = new List<string>();

                // Convert the values here
                foreach (string fieldName in fields)
                {
                    // Element order follows the order of the fields list, so callers can line
                    // values up with their column names.
                    elements.Add(_almHelper.GetFieldStringRepresentation(f[fieldName]));
                }
                // AlmId is the component's numeric ID as text, for use as the key of the returned
                // row.
                approverViewEntityItem.AlmId = f.ID.ToString();
                approverViewEntityItem.Name = f.Name;
                approverViewEntityItem.Elements = elements.ToArray();
                approverViewEntityItem.UIActionName = uiActionName;
                entityItems.Add(approverViewEntityItem);
            }

            return entityItems.ToList();
        }

        /// <summary>
        /// How many approver items are there in the system for a given filter
        /// </summary>
        public int GetApproverListCount(string approvalPendingFieldName, string approvalStatusFieldName, Dictionary<string, string> FieldValues)
        {
            _logger.Trace("GetApproverListCount::approvalPendingFieldName(" + approvalPendingFieldName.LogParam() + ")  approvalStatusFieldName(" + approvalStatusFieldName.LogParam() + ")  FieldValues(" + FieldValues.LogParam() + ")");
            // The count comes from the filter alone. It does not apply the pending-user check that
            // GetApproverList applies, so it can be larger than the number of items actually
            // listed.
            TDFilter componentFilter = GetTDFilter(FieldValues);
            List clist = componentFilter.NewList();
            return clist.Count;
        }

        public int GetAttachmentCount(string entityType)
        {
            _logger.Trace("GetAttachmentCount::entityType(" + entityType.LogParam() + ")");
            // Only the "Component" entity type is handled. The match is exact and case-sensitive.
            switch (entityType)
            {
                case "Component":
                    if (otaComponent != null)
                    {
                        var attachFact = (AttachmentFactory)otaComponent.Attachments;
                        // An empty filter string lists all attachments of the component.
                        var attachList = attachFact.NewList("");
                        return attachList.Count;
                    }
                    break;
            }
            // -1 means the entity type is not handled or there is no component. This keeps it
            // apart from a real count of zero.
            return -1;
        }

        public string GetAttachmentList(string entityType)
        {
            _logger.Trace("GetAttachmentList::entityType(" + entityType.LogParam() + ")");
            switch (entityType)
            {
                case "Component":
                    if (otaComponent != null)
                    {
                        var attachFact = (AttachmentFactory)otaComponent.Attachments;
                        return _almHelper.GetAttachmentList(attachFact);
                    }
                    break;
            }
            // An empty string is returned both for an unhandled entity type and for a missing
            // component.
            return "";
        }
        /// <summary>
        /// Lookup the fields passed in. If this object is a folder, look into its children fields for a match at the given depth.
        ///  Depdth is ignored if the object is not a folder.  A depth of 0 will return all the child fields/sub-folder fields.
        ///  This method will also return the fields of the item in the list.
        /// </summary>
        /// <param name="fieldNames">The fields to look for in child objects.</param>
        /// <param name="depth">The depth to look for children in sub-folders.</param>
        /// <returns>A Dictionary of the child item. That dictionary will contain the Name of tje item and then a dictionary of the field names and values</returns>
        public Dictionary<string, System.Collections.Generic.Dictionary<string, string>> GetChildComponentFields(List<string> fieldNames, int depth = 0)
        {
            _logger.Trace("GetChildComponentFields::fieldNames(" + fieldNames.LogParam() + ")  depth(" + depth.LogParam() + ")");
            Dictionary<string, System.Collections.Generic.Dictionary<string, string>> values = new Dictionary<string, System.Collections.Generic.Dictionary<string, string>>();

            // Despite the summary, a non-folder is never handled. It always throws
            // ArgumentException rather than ignoring depth.
            if (IsFolder())
            {
                // Now get the values for this folder
                CollectChildComponentValues(values, otaComponentFolder, fieldNames, depth);
                // The dictionary is filled in place by the collector and keyed by child name.
                // Duplicate names among children depend on how the collector adds entries.
                return values;
            }
            else
            {
                throw new ArgumentException("The item used for this was not found to be a folder. Please use a folder to see all the child fields.");
            }
        }

        /// <summary>
        /// Lookup the fields passed in. If this object is a folder, look into its children fields for a match at the given depth.
        ///  Depdth is ignored if the object is not a folder.  A depth of 0 will return all the child fields/sub-folder fields.
        ///  This method will also return the fields of the item in the list.
        /// </summary>
        /// <param name="fieldNames">The fields to look for in child objects.</param>
        /// <param name="depth">The depth to look for children in sub-folders.</param>
        /// <returns>A Dictionary of the child item. That dictionary will contain the Name of tje item and then a dictionary of the field names and values</returns>
        public Dictionary<string, System.Collections.Generic.Dictionary<string, string>> GetChildFolderFields(List<string> fieldNames, int depth = 0)
        {
            _logger.Trace("GetChildFolderFields::fieldNames(" + fieldNames.LogParam() + ")  depth(" + depth.LogParam() + ")");
            Dictionary<string, System.Collections.Generic.Dictionary<string, string>> values = new Dictionary<string, System.Collections.Generic.Dictionary<string, string>>();

            // As with component fields, this works only on a folder, and any other item throws.
            if (IsFolder())
            {
                // Now get the values for this folder
                CollectChildFolderFieldValues(values, otaComponentFolder, fieldNames, depth);
                return values;
            }
            else
            {
                throw new ArgumentException("The item used for this was not found to be a folder. Please use a folder to see all the child fields.");
            }
        }
    }
}
