/*
 * Each FillDBEntity_* method here that takes an id string looks up one ALM object through the
 * matching factory indexer on _otaTDConn. It then builds the sorted schema field lists for that
 * object's table and for any child tables. It passes the entity, the object and those lists to the
 * same-named overload that takes the object. Table names come from GetAlmEntityTypeTableName,
 * which maps a fixed set of type words to table names and throws on any other word.
 * GetDomainProjectList separately turns the connection's visible project descriptors into
 * DomainProject items.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using Mercury.TD.Client.Ota.QC9;
using Telsatra.AgiliProve.ALM.Data.Model;
using Telsatra.AgiliProve.ALM.Data.Model.SApiHelper;
using Telsatra.AgiliProve.Core.API.Factories;
using Telsatra.AgiliProve.Core.API.Interfaces.Factories;
using Telsatra.AgiliProve.ALM.API.Models;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces.DAL;
using Telsatra.Analyzer.Log;
using log4net;
using Newtonsoft.Json;


namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmHelperCOM : IAlmHelper, IDisposable
    {
        public void FillDBEntity_Defect(ISignatureEntity entity, string defectId)
        {
            _logger.Trace($"FillDBEntity_Defect::entity({entity.LogParam()})  defectId({defectId.LogParam()})");

            IModelFactory<IALMSchemaField> schemaFactory = new ModelFactory<ALMSchemaField>();
            // The factory is cast to its concrete BugFactory type so its indexer can be used with
            // the id string, and the returned item is cast to Bug.
            Bug bug = (Bug)((BugFactory)_otaTDConn.BugFactory)[defectId];
            // The schema comes from the "BUG" table, since "Defect" maps to it; the null third
            // argument is passed the same way in every schema call in this file.
            List<IALMSchemaField> sortSchema = this.GetSortedSchema(this.GetAlmEntityTypeTableName("Defect"), schemaFactory, null);
            FillDBEntity_Defect(entity, bug, sortSchema);
        }

        public void FillDBEntity_Req(ISignatureEntity entity, string reqId)
        {
            _logger.Trace($"FillDBEntity_Req::entity({entity.LogParam()})  reqId({reqId.LogParam()})");

            IModelFactory<IALMSchemaField> schemaFactory = new ModelFactory<ALMSchemaField>();
            Req req = (Req)((ReqFactory)_otaTDConn.ReqFactory)[reqId];
            // Unlike the other lookups, the requirement schema is chosen by the requirement's own
            // TypeId, so the Req must be fetched before its schema can be built.
            List<IALMSchemaField> sortSchema = this.GetSortedSchemaReqType(req.TypeId, schemaFactory, null);
            FillDBEntity_Req(entity, req, sortSchema);
        }

        public void FillDBEntity_Resource(ISignatureEntity entity, string resId)
        {
            _logger.Trace($"FillDBEntity_Resource::entity({entity.LogParam()})  resId({resId.LogParam()})");

            IModelFactory<IALMSchemaField> schemaFactory = new ModelFactory<ALMSchemaField>();
            QCResource qcRes = (QCResource)((QCResourceFactory)_otaTDConn.QCResourceFactory)[resId];
            List<IALMSchemaField> sortSchema = this.GetSortedSchema(this.GetAlmEntityTypeTableName("Resource"), schemaFactory, null);
            FillDBEntity_Resource(entity, qcRes, sortSchema);
        }

        public void FillDBEntity_Run(ISignatureEntity entity, string runId)
        {
            _logger.Trace($"FillDBEntity_Run::entity({entity.LogParam()})  runId({runId.LogParam()})");

            IModelFactory<IALMSchemaField> schemaFactory = new ModelFactory<ALMSchemaField>();
            Run run = (Run)((RunFactory)_otaTDConn.RunFactory)[runId];
            // A run is filled with two schemas: "RUN" for the run itself and "STEP" for its steps,
            // passed in that order.
            List<IALMSchemaField> sortSchemaRun = this.GetSortedSchema(this.GetAlmEntityTypeTableName("Run"), schemaFactory, null);
            List<IALMSchemaField> sortSchemaRunStep = this.GetSortedSchema(this.GetAlmEntityTypeTableName("Step"), schemaFactory, null);
            FillDBEntity_Run(entity, run, sortSchemaRun, sortSchemaRunStep);
        }

        public void FillDBEntity_Test(ISignatureEntity entity, string testId)
        {
            _logger.Trace($"FillDBEntity_Test::entity({entity.LogParam()})  testId({testId.LogParam()})");

            IModelFactory<IALMSchemaField> schemaFactory = new ModelFactory<ALMSchemaField>();
            Test test = (Test)((TestFactory)_otaTDConn.TestFactory)[testId];
            // A test needs four schemas, for the test, its design steps, its configurations and
            // its parameters, matching the parameter order of the overload called below.
            List<IALMSchemaField> sortSchemaTest = this.GetSortedSchema(this.GetAlmEntityTypeTableName("Test"), schemaFactory, null);
            // The key must be spelled "DesginStep" exactly, because it must match the switch case
            // in GetAlmEntityTypeTableName; any other spelling reaches the default case and
            // throws.
            List<IALMSchemaField> sortSchemaTestDesStep = this.GetSortedSchema(this.GetAlmEntityTypeTableName("DesginStep"), schemaFactory, null);
            List<IALMSchemaField> sortSchemaTestConfig = this.GetSortedSchema(this.GetAlmEntityTypeTableName("TestConfiguration"), schemaFactory, null);
            List<IALMSchemaField> sortSchemaTestParam = this.GetSortedSchema(this.GetAlmEntityTypeTableName("TestParam"), schemaFactory, null);
            FillDBEntity_Test(entity, test, sortSchemaTest, sortSchemaTestDesStep, sortSchemaTestConfig, sortSchemaTestParam);
        }

        public void FillDBEntity_TestSet(ISignatureEntity entity, string testSetId)
        {
            _logger.Trace($"FillDBEntity_TestSet::entity({entity.LogParam()})  testSetId({testSetId.LogParam()})");
            IModelFactory<IALMSchemaField> schemaFactory = new ModelFactory<ALMSchemaField>();
            TestSet tSet = (TestSet)((TestSetFactory)_otaTDConn.TestSetFactory)[testSetId];
            List<IALMSchemaField> sortSchemaTestSet = this.GetSortedSchema(this.GetAlmEntityTypeTableName("TestSet"), schemaFactory, null);
            // "TSTest" maps to "TESTCYCL", so the second schema describes the test instances
            // inside the set rather than the set itself.
            List<IALMSchemaField> sortSchemaTestSetTest = this.GetSortedSchema(this.GetAlmEntityTypeTableName("TSTest"), schemaFactory, null);
            FillDBEntity_TestSet(entity, tSet, sortSchemaTestSet, sortSchemaTestSetTest);
        }

        public string GetAlmEntityTypeTableName(string entType)
        {
            _logger.Trace($"GetAlmEntityTypeTableName::entType({entType.LogParam()})");

            // Matching is exact and case-sensitive: "Defect" returns "BUG", while "defect" falls
            // through to the default case.
            switch (entType)
            {
                case "Req":
                   return "REQ";

                case "ComponentFolder":
                    return "COMPONENT_FOLDER";

                case "Component":
                    return "COMPONENT";

                 case "ComponentStep":
                    return "COMPONENT_STEP";

                case "ComponentParam":
                    // This key does not follow the COMPONENT_ naming of the cases above; it maps
                    // to "FRAMEWORK_PARAM".
                    return "FRAMEWORK_PARAM";

                case "ResourceFolder":
                    return "RESOURCE_FOLDERS";

                case "Resource":
                    return "RESOURCES";

                case "TestFolder":
                    // Folder keys map to differently named tables: "TestFolder" gives "ALL_LISTS"
                    // and "TestLabFolder" gives "CYCL_FOLD".
                    return "ALL_LISTS";

                case "Test":
                    return "TEST";

                case "TestConfiguration":
                    return "TEST_CONFIGS";

                case "DesginStep":
                    return "DESSTEPS";

                case "TestParam":
                    return "TEST_PARAMS";

                case "TestLabFolder":
                    return "CYCL_FOLD";

                case "TestSet":
                    return "CYCLE";

                case "TSTest":
                    return "TESTCYCL";

                case "Run":
                    return "RUN";

                case "Step":
                    return "STEP";

                case "Defect":
                    return "BUG";

                default:
                    // Any key without a case ends here, so every caller in this file must pass one
                    // of the exact strings listed above.
                    throw new NotImplementedException($"Entity type {entType.ToString()} was not implemented in GetAlmEntityTypeTableName");
            }
        }

        public List<DomainProject> GetDomainProjectList()
        {
            _logger.Trace("GetDomainProjectList::");
            List<DomainProject> list = new List<DomainProject>();

            List lDomainProjectDescriptors = otaTDConn.GetAllVisibleProjectDescriptors();
            // The list is read from index 1 through Count inclusive, so three descriptors are read
            // at 1, 2 and 3; when there are no descriptors, the loop body never runs and an empty
            // list is returned.
            for (int i = 1; i <= lDomainProjectDescriptors.Count; i++)
            {
                ProjectDescriptor pDescriptor = (ProjectDescriptor)lDomainProjectDescriptors[i];
                DomainProject dp = new DomainProject();
                dp.Domain = pDescriptor.DomainName;
                dp.Project = pDescriptor.Name;
                dp.Type = pDescriptor.Type;
                list.Add(dp);
            }
            // The check keeps the JSON serialization of the whole list from running when debug
            // logging is off.
            if (_logger.IsDebugEnabled)
            {
                _logger.Debug("Success: returned Map\n" + JsonConvert.SerializeObject(list));
            }
            return list;
        }
    }
}
