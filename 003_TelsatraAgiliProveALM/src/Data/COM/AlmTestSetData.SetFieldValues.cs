/*
 * Writes field values onto an ALM test set, test-set test or test-lab folder, picking the target
 * entity from the field-name prefix (CY_, TC_ or CF_). The string overload sends a value to
 * VirtualFieldSupport when the entity is new, or when the virtual store holds the record whose ID
 * matches the bound OTA object; otherwise it writes through the OTA object's indexer. The
 * schema-aware overload accepts only existing entities and leaves type conversion to _almHelper.
 * The AlmOtaSetup methods bind existing OTA objects and clear the new-entity flags, which moves
 * later writes off the new-entity path.
 */
using log4net;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.Analyzer.Log;
using Mercury.TD.Client.Ota.QC9;
using System;
using System.Collections.Generic;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmTestSetData : IAlmTestSetData, ISystemEntitySupportLockable
    {

        #region ALM Data Management

        /// <summary>
        /// Sets a field value (by Name), the data type is a string that's then converted to the appropriate type
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="value"></param>
        public void SetFieldValue(string fieldName, string value)
        {
            _logger.Trace("SetFieldValue::fieldName(" + fieldName.LogParam() + ")  value(" + value.LogParam() + ")");
            // StartsWith here is case-sensitive, so a name such as "cy_status" matches no branch
            // and ends in the ArgumentException below.
            if (fieldName.StartsWith("CY_"))
            {
                // A new test set has no OTA object to write into, so the value goes to
                // VirtualFieldSupport instead.
                if (isNewTestSet)
                {
                    VirtualFieldSupport.SetFieldValue(fieldName, value);
                }
                else
                {
                    // Confirms a test set is selected before otaTestSet.ID is read on the next
                    // line.
                    verifyEntitySelected("TestSet");
                    // The virtual store is used only when it holds this same record. For example,
                    // otaTestSet.ID 42 and CY_CYCLE_ID "42" route the value to
                    // VirtualFieldSupport, while "43", a missing value or a null
                    // VirtualFieldSupport sends it to otaTestSet.
                    if (VirtualFieldSupport != null && otaTestSet.ID.ToString().Equals(VirtualFieldSupport.GetFieldValue("CY_CYCLE_ID")))
                    {

                        VirtualFieldSupport.SetFieldValue(fieldName, value);
                    }
                    else
                    {
                        otaTestSet[fieldName] = value;
                    }
                }
            }
            else if (fieldName.StartsWith("TC_"))
            {
                if (isNewTSTest)
                {
                    VirtualFieldSupport.SetFieldValue(fieldName, value);
                }
                else
                {
                    // Confirms a test-set test is selected before otaTSTest.ID is read.
                    verifyEntitySelected("TSTest");
                    // Same matching rule as for test sets, keyed on TC_TESTCYCL_ID against the
                    // bound TSTest ID.
                    if (VirtualFieldSupport != null && otaTSTest.ID.ToString().Equals(VirtualFieldSupport.GetFieldValue("TC_TESTCYCL_ID")))
                    {
                        VirtualFieldSupport.SetFieldValue(fieldName, value);
                    }
                    else
                    {
                        otaTSTest[fieldName] = value;
                    }
                }
            }
            else if (fieldName.StartsWith("CF_"))
            {
                if (isNewTestLabFolder)
                {
                    VirtualFieldSupport.SetFieldValue(fieldName, value);
                }
                else
                {
                    verifyEntitySelected("TestFolder");
                    // Same matching rule for folders, keyed on CF_ITEM_ID against the bound folder
                    // ID.
                    if (VirtualFieldSupport != null && otaTestLabFolder.ID.ToString().Equals(VirtualFieldSupport.GetFieldValue("CF_ITEM_ID")))
                    {
                        VirtualFieldSupport.SetFieldValue(fieldName, value);
                    }
                    else
                    {
                        otaTestLabFolder[fieldName] = value;
                    }
                }
            }
            else
            {
                // The exception is logged before it is thrown, so the rejected name appears in the
                // log even if a caller catches it.
                ArgumentException ae = new ArgumentException("SetFieldValue : Invalid field name " + fieldName, "fieldName");
                _logger.Error(ae.Message, ae);
                throw ae;
            }
        }

        /// <summary>
        /// Sets a field value based on ISchemaField into the item's field (by Name), data type is taken directly from schemaField object
        /// </summary>
        /// <param name="fieldName">Name of the field to set</param>
        /// <param name="value">value in a string representation, the right value will be set based on the schemaField data type</param>
        /// <param name="schemaField">Field Definition for the field i'm setting</param>
        public void SetFieldValue(string fieldName, string value, IALMSchemaField schemaField)
        {
            _logger.Trace("SetFieldValue::fieldName(" + fieldName.LogParam() + ")  value(" + value.LogParam() + ")  schemaField(" + schemaField.LogParam() + ")");
            // This overload has no virtual-field path. New entities are rejected because there is
            // no OTA object for the schema-based conversion to write into.
            if (fieldName.StartsWith("CY_"))
            {
                if (isNewTestSet)
                {
                    throw new ArgumentException("GetFieldValue with schema field for " + fieldName + " is not valid on new item");
                }
                // _almHelper turns the string into the type given by schemaField and sets it on
                // the OTA test set.
                _almHelper.SetFieldStringRepresentation(otaTestSet, value, schemaField);
            }
            else if (fieldName.StartsWith("TC_"))
            {
                if (isNewTSTest)
                {
                    throw new ArgumentException("GetFieldValue with schema field for " + fieldName + " is not valid on new item");
                }
                _almHelper.SetFieldStringRepresentation(otaTSTest, value, schemaField);
            }
            else if (fieldName.StartsWith("CF_"))
            {
                if (isNewTestLabFolder)
                {
                    throw new ArgumentException("GetFieldValue with schema field for " + fieldName + " is not valid on new item");
                }

                _almHelper.SetFieldStringRepresentation(otaTestLabFolder, value, schemaField);
            }
            else
            {
                ArgumentException ex = new ArgumentException("GetFieldValue : Invalid field name " + fieldName, "fieldName");
                throw ex;
            }
        }
        #endregion


        #region Utility Methods

        /// <summary>
        /// Asks the connection-wide run factory for runs whose RN_CYCLE_ID equals this set's Id.
        /// Any match returns true, and it returns false when no test set is bound.
        /// </summary>
        public bool TestSetHasRuns()
        {
            _logger.Trace("TestSetHasRuns::");
            if (otaTestSet == null) return false;
            RunFactory otaRunFactory = (RunFactory)_almHelper.otaTDConn.RunFactory;
            TDFilter tdf = (TDFilter)otaRunFactory.Filter;
            tdf["RN_CYCLE_ID"] = Id;
            List lst = tdf.NewList();
            return (lst.Count > 0);
        }

        public bool TSTestHasRuns()
        {
            _logger.Trace("TSTestHasRuns::");
            if (otaTSTest == null)
            {
                return false;
            }

            // Unlike TestSetHasRuns, this uses the test's own run factory, so no filter on an ID
            // is needed.
            RunFactory otaRunFactory = (RunFactory)otaTSTest.RunFactory;
            List lst = otaRunFactory.NewList("[force_refresh]");
            return (lst.Count > 0);
        }

        /// <summary>
        /// Throws InvalidOperationException when there is no connection or the project is not
        /// connected. Otherwise it fetches the filtered items under the test-lab root, and any
        /// exception from that lookup or the cast propagates to the caller.
        /// </summary>
        public void VerifyFilter(Dictionary<string, string> filter)
        {
            _logger.Trace("VerifyFilter::filter(" + filter.LogParam() + ")");
            if (_almHelper.otaTDConn == null) throw new System.InvalidOperationException("No TDConnection for Service");
            if (!_almHelper.otaTDConn.Connected) throw new System.InvalidOperationException("Not connected to a project");

           
            TestLabFolderFactory tLF = (TestLabFolderFactory)_almHelper.otaTDConn.TestLabFolderFactory;
            var TreeRoot = (TestLabFolder)tLF.Root;
            ITestSetTreeItems treeItems = (ITestSetTreeItems)TestSetFolderFilteredItems(filter, TreeRoot.ID);


        }
        #endregion

        /// <summary>
        /// Binding an existing test set clears isNewTestSet, so later CY_ writes go to the OTA
        /// object or to a matching virtual record.
        /// </summary>
        public void AlmOtaSetup(TestSet otaTestSet)
        {
            _logger.Trace("AlmOtaSetup::otaTestSet(" + otaTestSet.LogParam() + ")");
            isNewTestSet = false;
            this.otaTestSet = otaTestSet;
        }
        /// <summary>
        /// Same as AlmOtaSetup, for a test-set test and the TC_ branch.
        /// </summary>
        public void AlmOtaSetupTSTest(TSTest otaTSTest)
        {
            _logger.Trace("AlmOtaSetupTSTest::otaTSTest(" + otaTSTest.LogParam() + ")");
            this.otaTSTest = otaTSTest;
            isNewTSTest = false;
        }
    }
}
