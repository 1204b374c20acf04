/*
 * Wraps the OTA connection held by an AlmHelperCOM, and every method reaches the server through
 * _almHelper.otaTDConn, so the helper passed in must already hold an open connection. RunSql and
 * the audit-log readers run SQL and copy each recordset row into plain strings. A flag in the
 * "AgiliProveUpgrade" common settings is read by one method and written by another. The Cache
 * methods load an entity by id and build its link, coverage, step or child lists. They discard
 * those lists, so their whole effect lies in the OTA calls they make.
 */
using log4net;
using Mercury.TD.Client.Ota.QC9;
using System;
using System.Collections.Generic;
using System.Reflection;
using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.ALM.Data.Model.Sql;

using Microsoft.CSharp.RuntimeBinder;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    [AnalyzeLogging]
    public class AddlAlmHelpersCOM: IAddlAlmHelpers
    {

        // ---------- DataMembers -------------

        private static ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);

        /// <summary>
        /// The only instance state. The command, settings and factory objects are read from its
        /// connection on every call.
        /// </summary>
        readonly AlmHelperCOM _almHelper;

        // ---------- Constructor -------------

        public AddlAlmHelpersCOM(AlmHelperCOM almHelper)
        {
            _logger.Trace($"<constructor>AddlAlmHelpersCOM::almHelper({almHelper.LogParam()})");

            _almHelper = almHelper;
        }

        /// <summary>
        /// Executes sql exactly as given, with no parameters. Column names come from the first
        /// loop; then every cell of every row is copied as a string. For example, a query with two
        /// columns and three rows yields two FieldNames and three rows of two values each.
        /// </summary>
        public AlmSqlRecordset RunSql(string sql)
        {
            _logger.Trace($"RunSql::sql({sql.LogParam()})");

            var r = new AlmSqlRecordset();

            var otaCommand = _almHelper.otaTDConn.Command;
            otaCommand.CommandText = sql;

            var otaRs = otaCommand.Execute();

            for (int i = 0; i < otaRs.ColCount; i++)
            {
                r.FieldNames.Add(otaRs.ColName[i]);
            }

            // Moves to the first record before the EOR test. Next advances the cursor, so the loop
            // ends after the last record.
            otaRs.First();
            while (!otaRs.EOR)
            {
                var row = new AlmSqlRow();
                for (int i = 0; i < otaRs.ColCount; i++)
                {
                    var v = otaRs.FieldValue[i];
                    // A null cell is stored as "", so callers cannot tell a database null from an
                    // empty string.
                    if (v == null)
                    {
                        row.Values.Add("");
                    }
                    else
                    {
                        row.Values.Add(v.ToString());
                    }
                }
                r.Rows.Add(row);

                otaRs.Next();
            }

            return r;
        }
        
        /// <summary>
        /// Reports whether SetAlreadyPreformedAgiliProveUpgrade has run against this project. It
        /// checks the "AgiliProveUpgrade" settings category for a non-null
        /// "eApproveSigConversionTask" value.
        /// </summary>
        public bool AlreadyPreformedAgiliProveUpgrade()
        {
            _logger.Trace($"AlreadyPreformedAgiliProveUpgrade::");

            Settings otaSettings = null;
            try
            {
                otaSettings = _almHelper.otaTDConn.CommonSettings;
                // Refresh comes before Open so the value is read from the server, not from an
                // earlier copy.
                otaSettings.Refresh("AgiliProveUpgrade");
                otaSettings.Open("AgiliProveUpgrade");

                var val = otaSettings["eApproveSigConversionTask"];
                // Any non-null value counts as done; the stored text itself is not compared.
                if (val != null)
                {
                    return true;
                }

                return false;

            }
            catch
            {
                throw;
            }
        }

        public void SetAlreadyPreformedAgiliProveUpgrade()
        {
            _logger.Trace($"SetAlreadyPreformedAgiliProveUpgrade::");

            Settings otaSettings = null;
            try
            {
                otaSettings = _almHelper.otaTDConn.CommonSettings;
                otaSettings.Refresh("AgiliProveUpgrade");
                otaSettings.Open("AgiliProveUpgrade");

                // This is the value AlreadyPreformedAgiliProveUpgrade later detects as non-null.
                otaSettings["eApproveSigConversionTask"] = "y";
                
                // Post sends the change to the server. Without it the flag is not saved.
                otaSettings.Post();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Counts the audit rows whose action is the e-signature action that
        /// GetEApproveAuditSignatures pages through.
        /// </summary>
        public int GetEApproveSigCount()
        {
            _logger.Trace($"GetEApproveSigCount::");

            var otaCommand = (Command)_almHelper.otaTDConn.Command;
            otaCommand.CommandText = "SELECT COUNT(*) AS CNT FROM AUDIT_LOG WHERE AU_ACTION = 'CA_GLXeSignature'";

            var otaRs = (Recordset)otaCommand.Execute();
            otaRs.First();
            string cnt = GetRecordSetField(otaRs, "CNT");

            // If the field came back null, GetRecordSetField returns "", and int.Parse throws a
            // FormatException here.
            return int.Parse(cnt);
        }

        /// <summary>
        /// Keyset paging. Rows come back in ascending AU_ACTION_ID order, at most max per call, and
        /// only with ids above after. Passing the last id of one page as after fetches the next
        /// page. With after = 0 and max = 100, the first call returns the 100 lowest ids.
        /// </summary>
        public List<IeApproveSigAuditRecord> GetEApproveAuditSignatures(int after = 0, int max = 100)
        {
            _logger.Trace($"GetEApproveAuditSignatures::after({after.LogParam()})  max({max.LogParam()})");

            var r = new List<IeApproveSigAuditRecord>();

            var otaCommand = (Command)_almHelper.otaTDConn.Command;
            // after and max are placed straight into the SQL text as integers.
            otaCommand.CommandText = $"SELECT TOP {max} * FROM AUDIT_LOG WHERE AU_ACTION = 'CA_GLXeSignature' and AU_ACTION_ID > {after} ORDER BY AU_ACTION_ID";

            var otaRs = (Recordset)otaCommand.Execute();
            otaRs.First();
            while (!otaRs.EOR)
            {
                string auDescription = GetRecordSetField(otaRs, "AU_DESCRIPTION");

                // AU_DESCRIPTION holds '^'-separated parts. Part 1 is the full name, part 5 the
                // meaning and part 6 the reason. Parts 8 to 10 are the URL, domain and project.
                var otaData = new List<string>(auDescription.Split('^'));

                var e = new eApproveSigAuditRecord();
                e.AU_ACTION_ID	= int.Parse(GetRecordSetField(otaRs, "AU_ACTION_ID"));
                e.UserId		= GetRecordSetField(otaRs, "AU_USER");
                e.DateTime		= GetRecordSetField(otaRs, "AU_TIME");
                e.AlmId			= GetRecordSetField(otaRs, "AU_ENTITY_ID");
                e.AlmType		= GetRecordSetField(otaRs, "AU_ENTITY_TYPE");
                // These defaults apply when the description has too few parts. For example, a
                // description with 6 parts sets the name and meaning but leaves Reason as "".
                e.UserFullName  = "<Unknown>";
                if (otaData.Count > 1)
                    e.UserFullName = otaData[1];

                e.Meaning = "";
                if (otaData.Count > 5)
                    e.Meaning = otaData[5];

                e.Reason = "";
                if (otaData.Count > 6)
                    e.Reason = otaData[6];

                // The connection's own URL, domain and project are the fallback for descriptions
                // with fewer than 11 parts.
                e.Url = _almHelper.AlmUrl;
                e.Domain = _almHelper.DomainName;
                e.Project = _almHelper.ProjectName;

                // handle the building blocks values 
                if (otaData.Count > 10)
                {
                    e.Url = otaData[8];
                    e.Domain = otaData[9];
                    e.Project = otaData[10];
                }

                // if we have data that does not follow AgiliProve conventions, then rip out whatever we have into our
                // nearest field, so we can still show some data on the form.
                e.LegacySig = auDescription;

                r.Add(e);

                otaRs.Next();
            }

            return r;
        }

        /// <summary>
        /// Looks the field up by name in the current record and turns null into "".
        /// </summary>
        private string GetRecordSetField(Recordset otaRecordSet, string fieldName)
        {
            _logger.Trace($"GetRecordSetField::otaRecordSet({otaRecordSet.LogParam()})  fieldName({fieldName.LogParam()})");

            object fieldValue = otaRecordSet.FieldValue[fieldName];
            if (fieldValue != null)
                return fieldValue.ToString();
            else
                return "";
        }
		
		/// <summary>
		/// Loads the requirement by id and builds its bug-link list and its coverage list, the
		/// latter with "[force_refresh]"; neither list is used.
		/// </summary>
		public void CacheReq(string entityId)
        {
            _logger.Trace($"CacheReq::entityId({entityId.LogParam()})");

            var reqFactory = (ReqFactory)_almHelper.otaTDConn.ReqFactory;
            var req = (Req)reqFactory[entityId];

            var bugLinkFactory = (LinkFactory)req.BugLinkFactory;

            var bugLinkList = bugLinkFactory.NewList("");
            
            var reqCoverageFactory = (ReqCoverageFactory)req.RequirementCoverageFactory;
            var reqCoverageList = reqCoverageFactory.NewList("[force_refresh]");
        }

        public void CacheComponentFolder(string entityId)
        {
            _logger.Trace($"CacheComponentFolder::entityId({entityId.LogParam()})");

            // "-1" is handled apart from other ids: the component folder data is set up and the
            // root folder's name is read. Any other id loads that folder's subfolder and component
            // lists.
            if(entityId == "-1")
            {
                _almHelper.AlmComponentData.AlmComponentFolderSetup(entityId);

                var cfFactory = (ComponentFolderFactory)_almHelper.otaTDConn.ComponentFolderFactory;
                ComponentFolder cfRootFolder = cfFactory.Root();

                var rootFolderName = cfRootFolder.Name;
            }
            else
            {
                var folderFactory = (ComponentFolderFactory)_almHelper.otaTDConn.ComponentFolderFactory;
                ComponentFolder folder = folderFactory[entityId];

                var subFolderList = ((IComponentFolderFactory)folder.ComponentFolderFactory).NewList("[force_refresh]");
                var compList = ((ComponentFactory)folder.ComponentFactory).NewList("[force_refresh]");
            }
        }

        public void CacheComponent(string entityId)
        {
            _logger.Trace($"CacheComponent::entityId({entityId.LogParam()})");

            // Unlike the other Cache methods, the factory is assigned without an explicit cast.
            ComponentFactory compFactory = _almHelper.otaTDConn.ComponentFactory;

            var comp = compFactory[entityId];

            var step_result = (ComponentStepFactory)comp.ComponentStepFactory;
            // The step list and then the parameter list of the component are built with
            // "[force_refresh]".
            var step_result_list = step_result.NewList("[force_refresh]");

            var param_result = (ComponentParamFactory)comp.ComponentParamFactory;
            var param_result_list = param_result.NewList("[force_refresh]");

            // For a COM object this cast queries the interface, so a component that does not
            // support ISupportAssetRelations2 throws InvalidCastException.
            var supportAssetRelations = (ISupportAssetRelations2)comp;
        }

		/// <summary>
		/// Loads the test by id and builds its bug-link list and its coverage list; neither is
		/// used.
		/// </summary>
		public void CacheTest(string entityId)
        {
            _logger.Trace($"CacheTest::entityId({entityId.LogParam()})");

            var testFactory = (TestFactory)_almHelper.otaTDConn.TestFactory;
            var test = (Test)testFactory[entityId];

            var bugLinkFactory = (LinkFactory)test.BugLinkFactory;

            var bugLinkList = bugLinkFactory.NewList("");

            var testCoverageFactory = (CoverageFactory)test.CoverageFactory;
            var testCoverageList = testCoverageFactory.NewList("[force_refresh]");
        }

        public void CacheTestSet(string entityId)
        {
            _logger.Trace($"CacheTestSet::entityId({entityId.LogParam()})");

            var tsFactory = (TestSetFactory)_almHelper.otaTDConn.TestSetFactory;
            var ts = (TestSet)tsFactory[entityId];

            var bugLinkFactory = (LinkFactory)ts.BugLinkFactory;

            var bugLinkList = bugLinkFactory.NewList("");

            var tsTestFactory = (TSTestFactory)ts.TSTestFactory;
            var tsTestList = tsTestFactory.NewList("[force_refresh]");

            // OTA lists are 1-based, so the index runs from 1 to Count inclusive. A test set with
            // no tests skips the loop.
            for (int i = 1; i <= tsTestList.Count; i++)
            {
                // Each test instance's own bug-link list is built too.
                var tsTest = (TSTest)tsTestList[i];
                var bugLinkFactory2 = (LinkFactory)tsTest.BugLinkFactory;
                var bugLinkList2 = bugLinkFactory2.NewList("");
            }
        }
		
		/// <summary>
		/// Loads the run by id and builds its bug-link list, its step list, and each step's
		/// bug-link list.
		/// </summary>
		public void CacheRun(string entityId)
        {
            _logger.Trace($"CacheRun::entityId({entityId.LogParam()})");

            var runFactory = (RunFactory)_almHelper.otaTDConn.RunFactory;
            var run = (Run)runFactory[entityId];

            var bugLinkFactory = (LinkFactory)run.BugLinkFactory;

            var bugLinkList = bugLinkFactory.NewList("");

            var stepFactory = (StepFactory)run.StepFactory;
            var stepList = stepFactory.NewList("[force_refresh]");

            // The step list is also 1-based.
            for (int i = 1; i <= stepList.Count; i++)
            {
                var step = (Step)stepList[i];
                var bugLinkFactory2 = (LinkFactory)step.BugLinkFactory;
                var bugLinkList2 = bugLinkFactory2.NewList("");
            }
        }
		
		/// <summary>
		/// Loads the defect by id and builds lists from both its BugLinkFactory and its
		/// LinkFactory, each with an empty filter.
		/// </summary>
		public void CacheDefect(string entityId)
        {
            _logger.Trace($"CacheDefect::entityId({entityId.LogParam()})");

            var defectFactory = (BugFactory)_almHelper.otaTDConn.BugFactory;
            var defect = (Bug)defectFactory[entityId];

            var bugLinkFactory = (LinkFactory)defect.BugLinkFactory;

            var bugLinkList = bugLinkFactory.NewList("");

            var linkFactory = (LinkFactory)defect.LinkFactory;
            var linkList = linkFactory.NewList("");
        }
    }

}
