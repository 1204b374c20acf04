/*
 * Reads field values of an ALM resource or its folder through the OTA factories on the shared
 * connection in _almHelper, and builds the chain of folder IDs above a resource. The ID-based
 * GetFieldValue looks the resource up each time, while the schema-field overload and
 * GetParentFolderFields read the instance's already loaded otaResource or otaResourceFolder, so
 * those must be loaded before calling them. GetResourceBreadcrumb checks the connection and, when
 * given a filter, confirms the resource passes it. It then walks RFO_PARENT_ID upward and prepends
 * each ID, so the topmost folder comes first.
 */
using log4net;
using Telsatra.AgiliProve.ALM.API.Exceptions;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.Analyzer.Log;
using Mercury.TD.Client.Ota.QC9;
using System;
using System.Collections.Generic;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmResourceData : IAlmResourceData, ISystemEntitySupportLockable
    {
        /// <summary>
        /// Gets a ALM Field value for the given resource
        /// </summary>
        /// <param name="fieldName">Name of the field to be returned</param>
        /// <param name="resourceId">The record ID</param>
        /// <returns>Field value</returns>
        public string GetFieldValue(string fieldName, int resourceId)
        {
            _logger.Trace("GetFieldValue::fieldName(" + fieldName.LogParam() + ")  resourceId(" + resourceId.LogParam() + ")");

            QCResourceFactory otaResourceFactory = (QCResourceFactory)_almHelper.otaTDConn.QCResourceFactory;
            // The factory indexer is given the numeric ID, and its result is checked for null
            // before any field is read.
            QCResource otaResource = (QCResource)otaResourceFactory[resourceId];

            if (otaResource == null) {
                ArgumentException e = new ArgumentException(string.Format("Unable to find test ID <{0}>", resourceId), "resourceId"); ;
                _logger.Error(e.Message, e); throw e;
            }

            try
            {
                // Only RSC_ fields are read from the resource; any other prefix gives an empty
                // string rather than an error.
                if (fieldName.StartsWith("RSC_"))
                {
                    // A field holding null is returned as an empty string, so callers never
                    // receive null from this overload.
                    return (otaResource[fieldName] != null) ? otaResource[fieldName].ToString() : "";
                }
                else return "";
            }
            catch
            {
                // Any failure while reading the field, such as an unknown field name, also returns
                // an empty string instead of propagating.
                return "";
            }

        }

        /// <summary>
        /// Gets a ALM Field value for the given resource
        /// </summary>
        /// <param name="fieldName">Name of the field to be returned</param>
        /// <param name="schemaField">Schema field</param>
        /// <returns>Field value</returns>
        public string GetFieldValue(string fieldName, IALMSchemaField schemaField)
        {
            _logger.Trace("GetFieldValue::fieldName(" + fieldName.LogParam() + ")  schemaField(" + schemaField.LogParam() + ")");

            // The prefix chooses the source object: RSC_ reads the loaded resource and RFO_ reads
            // the loaded resource folder. Any other prefix throws.
            if (fieldName.StartsWith("RSC_"))
            {
                // A new resource has no stored values yet, so reading it with a schema field is
                // rejected.
                if (isNewResource) { throw new ArgumentException("GetFieldValue with schema field for " + fieldName + " is not valid on new item"); }
                object fieldValue = otaResource[fieldName];
                // The helper converts the raw value using the schema field, so the same value can
                // format differently for different field types.
                return _almHelper.GetFieldStringRepresentation(fieldValue, schemaField);
            }
            else if (fieldName.StartsWith("RFO_"))
            {
                if (isNewResourceFolder) { throw new ArgumentException("GetFieldValue with schema field for " + fieldName + " is not valid on new item"); }
                object fieldValue = otaResourceFolder[fieldName];
                return _almHelper.GetFieldStringRepresentation(fieldValue, schemaField);
            }
            else
            {
                ArgumentException e = new ArgumentException("GetFieldValue : Invalid field name " + fieldName, "fieldName");
                throw e;
            }

        }

        /// <summary>
        /// Gets the given fields off of the parent "folder"
        /// </summary>
        /// <param name="fieldNames">The list of field names to get from the parent folder</param>
        /// <returns></returns>
        public Dictionary<string, Dictionary<string, string>> GetParentFolderFields(List<string> fieldNames)
        {
            _logger.Trace("GetParentFolderFields::fieldNames(" + fieldNames.LogParam() + ")");
            Dictionary<string, Dictionary<string, string>> parentFolderFields = new Dictionary<string, Dictionary<string, string>>();

            QCResourceFolderFactory otaResourceFolderFactory = (QCResourceFolderFactory)_almHelper.otaTDConn.QCResourceFolderFactory;
            // The walk starts at Father of the instance's loaded resource.
            // CollectParentFolderFieldValues fills the dictionary passed in, which is returned as
            // built.
            CollectParentFolderFieldValues(parentFolderFields, otaResourceFolderFactory, fieldNames, otaResource.Father);

            return parentFolderFields;
        }

        /// <summary>
        /// Gathers the list of resource folder names to the given resource
        /// </summary>
        /// <param name="entityId">The resource record id</param>
        /// <param name="filter">The resource filter to apply when querying for the resource</param>
        /// <returns>The resource folder breadcrumb</returns>
        public List<string> GetResourceBreadcrumb(string entityId, Dictionary<string, string> filter)
        {
            _logger.Trace("GetResourceBreadcrumb::entityId(" + entityId.LogParam() + ")  filter(" + filter.LogParam() + ")");

            // The connection checks come before any factory access, so a disconnected service
            // fails with InvalidOperationException rather than a COM error.
            if (_almHelper.otaTDConn == null) throw new InvalidOperationException("No TDConnection for Service");
            if (!_almHelper.otaTDConn.Connected) throw new InvalidOperationException("Not connected to a project");

            List<string> resourceBreadcrumb = new List<string>();

            int folderId;
            QCResourceFactory otaResourceFactory;
            QCResourceFolderFactory otaResourceFolderFactory;
            // This local shadows the instance field, so the breadcrumb uses the resource found by
            // entityId, not the one already loaded.
            QCResource otaResource;
            try
            {
                otaResourceFactory = (QCResourceFactory)_almHelper.otaTDConn.QCResourceFactory;
                otaResourceFolderFactory = (QCResourceFolderFactory)_almHelper.otaTDConn.QCResourceFolderFactory;

                otaResource = (QCResource)otaResourceFactory[entityId];
                folderId = otaResource.ParentId;

            }
            catch (Exception ex)
            {
                // Any failure looking up the resource or reading its ParentId is reported as
                // NotFoundException.
                string strMessage = "Couldn't find Resource ID " + entityId + ".";
                throw new NotFoundException(strMessage, ex);
            }

            try
            {
                // A null filter skips the visibility check entirely.
                if (filter != null)
                {
                    TDFilter fltr = (TDFilter)otaResourceFactory.Filter;
                    string strRSCIDFilter = "";
                    foreach (var kvp in filter)
                    {
                        fltr[kvp.Key] = kvp.Value;
                        // The caller's RSC_ID condition is remembered so it can be combined with
                        // the entity ID rather than overwritten.
                        if (kvp.Key.Equals("RSC_ID"))
                        {
                            strRSCIDFilter = kvp.Value;
                        }
                    }

                    if (!string.IsNullOrEmpty(strRSCIDFilter))
                    {
                        // Example: a filter RSC_ID of ">100" with entityId "42" becomes "(>100)
                        // AND 42". No record satisfies both, so the list is empty and the resource
                        // counts as excluded.
                        fltr["RSC_ID"] = "(" + strRSCIDFilter + ") AND " + entityId;
                    } else {
                        fltr["RSC_ID"] = entityId;
                    }
                    // NewList runs the filtered query; an empty result means the resource is
                    // hidden by the filter.
                    List list = fltr.NewList();
                    if (list.Count == 0)
                    {
                        string strErrorMessage = "Resource ID (" + entityId + ") is excluded by the current filter.";
                        throw new AlmFilterException(strErrorMessage);
                    }
                }

                // The first crumb is the folder that directly contains the resource.
                QCResourceFolder otaResourceFolder = (QCResourceFolder)otaResourceFolderFactory[otaResource.ParentId];
                resourceBreadcrumb.Insert(0, otaResourceFolder.ID.ToString());

                string strParentId = otaResourceFolder["RFO_PARENT_ID"].ToString();
                // Parent ID "0" ends the walk. Example: resource in folder 7, whose parent is 3,
                // whose parent is 0. The result goes [7], then [3, 7], then stops.
                while (strParentId != "0")
                {
                    resourceBreadcrumb.Insert(0, strParentId);
                    otaResourceFolder = (QCResourceFolder)otaResourceFolderFactory[strParentId];
                    strParentId = otaResourceFolder["RFO_PARENT_ID"].ToString();
                }

                return resourceBreadcrumb;
            }
            catch (Exception e) when (e is NotFoundException || e is AlmFilterException)
            {
                // Not-found and filter exceptions are rethrown unchanged and without logging.
                throw;
            }
            catch (Exception e)
            {
                // Other errors are logged with the entity ID and then rethrown, keeping their
                // original stack trace.
                _logger.Error("Error in GetBreadcrumb for resourceId(" + entityId + ")", e);
                throw;
            }

        }




    }


}
