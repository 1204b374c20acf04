/*
 * Reads data from the ALM test lab through the OTA COM client for the test set or test lab folder
 * held by this partial class: linked defect fields, parent folder fields, the tree path, the runs
 * of one test instance and a sorted field schema. Each method uses otaTestSet, otaTestLabFolder or
 * the connection in _almHelper, all set elsewhere in the class, and returns plain dictionaries or
 * lists. Only GetRunsForTestSetTest and GetSchema check the connection before use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Mercury.TD.Client.Ota.QC9;
using Link = Mercury.TD.Client.Ota.QC9.Link;
using log4net;
using Newtonsoft.Json;
using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.ALM.API.Models;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.Factories;
using Telsatra.AgiliProve.Core.API.Enums;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmTestSetData : IAlmTestSetData, ISystemEntitySupportLockable
    {
        /// <summary>
        /// Returns one entry per linked defect, keyed by the defect ID as text, whose inner
        /// dictionary maps each requested field name to its value as text.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> GetLinkedDefectFields(List<string> fieldNames, bool directOnly)
        {
            _logger.Trace("GetLinkedDefectFields::fieldNames(" + fieldNames.LogParam() + ")" + "  directOnly(" + directOnly.LogParam() + ")");
            Dictionary<string, Dictionary<string, string>> result = new Dictionary<string, Dictionary<string, string>>();

            ILinkFactory TestSetLinkFactory = (ILinkFactory)otaTestSet.BugLinkFactory;
            List LinkedTSBugMappingList = TestSetLinkFactory.NewList("[force_refresh]");

            // OTA lists are indexed from 1, so the loop runs from 1 to Count inclusive.
            for (int i = 1; i <= LinkedTSBugMappingList.Count; ++i)
            {
                Link LinkedTSBugMap = (Link)LinkedTSBugMappingList[i];
                // With directOnly, a link whose LinkedByEntity is a different test set is skipped,
                // while links made by any other kind of entity are still kept.
                if (directOnly)
                {
                    // skip indirect links
                    if (LinkedTSBugMap.LinkedByEntity is TestSet &&
                         ((TestSet)LinkedTSBugMap.LinkedByEntity).ID != otaTestSet.ID)
                    {
                        continue;
                    }
                }
                Bug otaDefect = (Bug)LinkedTSBugMap.TargetEntity;
                var otaDefectId = otaDefect.ID.ToString();
                // A defect reached through several links is read once; for example, defect 42
                // linked twice yields one entry built from the first link.
                if (result.ContainsKey(otaDefectId))
                {
                    continue;
                }
                Dictionary<string, string> dicDefectFields = new Dictionary<string, string>();
                foreach (string fieldName in fieldNames)
                {
                    // A null field value becomes an empty string, and a field name repeated in
                    // fieldNames makes Add throw.
                    dicDefectFields.Add(fieldName, otaDefect[fieldName]?.ToString() ?? "");
                }
                result.Add(otaDefectId, dicDefectFields);
            }
            return result;
        }

        public Dictionary<string, Dictionary<string, string>> GetParentFolderFields(List<string> fieldNames)
        {
            _logger.Trace("GetParentFolderFields::fieldNames(" + fieldNames.LogParam() + ")");
            Dictionary<string, Dictionary<string, string>> result = new Dictionary<string, Dictionary<string, string>>();

            TestLabFolderFactory otaTestLabFolderFactory = (TestLabFolderFactory)_almHelper.otaTDConn.TestLabFolderFactory;

            // The result dictionary is filled in place, starting from the folder that contains
            // this test set.
            CollectParentFolderFieldValues(result, otaTestLabFolderFactory, fieldNames, otaTestSet.FolderId);

            return result;
        }

        public string GetPath()
        {
            _logger.Trace("GetPath::");
            string TreePath = null;
            // The folder selection is checked before the test set selection, and when neither is
            // selected the method returns null.
            if (IsEntitySelected("TestLabFolder"))
            {
                var n = (ISysTreeNode2)otaTestLabFolder;
                TreePath = n.Path;
            }
            else if (IsEntitySelected("TestSet"))
            {
                //Get the test set' parent folder
                ISysTreeNode2 parentFolder = otaTestSet.TestSetFolder;
                TreePath = parentFolder.Path;
            }
            return TreePath;
        }

        public List<IRunTestInstanceItem> GetRunsForTestSetTest(int tsTestId)
        {
            _logger.Trace("GetRunsForTestSetTest::tsTestId(" + tsTestId.LogParam() + ")");
            if (_almHelper.otaTDConn == null) throw new InvalidOperationException("No TDConnection for Service");
            if (!(_almHelper.otaTDConn.Connected)) throw new InvalidOperationException("Not connected to a project");

            List<IRunTestInstanceItem> lstItems = new List<IRunTestInstanceItem>();

            TSTestFactory oTestFactory = (TSTestFactory)_almHelper.otaTDConn.TSTestFactory;
            // The test instance is fetched by its ID through the factory indexer before its runs
            // are listed.
            TSTest oTest = (TSTest)oTestFactory[tsTestId];
            RunFactory oRunFactory = (RunFactory)oTest.RunFactory;
            List olstRuns = oRunFactory.NewList("[force_refresh]");
            // Each run becomes one item carrying only its ID and name.
            for (int i = 1; i <= olstRuns.Count; i++)
            {
                Run oRun = (Run)olstRuns[i];
                lstItems.Add(new RunTestInstanceItem() { RunId = oRun.ID, Name = oRun.Name });
            }

            return lstItems;
        }

        /// <summary>
        /// Provides schema data for the business entities Test Set, Test Set Test and Test Lab Folder.
        /// </summary>
        /// <param name="entityType"></param>
        /// <returns></returns>
        public List<IALMSchemaField> GetSchema(string entityType)
        {
            _logger.Trace("GetSchema::entityType(" + entityType.LogParam() + ")");
            if (_almHelper.otaTDConn == null) throw new InvalidOperationException("No TDConnection for Service");
            if (!(_almHelper.otaTDConn.Connected)) throw new InvalidOperationException("Not connected to a project");
            var tableName = "";
            var fieldList = "";
            // Each supported entity type is mapped to its database table and to a global ruleset
            // variable that holds the comma-separated field order; any other type throws
            // ArgumentException.
            switch (entityType)
            {
                case "TestSet":
                    tableName = "CYCLE";
                    fieldList = RulesetContext.GetVariable("TESTSET_SORTED_FIELDS", RulesetVarType.Global);
                    break;
                case "TSTest":
                    tableName = "TESTCYCL";
                    fieldList = RulesetContext.GetVariable("TESTSET_TEST_SORTED_FIELDS", RulesetVarType.Global);
                    break;
                case "TestLabFolder":
                    tableName = "CYCL_FOLD";
                    fieldList = RulesetContext.GetVariable("TESTSET_FOLD_SORTED_FIELDS", RulesetVarType.Global);
                    break;
                default:
                    throw new ArgumentException("Entity type " + entityType + " is invalid for TestSet");
            }
            // The field list is split on commas without trimming, so "A, B" gives "A" and " B".
            List<IALMSchemaField> lstItems = _almHelper.GetSortedSchema(tableName, schemaFieldFactory, fieldList.Split(',').ToList());

            // The JSON dump of the schema is built only when debug logging is on, so its cost is
            // skipped otherwise.
            if (_logger.IsDebugEnabled)
            {
                _logger.DebugFormat("Success :: lstItems\n{0}", JsonConvert.SerializeObject(lstItems));
            }
            return lstItems;
        }
    }
}
