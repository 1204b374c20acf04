/*
 * Copies data from ALM OTA COM objects for a requirement or a resource into an ISignatureEntity.
 * Each fill method sets the entity type, clears its fields, then reads every schema field through
 * the COM indexer and turns it into a string with GetFieldStringRepresentation, keeping only
 * non-empty values. For requirements it also records linked items: traced requirements in both
 * directions, covering tests, defects and attachments. Resources get fields only.
 */
using log4net;
using log4net.Repository.Hierarchy;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.Data.COM;
using Telsatra.AgiliProve.Core.API;
using Telsatra.AgiliProve.Core.API.Interfaces.DAL;
using Telsatra.Analyzer.Log;
using Mercury.TD.Client.Ota.QC9;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Windows.Forms;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmHelperCOM : IAlmHelper, IDisposable
    {
        internal void FillDBEntity_Req(ISignatureEntity entity, Req otaReq, List<IALMSchemaField> reqSchemaFields)
        {
            _logger.Trace($"FillDBEntity_Req::entity({entity.LogParam()})  otaReq({otaReq.LogParam()})  reqSchemaFields({reqSchemaFields.LogParam()})");
            entity.EntityType = "Req";
            // Clearing first means a reused entity holds only this item's fields, not ones left
            // over from an earlier fill.
            entity.Fields.Clear();
            foreach (IALMSchemaField fld in reqSchemaFields)
            {
                dynamic o = otaReq[fld.ALMFldName];
                string fldValue = GetFieldStringRepresentation(o, fld);
                // Fields whose string form is null or empty are left out, so the entity carries no
                // blank entries.
                if (!string.IsNullOrEmpty(fldValue))
                {
                    entity.AddField(fld.ALMFldName, fld.ALMUserLabel, fldValue);
                }
            }

            // Direction 0 is read through FromReq below and direction 1 through ToReq, and each is
            // stored under its own link name.
            if (otaReq.get_HasReqTraceability(0))
            {
                ReqTraceFactory fromRelationship = otaReq.get_ReqTraceFactory(0);// we want to know which requirements was traced to so FromRelationship is returned
                List fromList = fromRelationship.NewList("");
                int j = 1;
                // The loop runs from 1 through Count inclusive, so list items are addressed by
                // one-based index.
                while (j <= fromList.Count)
                {
                    Trace onerel = (Trace)fromList[j];
                    Req relatedreq = (Req)onerel.FromReq;
                    entity.AddLinkedItem("LinkReqTraceFrom", relatedreq.ID.ToString(), relatedreq.Name.ToString());
                    checked { ++j; }
                }
            }

            if (otaReq.get_HasReqTraceability(1))
            {
                ReqTraceFactory toRelationship = otaReq.get_ReqTraceFactory(1);// we want to know which requirements was traced from  so ToRelationship should be returned
                List toList = toRelationship.NewList("");
                int j = 1;
                while (j <= toList.Count)
                {
                    Trace onerel = (Trace)toList[j];
                    Req relatedreq = (Req)onerel.ToReq;
                    entity.AddLinkedItem("LinkReqTraceTo", relatedreq.ID.ToString(), relatedreq.Name.ToString());
                    checked { ++j; }
                }
            }

            if (otaReq.HasCoverage)
            {
                List covList = ((IReq3)otaReq).GetCoverList(false);
                // Each coverage item is cast to Test, and its ID and name become a "TestCoverage"
                // link.
                for (int i = 1; i <= covList.Count; i = checked(i + 1))
                {
                    Test test = (Test)covList[i];
                    entity.AddLinkedItem("TestCoverage", test.ID.ToString(), test.Name.ToString());
                }
            }

            // Unlike the other links, defect links are gathered without a Has check first, and
            // AddDefectLink adds them to the entity from this factory.
            LinkFactory bugLinkFactory = (LinkFactory)((ILinkable)otaReq).BugLinkFactory;
            AddDefectLink(bugLinkFactory, entity);

            if (otaReq.HasAttachment)
            {
                // Attachments are fetched through the shared otaTDConn connection, keyed by the
                // "Req" type and this requirement's ID.
                AddEntityAttachments(entity, otaTDConn, "Req", otaReq.ID.ToString());
            }
        }

        internal void FillDBEntity_Resource(ISignatureEntity entity, QCResource otaResource, List<IALMSchemaField> resourceSchemaFields)
        {
            _logger.Trace($"FillDBEntity_Resource::entity({entity.LogParam()})  otaResource({otaResource.LogParam()})  resourceSchemaFields({resourceSchemaFields.LogParam()})");
            entity.EntityType = "Resource";
            // The same clearing and empty-value rule as the requirement fill applies here, but no
            // links or attachments are added for resources.
            entity.Fields.Clear();
            foreach (IALMSchemaField fld in resourceSchemaFields)
            {
                dynamic o = otaResource[fld.ALMFldName];
                string fldValue = GetFieldStringRepresentation(o, fld);
                if (!string.IsNullOrEmpty(fldValue))
                {
                    entity.AddField(fld.ALMFldName, fld.ALMUserLabel, fldValue);
                }
            }
        }
    }
}
