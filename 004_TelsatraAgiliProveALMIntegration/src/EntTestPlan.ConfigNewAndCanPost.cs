/*
 * Handles two test-configuration events for the test plan: creating a new configuration and
 * deciding whether one may be posted. Both run the same sequence. They log the incoming field
 * sets, derive ids and select the matching entities, reset ruleset local variables, and run the
 * ruleset action. They then update the field collections and finish with post-processing.
 * Exceptions are caught and passed to helper handlers instead of propagating.
 */
using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.ALM.Integration.Helpers;
using log4net;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service;
using Telsatra.AgiliProve.ALM.API.Ruleset;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Interfaces.System;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.Ruleset;
using System;
using System.Dynamic;
using System.Windows.Forms;

namespace Telsatra.AgiliProve.ALM.Integration.Service {
    public partial class EntTestPlan : IEntTestPlan, IVirtualFieldSupport {

        [FieldsParameter("TestFolder_Fields,Test_Fields,DesignStep_Fields,TestConfig_Fields,TestParam_Fields")]
        public void TestConfiguration_New(dynamic TestFolder_Fields, dynamic Test_Fields, dynamic DesignStep_Fields, dynamic TestConfig_Fields, dynamic TestParam_Fields) {
            // TestFolder_Fields appears only in this log line; it is not passed to SetupTestFields
            // or used anywhere else.
            _logger.Trace(
                $@"{nameof(TestConfiguration_New)}::TestFolder_Fields({ObjectExtensions.LogFields(TestFolder_Fields)})  Test_Fields({ObjectExtensions.LogFields(Test_Fields)})  DesignStep_Fields({ObjectExtensions.LogFields(DesignStep_Fields)})  TestConfig_Fields({ObjectExtensions.LogFields(TestConfig_Fields)})  TestParam_Fields({ObjectExtensions.LogFields(TestParam_Fields)})");

            try {
                string testId = null;
                string designStepId = null;
                string testConfigId = null;
                string testParamId = null;
                // Each call reads the ids afresh from the incoming field sets, so the rules
                // always start from the values of this event.
                SetupTestFields(Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields,
                    out testId, out designStepId, out testConfigId, out testParamId);

                // Selects the test, step, configuration and parameter by these ids; the business
                // rules below only see the entities selected here.
                almContext.TestSystemEntitySupport.AlmOtaTestSetup(testId, designStepId, testConfigId, testParamId);

                // Runs before the ruleset action so the rules for this event start from freshly
                // reset local variables.
                TestRulesetEntity.RulesetContext.ResetLocalVariables();
                almContext.TestSystemEntitySupport.New("TestConfiguration");

                // Runs after the ruleset action so that its outcome is applied to the field
                // collections before post-processing.
                UpdateTestFieldsCollections("TestConfiguration");

                IntegrationHelper.DoPostProcessing(almContext);
            } catch (UIActionResponseException reEx) {
                // A UIActionResponseException is handled by its own helper. Every other exception
                // gets the generic "Unexpected Error" report below.
                AlmIntegrationHelper.HandleUIActionResponseException(reEx);
            } catch (Exception ex) {
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "TestConfiguration_New Failed");
            }
        }


        [FieldsParameter("TestFolder_Fields,Test_Fields,DesignStep_Fields,TestConfig_Fields,TestParam_Fields")]
        public bool TestConfiguration_CanPost(dynamic TestFolder_Fields, dynamic Test_Fields, dynamic DesignStep_Fields, dynamic TestConfig_Fields, dynamic TestParam_Fields) {
            _logger.Trace(
                $@"{nameof(TestConfiguration_CanPost)}::TestFolder_Fields({ObjectExtensions.LogFields(TestFolder_Fields)})  Test_Fields({ObjectExtensions.LogFields(Test_Fields)})  DesignStep_Fields({ObjectExtensions.LogFields(DesignStep_Fields)})  TestConfig_Fields({ObjectExtensions.LogFields(TestConfig_Fields)})  TestParam_Fields({ObjectExtensions.LogFields(TestParam_Fields)})");

            try {
                string testId = null;
                string designStepId = null;
                string testConfigId = null;
                string testParamId = null;
                SetupTestFields(Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields,
                    out testId, out designStepId, out testConfigId, out testParamId);

                // The only difference from the setup call in TestConfiguration_New is the extra
                // false argument.
                almContext.TestSystemEntitySupport.AlmOtaTestSetup(testId, designStepId, testConfigId, testParamId, false);

                TestRulesetEntity.RulesetContext.ResetLocalVariables();
                // The ruleset's verdict is stored first and returned only after the field update
                // and post-processing have run.
                bool retVal = almContext.TestSystemEntitySupport.CanPost("TestConfiguration");

                UpdateTestFieldsCollections("TestConfiguration");

                IntegrationHelper.DoPostProcessing(almContext);

                return retVal;
            } catch (UIActionResponseException reEx) {
                AlmIntegrationHelper.HandleUIActionResponseException(reEx);
                // If the handler returns, posting is refused. A failed rule run therefore yields
                // false rather than the ruleset's verdict.
                return false;
            } catch (Exception ex) {
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "TestConfiguration_CanPost Failed");
                // Any other failure also yields false, so only a completed rule run can return
                // true.
                return false;
            }
        }
    }
}
