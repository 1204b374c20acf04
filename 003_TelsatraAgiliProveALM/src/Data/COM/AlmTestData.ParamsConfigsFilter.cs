/*
 * Copies the parameters and configurations of an OTA test into the test entity's Params and
 * Configs lists, and filters the children of a test folder. GetTestParameters and GetTestConfigs
 * follow the same path: read a sorted column schema through _almHelper, fetch the OTA child list,
 * then turn each non-empty column into a field via GetNewEntityField. GetSchema maps an entity
 * type name to an ALM table and to a comma-separated sort order held in a global ruleset variable.
 * TestFolderFilteredItems turns a dictionary of filter terms into an OTA test filter, optionally
 * cross-filtered by requirement, and returns the matching child folders and tests.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Mercury.TD.Client.Ota.QC9;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Models;
using Telsatra.AgiliProve.ALM.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.Analyzer.Log;
using Newtonsoft.Json;
using Telerik.WinControls.UI;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmTestData : IAlmTestData, ALM.API.Interfaces.Ruleset.ISystemEntitySupportLockable
    {
        /// <summary>
        /// Static, so one logger named after the declaring type's full name is shared by every
        /// instance and every part of the class.
        /// </summary>
        private static ILog _logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);


        #region Test Params

        private void GetTestParameters(ITestEntity testEntity, Mercury.TD.Client.Ota.QC9.Test otaTest)
        {
            _logger.Trace($"GetTestParameters::testEntity({testEntity.LogParam()})  otaTest({otaTest.LogParam()})");

            // The schema comes from the TEST_PARAMS table without an explicit sort list, and its
            // column order decides the order fields are added to each parameter.
            List<IALMSchemaField> almSchemaFields = _almHelper.GetSortedSchema("TEST_PARAMS", schemaFieldFactory);
            TestParameterFactory otaTestParamsFactory = (TestParameterFactory)otaTest.TestParameterFactory;
            List otaTestParams = otaTestParamsFactory.NewList("[force_refresh]");

            // OTA lists are 1-based, so the loop runs from 1 to Count inclusive; an empty list
            // adds no parameters.
            for (int tStep = 1; tStep <= otaTestParams.Count; tStep++)
            {
                TestParameter otaTestParam = (TestParameter)otaTestParams[tStep];

                // AlmId and Name come straight from the OTA object rather than from the schema, so
                // they are set even when every schema column is skipped.
                ITestParamEntity testParam = new TestParamEntity() { AlmId = otaTestParam.ID, Name = otaTestParam.Name, Fields = new List<IEntityField>() };

                foreach (IALMSchemaField almSchemaField in almSchemaFields)
                {
                    try
                    {
                        // The indexer reads a column by name; if this or the conversion throws,
                        // the empty catch below skips only that column, and the remaining columns
                        // are still read.
                        object sourceVal = otaTestParam[almSchemaField.ALMFldName];

                        string attrValue = _almHelper.GetFieldStringRepresentation(sourceVal, almSchemaField.ALMType);

                        // Columns whose string form is empty are not stored, so the entity carries
                        // only populated fields.
                        if (attrValue.Length > 0)
                        {
                            try
                            {
                                // A failure to build or add the field is logged as a warning with
                                // the column and value, and the loop moves to the next column.
                                testParam.Fields.Add(GetNewEntityField(almSchemaField.ALMFldName, attrValue));
                            }
                            catch (Exception exc)
                            {
                                _logger.WarnFormat("Problem adding field to TestPlanParameter: FieldName({0}) Value ({1})", almSchemaField.ALMFldName, attrValue);
                                _logger.Warn("Exception", exc);
                            }
                        }
                    }
                    catch { }
                }
                // The parameter is added even if none of its columns produced a field.
                testEntity.Params.Add(testParam);
            }
        }

        #endregion

        #region Test Configurations

        private void GetTestConfigs(ITestEntity testEntity, Mercury.TD.Client.Ota.QC9.Test otaTest)
        {
            _logger.Trace($"GetTestConfigs::testEntity({testEntity.LogParam()})  otaTest({otaTest.LogParam()})");

            // Same flow as GetTestParameters, but driven by the TEST_CONFIGS schema and the test's
            // configuration list.
            List<IALMSchemaField> almSchemaFields = _almHelper.GetSortedSchema("TEST_CONFIGS", schemaFieldFactory);

            TestConfigFactory otaTestConfigsFactory = (TestConfigFactory)otaTest.TestConfigFactory;
            List otaTestConfigs = otaTestConfigsFactory.NewList("[force_refresh]");


            for (int tStep = 1; tStep <= otaTestConfigs.Count; tStep++)
            {
                // 1-based index, as with the parameter list.
                TestConfig otaTestConf = (TestConfig)otaTestConfigs[tStep];

                ITestConfigEntity testConfig = new TestConfigEntity() { AlmId = otaTestConf.ID, Name = otaTestConf.Name, Fields = new List<IEntityField>() };

                foreach (IALMSchemaField almSchemaField in almSchemaFields)
                {
                    try
                    {
                        object sourceVal = otaTestConf[almSchemaField.ALMFldName];

                        string attrValue = _almHelper.GetFieldStringRepresentation(sourceVal, almSchemaField.ALMType);

                        if (attrValue.Length > 0)
                        {
                            try
                            {
                                testConfig.Fields.Add(GetNewEntityField(almSchemaField.ALMFldName, attrValue));
                            }
                            catch (Exception exc)
                            {
                                // The message text says TestPlanConfig; it is logged before the
                                // exception so both entries appear together.
                                _logger.WarnFormat("Problem adding field to TestPlanConfig: FieldName({0}) Value ({1})", almSchemaField.ALMFldName, attrValue);
                                _logger.Warn("Exception", exc);
                            }
                        }
                    }
                    catch { }
                }
                // Each configuration is added whether or not it gained fields.
                testEntity.Configs.Add(testConfig);
            }
        }

        #endregion

        /// <summary>
        /// Builds a field through entityFieldFactory and sets its name and value as given, without
        /// checking either.
        /// </summary>
        private IEntityField GetNewEntityField(string name, string value)
        {
            _logger.Trace($"GetNewEntityField::name({name.LogParam()})  value({value.LogParam()})");

            IEntityField entityField = entityFieldFactory.GetNew();

            entityField.Name = name;
            entityField.Value = value;

            return entityField;
        }

        /// <summary>
        /// Matching on entityType is exact and case-sensitive; any value other than the four cases
        /// throws ArgumentException before any schema is read.
        /// </summary>
        private List<IALMSchemaField> GetSchema(string entityType)
        {
            _logger.Trace($"GetSchema::entityType({entityType.LogParam()})");

            string almSchemaValues = "";
            string schemaSorting = "";

            switch (entityType)
            {
                case "Test":
                    almSchemaValues = "TEST";
                    schemaSorting = RulesetContext.GetVariable("TEST_SORTED_FIELDS", RulesetVarType.Global);
                    break;
                case "DesginStep":
                    almSchemaValues = "DESSTEPS";
                    schemaSorting = RulesetContext.GetVariable("TEST_STEP_SORTED_FIELDS", RulesetVarType.Global);
                    break;
                case "TestConfiguration":
                    almSchemaValues = "TEST_CONFIGS";
                    schemaSorting = RulesetContext.GetVariable("TEST_CONFIG_SORTED_FIELDS", RulesetVarType.Global);
                    break;
                case "TestParam":
                    almSchemaValues = "TEST_PARAMS";
                    schemaSorting = RulesetContext.GetVariable("TEST_PARAM_SORTED_FIELDS", RulesetVarType.Global);
                    break;
                default:
                    throw new ArgumentException($"Entity type {entityType} is invalid for Test");
            }

            // The sort variable is split on commas without trimming, so "A,B" yields ["A","B"]
            // while "A, B" keeps the leading space in " B"; an empty variable gives a list holding
            // one empty string.
            List<IALMSchemaField> result = _almHelper.GetSortedSchema(almSchemaValues, schemaFieldFactory, schemaSorting.Split(',').ToList());

            // Serialising the schema to JSON happens only when debug logging is on, so the cost is
            // skipped otherwise.
            if (_logger.IsDebugEnabled) { _logger.DebugFormat("Success :: lstItems\n{0}", JsonConvert.SerializeObject(result)); }

            return result;
        }

        #region Test Filtered Items
        /// <summary>
        /// Get the child folders and tests of a folder that match a set of filter criteria
        /// </summary>
        /// <param name="filterDefinitions">The set of filter criteria to apply</param>
        /// <param name="parentTestFolderId">The id of the folder whose children are read</param>
        /// <returns>Returns the matching TestFolderItem and TestItem objects</returns>
        private ITestTreeItems TestFolderFilteredItems(Dictionary<string, string> filterDefinitions, int parentTestFolderId)
        {
            // Trace entry; the filter dictionary and folder id are logged before any OTA object is
            // touched.
            _logger.Trace($"TestFolderFilteredItems::filterDefinitions({filterDefinitions.LogParam()})  parentTestFolderId({parentTestFolderId.LogParam()})");

            TestTreeItems lstItems = new TestTreeItems();

            Mercury.TD.Client.Ota.QC9.TestFolderFactory otaTFFactory = (Mercury.TD.Client.Ota.QC9.TestFolderFactory)_almHelper.otaTDConn.TestFolderFactory;
            Mercury.TD.Client.Ota.QC9.TestFactory otaTestFactory = (Mercury.TD.Client.Ota.QC9.TestFactory)_almHelper.otaTDConn.TestFactory;
            Mercury.TD.Client.Ota.QC9.ReqFactory otaReqFactory = (Mercury.TD.Client.Ota.QC9.ReqFactory)_almHelper.otaTDConn.ReqFactory;

            // Both filters start from their factories; terms set on them become part of their
            // Text, which is reused below.
            Mercury.TD.Client.Ota.QC9.TDFilter otaTestFilter = otaTestFactory.Filter;
            Mercury.TD.Client.Ota.QC9.TDFilter testReqFilter = otaReqFactory.Filter;
            bool hasReqFilter = false;

            foreach (KeyValuePair<string, string> filterDef in filterDefinitions)
            {
                // Keys without "->" are set as test filter fields directly; if OTA rejects one,
                // the error is rethrown as AlmFilterException carrying only the message, not the
                // inner exception.
                if (!filterDef.Key.Contains("->"))
                {
                    try { otaTestFilter[filterDef.Key] = filterDef.Value; }
                    catch (Exception exc)
                    {
                        AlmFilterException newExc = new AlmFilterException(exc.Message);
                        throw newExc;
                    }
                }
                else
                {
                    // A key such as "Test-REQ->FIELD" splits into group "Test-REQ" and term
                    // "FIELD"; only that group is handled, and other groups are ignored without
                    // error.
                    string filtGrp = filterDef.Key.GetTextBefore("->");
                    string filtTerm = filterDef.Key.GetTextAfter("->");
                    string filtValue = filterDef.Value;

                    switch (filtGrp)
                    {
                        case "Test-REQ":
                            hasReqFilter = true;
                            testReqFilter[filtTerm] = filtValue;
                            break;
                    }
                }
            }

            // Recorded before the loop below overwrites TS_SUBJECT, so the caller's folder
            // condition can still be combined with each child path.
            bool origFilterOnFolder = filterDefinitions.ContainsKey("TS_SUBJECT");

            // The requirement terms are attached to the test filter as a cross filter named
            // "Test-REQ", only when at least one such term was given.
            if (hasReqFilter) otaTestFilter.SetXFilter("Test-REQ", true, testReqFilter.Text);
            // Captured before the per-folder TS_SUBJECT changes, so the test list read later uses
            // the caller's filter and not the last child folder's path.
            string ogFilterText = otaTestFilter.Text;

            // Looks up the parent folder by id through the folder factory indexer.
            TestFolder otaTestFolder = (TestFolder)otaTFFactory[parentTestFolderId];

            // Get child folder list
            Mercury.TD.Client.Ota.QC9.List tfList = ((Mercury.TD.Client.Ota.QC9.TestFolderFactory)otaTestFolder.TestFolderFactory).NewList("");

            for (int tfStep = 1; tfStep <= tfList.Count; tfStep++)
            {
                ISysTreeNode2 childTestFolder = (ISysTreeNode2)tfList[tfStep];

                // Example: a caller TS_SUBJECT of "X" and a child path P give "(X) AND ^P^";
                // without a caller value the condition is just "^P^".
                if (origFilterOnFolder)
                    otaTestFilter["TS_SUBJECT"] = $"({filterDefinitions["TS_SUBJECT"]}) AND ^{childTestFolder.Path}^";
                else
                    otaTestFilter["TS_SUBJECT"] = $"^{childTestFolder.Path}^";

                // Runs one query per child folder; a folder is listed only when this query returns
                // at least one test.
                Mercury.TD.Client.Ota.QC9.List filteredTestList = otaTestFilter.NewList();

                if (filteredTestList.Count > 0)
                {
                    TestFolderItem tfi = new TestFolderItem();

                    tfi.Name = childTestFolder.Name;
                    tfi.Id = childTestFolder.NodeID;
                    tfi.ParentId = parentTestFolderId;
                    lstItems.TestFolderItems.Add(tfi);
                }
            }

            // Get filtered test items
            Mercury.TD.Client.Ota.QC9.TestFactory otaTestFld = (Mercury.TD.Client.Ota.QC9.TestFactory)otaTestFolder.TestFactory;
            // The folder's own test factory is queried with the caller's filter text, so child
            // folders' TS_SUBJECT values do not affect this list.
            Mercury.TD.Client.Ota.QC9.List testList = otaTestFld.NewList(ogFilterText);

            for (int loopStep = 1; loopStep <= testList.Count; loopStep++)
            {
                Mercury.TD.Client.Ota.QC9.Test otaTest = (Mercury.TD.Client.Ota.QC9.Test)testList[loopStep];

                ITestItem ti = new TestItem();

                ti.Id = otaTest.ID;
                ti.Name = otaTest.Name;
                // Every test gets the parent folder's path, while ParentId comes from the test's
                // own FolderId.
                ti.Path = ((Mercury.TD.Client.Ota.QC9.ISysTreeNode)otaTestFolder).Path;
                ti.ParentId = otaTest.FolderId;
                ti.TypeId = otaTest.Type;

                lstItems.TestItems.Add(ti);
            }

            return lstItems;
        }

        #endregion

        /// <summary>
        /// Guard that throws ArgumentException, naming "entType" as the parameter, when
        /// IsEntitySelected reports no selection of that type.
        /// </summary>
        private void verifyEntitySelected(string entType)
        {
            _logger.Trace($"verifyEntitySelected::entType({entType.LogParam()})");

            if (!IsEntitySelected(entType))
            {
                throw new ArgumentException($"No {entType.ToString()} Selected", "entType");
            }
        }

    }
}
