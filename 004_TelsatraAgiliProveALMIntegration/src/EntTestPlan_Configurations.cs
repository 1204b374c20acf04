using Telsatra.AgiliProve.ALM.Integration.Helpers;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Interfaces.System;
using Telsatra.AgiliProve.Core.Ruleset;
using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service;
using Telsatra.AgiliProve.ALM.API.Ruleset;
using System;

namespace Telsatra.AgiliProve.ALM.Integration.Service
{
    public partial class EntTestPlan
    {
        /* ====== Test Configurations ====== */

        /// <summary>
        /// This method is invoked when a current design or execution explorer Delete button is clicked.
        /// </summary>
        /// <param name="TestFolder_Fields">Current TestFolder Fields</param>
        /// <param name="Test_Fields">Current Test Fields</param>
        /// <param name="DesignStep_Fields">Current DesignStep Fields</param>
        /// <param name="TestConfig_Fields">Current TestConfig Fields</param>
        /// <param name="TestParam_Fields">Current TestParam Fields</param>
        /// <returns>True to display the "Confirm Deletion" dialog; otherwise, False</returns>
        [FieldsParameter("TestFolder_Fields,Test_Fields,DesignStep_Fields,TestConfig_Fields,TestParam_Fields")]
        public bool TestConfiguration_CanDelete(dynamic TestFolder_Fields, dynamic Test_Fields, dynamic DesignStep_Fields, dynamic TestConfig_Fields, dynamic TestParam_Fields)
        {
            _logger.Trace(string.Format("TestConfiguration_CanDelete::TestFolder_Fields({0})  Test_Fields({1})  DesignStep_Fields({2})  TestConfig_Fields({3})  TestParam_Fields({4})", new object[] { ObjectExtensions.LogFields(TestFolder_Fields), ObjectExtensions.LogFields(Test_Fields), ObjectExtensions.LogFields(DesignStep_Fields), ObjectExtensions.LogFields(TestConfig_Fields), ObjectExtensions.LogFields(TestParam_Fields) }));
            try
            {
                // The four values start as null and are filled by SetupTestFields from the test,
                // design step, configuration and parameter fields; TestFolder_Fields is only
                // logged, never passed on.
                string testId = null;
                string designStepId = null;
                string testConfigId = null;
                string testParamId = null;
                SetupTestFields(Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields, out testId, out designStepId, out testConfigId, out testParamId);

                // The context is set up for the test, design step, configuration and parameter before
                // the rules run, so the rules see this test rather than whatever the last hook
                // left behind.
                almContext.TestSystemEntitySupport.AlmOtaTestSetup(testId, designStepId, testConfigId, testParamId, false);

                // Local variables are cleared before every rule run so values set by an earlier
                // event cannot leak into this one.
                TestRulesetEntity.RulesetContext.ResetLocalVariables();
                bool answer = almContext.TestSystemEntitySupport.CanDelete("TestConfiguration");

                // Refreshing the field collections comes after the rules, so any field changes
                // they made are carried back to the caller.
                UpdateTestFieldsCollections("TestConfiguration");

                IntegrationHelper.DoPostProcessing(almContext);

                // The answer is returned only once post-processing has finished; an exception
                // thrown there skips this return and yields False.
                return answer;
            }
            catch (UIActionResponseException e)
            {
                // Rule-driven responses to the user go through their own handler, separate from
                // unexpected failures.
                AlmIntegrationHelper.HandleUIActionResponseException(e);
            }
            catch (Exception e)
            {
                AlmIntegrationHelper.HandleException(e, "Unexpected Error", "TestConfiguration_CanDelete Failed");
            }

            // Reached only after a handler above has dealt with the exception, so a failed check
            // answers False and the "Confirm Deletion" dialog is not shown.
            return false;
        }

        /// <summary>
        /// This method is invoked after an test configuration has been committed to the database.
        /// </summary>
        /// <param name="TestFolder_Fields">Current TestFolder Fields</param>
        /// <param name="Test_Fields">Current Test Fields</param>
        /// <param name="DesignStep_Fields">Current DesignStep Fields</param>
        /// <param name="TestConfig_Fields">Current TestConfig Fields</param>
        /// <param name="TestParam_Fields">Current TestParam Fields</param>
        [FieldsParameter("TestFolder_Fields,Test_Fields,DesignStep_Fields,TestConfig_Fields,TestParam_Fields")]
        public void TestConfiguration_AfterPost(dynamic TestFolder_Fields, dynamic Test_Fields, dynamic DesignStep_Fields, dynamic TestConfig_Fields, dynamic TestParam_Fields)
        {
            _logger.Trace(string.Format("TestConfiguration_AfterPost::TestFolder_Fields({0})  Test_Fields({1})  DesignStep_Fields({2})  TestConfig_Fields({3})  TestParam_Fields({4})", new object[] { ObjectExtensions.LogFields(TestFolder_Fields), ObjectExtensions.LogFields(Test_Fields), ObjectExtensions.LogFields(DesignStep_Fields), ObjectExtensions.LogFields(TestConfig_Fields), ObjectExtensions.LogFields(TestParam_Fields) }));
            try
            {
                // Same sequence as TestConfiguration_CanDelete: setup, reset, rules, refresh,
                // post-processing; only the rule entry point differs.
                string testId = null;
                string designStepId = null;
                string testConfigId = null;
                string testParamId = null;
                SetupTestFields(Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields, out testId, out designStepId, out testConfigId, out testParamId);

                almContext.TestSystemEntitySupport.AlmOtaTestSetup(testId, designStepId, testConfigId, testParamId, false);

                TestRulesetEntity.RulesetContext.ResetLocalVariables();
                // Runs after the configuration is already committed, so the rules here cannot stop
                // the save.
                almContext.TestSystemEntitySupport.AfterPost("TestConfiguration");

                UpdateTestFieldsCollections("TestConfiguration");

                IntegrationHelper.DoPostProcessing(almContext);
            }
            catch (UIActionResponseException e)
            {
                // Nothing is returned or rethrown, so a failure only reaches the user through
                // these handlers and does not undo the commit.
                AlmIntegrationHelper.HandleUIActionResponseException(e);
            }
            catch (Exception e)
            {
                AlmIntegrationHelper.HandleException(e, "Unexpected Error", "TestConfiguration_AfterPost Failed");
            }
        }
    }
}
