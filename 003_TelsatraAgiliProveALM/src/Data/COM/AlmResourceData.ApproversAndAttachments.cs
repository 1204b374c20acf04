using log4net;
using Mercury.TD.Client.Ota.QC9;
using System;
using System.Collections.Generic;
using System.Linq;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;

namespace Telsatra.AgiliProve.ALM.Data.COM {
    /// <summary>
    /// The class that represents a resource or resource folder inside
    /// ALM.
    /// </summary>
    public partial class AlmResourceData : IAlmResourceData, ISystemEntitySupportLockable {

        /// <summary>
        /// This function returns a list of entities for the approver screen, using the
        /// provided parameters.
        /// </summary>
        /// <param name="fields">A list of string field names that will be used to fill the panel element on the page</param>
        /// <param name="approvalPendingFieldName">The name of the field that will be used to determine the status of the approval</param>
        /// <param name="approvalStatusFieldName">This value will be populated with the new status of the approval status of the request</param>
        /// <param name="FieldValues">This value will be populated with the filter fields that will be used to search the databases pending approval list</param>
        /// <param name="perPage">Items to retrieve per page in approver list</param>
        /// <param name="pageNumber">Pagination Info - Filter results based page starting at 1</param>
        /// <param name="uiActionName">The UI action you want to call for the ElementClicked event. (This is needed since some workflows have more than one "Show details" action.</param>
        /// <returns>List of entity items</returns>
        public List<API.Interfaces.IApproverViewEntityItem> GetApproverList(List<string> fields, string approvalPendingFieldName, string approvalStatusFieldName, Dictionary<string, string> FieldValues, int perPage, int pageNumber, string uiActionName) {
            _logger.Trace("GetApproverList::fields(" + fields.LogParam() + ")  approvalPendingFieldName(" + approvalPendingFieldName.LogParam() + ")  approvalStatusFieldName(" + approvalStatusFieldName.LogParam() + ")  FieldValues(" + FieldValues.LogParam() + ")  perPage(" + perPage.LogParam() + ")  pageNumber(" + pageNumber.LogParam() + ")  uiActionName(" + uiActionName.LogParam() + ")");
            List<API.Interfaces.IApproverViewEntityItem> itemList = new List<API.Interfaces.IApproverViewEntityItem>();
            QCResourceFolderFactory factory = (QCResourceFolderFactory) _almHelper.otaTDConn.QCResourceFolderFactory;
            List resources;
            try {
                TDFilter tdFilter = GetTDFilter(FieldValues);
                resources = tdFilter.NewList();
            } catch (Exception e) {
                // Errors from both building the filter and running it are wrapped here. Only the
                // message is kept; the original exception type and stack are not.
                throw new API.Exceptions.AlmFilterException(e.Message);
            }

            // Stays empty when the filter has no entry for approvalPendingFieldName. Otherwise it
            // is the text between the asterisks of that filter value.
            string pendingValue = "";
            if (FieldValues.ContainsKey(approvalPendingFieldName)) {
                pendingValue = (FieldValues[approvalPendingFieldName]).GetTextBetween("*", "*");
            }

            // Without a pending value, this is the offset of the first item of the requested page,
            // counted from zero. For perPage 20 and pageNumber 3 this is 40, so the first item read
            // is item 41. With a pending value, reading starts at zero and the matching items of
            // earlier pages are skipped instead.
            int index = pendingValue.Length > 0 ? 0 : perPage * (pageNumber - 1);
            int skip = pendingValue.Length > 0 ? perPage * (pageNumber - 1) : 0;
            for (int i = 0; i < perPage && index < resources.Count; ++i) {
                // The index is raised before it is read because OTA lists are indexed from 1, so
                // an offset of 40 reads list entry 41.
                ++index;
                QCResource resource = (QCResource) resources[index];

                // An empty pendingValue turns this check off, and every item from the filter is
                // kept.
                if (pendingValue.Length > 0) {
                    string value = _almHelper.GetFieldStringRepresentation(resource[approvalPendingFieldName]);
                    // The field may hold several comma-separated values. Empty entries are
                    // dropped, and a match must equal one whole entry, not part of one.
                    var approvals = value.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    if (!approvals.Contains(pendingValue)) {
                        // A rejected item does not take one of the perPage slots, so the loop
                        // keeps reading further items. It still stops when index reaches
                        // resources.Count, so the last page can come back short or empty.
                        --i;
                        continue;
                    }
                }

                if (skip > 0) {
                    --skip;
                    --i;
                    continue;
                }

                API.Interfaces.IApproverViewEntityItem item = new API.Models.ApproverViewEntityItem();

                List<string> elements = new List<string>();
                foreach (string field in fields) {
                    elements.Add(_almHelper.GetFieldStringRepresentation(resource[field]));
                }
                item.AlmId = (resource.ID).ToString();
                item.Name = resource.Name;
                item.Elements = elements.ToArray();
                item.UIActionName = uiActionName;

                itemList.Add(item);
            }
            return itemList.ToList();
        }

