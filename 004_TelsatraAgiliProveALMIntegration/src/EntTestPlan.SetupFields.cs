/*
 * Stores ALM field collections on this EntTestPlan instance and returns their identifier values
 * through out parameters. SetupTestFields always keeps the test fields. It keeps each design step,
 * configuration or parameter collection only when that collection's own test-id field equals the
 * test's TS_TEST_ID. An unmatched collection leaves both its instance field and its out id null.
 * SetupTestFolderFields stores the folder collection and returns its AL_ITEM_ID with no check.
 */
using System;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.Data;
using System.Runtime.CompilerServices;
using Telsatra.Analyzer.Log;

//using application specific namespaces

using Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service;

namespace Telsatra.AgiliProve.ALM.Integration.Service
{
    public partial class EntTestPlan : IEntTestPlan, IVirtualFieldSupport
    {
        #region Virtual Fields
        private void SetupTestFields(dynamic Test_Fields, dynamic DesignStep_Fields, dynamic TestConfig_Fields, dynamic TestParam_Fields, out string testId, out string designStepId, out string testConfigId, out string testParamId)
        {
            _logger.Trace("SetupTestFields::Test_Fields(Test_Fields-dynamic)  DesignStep_Fields(DesignStep_Fields-dynamic)  TestConfig_Fields(TestConfig_Fields-dynamic)  TestParam_Fields(TestParam_Fields-dynamic)");
            
            // The child instance fields are cleared first, so a collection kept from an earlier
            // call cannot survive when the new one is missing or belongs to another test.
            this.Test_Fields = Test_Fields;
            this.DesignStep_Fields = null;
            this.TestConfig_Fields = null;
            this.TestParam_Fields = null;

            designStepId = null;
            testConfigId = null;
            testParamId = null;
            
            // Each child collection is matched against this id; if it comes back null the block
            // below is skipped, leaving only the test fields stored and all three child ids null.
            testId = AlmIntegrationHelper.GetCollectionFieldValue(Test_Fields, "TS_TEST_ID", null);

            if (testId != null)
            {
                if(DesignStep_Fields != null)
                {
                    string designStepTestId = AlmIntegrationHelper.GetCollectionFieldValue(DesignStep_Fields, "DS_TEST_ID", null);

                    // Equals is called on the non-null testId, so a missing DS_TEST_ID compares
                    // false; for example testId "12" with DS_TEST_ID "12" keeps the step and
                    // outputs its DS_ID.
                    if (testId.Equals(designStepTestId))
                    {
                        this.DesignStep_Fields = DesignStep_Fields;
                        designStepId = AlmIntegrationHelper.GetCollectionFieldValue(DesignStep_Fields, "DS_ID", null);
                    }
                }

                if(TestConfig_Fields != null){
                    string testConfigTestId = AlmIntegrationHelper.GetCollectionFieldValue(TestConfig_Fields, "TSC_TEST_ID", null);

                    if (testId.Equals(testConfigTestId))
                    {
                        this.TestConfig_Fields = TestConfig_Fields;
                        testConfigId = AlmIntegrationHelper.GetCollectionFieldValue(TestConfig_Fields, "TSC_ID", null);
                    }
                }

                if (TestParam_Fields != null)
                {
                    string testParamTestId = AlmIntegrationHelper.GetCollectionFieldValue(TestParam_Fields, "TP_TEST_ID", null);

                    if (testId.Equals(testParamTestId))
                    {
                        this.TestParam_Fields = TestParam_Fields;
                        testParamId = AlmIntegrationHelper.GetCollectionFieldValue(TestParam_Fields, "TP_ID", null);
                    }
                }                
            }
            
        }

        private void SetupTestFolderFields(dynamic TestFolder_Fields, out string testFolderId)
        {
            _logger.Trace("SetupTestFolderFields::TestFolder_Fields(TestFolder_Fields-dynamic)");
            // Unlike the child collections, the folder collection is stored whatever its
            // AL_ITEM_ID holds.
            this.TestFolder_Fields = TestFolder_Fields;
            testFolderId = AlmIntegrationHelper.GetCollectionFieldValue(TestFolder_Fields, "AL_ITEM_ID", null);
        }
        #endregion Virtual Fields
    }
}
