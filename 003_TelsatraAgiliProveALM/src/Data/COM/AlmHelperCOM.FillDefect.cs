/*
 * Copies an ALM defect, read through OTA COM objects, into a signature entity. The entity is
 * marked as a Defect and its fields are rebuilt from the given schema list. Defect-to-defect links
 * and links from requirements, tests, test sets, runs, steps and test instances are then added as
 * linked items. Attachments are added last, through AddEntityAttachments and the class's otaTDConn
 * connection.
 */
using Mercury.TD.Client.Ota.QC9;
using log4net;
using Telsatra.AgiliProve.ALM.API;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces.DAL;
using Telsatra.AgiliProve.Core.Ruleset;
using Telsatra.Analyzer.Log;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Telsatra.AgiliProve.ALM.Data;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmHelperCOM: IAlmHelper, IDisposable
    {

        public void FillDBEntity_Defect(ISignatureEntity entity, Bug otaDefect, List<IALMSchemaField> defectSchemaFields)
        {
            _logger.Trace("FillDBEntity_Defect::entity(" + entity.LogParam() + ")" +
                                                    "  otaDefect(" + otaDefect.LogParam() + ")" +
                                                    "  defectSchemaFields(" + defectSchemaFields.LogParam() + ")");
            // fill fields
            entity.EntityType = "Defect";
            // Earlier fields are dropped, so after this call the entity holds only values from
            // this defect and this schema list.
            entity.Fields.Clear();
            foreach (IALMSchemaField field in defectSchemaFields)
            {
                // The defect is indexed by the ALM field name, and each field's label comes from
                // the same schema entry.
                Object valore = otaDefect[field.ALMFldName];
                string strOut = GetFieldStringRepresentation(valore, field);
                // A field whose text comes back null or empty is not added at all, rather than
                // being stored as a blank value.
                if (!string.IsNullOrEmpty(strOut))
                   entity.AddField(field.ALMFldName, field.ALMUserLabel, strOut);
            }
           
            // linked Defects
            LinkFactory lfReq = (LinkFactory)((ILinkable)otaDefect).BugLinkFactory;
            // The list is requested with an empty filter string, and each element is read as a
            // link to another defect.
            List lReq = lfReq.NewList("");
            if (lReq.Count > 0)
            {
                foreach (Link link in lReq)
                {
                    // Defect links read their TargetEntity, while the general links below read
                    // LinkedByEntity.
                    Bug bugLinked = (Bug)link.TargetEntity;
                    entity.AddLinkedItem("Defect", bugLinked.ID.ToString(), bugLinked.Summary.ToString());
                }
            }            

            // linked Links 
            LinkFactory lf = (LinkFactory)((ILinkable)otaDefect).LinkFactory;
            List l = lf.NewList("");
            if (l.Count > 0)
            {
                foreach (Link linkX in l)
                {
                    // Only the six type codes tested here produce linked items, and links of any
                    // other type are skipped.
                    if (linkX.LinkedEntityType=="REQ")
                    {                        
                        Req linkedReq = (Req)linkX.LinkedByEntity;

                        entity.AddLinkedItem("Req", linkedReq.ID.ToString(), "Req:" + linkedReq.Name);
                    }
                    else if (linkX.LinkedEntityType == "TEST")
                    {
                        Test linkedTest = (Test)linkX.LinkedByEntity;

                        entity.AddLinkedItem("Test", linkedTest.ID.ToString(), "Test:" + linkedTest.Name);
                    }
                    else if (linkX.LinkedEntityType == "TESTSET")
                    {
                        TestSet linkedTSTest = (TestSet)linkX.LinkedByEntity;

                        entity.AddLinkedItem("TestSet", linkedTSTest.ID.ToString(), "TestSet:" + linkedTSTest.Name);
                    }
                    else if (linkX.LinkedEntityType == "RUN")
                    {
                        Run linkedRun= (Run)linkX.LinkedByEntity;

                        entity.AddLinkedItem("Run", linkedRun.ID.ToString(), "Run:" + linkedRun.Name);
                    }
                    else if (linkX.LinkedEntityType == "STEP")
                    {
                        Step linkedStep = (Step)linkX.LinkedByEntity;
                        // The step's run is loaded so that the label can name it. For example, run
                        // "R1" and step 7 "Login" give "Run:R1 :: Step:7:Login".
                        Run linkedRunStep = (Run)linkedStep.Run;

                        entity.AddLinkedItem("Step", linkedStep.ID.ToString(),
                            string.Format("Run:{0} :: Step:{1}:{2}", linkedRunStep.Name, linkedStep.ID, linkedStep.Name));
                    }
                    else if (linkX.LinkedEntityType == "TSTEST")
                    {
                        TSTest linkedTSTest = (TSTest)linkX.LinkedByEntity;
                        // The test instance is labelled with its test set, as in "TestSet:S ::
                        // TestInstance:12:Name".
                        TestSet linkedTS = (TestSet)linkedTSTest.TestSet;

                        entity.AddLinkedItem("TSTest", linkedTSTest.ID.ToString(),
                            string.Format("TestSet:{0} :: TestInstance:{1}:{2}", linkedTS.Name, linkedTSTest.ID, linkedTSTest.Name));
                    }
                }
            }

            // Attachment
            if (otaDefect.HasAttachment)
            {                
                // The defect ID is passed as text together with the "Defect" type, and attachments
                // are only looked up when HasAttachment is true.
                AddEntityAttachments(entity, otaTDConn, "Defect", otaDefect.ID.ToString());
            }
            

        }
    }
}
