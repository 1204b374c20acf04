/*
 * Copies an ALM test set into a signature entity. Each test-set field with a non-empty string form
 * becomes an entity field. Each test instance in the set becomes a sub-entity with its own fields,
 * defect links and attachments. The test set's own defect links and attachments are added last.
 * Values are converted by GetFieldStringRepresentation against the two schema field lists passed
 * in, and attachments are read through the shared otaTDConn connection.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Diagnostics;

using System.Drawing.Imaging;
using System.Security;
using Mercury.TD.Client.Ota.QC9;

using Telsatra.AgiliProve.Core.API.Interfaces.DAL;
using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using log4net;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmHelperCOM : IAlmHelper, IDisposable
    {
        #region TestSet entity population

        internal void FillDBEntity_TestSet(ISignatureEntity entity,
                                           TestSet otaTestSet,
                                           List<IALMSchemaField> testSetSchemaFields,
                                           List<IALMSchemaField> tsTestSchemaFields)
        {
            _logger.Trace($"FillDBEntity_TestSet::entity({entity.LogParam()})  otaTestSet({otaTestSet.LogParam()})  testSetSchemaFields({testSetSchemaFields.LogParam()})  tsTestSchemaFields({tsTestSchemaFields.LogParam()})");

            entity.EntityType = Enum.GetName(typeof(SchemaNodeLevel), SchemaNodeLevel.TestSet);
            // Clearing first means that refilling the same entity replaces its fields rather than
            // duplicating them.
            entity.Fields.Clear();

            foreach (var psf in testSetSchemaFields)
            {
                dynamic fieldValue = otaTestSet[psf.ALMFldName];

                string valueString = GetFieldStringRepresentation(fieldValue, psf);

                // Null or empty representations are skipped, so the entity only carries fields
                // that have a value.
                if (!string.IsNullOrEmpty(valueString))
                {
                    entity.AddField(psf.ALMFldName, psf.ALMUserLabel, valueString);
                }
            }

            TSTestFactory tsttf = otaTestSet.TSTestFactory;
            List tsTestInstances = tsttf.NewList("[force_refresh]");

            if (tsTestInstances.Count > 0)
            {
                // The OTA List collection is indexed from 1, so the loop runs from 1 to Count
                // inclusive; with 3 instances, j takes 1, 2 and 3.
                for (int j = 1; j <= tsTestInstances.Count; j++)
                {
                    TSTest otaTsTest = (TSTest)tsTestInstances[j];

                    ISignatureEntity tsTestEntity = entity.NewSubEntity();
                    tsTestEntity.EntityType = Enum.GetName(typeof(SchemaNodeLevel), SchemaNodeLevel.TSTest);

                    foreach (var psf in tsTestSchemaFields)
                    {
                        string valueString = "";

                        object fieldValue = otaTsTest[psf.ALMFldName];

                        // Here a null field value is checked before conversion and leaves
                        // valueString empty, so that field is skipped.
                        if (fieldValue != null)
                            valueString = GetFieldStringRepresentation(fieldValue, psf);

                        if (!string.IsNullOrEmpty(valueString))
                        {
                            tsTestEntity.AddField(psf.ALMFldName, psf.ALMUserLabel, valueString);
                        }
                    }

                    LinkFactory defectLinkFactory = (LinkFactory)otaTsTest.BugLinkFactory;

                    AddDefectLink(defectLinkFactory, tsTestEntity);

                    if (otaTsTest.HasAttachment)
                    {
                        this.AddEntityAttachments(tsTestEntity, otaTDConn, SchemaNodeLevel.TSTest.ToString(), otaTsTest.ID.ToString());
                    }

                    // The sub-entity is added to SubEntities only after its fields, defect links
                    // and attachments have been filled.
                    entity.SubEntities.Add(tsTestEntity);
                }
            }

            LinkFactory tsLinkFactory = (LinkFactory)otaTestSet.BugLinkFactory;

            AddDefectLink(tsLinkFactory, entity);

            if (otaTestSet.HasAttachment)
            {
                // Attachments are looked up by the level name and the test set ID, as for the
                // instances above.
                this.AddEntityAttachments(entity, otaTDConn, SchemaNodeLevel.TestSet.ToString(), otaTestSet.ID.ToString());
            }
        }
        #endregion
    }
}
