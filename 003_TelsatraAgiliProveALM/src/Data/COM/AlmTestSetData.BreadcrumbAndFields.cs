/*
 * Answers test-set queries against an ALM project through the OTA connection held by _almHelper.
 * The breadcrumb method resolves a test set, optionally checks that it passes a caller filter by
 * re-querying with the ID added to CY_CYCLE_ID, and then walks CF_FATHER_ID links upward,
 * prepending each folder ID. The field method reads named fields as strings, the schema method
 * collects two schemas through GetSchema, and the instance method calls AlmSetup before listing
 * the test set's TSTest rows through otaTestSet. The breadcrumb and instance methods check the
 * connection first; the field method does not.
 */
using Telsatra.AgiliProve.ALM.API.Exceptions;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Models;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.Analyzer.Log;
using Mercury.TD.Client.Ota.QC9;
using System;
using System.Collections.Generic;
using static Telsatra.Analyzer.Log.Log4NetExtensions;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmTestSetData : IAlmTestSetData, ISystemEntitySupportLockable
    {
        #region IAlmTestSetData


        #region GetBreadCrumb

        /// <summary>
        /// Returns folder IDs from the top down, ending with the test set's own folder. For
        /// example, if the set is in folder 7, folder 7's father is 3, and folder 3's father is -1,
        /// the result is ["3","7"].
        /// </summary>
        public List<string> GetTestSetBreadcrumb(string testSetId, Dictionary<string, string> filter)
        {
            _logger.Trace($"GetTestSetBreadcrumb::testSetId({LogParam(testSetId)})  filter({LogParam(filter)})");

            if (_almHelper.otaTDConn == null) throw new InvalidOperationException("No TDConnection for Service");
            if (!_almHelper.otaTDConn.Connected) throw new InvalidOperationException("Not connected to a project");

            List<string> breadcrumb = new List<string>();
            TestSetFactory testSetFactory;
            TestLabFolderFactory testLabFolderFactory;
            TestSet testSet;

            try
            {
                testSetFactory = _almHelper.otaTDConn.TestSetFactory;
                testLabFolderFactory = _almHelper.otaTDConn.TestLabFolderFactory;

                testSet = testSetFactory[testSetId];
                // FolderId is read inside this try, so a test set that cannot be resolved is
                // reported as NotFoundException at this point.
                int folderId = testSet.FolderId;
            }
            catch (Exception ex)
            {
                var message = $"Couldn't find TestSet ID {testSetId}.";
                throw new NotFoundException(message, ex);
            }
            try
            {
                if (filter != null)
                {
                    TDFilter tsFilter = testSetFactory.Filter;

                    string cyCycleId = "";
                    // Every filter entry is copied onto the factory filter, and any caller value
                    // for CY_CYCLE_ID is remembered so it can be combined with the ID below.
                    foreach (var f in filter)
                    {
                        tsFilter[f.Key] = f.Value;
                        if (f.Key.Equals("CY_CYCLE_ID"))
                        {
                            cyCycleId = f.Value;
                        }
                    }

                    // ensure that our desired ID is in the filter
                    if (!string.IsNullOrEmpty(cyCycleId))
                    {
                        // The caller's cycle condition is ANDed with the requested ID, so the
                        // query only matches when the test set satisfies both. For example, a
                        // condition "> 100" with ID 42 becomes "(> 100) AND 42".
                        tsFilter["CY_CYCLE_ID"] = $"({cyCycleId}) AND {testSetId}";
                    }
                    else
                    {
                        tsFilter["CY_CYCLE_ID"] = testSetId;
                    }

                    var testSets = tsFilter.NewList();
                    // An empty result means the test set exists but the caller's filter excludes
                    // it.
                    if (testSets.Count == 0)
                    {
                        string message = $"TestSet ID ({testSetId}) is excluded by the current filter.";
                        throw new AlmFilterException(message);
                    }
                }

                TestLabFolder folder;

                folder = testLabFolderFactory[testSet.FolderId];

                breadcrumb.Insert(0, folder.ID.ToString());

                string fatherId = folder["CF_FATHER_ID"].ToString();

                // A father ID of "-1" ends the walk. The comparison is on the string form of the
                // field.
                while (fatherId != "-1")
                {
                    breadcrumb.Insert(0, fatherId);
                    folder = testLabFolderFactory[fatherId];
                    fatherId = folder["CF_FATHER_ID"].ToString();
                }
                return breadcrumb;

            }
            catch (Exception ex) when (ex is NotFoundException || ex is AlmFilterException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _logger.Error($"Error in GetBreadcrumb for testSetId({testSetId})", ex);
                throw;
            }
        }
        #endregion

        #region GetTestSetFields

        public Dictionary<string, string> GetTestSetFields(int testSetId, List<string> fieldNames)
        {
            _logger.Trace($"GetTestSetFields::testSetId({LogParam(testSetId)})  fieldNames({LogParam(fieldNames)})");

            TestSetFactory testSetFactory = _almHelper.otaTDConn.TestSetFactory;
            TestSet testSet = testSetFactory[testSetId];

            // A null test set is turned into a logged ArgumentException that names the testSetId
            // parameter.
            if (testSet == null)
            {
                ArgumentException ex = new ArgumentException(string.Format("Unable to find test set ID <{0}>", testSetId), "testSetId");
                _logger.Error(ex.Message, ex);
                throw ex;
            }

            Dictionary<string, string> fields = new Dictionary<string, string>();
            // Each requested name gets an entry, and a null value becomes an empty string. A name
            // repeated in fieldNames makes Dictionary.Add throw.
            foreach (string field in fieldNames)
            {
                dynamic val = testSet[field];
                if (val != null)
                {
                    fields.Add(field, _almHelper.GetFieldStringRepresentation(val));
                }
                else
                {
                    fields.Add(field, "");
                }
            }
            return fields;
        }
        #endregion

        #region GetTestSetSchmas 
        public List<List<IALMSchemaField>> GetTestSetSchmas()
        {
            _logger.Trace($"GetTestSetSchmas::");
            List<List<IALMSchemaField>> schemas = new List<List<IALMSchemaField>>();
            // The outer list is ordered with the TestSet schema first and the TSTest schema
            // second.
            schemas.Add(GetSchema("TestSet"));
            schemas.Add(GetSchema("TSTest"));
            return schemas;
        }
        #endregion

        #region GetTestSetTestInstanceItems  
        public List<ITestSetTestInstanceItem> GetTestSetTestInstanceItems(int testSetId)
        {
            _logger.Trace($"GetTestSetTestInstanceItems::testSetId(" + LogParam(testSetId) + ")");
            
            if (_almHelper.otaTDConn == null) throw new InvalidOperationException("No TDConnection for Service");
            if (!_almHelper.otaTDConn.Connected) throw new InvalidOperationException("Not connected to a project");

            List<ITestSetTestInstanceItem> resp = new List<ITestSetTestInstanceItem>();

            // This call must come before otaTestSet is read on the next line.
            AlmSetup(testSetId.ToString(), false);
            TSTestFactory tsTestFactory = otaTestSet.TSTestFactory;
            Mercury.TD.Client.Ota.QC9.List tsTests = tsTestFactory.NewList("[force_refresh]");
            // The loop runs from 1 through Count inclusive because it indexes the OTA list
            // starting at 1.
            for (int i = 1; i <= tsTests.Count; i++)
            {
                TSTest tsTest = tsTests[i];

                ITestSetTestInstanceItem tsTestInstanceItem = new TestSetTestInstanceItem()
                {
                    TestSetId = testSetId,
                    TestInstanceId = int.Parse(tsTest.ID.ToString()),
                    Name = tsTest.Name
                };

                resp.Add(tsTestInstanceItem);
            }
            return resp;

        }
        #endregion



        #endregion

    }
}
