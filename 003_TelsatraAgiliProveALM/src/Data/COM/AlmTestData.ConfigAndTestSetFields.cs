/*
 * Reads the requested field values for the currently selected test's configurations, and for the
 * test sets that contain that test. Each result maps an entity ID to a map of field name to string
 * value. Both methods walk a one-based OTA list and format every value through the shared helper's
 * GetFieldStringRepresentation. Both read the shared otaTest field, so a test must be selected
 * first; only the test-set method checks this before starting.
 */
using System;
using System.Collections.Generic;
using Mercury.TD.Client.Ota.QC9;
using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using log4net;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmTestData : IAlmTestData, ISystemEntitySupportLockable
    {
        public Dictionary<string, Dictionary<string, string>> GetConfigFields(List<string> fieldNames)
        {
            _logger.Trace("GetConfigFields::fieldNames(" + fieldNames.LogParam() + ")");
            
            Dictionary<string, Dictionary<string, string>> configFields = new Dictionary<string, Dictionary<string, string>>();
            // The config factory is cast to IBaseFactory only to reach NewList; an empty
            // filter string lists every configuration.
            IBaseFactory configFactory = (IBaseFactory)otaTest.TestConfigFactory;
            List testConfigFields = configFactory.NewList("");

            // OTA lists are indexed from 1, so the loop runs from 1 to Count inclusive.
            for (int i = 1; i <= testConfigFields.Count; i = i + 1)
            {
                Dictionary<string, string> configField = new Dictionary<string, string>();
                TestConfig testConfig = (TestConfig)testConfigFields[i];
                foreach (string fieldName in fieldNames)
                {
                    // Dictionary.Add throws if fieldNames lists the same name twice; an empty
                    // fieldNames gives an empty inner map for each configuration.
                    configField.Add(fieldName, _almHelper.GetFieldStringRepresentation(testConfig[fieldName]));
                }
                // The outer map is keyed by the configuration ID as text.
                configFields.Add(testConfig.ID.ToString(), configField);
            }

            return configFields;
        }

        public Dictionary<string, Dictionary<string, string>> GetContainingTestSetFields(List<string> fieldNames)
        {
            _logger.Trace("GetContainingTestSetFields::fieldNames(" + fieldNames.LogParam() + ")");

            if (this.otaTest == null) throw new ArgumentException("There is not a currently selected test");

            Dictionary<string, Dictionary<string, string>> containingTestSetFields = new Dictionary<string, Dictionary<string, string>>();
            try
            {
                TestSetFactory tsFactory = (TestSetFactory)_almHelper.otaTDConn.TestSetFactory;
                TDFilter filter = (TDFilter)tsFactory.Filter;
                TestFactory testFactory = (TestFactory)_almHelper.otaTDConn.TestFactory;
                TDFilter testFilter = (TDFilter)testFactory.Filter;
                // This test filter is never listed itself; it only supplies filter text that
                // matches the selected test's ID.
                testFilter["TS_TEST_ID"] = otaTest.ID.ToString();
                // The cross filter keeps only test sets that include a test matching the test
                // filter's text.
                filter.SetXFilter("TESTSET-Test", true, testFilter.Text);
                List tsList = filter.NewList();
                for (int i = 1; i <= tsList.Count; i = i + 1)
                {
                    TestSet ts = (TestSet)tsList[i];
                    Dictionary<string, string> containingTestSetField = new Dictionary<string, string>();
                    foreach (string fieldName in fieldNames)
                    {
                        // The same duplicate-name rule applies here, since Add rejects a repeated
                        // field name.
                        containingTestSetField.Add(fieldName, _almHelper.GetFieldStringRepresentation(ts[fieldName]));
                    }
                    containingTestSetFields.Add(ts.ID.ToString(), containingTestSetField);
                }
                return containingTestSetFields;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
