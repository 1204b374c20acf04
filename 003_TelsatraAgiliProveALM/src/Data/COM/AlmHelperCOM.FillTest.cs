/*
 * Copies one ALM test, read through the OTA COM client, into a signature entity. The test's own
 * fields come first, then one sub-entity for each design step, configuration and parameter, then
 * defect links, requirement coverage and attachments. Each level has its own list of schema
 * fields. A field is stored only when GetFieldStringRepresentation gives a non-empty string.
 * Attachments are read through AddEntityAttachments with the shared otaTDConn connection.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Scripting;
using Microsoft.CodeAnalysis.Scripting;
using Mercury.TD.Client.Ota.QC9;
using log4net;
using Telsatra.AgiliProve.Core.API.Interfaces.DAL;
using Telsatra.AgiliProve.ALM.API;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.Analyzer.Log;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmHelperCOM : IAlmHelper, IDisposable
    {
        /// <summary>
        /// Fills the entity in place. The four schema lists choose which fields are read for the
        /// test, its design steps, its configurations and its parameters.
        /// </summary>
        internal void FillDBEntity_Test(
            ISignatureEntity entity,
            Test otaTest,
            List<IALMSchemaField> testSchemaFields,
            List<IALMSchemaField> desStepsSchemaFields,
            List<IALMSchemaField> configsSchemaFields,
            List<IALMSchemaField> paramsSchemaFields)
        {
            _logger.Trace("FillDBEntity_Test::entity("+Log4NetExtensions.LogParam(entity)+
                                              ")  otaTest("+Log4NetExtensions.LogParam(otaTest)+
                                              ")  testSchemaFields("+Log4NetExtensions.LogParam(testSchemaFields)+
                                              ")  desStepsSchemaFields("+Log4NetExtensions.LogParam(desStepsSchemaFields)+
                                              ")  configsSchemaFields("+Log4NetExtensions.LogParam(configsSchemaFields)+
                                              ")  paramsSchemaFields("+Log4NetExtensions.LogParam(paramsSchemaFields)+
                                              ")"); 

            entity.EntityType = "Test";
            // Clearing first means an entity that was filled before keeps no fields from an
            // earlier test.
            entity.Fields.Clear();
            foreach (IALMSchemaField field in testSchemaFields)
            {
                object obj = otaTest[field.ALMFldName];
                string val = GetFieldStringRepresentation(obj, field);

                // Empty values are dropped, so a field with no content is absent from the entity
                // rather than stored as an empty string.
                if (!String.IsNullOrEmpty(val))
                {
                    entity.AddField(field.ALMFldName, field.ALMUserLabel, val);
                }
            }

            // DesStepsNum is checked first, so no step list is requested for a test without steps.
            if (otaTest.DesStepsNum > 0)
            {
                DesignStepFactory oFactory = otaTest.DesignStepFactory;
                // An empty filter string asks the factory for every design step of this test.
                List oSteps = oFactory.NewList("");
                // The OTA list is read from index 1 through Count, so a test with three steps
                // reads items 1, 2 and 3.
                for (int i = 1; i <= oSteps.Count; i++)
                {
                    DesignStep oStep = oSteps[i];
                    ISignatureEntity subEntity = entity.NewSubEntity();
                    // The same type string is passed as the owner type when this step's
                    // attachments are read below.
                    subEntity.EntityType = "DesginStep";
                    foreach (IALMSchemaField field in desStepsSchemaFields)
                    {
                        string val = "";
                        object obj = oStep[field.ALMFldName];
                        // A null value leaves val empty, and the check below then skips the field.
                        if (obj != null) val = GetFieldStringRepresentation(obj, field);

                        if (!String.IsNullOrEmpty(val))
                        {
                            subEntity.AddField(field.ALMFldName, field.ALMUserLabel, val);
                        }
                    }
                    // Step attachments go on the step's sub-entity, looked up by the step ID, not
                    // on the test entity.
                    if(oStep.HasAttachment) AddEntityAttachments(subEntity, otaTDConn, "DesginStep", oStep.ID.ToString());
                    entity.SubEntities.Add(subEntity);
                }
            }

            //Configurations
            if (otaTest.NumOfConfigurations > 0)
            {
                TestConfigFactory configFactory = otaTest.TestConfigFactory;
                List configListLocal = configFactory.NewList("");
                for (int i = 1; i <= configListLocal.Count; i++)
                {
                    TestConfig config = configListLocal[i];
                    ISignatureEntity subEntity = entity.NewSubEntity();
                    subEntity.EntityType = "TestConfiguration";
                    foreach (IALMSchemaField field in configsSchemaFields)
                    {
                        object obj = config[field.ALMFldName];
                        string val = "";
                        if (obj != null) val = GetFieldStringRepresentation(obj, field);

                        if (!String.IsNullOrEmpty(val))
                        {
                            subEntity.AddField(field.ALMFldName, field.ALMUserLabel, val);
                        }
                    }
                    entity.SubEntities.Add(subEntity);

                    // Here the sub-entity is added to the list before its attachments are filled,
                    // the reverse of the design-step loop.
                    if (config.HasAttachment) AddEntityAttachments(subEntity, otaTDConn, "TestConfiguration", config.ID.ToString());
                }
            }

            // Parameters are reached through the ISupportTestParameters interface. Nothing on the
            // test is counted first, so the list's own Count decides whether any parameter
            // sub-entities are made.
            TestParameterFactory paramFactory = (TestParameterFactory) ((ISupportTestParameters) otaTest).TestParameterFactory;
            List paramList = paramFactory.NewList("");
            if (paramList.Count > 0)
            {
                for (int prmInd = 1; prmInd <= paramList.Count; prmInd++)
                {
                    TestParameter paramItem = paramList[prmInd];
                    ISignatureEntity subEntity = entity.NewSubEntity();
                    subEntity.EntityType = "TestParam";
                    foreach (IALMSchemaField field in paramsSchemaFields)
                    {
                        object obj = paramItem[field.ALMFldName];
                        string val = "";
                        if (obj != null) val = GetFieldStringRepresentation(obj, field);

                        if (!String.IsNullOrEmpty(val))
                        {
                            subEntity.AddField(field.ALMFldName, field.ALMUserLabel, val);
                        }
                    }
                    entity.SubEntities.Add(subEntity);
                }
            }

            // Links
            LinkFactory bugLinkFactory = (LinkFactory) ((ILinkable) otaTest).BugLinkFactory;
            // AddDefectLink gets the test's bug link factory and records the test's defect links
            // on the entity.
            AddDefectLink(bugLinkFactory, entity);

            // Coverage
            if (otaTest.HasCoverage)
            {
                // Each covering requirement becomes a linked item of kind "ReqCoverage" holding
                // its ID and name, not a sub-entity with fields.
                List oCoverageList = otaTest.GetCoverList();
                for (int i = 1; i <= oCoverageList.Count; i++)
                {
                    Req oReq = oCoverageList[i];
                    entity.AddLinkedItem("ReqCoverage", oReq.ID.ToString(), oReq.Name.ToString());
                }
            }

            // Attachments
            if (otaTest.HasAttachment) AddEntityAttachments(entity, otaTDConn, "Test", otaTest.ID.ToString());
        }
    }
}
