/*
 * Reads one requirement from an ALM project through the OTA client objects this partial class
 * holds, and maps it into API models: entity fields, attachments, trace links, test coverage and
 * defect links. GetRequirementEntity calls AlmSetup before it touches otaReq, and
 * HasReqTraceability, HasTestCoverage, Id and IsEntitySelected then read that same shared otaReq.
 * _almHelper orders field schemas, and GetSchema adds an order taken from the ruleset variable
 * REQ_SORTED_FIELDS. IsParentReqType climbs the parent chain by id until it finds a matching type
 * or reaches a non-positive id.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Telsatra.Analyzer.Log;

using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Models;
using Telsatra.AgiliProve.ALM.API.Models;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Interfaces.Factories;
using Telsatra.AgiliProve.ALM.API.Helper;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmReqData : IAlmReqData, Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset.ISystemEntitySupportLockable
    {
        #region Getters

        /// <summary>
        /// Retrieves a Requirement from ALM and presents in entity form.
        /// </summary>
        public IReqEntity GetRequirementEntity(string almId)
        {
            _logger.Trace("GetRequirementEntity::almId(" + _logger.LogParam(almId) + ")");
            // Both connection checks run before AlmSetup, so a missing or closed connection fails
            // with InvalidOperationException before anything is read from ALM.
            if (_almHelper.otaTDConn == null)
                throw new InvalidOperationException("No TDConnection for Service");
            if (!_almHelper.otaTDConn.Connected)
                throw new InvalidOperationException("Not connected to a project");

            // This must come before the schema lookup on the next line, which reads otaReq.TypeId,
            // so the schema matches the type of the requirement just set up.
            AlmSetup(almId, false);

            // Get sorted schema
            var sortedSchema = _almHelper.GetSortedSchemaReqType(otaReq.TypeId, schemaFieldFactory, null);


            IReqEntity response;
            try
            {
                // If the refresh fails, the error is wrapped as AlmEntityNotAvailableException,
                // with a null almId reported as an empty string.
                otaReq.Refresh();
            }
            catch (Exception ex)
            {
                throw new AlmEntityNotAvailableException("Req", almId == null ? "" : almId.ToString(), ex);
            }

            response = reqEntityFactory.GetNew();
            response.Name = otaReq.Name;
            // int.Parse runs only after the refresh succeeds, so a non-numeric almId that passed
            // AlmSetup and Refresh throws FormatException here.
            response.AlmId = int.Parse(almId);
            response.Type = otaReq.TypeId;
            response.ParentAlmId = otaReq.ParentId;

            response.Fields = new List<IEntityField>();
            foreach (IALMSchemaField field in sortedSchema)
            {
                try
                {
                    // Each field is read on its own. If reading or converting a field throws, the
                    // outer catch skips that field silently, and the remaining fields are still
                    // read.
                    var almObj = otaReq[field.ALMFldName];
                    string strFieldValue = _almHelper.GetFieldStringRepresentation(almObj, field.ALMType);

                    // Empty string values are not added, so response.Fields holds only fields that
                    // have content. Only failures in GetNewEntityField are logged.
                    if (strFieldValue.Length > 0)
                    {
                        try
                        {
                            response.Fields.Add(GetNewEntityField(field.ALMFldName, strFieldValue));
                        }
                        catch (Exception ex)
                        {
                            _logger.WarnFormat("Problem adding field to ReqEntity: FieldName({0}) Value ({1})", field.ALMFldName, strFieldValue);
                            _logger.Warn("Exception", ex);
                        }
                    }
                }
                catch (Exception) { }
            }

            // Attachments
            var otaAttachments = otaReq.Attachments;
            // OTA lists are 1-based, so every loop here runs from 1 to Count inclusive; for
            // example, a Count of 3 visits items 1, 2 and 3.
            var lstOtaAttachments = otaAttachments.NewList("[force_refresh]");
            for (int i = 1; i <= lstOtaAttachments.Count; i++)
            {
                Mercury.TD.Client.Ota.QC9.Attachment otaAttachment = lstOtaAttachments[i];

                IALMAttachment almAttachment = new ALMAttachment();
                almAttachment.Name = otaAttachment.Name;
                almAttachment.Size = otaAttachment.FileSizeEx.ToString();
                almAttachment.Modified = otaAttachment.LastModified.ToString();
                almAttachment.IsImage = ImageHelper.IsImage(almAttachment.Name);
                response.Attachments.Add(almAttachment);
            }

            // Requirement Links Depth 0
            var otaRTFact = otaReq.ReqTraceFactory[0];
            // For the trace factory at index 0, each trace's FromReq is recorded in
            // LinkedReqsFrom. The block below uses index 1 and each trace's ToReq for
            // LinkedReqsTo.
            var lstOtaRTFact = otaRTFact.NewList("[force_refresh]");
            for (int i = 1; i <= lstOtaRTFact.Count; i++)
            {
                Mercury.TD.Client.Ota.QC9.Trace otaRT = lstOtaRTFact[i];
                Mercury.TD.Client.Ota.QC9.Req otaReqFrom = otaRT.FromReq;
                response.LinkedReqsFrom.Add(new Link(otaReqFrom.ID.ToString(), "REQ", otaReqFrom.Name));
            }

            // Requirement Links Depth 1
            otaRTFact = otaReq.ReqTraceFactory[1];
            lstOtaRTFact = otaRTFact.NewList("[force_refresh]");
            for (int i = 1; i <= lstOtaRTFact.Count; i++)
            {
                Mercury.TD.Client.Ota.QC9.Trace otaRT = lstOtaRTFact[i];
                Mercury.TD.Client.Ota.QC9.Req otaReqTo = otaRT.ToReq;
                response.LinkedReqsTo.Add(new Link(otaReqTo.ID.ToString(), "REQ", otaReqTo.Name));
            }

            // Tests / Coverage
            Mercury.TD.Client.Ota.QC9.List lstOtaTests = otaReq.GetCoverList(false);
            // Each test in the cover list becomes a Link of kind "TEST" carrying its ID and name.
            for (int i = 1; i <= lstOtaTests.Count; i++)
            {
                Mercury.TD.Client.Ota.QC9.Test otaTest = lstOtaTests[i];
                Link link = new Link(otaTest.ID.ToString(), "TEST", otaTest.Name);
                response.TestCoverage.Add(link);
            }

            // Defect Links
            var otaDefectLinks = otaReq.BugLinkFactory;
            // The helper reads the bug link factory and appends entries to response.LinkedDefects.
            _almHelper.AddDefectLinks(otaDefectLinks, response.LinkedDefects);

            // The whole entity is serialized to JSON only when debug logging is on, so the
            // serialization cost is paid only then.
            if (_logger.IsDebugEnabled)
            {
                _logger.DebugFormat("Success :: Return\n{0}",
                    Newtonsoft.Json.JsonConvert.SerializeObject(response));
            }
            return response;
        }

        public List<IALMSchemaField> GetSchema(string reqType)
        {
            _logger.Trace("GetSchema::reqType(" + _logger.LogParam(reqType) + ")");
            if (_almHelper.otaTDConn == null)
                throw new InvalidOperationException("No TDConnection for Service");
            if (!_almHelper.otaTDConn.Connected)
                throw new InvalidOperationException("Not connected to a project");

            // The variable is a comma-separated field list, so "A,B" becomes ["A","B"]. It is
            // passed as the ordering list, where GetRequirementEntity passes null.
            var sortedReqFieldsVar = RulesetContext.GetVariable("REQ_SORTED_FIELDS", RulesetVarType.Global);
            List<IALMSchemaField> lstItems = _almHelper.GetSortedSchemaReqType(reqType, schemaFieldFactory, sortedReqFieldsVar.Split(',').ToList());

            if (_logger.IsDebugEnabled)
            {
                _logger.DebugFormat("Success :: lstItems\n{0}",
                    Newtonsoft.Json.JsonConvert.SerializeObject(lstItems));
            }
            return lstItems;
        }

        public List<IUIAction> GetUIActions(long? almId)
        {
            _logger.Trace("GetUIActions::almId(" + _logger.LogParam(almId) + ")");
            List<IUIAction> l = new List<IUIAction>();

            foreach ( var action in reqRulesetEntity.ActionList)
            {
                // An action is offered only when its rule check, called with false, passes.
                if (action.ExecutableSupport.CheckRules(false))
                {
                    l.Add(new UIAction() { Name = action.Name,  DisplayText = action.DisplayText });                
                }
            }
            return l;
        }



        public bool HasReqTraceability()
        {
            _logger.Trace("HasReqTraceability::");
            if (otaReq == null) return false;
            // Returns true if traceability exists at either index 0 or index 1, and false when no
            // requirement is set up.
            return (otaReq.HasReqTraceability[0] || otaReq.HasReqTraceability[1]);
        }


        public bool HasTestCoverage()
        {
            _logger.Trace("HasTestCoverage::");
            if (otaReq == null) return false;
            return otaReq.HasCoverage;
        }

        public string Id
        {
            get
            {
                // A new requirement has no ALM ID yet, so it reports an empty string instead of
                // reading otaReq.ID.
                return (isNewReq ? "" : otaReq.ID.ToString());
            }
        }

        public bool IsEntitySelected(string subEntityType)
        {
            _logger.Trace("IsEntitySelected::subEntityType(" + _logger.LogParam(subEntityType) + ")");
            // "Req" is the only sub-entity type accepted. Any other value throws ArgumentException
            // with the parameter name "entType".
            switch (subEntityType)
            {
                case "Req":
                    return otaReq != null;
                default:
                    ArgumentException ex = new ArgumentException("Invalid Entity Type : entType<" + subEntityType + ">", "entType");
                    throw ex;

            }
        }


        #endregion

        #region Custom Getters
        /// <summary>
        /// The walk starts with fromReqId itself, so the starting requirement can match. For
        /// example, if requirement 12 has a different type and parent 5, and requirement 5 has type
        /// reqType, setVarId becomes "5".
        /// </summary>
        public bool IsParentReqType(string reqType, string fromReqId, out string setVarId)
        {
            _logger.Trace("IsParentReqType::reqType(" + _logger.LogParam(reqType) + ")  fromReqId(" + _logger.LogParam(fromReqId) + ")");

            Mercury.TD.Client.Ota.QC9.ReqFactory otaReqFact = _almHelper.otaTDConn.ReqFactory;
            Mercury.TD.Client.Ota.QC9.Req tempOtaReq = otaReq;

            // A non-numeric fromReqId throws FormatException here, before any ALM access.
            int reqId = int.Parse(fromReqId);

            // Ids of zero or below end the walk, so "0" returns false at once. A chain ends when a
            // ParentId is not positive.
            while (reqId > 0)
            {
                tempOtaReq = otaReqFact[reqId];
                // Each ancestor is refreshed before its TypeId is compared.
                tempOtaReq.Refresh();

                if (tempOtaReq.TypeId.Equals(reqType))
                {
                    setVarId = tempOtaReq.ID.ToString();
                    return true;
                }
                reqId = tempOtaReq.ParentId;
            }
            setVarId = null;
            return false;
        }

        #endregion
    }

}
