/*
 * Copies an ALM run into a signature entity. Each run field in the run schema is turned into a
 * string and added when non-empty. Each step of the run then becomes a sub-entity, filled the same
 * way from the step schema. Defect links and any attachments are added for every step, then for
 * the run. GetFieldStringRepresentation, AddDefectLink and AddEntityAttachments do the conversion
 * and copying.
 */
using Telsatra.Analyzer.Log;
using Mercury.TD.Client.Ota.QC9;
using Telsatra.AgiliProve.ALM.API;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces.DAL;
using log4net;
using Telsatra.CoreReporting;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Telerik.WinControls.UI;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmHelperCOM : IAlmHelper, IDisposable
    {
        internal void FillDBEntity_Run(ISignatureEntity entity, Run otaRun, List<IALMSchemaField> runSchemaFields, List<IALMSchemaField> stepSchemaFields)
        {
            _logger.Trace("FillDBEntity_Run::entity(" + entity.LogParam() + ")  otaRun(" + otaRun.LogParam() + ")  runSchemaFields(" + runSchemaFields.LogParam() + ")  stepSchemaFields(" + stepSchemaFields.LogParam() + ")");
            entity.EntityType = "Run";
            // Clearing first makes a refill replace the run fields instead of appending to them;
            // sub-entities are not cleared here.
            entity.Fields.Clear();

            foreach (IALMSchemaField nextX in runSchemaFields)
            {
                object fldVal= otaRun[nextX.ALMFldName];
                var fldStrRepr = GetFieldStringRepresentation(fldVal, nextX);

                // Values whose string form is null or empty are left out, so the entity holds only
                // fields with text.
                if (!String.IsNullOrEmpty(fldStrRepr))
                {
                    entity.AddField(nextX.ALMFldName, nextX.ALMUserLabel, fldStrRepr);
                }
            }

            StepFactory stepFactory = otaRun.StepFactory;
            List list = stepFactory.NewList("[force_refresh]");

            if (list.Count > 0)
            {
                // The list is read with indexes 1 through Count, so its first element is at index
                // 1.
                for (int i = 1; i <= list.Count; i++)
                {
                    Step step = (Step)list[i];
                    ISignatureEntity stepISigEntity = entity.NewSubEntity();
                    stepISigEntity.EntityType= "Step";

                    foreach (IALMSchemaField nextX in stepSchemaFields)
                    {
                        string fldStrRepr = "";
                        object fldVal =step[nextX.ALMFldName] ;
                        // A null step value never reaches GetFieldStringRepresentation and stays
                        // empty, so that field is skipped.
                        if (fldVal != null)
                            fldStrRepr = GetFieldStringRepresentation(fldVal,nextX);
                        if (!String.IsNullOrEmpty(fldStrRepr))
                        {
                            stepISigEntity.AddField(nextX.ALMFldName, nextX.ALMUserLabel, fldStrRepr);
                        }
                    }
                    LinkFactory lnkFactory = ((ILinkable)step).BugLinkFactory;
                    AddDefectLink( lnkFactory, stepISigEntity);

                    if (step.HasAttachment)
                    {
                        this.AddEntityAttachments(stepISigEntity, this.otaTDConn, "Step", step.ID.ToString());
                    }
                    // The step joins the run only after its fields, links and attachments are
                    // filled.
                    entity.SubEntities.Add(stepISigEntity);
                }
            }
            LinkFactory runLnkFactory = ((ILinkable)otaRun).BugLinkFactory;
            AddDefectLink( runLnkFactory, entity);
            if (otaRun.HasAttachment)
            {
                this.AddEntityAttachments(entity, this.otaTDConn, "Run", otaRun.ID.ToString());

            }

        }
    }
}
