/*
 * Reads and probes requirement entities through the ALM server's OTA COM objects, working either
 * on the current requirement held in otaReq or on requirements looked up by ID through
 * _almHelper.otaTDConn. The existence checks treat any COM exception while reading a requirement
 * as "not found". GetApproverList and GetApproverListCount both start from the list that
 * GetTDFilter builds from the same field values. Only GetApproverList then narrows that list by
 * approver and cuts it into pages. The attachment and defect counters return -1 for any entity
 * type other than "Req" or when otaReq is null, so that case is distinct from a real count of
 * zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.ALM.API.Exceptions;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Models;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Interfaces.DAL;
using Telsatra.AgiliProve.Core.API.Interfaces.Factories;
using Telsatra.AgiliProve.Core.API.Models;
using Telsatra.AgiliProve.Core.API.Models.DAL;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmReqData : IAlmReqData, ISystemEntitySupportLockable
    {
        /// <summary>
        /// Looks up the requirement by ID and uses a read of Name as the probe: any exception from
        /// that read returns false. Int64.Parse and the factory lookup sit outside the try, so a
        /// non-numeric id throws a FormatException instead of returning false.
        /// </summary>
        public bool EntityExists(string id)
        {
            _logger.Trace("EntityExists::id(" + id.LogParam() + ")");
            var QC_ReqFactory = (Mercury.TD.Client.Ota.QC9.ReqFactory )_almHelper.otaTDConn.ReqFactory;
            Mercury.TD.Client.Ota.QC9.Req QC_Req = (Mercury.TD.Client.Ota.QC9.Req )QC_ReqFactory[Int64.Parse(id)];
            var rc =  true;
            try
            {
                string Name = ((string )QC_Req.Name);
            }
            catch
            {
                rc = false;
            }
            return rc;
        }
        /// <summary>
        /// Same probe as the single-argument overload, but it also reports whether the
        /// requirement's customization type has direct coverage. supportsCoverage is false unless a
        /// customization type with a matching name is found.
        /// </summary>
        public bool EntityExists(string id, out bool supportsCoverage)
        {
            _logger.Trace("EntityExists::id(" + id.LogParam() + ")");
            var QC_ReqFactory = (Mercury.TD.Client.Ota.QC9.ReqFactory )_almHelper.otaTDConn.ReqFactory;
            Mercury.TD.Client.Ota.QC9.Req QC_Req = (Mercury.TD.Client.Ota.QC9.Req )QC_ReqFactory[Int64.Parse(id)];
            var rc = true;
            supportsCoverage = false;
            try
            {
                string Name = ((string )QC_Req.Name);
                string TypeId = ((string )QC_Req.TypeId);
                Mercury.TD.Client.Ota.QC9.Customization QC_Customization = (Mercury.TD.Client.Ota.QC9.Customization )_almHelper.otaTDConn.Customization;
                Mercury.TD.Client.Ota.QC9.CustomizationTypes QC_cType = (Mercury.TD.Client.Ota.QC9.CustomizationTypes )QC_Customization.Types;
                Mercury.TD.Client.Ota.QC9.List QC_Req_CustomizationTypes = (Mercury.TD.Client.Ota.QC9.List)QC_cType.GetEntityCustomizationTypes((int)0);
                // The OTA list is 1-based, so k runs from 1 to Count inclusive. If no type name
                // equals TypeId, the loop ends with supportsCoverage still false while rc stays
                // true.
                for (int k = 1; k <= QC_Req_CustomizationTypes.Count;k++)
                {
                    Mercury.TD.Client.Ota.QC9.CustomizationReqType QC_Req_CustomizationType = (Mercury.TD.Client.Ota.QC9.CustomizationReqType )QC_Req_CustomizationTypes[k];
                        if (QC_Req_CustomizationType.Name.Equals(TypeId))
                        {
                            supportsCoverage = QC_Req_CustomizationType.HasDirectCoverage;
                            break;
                        }
                }
            }
            catch
            {
                rc = false;
            }
            return rc;
        }
        /// <summary>
        /// Gets the schema fields for the current requirement's type, passing null as the third
        /// argument, and hands them with otaReq to the helper that copies values into entity.
        /// </summary>
        public void FillDBEntity(ISignatureEntity entity)
        {
            _logger.Trace("FillDBEntity::entity(" + entity.LogParam() + ")");
            var sortedObjects = _almHelper.GetSortedSchemaReqType(otaReq.TypeId, schemaFieldFactory, null);
            _almHelper.FillDBEntity_Req(entity, otaReq,sortedObjects);
            return;
        }
        public List<IApproverViewEntityItem> GetApproverList(List<string> fields, string approvalPendingFieldName, string approvalStatusFieldName, Dictionary<string, string> FieldValues, int perPage, int pageNumber, string uiActionName)
        {
            _logger.Trace("GetApproverList::fields(" + fields.LogParam() + ")  approvalPendingFieldName(" + approvalPendingFieldName.LogParam() + ")  approvalStatusFieldName(" + approvalStatusFieldName.LogParam() + ")  FieldValues(" + FieldValues.LogParam() + ")  perPage(" + perPage.LogParam() + ")  pageNumber(" + pageNumber.LogParam() + ")  uiActionName(" + uiActionName.LogParam() + ")");
            List<IApproverViewEntityItem> aves = new List<IApproverViewEntityItem>();
            Mercury.TD.Client.Ota.QC9.List QC_Lists = null;
            // Failures while building or running the filter are rethrown as AlmFilterException,
            // which keeps only the original message.
            try
            {
                Mercury.TD.Client.Ota.QC9.TDFilter QC_Filter = GetTDFilter(FieldValues);
                QC_Lists = QC_Filter.NewList();
            }
            catch (Exception e)
            {
                throw new AlmFilterException(e.Message);
            }
            // An empty approver turns off the per-row approver check below. It stays empty when
            // FieldValues has no entry for the pending field.
            string approver = "";
            if (FieldValues.ContainsKey(approvalPendingFieldName))
            {
                approver = FieldValues[approvalPendingFieldName].GetTextBetween("*","*");
            }
            // Page numbers are 1-based: perPage 20 and pageNumber 3 start j at 40. With an
            // approver, j starts at 0 and the first 40 matching rows are skipped instead, so rows
            // dropped by the approver check do not shift later pages.
            int j = approver.Length > 0 ? 0 : perPage * (pageNumber - 1);
            int skip = approver.Length > 0 ? perPage * (pageNumber - 1) : 0;
            // The loop stops once perPage rows have been added or when j reaches the end of the
            // filtered list, whichever comes first.
            for (int i = 0; (i < perPage) && (j < QC_Lists.Count);)
            {
                // j is raised before indexing because the server list is 1-based; without an
                // approver the first row read is position perPage * (pageNumber - 1) + 1.
                j++;
                Mercury.TD.Client.Ota.QC9.Req QC_Req = (Mercury.TD.Client.Ota.QC9.Req )QC_Lists[j];
                if (approver.Length>0)
                {
                    // The pending field's text is split on commas, with empty entries dropped, and
                    // must contain the approver exactly. For example, "a,b" matches "b", but "a,
                    // b" yields " b", which does not.
                    string approvals = _almHelper.GetFieldStringRepresentation(QC_Req[approvalPendingFieldName]);
                    string[] listOfApprovers = approvals.Split(new char[1] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    if (!listOfApprovers.Contains(approver))
                    {
                        continue;
                    }
                }
                // Skipping happens only after the approver check, so only rows that pass it use up
                // the earlier pages' offset.
                if (skip > 0)
                {
                    skip--;
                    continue;
                }
                i++;
                IApproverViewEntityItem aveToAdd = new ApproverViewEntityItem();
                List<string> ls = new List<string>();
                // Each requested field is read in order. A field that cannot be read adds "",
                // which keeps Elements the same length as fields and in the same order.
                foreach (var field in fields)
                {
                    try
                    {
                        ls.Add(_almHelper.GetFieldStringRepresentation(QC_Req[field]));
                    }
                    catch
                    {
                        ls.Add("");
                    }
                }
                aveToAdd.AlmId = ((QC_Req.ID)).ToString();
                aveToAdd.Name = QC_Req.Name;
                aveToAdd.Elements = ls.ToArray();
                aveToAdd.UIActionName = uiActionName;

                aves.Add(aveToAdd);
            }

            return aves.ToList();
        }
        /// <summary>
        /// Returns the size of the filtered list as it stands, without the approver narrowing or
        /// paging that GetApproverList applies.
        /// </summary>
        public int GetApproverListCount(string approvalPendingFieldName, string approvalStatusFieldName, Dictionary<string, string> FieldValues)
        {
            _logger.Trace("GetApproverListCount::approvalPendingFieldName(" + approvalPendingFieldName.LogParam() + ")  approvalStatusFieldName(" + approvalStatusFieldName.LogParam() + ")  FieldValues(" + FieldValues.LogParam() + ")");
            Mercury.TD.Client.Ota.QC9.TDFilter QC_Filter = GetTDFilter(FieldValues);
            Mercury.TD.Client.Ota.QC9.List QC_Lists = QC_Filter.NewList();
            return QC_Lists.Count;
        }
        /// <summary>
        /// Searches the current requirement's attachments, refreshed with "[force_refresh]". It
        /// matches the value at index 0 of the IAttachment3 view either to attachmentName itself or
        /// to the REQ_{reqId}_{attachmentName} form. For example, reqId 12 and "spec.pdf" also
        /// match "REQ_12_spec.pdf". reqId is used only for that name pattern.
        /// </summary>
        public string GetAttachmentFileLocation(int reqId, string attachmentName)
        {
            _logger.Trace("GetAttachmentFileLocation::reqId(" + reqId.LogParam() + ")  attachmentName(" + attachmentName.LogParam() + ")");
            var rc = "";
            var QC_Attachements = (Mercury.TD.Client.Ota.QC9.AttachmentFactory )otaReq.Attachments;
            Mercury.TD.Client.Ota.QC9.List QC_AttachmentList = QC_Attachements.NewList("[force_refresh]");
            for (int i = 1; i <= QC_AttachmentList.Count; i++)
            {
                Mercury.TD.Client.Ota.QC9.Attachment QC_Attachment = (Mercury.TD.Client.Ota.QC9.Attachment )QC_AttachmentList[i];
                if (((Mercury.TD.Client.Ota.QC9.IAttachment3)QC_Attachment)[0].Equals(attachmentName))
                {
                    // Load sets rc to a directory path, and the matched name is then added after a
                    // backslash to form the returned location.
                    QC_Attachment.Load(true, ref rc);
                    return rc + @"\" + attachmentName;
                }
                else if (((Mercury.TD.Client.Ota.QC9.IAttachment3)QC_Attachment)[0].Equals(String.Format(@"REQ_{0}_{1}", reqId, attachmentName)))
                {
                    QC_Attachment.Load(true, ref rc);
                    return rc + String.Format(@"\REQ_{0}_{1}", reqId, attachmentName);
                }
            }
            // No match leaves rc unchanged, so "" is returned.
            return rc;
        }
        /// <summary>
        /// Only "Req" is handled. Other types, or a null otaReq, fall through to -1. The list is
        /// built with an empty filter string, unlike the forced refresh used when locating a file.
        /// </summary>
        public Int32 GetAttachmentCount(string entityType)
        {
            _logger.Trace("GetAttachmentCount::entityType(" + entityType.LogParam() + ")");
            switch (entityType)
            {
                case "Req":
                    if (otaReq != null)
                    {
                        var QC_Attachements = (Mercury.TD.Client.Ota.QC9.AttachmentFactory )otaReq.Attachments;
                        Mercury.TD.Client.Ota.QC9.List QC_AttachmentList = QC_Attachements.NewList("");
                        return QC_AttachmentList.Count;
                    }
                    break;
            }
            return -1;
        }
        /// <summary>
        /// Returns "" instead of -1 for an unsupported type or a null otaReq. The text itself is
        /// built by the helper from the attachment factory.
        /// </summary>
        public string GetAttachmentList(String entityType)
        {
            _logger.Trace("GetAttachmentList::entityType(" + entityType.LogParam() + ")");
            switch (entityType)
            {
                case "Req":
                    if (otaReq != null)
                    {
                        var QC_Attachements = (Mercury.TD.Client.Ota.QC9.AttachmentFactory )otaReq.Attachments;
                        return _almHelper.GetAttachmentList(QC_Attachements);
                    }
                    break;
            }
            return "";
        }
        /// <summary>
        /// Starts from the current requirement's ID and passes depth through unchanged to
        /// CollectChildFieldValues, which fills rd in place. The same dictionary is then returned.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> GetChildRequirementFields(List<string> fieldNames, int depth = 0)
        {
            _logger.Trace("GetChildRequirementFields::fieldNames(" + fieldNames.LogParam() + ")  depth(" + depth.LogParam() + ")");
            var rd = new Dictionary<string, Dictionary<string, string>>();
            var QC_ReqFactory = (Mercury.TD.Client.Ota.QC9.ReqFactory )_almHelper.otaTDConn.ReqFactory;
            CollectChildFieldValues(rd, QC_ReqFactory, fieldNames, otaReq.ID,depth);
            return rd;
        }
        /// <summary>
        /// Counts the defect links reached through the requirement's ILinkable BugLinkFactory,
        /// refreshing the list first with "[force_refresh]". It follows the same -1 rule as
        /// GetAttachmentCount.
        /// </summary>
        public Int32 GetDefectCount(string entityType)
        {
            _logger.Trace("GetDefectCount::entityType(" + entityType.LogParam() + ")");
            switch (entityType)
            {
                case "Req":
                    if (otaReq != null)
                    {
                        var QC_Links = (Mercury.TD.Client.Ota.QC9.ILinkFactory )((Mercury.TD.Client.Ota.QC9.ILinkable)otaReq).BugLinkFactory;
                        Mercury.TD.Client.Ota.QC9.List QC_LinkList = QC_Links.NewList("[force_refresh]");
                        return QC_LinkList.Count;
                    }
                    break;
            }
            return -1;
        }
    }
}
