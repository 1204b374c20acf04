using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using System;
using System.Collections.Generic;
using Telsatra.AgiliProve.ALM.API.Exceptions;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Models;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Mercury.TD.Client.Ota.QC9;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmReqData : IAlmReqData, ISystemEntitySupportLockable
    {
        /// <summary>
        /// Get a single extReq field
        /// </summary>
        /// <param name="almId"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public string GetExtReqField(string almId, string fieldName)
        {
            _logger.Trace("GetExtReqField::almId(" + almId.LogParam() + ")  fieldName(" + fieldName.LogParam() + ")");

            // Posts pending changes on the current requirement first, so the refreshed read below
            // sees them if almId is the same requirement.
            this.otaReq.Post();
            dynamic reqFactory = _almHelper.otaTDConn.ReqFactory;
            dynamic thisReq = reqFactory[almId];
            thisReq.Refresh();
            // The caller's field name is mapped through the ruleset before the lookup, so callers
            // pass logical names, not server column names.
            string translatedFieldName = reqRulesetEntity.FieldMapping.GetFieldName(fieldName);
            return _almHelper.GetFieldStringRepresentation(thisReq[translatedFieldName]);

        }

        /// <summary>
        /// Get a list of fields in Linked Defects
        /// </summary>
        /// <param name="fieldNames"></param>
        /// <param name="directOnly">if true, only return direct links</param>
        /// <returns></returns>
        public Dictionary<string, Dictionary<string, string>> GetLinkedDefectFields(List<string> fieldNames, bool directOnly)
        {
            _logger.Trace("GetLinkedDefectFields::fieldNames(" + fieldNames.LogParam() + ")  directOnly(" + directOnly.LogParam() + ")");

            Dictionary<string, Dictionary<string, string>> returnVals = new Dictionary<string, Dictionary<string, string>>();
            dynamic linkFactory = otaReq.BugLinkFactory;
            // The "[force_refresh]" argument requests a fresh list rather than cached links.
            // Indexing is 1-based, so i runs from 1 to Count.
            dynamic links = linkFactory.NewList("[force_refresh]");
            for (int i = 1; i <= links.Count; i++)
            {
                dynamic link = links[i];
                // When directOnly is set, links made by a different requirement, or by an entity
                // that is not a Req, are skipped.
                if (directOnly && (!(link.LinkedByEntity is Req) || (link.LinkedByEntity as Req).ID != otaReq.ID))
                    continue;
                dynamic und = link.TargetEntity;
                dynamic defectID = und.ID.ToString();
                // Keyed by defect ID, so a defect reached through several links appears once, with
                // its first-seen values.
                if (returnVals.ContainsKey(defectID))
                {
                    continue;
                }
                Dictionary<string, string> row = new Dictionary<string, string>();
                foreach (string fieldName in fieldNames)
                {
                    // fieldNames are used as given, without ruleset mapping. A duplicate name
                    // makes Add throw.
                    row.Add(fieldName, Convert.ToString((object)und[fieldName]));
                }
                returnVals.Add(defectID, row);
            }
            return returnVals;
        }

        public Dictionary<string, Dictionary<string, string>> GetParentRequirementFields(List<string> fieldNames)
        {
            _logger.Trace("GetParentRequirementFields::fieldNames(" + fieldNames.LogParam() + ")");

            Dictionary<string, Dictionary<string, string>> returnVals = new Dictionary<string, Dictionary<string, string>>();
            dynamic reqFactory = _almHelper.otaTDConn.ReqFactory;
            // Starts from the current requirement's parent, so the current requirement's own
            // fields are not included.
            CollectParentFieldValues(returnVals, reqFactory, fieldNames, this.otaReq.ParentId);
            return returnVals;
        }

        public List<string> GetReqBreadcrumb(String reqId, Dictionary<string, string> filter)
        {
            _logger.Trace("GetReqBreadcrumb::reqId(" + reqId.LogParam() + ")  filter(" + filter.LogParam() + ")");

            if (_almHelper.otaTDConn == null)
                throw new System.InvalidOperationException("No TDConnection for Service");
            else if (!_almHelper.otaTDConn.Connected)
                throw new System.InvalidOperationException("Not connected to a project");

            List<string> returnList = new List<string>();
            dynamic reqFactory;
            dynamic currentReq;
            // This will let us know if we even need to check if this ID is even a valid ID for the
            // Requirements of the current protocol.
            try
            {
                reqFactory = _almHelper.otaTDConn.ReqFactory;
                currentReq = reqFactory[reqId];
                // Reading ParentId makes the lookup fail here if the ID does not exist. Any
                // failure in this block is reported as NotFoundException.
                int reqCheck = currentReq.ParentId;
            }
            catch (Exception e)
            {
                // We couldn't find this requirement ID at all, it doesn't exist
                string message = "Couldn't find Requirement ID " + reqId + ".";
                throw new NotFoundException(message, e);
            }

            try
            {
                if (filter != null)
                {
                    // First we load the filters we want
                    dynamic reqTDFilter = reqFactory.Filter;
                    string userNameFilter = "";
                    string reqIdFilter = "";
                    foreach (KeyValuePair<string, string> filterItem in filter)
                    {
                        // Every filter entry, including the two saved below, is applied to the
                        // shared requirement filter before the checks.
                        reqTDFilter[filterItem.Key] = filterItem.Value;

                        // Separates out those filters so that they can be used later after we clear the filter
                        // because using them in this way, independently, isn't efficient.
                        if (filterItem.Key.Equals("RQ_REQ_ID"))
                        {
                            reqIdFilter = filterItem.Value;
                        }
                        else if (filterItem.Key.Equals("RQ_FATHER_NAME"))
                        {
                            userNameFilter = filterItem.Value;
                        }
                    }

                    // Restrict the parent name filter to the path of the current requirement, so that
                    // children of this requirement are checked against the filter.
                    bool isValid = false;
                    // The parent-name check runs only when currentReq.Count is above zero.
                    // Otherwise validity rests on the RQ_REQ_ID check alone.
                    if (currentReq.Count > 0 )
                    {
                        if (!string.IsNullOrEmpty(userNameFilter))
                            reqTDFilter["RQ_FATHER_NAME"] = "(" + userNameFilter + ") AND ^" + currentReq.Path + "^";
                        else
                            reqTDFilter["RQ_FATHER_NAME"] = "^" + currentReq.Path + "^";
                        dynamic userStoryResults = reqTDFilter.NewList();

                        // If we enter this block and there's just one, then we're done, it's valid.
                        if (userStoryResults.Count > 0)
                        {
                            isValid = true;
                        }

                        // And then return the filter to what it was so that we can give it one more shot using the
                        // next filter.
                        reqTDFilter["RQ_FATHER_NAME"] = userNameFilter;
                    }

                    if (!isValid)
                    {
                        // And then do the same thing for REQ_ID, reset the content back to how it was, and see if it's still invalid.
                        if (!string.IsNullOrEmpty(reqIdFilter))
                        {
                            // Combines the caller's ID expression with this requirement's ID, so a
                            // match means this one requirement passes the whole filter.
                            reqTDFilter["RQ_REQ_ID"] = "(" + reqIdFilter + ") AND " + reqId;
                        }
                        else
                        {
                            reqTDFilter["RQ_REQ_ID"] = reqId;
                        }
                        dynamic reqIdResults = reqTDFilter.NewList();

                        if (reqIdResults.Count > 0)
                        {
                            isValid = true;
                        }

                        // And then return the filter to what it was.
                        reqTDFilter["RQ_REQ_ID"] = reqIdFilter;
                    }
                    if (!isValid)
                    {
                        // It's still not valid, so the requirement is excluded.
                        string error = "Requirement ID (" + reqId + ") is excluded by the current filter.";
                        // Raised when neither check returns a result. It is logged by the catch
                        // below and then rethrown.
                        throw new AlmFilterException(error);
                    }
                }

                // Walks up from the requirement until ParentId is 0, inserting each parent at the
                // front, so the list runs from the top of the tree down to the direct parent. The
                // requirement's own ID is never added.
                while (currentReq.ParentId != 0)
                {
                    int tempId = currentReq.ParentId;
                    returnList.Insert(0, tempId.ToString());
                    currentReq = reqFactory[tempId];
                }

                // Ends with "0" at the front, so the finished chain always starts at 0. For
                // example, a requirement under parent 12, which sits under parent 5 at the root,
                // gives ["0", "5", "12"].
                returnList.Insert(0, "0");
                return returnList;
            }
            catch (Exception e)
            {
                _logger.Error("Error in GetBreadcrumb for reqId(" + reqId + ")", e);
                // Rethrows after logging, so NotFound and filter exceptions reach the caller
                // unchanged.
                throw;
            }
        }
    }
}
