/*
 * Answers two yes/no questions from the test-plan UI: whether components can be removed from a
 * test and whether flows can be added to it. Both methods follow the same sequence. They log every
 * field collection, derive the test, design-step, configuration and parameter ids, and prepare the
 * test-system context with them. They then reset the ruleset's local variables, ask the
 * test-system support, refresh the Test field collections and run post-processing. Any exception
 * is handed to a helper, and the method answers false.
 */
using Telsatra.AgiliProve.ALM.API;
using Telsatra.AgiliProve.ALM.Integration.Helpers;
using Telsatra.AgiliProve.Core.API.Extensions;

using Telsatra.Analyzer.Log;
using log4net;

using System;
using Telsatra.AgiliProve.ALM.API.Ruleset;
using Telsatra.AgiliProve.Core.API;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.AgiliProve.Core.Ruleset;
using System.Runtime.CompilerServices;
using System.Web.UI.WebControls;

namespace Telsatra.AgiliProve.ALM.Integration.Service {
    public partial class EntTestPlan: Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service.IEntTestPlan, Telsatra.AgiliProve.ALM.API.Interfaces.IVirtualFieldSupport {

        /// <summary>
        /// Answers whether components may be removed from the current test, using the field
        /// collections passed in by the UI.
        /// </summary>
        [FieldsParameter("TestFolder_Fields,Test_Fields,DesignStep_Fields,TestConfig_Fields,TestParam_Fields")]
        public bool Test_CanRemoveComponentsFromTest(object TestFolder_Fields, object Test_Fields, object DesignStep_Fields, object TestConfig_Fields, object TestParam_Fields)
        {
            _logger.Trace($"Test_CanRemoveComponentsFromTest::TestFolder_Fields({TestFolder_Fields.LogFields()})  Test_Fields({Test_Fields.LogFields()})  DesignStep_Fields({DesignStep_Fields.LogFields()})  TestConfig_Fields({TestConfig_Fields.LogFields()})  TestParam_Fields({TestParam_Fields.LogFields()})");
            try
            {
                // Only the test, design-step, config and param collections feed the ids, and
                // AlmOtaTestSetup needs those ids before the query can run.
                SetupTestFields(Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields, out string testId, out string designStepId, out string testConfigId, out string testParamId);
                almContext.TestSystemEntitySupport.AlmOtaTestSetup(testId, designStepId, testConfigId, testParamId, false);

                // Clears ruleset local variables so the check does not see values left over from
                // an earlier call.
                TestRulesetEntity.RulesetContext.ResetLocalVariables();

                bool ret = almContext.TestSystemEntitySupport.CanRemoveComponentsFromTest();

                // Runs after the check so the Test field collections reflect any changes the query
                // made.
                UpdateTestFieldsCollections("Test");

                IntegrationHelper.DoPostProcessing(almContext);

                return ret;
            }
            catch (UIActionResponseException uiEx)
            {
                // Must precede the generic catch; C# rejects a specific catch placed after a catch
                // of Exception.
                AlmIntegrationHelper.HandleUIActionResponseException(uiEx);
                // A caught failure is reported as "not allowed" rather than propagated to the UI.
                return false;
            }
            catch (Exception ex)
            {
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "Test_CanRemoveComponentsFromTest Failed");
                return false;
            }
        }

        /// <summary>
        /// Answers whether flows may be added to the current test, following the same sequence as
        /// the removal check.
        /// </summary>
        [FieldsParameter("TestFolder_Fields,Test_Fields,DesignStep_Fields,TestConfig_Fields,TestParam_Fields")]
        public bool Test_CanAddFlowsToTest(object TestFolder_Fields, object Test_Fields, object DesignStep_Fields, object TestConfig_Fields, object TestParam_Fields)
        {
            _logger.Trace($"Test_CanAddFlowsToTest::TestFolder_Fields({TestFolder_Fields.LogFields()})  Test_Fields({Test_Fields.LogFields()})  DesignStep_Fields({DesignStep_Fields.LogFields()})  TestConfig_Fields({TestConfig_Fields.LogFields()})  TestParam_Fields({TestParam_Fields.LogFields()})");
            try
            {
                SetupTestFields(Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields, out string testId, out string designStepId, out string testConfigId, out string testParamId);
                almContext.TestSystemEntitySupport.AlmOtaTestSetup(testId, designStepId, testConfigId, testParamId, false);
                
                TestRulesetEntity.RulesetContext.ResetLocalVariables();

                bool ret = almContext.TestSystemEntitySupport.CanAddFlowsToTest();

                UpdateTestFieldsCollections("Test");

                IntegrationHelper.DoPostProcessing(almContext);

                return ret;
            }
            catch (UIActionResponseException uiEx)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(uiEx);
                return false;
            }
            catch (Exception ex)
            {
                // The message names this method so logged failures can be told apart from the
                // removal check.
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "Test_CanAddFlowsToTest Failed");
                return false;
            }
        }
    }
}
