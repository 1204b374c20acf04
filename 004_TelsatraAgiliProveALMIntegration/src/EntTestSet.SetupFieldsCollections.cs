/*
 * Stores the ALM field collections for a test set, an optional test instance and a test lab folder
 * on this object, reads their ids through AlmIntegrationHelper, and later pushes the stored
 * collections into the UI fields collections of TestSetRulesetEntity. The setup methods must run
 * before UpdateTestLabFieldsCollections, because it reads only the stored fields.
 */
using System;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.UI;
using log4net;
using Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service;
using Telsatra.AgiliProve.ALM.API.Ruleset;
using Telsatra.Analyzer.Log;

namespace Telsatra.AgiliProve.ALM.Integration.Service
{
    internal partial class EntTestSet : IEntTestSet, IVirtualFieldSupport
    {
        #region METHOD: SetupTestSetFields (private)
        /// <summary>
        /// Set fields and variables for test set and TSTest
        /// </summary>
        /// <param name="TestSet_Fields"></param>
        /// <param name="TSTest_Fields"></param>
        /// <param name="o_testSetId"></param>
        /// <param name="o_tsTestId"></param>
        private void SetupTestSetFields(dynamic TestSet_Fields, dynamic TSTest_Fields, out string o_testSetId, out string o_tsTestId)
        {
            _logger.Trace($"SetupTestSetFields::TestSet_Fields({nameof(TestSet_Fields)}-dynamic)" +
                $"  TSTest_Fields({nameof(TSTest_Fields)}-dynamic)");

            this.TestSet_Fields = TestSet_Fields;
            // Cleared first so a test instance kept from an earlier call is not left in place when
            // the new one is missing or belongs to another test set.
            this.TSTest_Fields = null;
            o_tsTestId = null;

            // get test set id
            o_testSetId = AlmIntegrationHelper.GetCollectionFieldValue(TestSet_Fields, "CY_CYCLE_ID", null);

            // get vars on test instance
            if (o_testSetId != null)
            {
                // If there is no test set id, or no test instance fields were given, TSTest_Fields
                // and o_tsTestId both stay null.
                if (TSTest_Fields != null)
                {
                    // check if the test instance is within the expected test set
                    string testIntanceTestSeId = AlmIntegrationHelper.GetCollectionFieldValue(TSTest_Fields, "TC_CYCLE_ID", null);
                    // Ordinal, case-sensitive string match; a null instance cycle id never
                    // matches. For example, test set id "12" against instance cycle id "13" keeps
                    // TSTest_Fields and o_tsTestId null.
                    if (o_testSetId.Equals(testIntanceTestSeId))
                    {
                        // Stored only after the match, so later UI updates never show an instance
                        // from a different test set.
                        this.TSTest_Fields = TSTest_Fields;
                        o_tsTestId = AlmIntegrationHelper.GetCollectionFieldValue(TSTest_Fields, "TC_TESTCYCL_ID", null);
                    }
                }
            }
        }
        #endregion

        #region METHOD: SetupTestLabFolderFields (private)
        /// <summary>
        /// Set fields and variables for test lab folder
        /// </summary>
        /// <param name="TestLabFolder_Fields"></param>
        /// <param name="o_testSetFolderId"></param>
        private void SetupTestLabFolderFields(dynamic TestLabFolder_Fields, out string o_testSetFolderId)
        {
            _logger.Trace($"SetupTestLabFolderFields::TestLabFolder_Fields({nameof(TestLabFolder_Fields)}-dynamic)");

            // Kept for the "TestLabFolder" case of UpdateTestLabFieldsCollections.
            this.TestLabFolder_Fields = TestLabFolder_Fields;

            // get test set folder id
            o_testSetFolderId = AlmIntegrationHelper.GetCollectionFieldValue(TestLabFolder_Fields, "CF_ITEM_ID", null);
        }
        #endregion

        #region METHOD: UpdateTestLabFieldsCollections (private)
        /// <summary>
        /// Update the UI fields collections for the given entity type
        /// </summary>
        /// <param name="entityType"></param>
        private void UpdateTestLabFieldsCollections(string entityType)
        {
            _logger.Trace($"UpdateTestLabFieldsCollections::entityType({entityType.LogParam()})");

            switch (entityType)
            {
                case "TestSet":
                    // "TestSet" and "TSTest" update the same two collections. TSTest_Fields may
                    // still be null here when setup found no matching instance.
                    AlmIntegrationHelper.UpdateUI_FieldsCollection(TestSetRulesetEntity, TestSet_Fields, addlHideFields);
                    AlmIntegrationHelper.UpdateUI_FieldsCollection(TestSetRulesetEntity, TSTest_Fields, addlHideFields);
                    break;
                case "TSTest":
                    AlmIntegrationHelper.UpdateUI_FieldsCollection(TestSetRulesetEntity, TestSet_Fields, addlHideFields);
                    AlmIntegrationHelper.UpdateUI_FieldsCollection(TestSetRulesetEntity, TSTest_Fields, addlHideFields);
                    break;
                case "TestLabFolder":
                    // Unlike the test set cases, no additional hidden fields are passed for the
                    // folder.
                    AlmIntegrationHelper.UpdateUI_FieldsCollection(TestSetRulesetEntity, TestLabFolder_Fields);
                    break;
                default:
                    // Any other entity type, including null, only logs a warning and updates
                    // nothing.
                    _logger.Warn("Invalid entity type for UpdateTestLabFieldsCollections:" + entityType.LogParam());
                    break;
            }
        }
        #endregion
    }
}
