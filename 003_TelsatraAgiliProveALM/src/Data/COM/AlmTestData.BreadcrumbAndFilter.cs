/*
 * Reads design-step field values of the current test, builds the folder path of a test, and lists
 * the filtered children of a test folder, all through the OTA connection held by _almHelper.
 * GetStepFields uses the test object otaTest, while the other two methods first require otaTDConn
 * to exist and be connected, or they throw InvalidOperationException. GetTestBreadcrumb rejects a
 * test that the caller's filter excludes before walking up the folder tree. Folder listing goes to
 * TestFolderFilteredItems.
 */
using Telsatra.AgiliProve.ALM.API.Exceptions;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.Analyzer.Log;
using Mercury.TD.Client.Ota.QC9;
using System;
using System.Collections.Generic;
namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmTestData : IAlmTestData, ISystemEntitySupportLockable
    {
        /// <summary>
        /// Returns, for each design step keyed by its ID, a map from each requested field name to
        /// its string form; a repeated name in fieldNames makes Add throw.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> GetStepFields(List<string> fieldNames)
        {
            _logger.Trace($"GetStepFields::fieldNames({fieldNames.LogParam()})");
            Dictionary<string, Dictionary<string, string>> result = new Dictionary<string, Dictionary<string, string>>();
            Mercury.TD.Client.Ota.QC9.List testSteps = ((DesignStepFactory)otaTest.DesignStepFactory).NewList("");
            // OTA lists are indexed from 1, so the loop runs from 1 up to and including Count.
            for (int i = 1; i <= testSteps.Count; i++)
            {
                Dictionary<string, string> step = new Dictionary<string, string>();
                DesignStep testStep = (DesignStep)testSteps[i];
                foreach (string fName in fieldNames)
                {
                    step.Add(fName, _almHelper.GetFieldStringRepresentation(testStep[fName]));
                }
                result.Add(testStep.ID.ToString(), step);
            }
            return result;
        }
        public List<string> GetTestBreadcrumb(string testId, Dictionary<string, string> filter)
        {
            _logger.Trace($"GetTestBreadcrumb::testId({testId.LogParam()})  filter({filter.LogParam()})");
            if (_almHelper.otaTDConn == null) { throw new InvalidOperationException("No TDConnection for Service"); }
            if (!_almHelper.otaTDConn.Connected) { throw new InvalidOperationException("Not connected to a project"); }
            List<string> result = new List<string>();
            TestFactory ftest;
            TestFolderFactory ffolder;
            Mercury.TD.Client.Ota.QC9.Test test;
            try
            {
                ftest = _almHelper.otaTDConn.TestFactory;
                ffolder = _almHelper.otaTDConn.TestFolderFactory;
                // Reading FolderId inside this try means a lookup failure for either the test or
                // its folder ID is reported as NotFoundException.
                test = (Mercury.TD.Client.Ota.QC9.Test)ftest[testId];
                var i = test.FolderId;
            }
            catch(Exception ex)
            {
                string message = $"Couldn't find Test ID {testId}.";
                throw new NotFoundException(message, ex);
            }
            try
            {
                if (filter != null)
                {
                    // Each caller filter entry is copied onto the test factory's filter, and then
                    // TS_TEST_ID is narrowed to this test; a caller scope of "1 OR 2" with testId
                    // "5" becomes "(1 OR 2) AND 5".
                    TDFilter nfilter = ftest.Filter;
                    string idScope = "";
                    foreach (var kvp in filter)
                    {
                        ((ITDFilter2)nfilter)[kvp.Key] = kvp.Value;
                        if (kvp.Key.Equals("TS_TEST_ID")) { idScope = kvp.Value; }
                    }
                    if (!string.IsNullOrEmpty(idScope))
                    {
                        ((ITDFilter2)nfilter)["TS_TEST_ID"] = "(" + idScope + ") AND " + testId;
                    }
                    else
                    {
                        ((ITDFilter2)nfilter)["TS_TEST_ID"] = testId;
                    }
                    List l = nfilter.NewList();
                    // No matching test means the filter excludes this test, so no path is built.
                    if (l.Count == 0)
                    {
                        string message = $"Test ID ({testId}) is excluded by the current filter.";
                        throw new AlmFilterException(message);
                    }
                }
                // Each parent is inserted at index 0, so the result runs from the top folder down
                // to the test's own folder; folders 7 under 3 under 1, whose AL_FATHER_ID is "0",
                // give ["1", "3", "7"].
                Mercury.TD.Client.Ota.QC9.TestFolder folder = ffolder[test.FolderId];
                result.Insert(0, folder.ID.ToString());
                string fatherFolderId = folder["AL_FATHER_ID"].ToString();
                while (fatherFolderId != "0")
                {
                    result.Insert(0, fatherFolderId);
                    folder = ffolder[fatherFolderId];
                    fatherFolderId = folder["AL_FATHER_ID"].ToString();
                }
                return result;
            }
            catch (Exception ex) when (ex is NotFoundException || ex is AlmFilterException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _logger.Error($"Error in GetBreadcrumb for testId({testId})", ex);
                throw;
            }
        }
        /// <summary>
        /// A parentAlmId of -1 selects the root folder's ID; any other value is cast to int, and a
        /// null parentAlmId fails on Value.
        /// </summary>
        public ITestTreeItems GetTestChildrenFilter(long? parentAlmId, Dictionary<string, string> filter)
        {
            _logger.Trace($"GetTestChildrenFilter::parentAlmId({parentAlmId.LogParam()})  filter({filter.LogParam()})");
            if (_almHelper.otaTDConn == null) { throw new InvalidOperationException("No TDConnection for Service"); }
            if (!_almHelper.otaTDConn.Connected) { throw new InvalidOperationException("Not connected to a project"); }

            if (parentAlmId == -1)
            {
                var fTestFolder = (Mercury.TD.Client.Ota.QC9.TestFolderFactory)_almHelper.otaTDConn.TestFolderFactory;
                Mercury.TD.Client.Ota.QC9.TestFolder testFolder = fTestFolder.Root;
                ITestTreeItems ret = TestFolderFilteredItems(filter, testFolder.ID);
                return ret; 
            }
            else
            {
                var ret = this.TestFolderFilteredItems(filter, (int)parentAlmId.Value);
                return ret;
             }
        }
    }
}
