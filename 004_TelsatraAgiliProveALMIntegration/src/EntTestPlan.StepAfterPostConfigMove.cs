/*
 * Two ALM event handlers on the test plan: one runs after a design step is posted, one runs when a
 * test configuration is moved. Each handler logs every incoming field collection, resolves the
 * test, design step, configuration and parameter ids with SetupTestFields, and prepares the OTA
 * test context from those ids. It then clears the ruleset's local variables, runs the
 * entity-support action, refreshes the field collections and finishes with shared post-processing.
 * Exceptions are handed to AlmIntegrationHelper rather than rethrown.
 */
namespace Telsatra.AgiliProve.ALM.Integration.Service
{
    #region

    using System;
    using Analyzer.Log;
    using API.Interfaces;
    using API.Interfaces.Ruleset;
    using API.Interfaces.UI.Service;
    using AgiliProve.Core.API.Exceptions;
    using AgiliProve.Core.API.Extensions;
    using Helpers;

    #endregion

    public partial class EntTestPlan : IEntTestPlan, IVirtualFieldSupport
    {
        #region Public Methods

        /// <summary>
        /// Handles the design step after it has been posted.
        /// </summary>
        [FieldsParameter("TestFolder_Fields,Test_Fields,DesignStep_Fields,TestConfig_Fields,TestParam_Fields")]
        public void DesignStep_AfterPost(
            dynamic TestFolder_Fields,
            dynamic Test_Fields, dynamic DesignStep_Fields, dynamic TestConfig_Fields, dynamic TestParam_Fields)
        {
            // The trace is written before the try block, so the raw field values are recorded even
            // when setup later throws.
            _logger.Trace(
                $@"DesignStep_AfterPost::TestFolder_Fields({ObjectExtensions.LogFields(TestFolder_Fields)})  Test_Fields({
                        ObjectExtensions.LogFields(Test_Fields)
                    })  DesignStep_Fields({ObjectExtensions.LogFields(DesignStep_Fields)})  TestConfig_Fields({
                        ObjectExtensions.LogFields(TestConfig_Fields)
                    })  TestParam_Fields({ObjectExtensions.LogFields(TestParam_Fields)})");

            try
            {
                string testId = null;
                string designStepId = null;
                string testConfigId = null;
                string testParamId = null;

                // SetupTestFields fills all four ids from the dynamic field collections;
                // TestFolder_Fields is only logged and is not passed on.
                SetupTestFields(Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields,
                    out testId, out designStepId, out testConfigId, out testParamId);

                almContext.TestSystemEntitySupport.AlmOtaTestSetup(testId,
                    designStepId, testConfigId, testParamId, false);

                // Local variables are reset after setup and before AfterPost, so rules fired by
                // AfterPost start without values left by an earlier event.
                TestRulesetEntity.RulesetContext.ResetLocalVariables();

                // The same entity key is passed here and to UpdateTestFieldsCollections, so the
                // collections that are refreshed match the action that ran.
                almContext.TestSystemEntitySupport.AfterPost("DesginStep");

                UpdateTestFieldsCollections("DesginStep");

                IntegrationHelper.DoPostProcessing(almContext);
            }
            catch (UIActionResponseException uiEx)
            {
                // This catch must stay ahead of the general one, because C# rejects a catch for a
                // derived exception placed after its base type.
                AlmIntegrationHelper.HandleUIActionResponseException(uiEx);
            }
            catch (Exception ex)
            {
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "DesignStep_AfterPost Failed");
            }
        }

        /// <summary>
        /// Handles moving a test configuration.
        /// </summary>
        [FieldsParameter("TestFolder_Fields,Test_Fields,DesignStep_Fields,TestConfig_Fields,TestParam_Fields")]
        public void TestConfiguration_MoveTo(
            dynamic TestFolder_Fields,
            dynamic Test_Fields, dynamic DesignStep_Fields, dynamic TestConfig_Fields, dynamic TestParam_Fields)
        {
            _logger.Trace(
                $@"TestConfiguration_MoveTo::TestFolder_Fields({ObjectExtensions.LogFields(TestFolder_Fields)})  Test_Fields({
                        ObjectExtensions.LogFields(Test_Fields)
                    })  DesignStep_Fields({ObjectExtensions.LogFields(DesignStep_Fields)})  TestConfig_Fields({
                        ObjectExtensions.LogFields(TestConfig_Fields)
                    })  TestParam_Fields({ObjectExtensions.LogFields(TestParam_Fields)})");

            try
            {
                string testId = null;
                string designStepId = null;
                string testConfigId = null;
                string testParamId = null;

                // Clears the class-level isFolder flag before setup; DesignStep_AfterPost never
                // sets it, so there it keeps whatever value an earlier handler left.
                isFolder = false;

                SetupTestFields(Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields,
                    out testId, out designStepId, out testConfigId, out testParamId);

                ((ITestSystemEntitySupport)TestRulesetEntity.SystemEntitySupport).AlmOtaTestSetup(testId,
                    designStepId, testConfigId, testParamId, false);

                // Same order as in DesignStep_AfterPost: reset local variables after setup and
                // before the move action, here through almContext.RulesetContext.
                almContext.RulesetContext.ResetLocalVariables();

                almContext.TestSystemEntitySupport.MoveTo("TestConfiguration");

                UpdateTestFieldsCollections("TestConfiguration");

                IntegrationHelper.DoPostProcessing(almContext);
            }
            catch (UIActionResponseException uiEx)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(uiEx);
            }
            catch (Exception ex)
            {
                // The handler name in the message identifies which event failed, since both
                // handlers share the same helper.
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "TestConfiguration_MoveTo Failed");
            }
        }
        #endregion Public Methods
    }
}