        /// <summary>
        /// Returns the number of approver entity items using the provided filter field values.
        /// </summary>
        /// <param name="approvalPendingFieldName">The name of the field that will be used to determine the status of the approval</param>
        /// <param name="approvalStatusFieldName">This value will be populated with the new status of the approval status of the request</param>
        /// <param name="FieldValues">This value will be populated with the filter fields that will be used to search the databases pending approval list</param>
        /// <returns></returns>
        public int GetApproverListCount(string approvalPendingFieldName, string approvalStatusFieldName, Dictionary<string, string> FieldValues) {
            _logger.Trace("GetApproverListCount::approvalPendingFieldName(" + approvalPendingFieldName.LogParam() + ")  approvalStatusFieldName(" + approvalStatusFieldName.LogParam() + ")  FieldValues(" + FieldValues.LogParam() + ")");
            TDFilter tdFilter = GetTDFilter(FieldValues);
            List resources = tdFilter.NewList();
            // This is the number of items matching the filter as a whole. The pending-value check
            // made per item in GetApproverList is not applied here.
            return resources.Count;
        }

        public int GetAttachmentCount(string entityType) {
            _logger.Trace("GetAttachmentCount::entityType(" + entityType.LogParam() + ")");
            switch (entityType) {
                case "Resource":
                    if (otaResource != null) {
                        AttachmentFactory factory = (AttachmentFactory) otaResource.Attachments;
                        List attachmentList = factory.NewList("");
                        return attachmentList.Count;
                    }
                    break;
            }
            // -1 is returned for any entity type other than "Resource", or when no resource is
            // loaded. This keeps it apart from a real count of zero.
            return -1;
        }

        public string GetAttachmentList(string entityType) {
            _logger.Trace("GetAttachmentList::entityType(" + entityType.LogParam() + ")");
            switch (entityType) {
                case "Resource":
                    if (otaResource != null) {
                        AttachmentFactory factory = (AttachmentFactory) otaResource.Attachments;
                        return _almHelper.GetAttachmentList(factory);
                    }
                    break;
            }
            // An empty string covers both an unsupported entity type and a missing resource.
            return "";
        }

        public string GetAttachmentFileLocation(int resourceId, string attachmentName) {
            _logger.Trace("GetAttachmentFileLocation::resourceId(" + resourceId.LogParam() + ")  attachmentName(" + attachmentName.LogParam() + ")");
            string downloadLoc = "";

            AttachmentFactory factory = (AttachmentFactory) otaResource.Attachments;
            // "[force_refresh]" asks the server for a fresh list, not a cached one. Attachments
            // added since the resource was loaded are then included.
            List attachmentList = factory.NewList("[force_refresh]");
            // OTA lists are indexed from 1, so the loop runs to Count inclusive.
            for (int i = 1; i <= attachmentList.Count; ++i) {
                Attachment attachment = (Attachment) attachmentList[i];
                // Entries are matched against either the plain attachment name or the
                // RESOURCE_{id}_{name} form. For resourceId 12 and "a.txt", that form is
                // "RESOURCE_12_a.txt".
                if (((IAttachment3) attachment)[0].Equals(attachmentName)) {
                    // Load fills downloadLoc with the download folder. The returned path joins
                    // that folder with the name that matched.
                    attachment.Load(true, ref downloadLoc);
                    return (downloadLoc + @"\" + attachmentName);
                } else if (((IAttachment3) attachment)[0].Equals(string.Format("RESOURCE_{0}_{1}", resourceId, attachmentName))) {
                    attachment.Load(true, ref downloadLoc);
                    return (downloadLoc + string.Format(@"\RESOURCE_{0}_{1}", resourceId, attachmentName));
                }
            }
            // Reached only when no attachment matched. downloadLoc is then still the empty string
            // it started as.
            return downloadLoc;
        }

        /// <summary>
        /// Returns a dictionary of field values for any child folders
        /// of the current folder
        /// </summary>
        /// <param name="fieldNames">The names f the fields</param>
        /// <param name="depth">The depth of folder collection. If zero then it will collect all the children.</param>
        /// <returns></returns>
        public Dictionary<string, Dictionary<string, string>> GetChildFolderFields(List<string> fieldNames, int depth = 0) {
            _logger.Trace("GetChildFolderFields::fieldNames(" + fieldNames.LogParam() + ")  depth(" + depth.LogParam() + ")");
            Dictionary<string, Dictionary<string, string>> folderFields =
                new Dictionary<string, Dictionary<string, string>>();

            // Child collection works only from a folder. A resource that is not a folder raises
            // ArgumentException rather than returning an empty result.
            if (IsFolder()) {
                // With depth 0 all descendants are collected; otherwise depth limits how far down
                // the collection goes.
                CollectChildFolderFieldValues(folderFields, otaResourceFolder, fieldNames, depth);
                return folderFields;
            } else {
                throw new ArgumentException("The item used for this was not found to be a folder. Please use a folder to see all the child fields.");
            }
        }

        /// <summary>
        /// Returns a dictionary of field values for any child items
        /// of the current folder
        /// </summary>
        /// <param name="fieldNames">The names f the fields</param>
        /// <param name="depth">The depth of folder collection. If zero then it will collect all the children.</param>
        /// <returns></returns>
        public Dictionary<string, Dictionary<string, string>> GetChildResourceFields(List<string> fieldNames, int depth = 0) {
            _logger.Trace("GetChildResourceFields::fieldNames(" + fieldNames.LogParam() + ")  depth(" + depth.LogParam() + ")");
            Dictionary<string, Dictionary<string, string>> folderFields =
                new Dictionary<string, Dictionary<string, string>>();

            // As with child folders, this needs a folder and throws otherwise.
            if (IsFolder()) {
                CollectChildResourceValues(folderFields, otaResourceFolder, fieldNames, depth);
                return folderFields;
            } else {
                throw new ArgumentException("The item used for this was not found to be a folder. Please use a folder to see all the child fields.");
            }
        }

        public int GetDefectCount(string entityType) {
            _logger.Trace("GetDefectCount::entityType(" + entityType.LogParam() + ")");
            switch (entityType) {
                case "Resource":
                    if (otaResource != null) {
                        ILinkFactory factory = (ILinkFactory) ((ILinkable) otaResource).BugLinkFactory;
                        // The refresh makes sure defect links added since loading are counted.
                        List defects = factory.NewList("[force_refresh]");
                        return defects.Count;
                    }
                    break;
            }
            // -1 means an unsupported entity type or no loaded resource, not zero linked defects.
            return -1;
        }

        /// <summary>
        /// Returns the ID associated with the current entity
        /// </summary>
        /// <param name="subEntityType">The Agili Prove entity type</param>
        /// <returns></returns>
        public string GetEntityId(string subEntityType) {
            _logger.Trace("GetEntityId::subEntityType(" + subEntityType.LogParam() + ")");
            switch (subEntityType) {
                case "Resource":
                    return Id;

                case "ResourceFolder":
                    if (otaResourceFolder != null) return otaResourceFolder.ID.ToString();
                    break;

                default:
                    ArgumentException e = new ArgumentException("Invalid Entity Type : entType<" + subEntityType + ">", "entType");
                    throw e;
            }
            // Reached only for "ResourceFolder" when no folder object is loaded. Unknown types
            // throw instead of returning null.
            return null;
        }

        /// <summary>
        /// Retrieves the field value of the given entity field dependent on
        /// the field name prefix.
        /// </summary>
        /// <param name="fieldName">The field name.</param>
        /// <returns>the Value of the Field Name</returns>
        public string GetFieldValue(string fieldName) {
            _logger.Trace("GetFieldValue::fieldName(" + fieldName.LogParam() + ")");
            // The field name prefix picks the entity: "RSC_" reads the resource and "RFO_" reads
            // the folder. Any other prefix throws.
            if (fieldName.StartsWith("RSC_")) {
                // A resource not yet saved has no server fields, so its values come from the
                // virtual field store.
                if (isNewResource) {
                    return VirtualFieldSupport.GetFieldValue(fieldName);
                } else {
                    object fieldValue = otaResource[fieldName];
                    return _almHelper.GetFieldStringRepresentation(fieldValue);
                }
            } else if (fieldName.StartsWith("RFO_")) {
                // The same applies to a folder not yet saved: its values come from the virtual
                // field store.
                if (isNewResourceFolder) {
                    return VirtualFieldSupport.GetFieldValue(fieldName);
                } else {
                    object fieldValue = otaResourceFolder[fieldName];
                    return _almHelper.GetFieldStringRepresentation(fieldValue);
                }
            } else {
                ArgumentException e = new ArgumentException("GetFieldValue : Invalid field name " + fieldName, "fieldName");
                throw e;
            }
        }
    }
}
