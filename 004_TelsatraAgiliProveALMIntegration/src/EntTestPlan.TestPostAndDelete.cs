/*
 * Asks the rule engine whether a test may be saved or deleted. Each method logs all five field
 * collections and turns the test, step, configuration and parameter fields into ids with
 * SetupTestFields. It then selects that test through AlmOtaTestSetup, resets the ruleset's local
 * variables and queries the system support with the entity name "Test". After the query it updates
 * the test field collections and runs IntegrationHelper post-processing on the shared almContext.
 * Any exception is passed to AlmIntegrationHelper and turned into a false result, so callers get a
 * refusal rather than an exception.
 */
using log4net;
using Telsatra.AgiliProve.ALM.API;
using Telsatra.AgiliProve.ALM.API.Ruleset;
using Telsatra.AgiliProve.ALM.Integration.Helpers;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.Analyzer.Log;
using System;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service;

namespace Telsatra.AgiliProve.ALM.Integration.Service
{
    /// <summary>
    /// Class to Handle Test
    /// </summary>
    public partial class EntTestPlan : IEntTestPlan, IVirtualFieldSupport
    {

        #region Public - CanVal Methods

        /// <summary>
        /// Returns the rule engine's answer on saving the test. TestFolder_Fields is only logged
        /// and is not passed to SetupTestFields.
        /// </summary>
        [FieldsParameter("TestFolder_Fields,Test_Fields,DesignStep_Fields,TestConfig_Fields,TestParam_Fields")]
        public bool Test_CanPost(object TestFolder_Fields, object Test_Fields, object DesignStep_Fields, object TestConfig_Fields, object TestParam_Fields)
        {
            _logger.Trace(string.Format("Test_CanPost::TestFolder_Fields({0})  Test_Fields({1})  DesignStep_Fields({2})  TestConfig_Fields({3})  TestParam_Fields({4})", TestFolder_Fields.LogFields(), Test_Fields.LogFields(), DesignStep_Fields.LogFields(), TestConfig_Fields.LogFields(), TestParam_Fields.LogFields()));

            try
            {
                #region Local Variables
                // The ids start as null and are filled through the out parameters of
                // SetupTestFields.
                string testId = null;
                string designStepId = null;
                string testConfigId = null;
                string testParamId = null;
                #endregion

                SetupTestFields(Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields, out testId, out designStepId, out testConfigId, out testParamId);

                // Selects the test and its step, configuration and parameter before the rule engine
                // is reset and queried, so CanPost works on this test's values. The final false is
                // passed on both the save and delete paths.
                almContext.TestSystemEntitySupport.AlmOtaTestSetup(testId, designStepId, testConfigId, testParamId, false);

                // FULLY MANAGED BY RULESET ENTITY 

                TestRulesetEntity.RulesetContext.ResetLocalVariables();

                // The answer is held rather than returned at once, so the field collections are
                // updated and post-processing runs before the method returns.
                bool retVal = almContext.TestSystemEntitySupport.CanPost("Test");

                // Runs only if the query did not throw; on an exception control goes straight to a
                // catch block and both this step and post-processing are skipped.
                UpdateTestFieldsCollections("Test");

                IntegrationHelper.DoPostProcessing(almContext);

                return retVal;
            }
            catch (UIActionResponseException ex)
            {
                // UI action responses get their own handler before the general catch, and the
                // method still reports false.
                AlmIntegrationHelper.HandleUIActionResponseException(ex);
                return false;
            }
            catch (Exception ex)
            {
                // Any other failure is reported with a fixed title and a message naming this
                // method.
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "Test_CanPost Failed");
                return false;
            }
        }

        /// <summary>
        /// Follows the same steps in the same order as Test_CanPost; only the query and the failure
        /// message differ.
        /// </summary>
        [FieldsParameter("TestFolder_Fields,Test_Fields,DesignStep_Fields,TestConfig_Fields,TestParam_Fields")]
        public bool Test_CanDelete(object TestFolder_Fields, object Test_Fields, object DesignStep_Fields, object TestConfig_Fields, object TestParam_Fields)
        {
            _logger.Trace(string.Format("Test_CanDelete::TestFolder_Fields({0})  Test_Fields({1})  DesignStep_Fields({2})  TestConfig_Fields({3})  TestParam_Fields({4})", TestFolder_Fields.LogFields(), Test_Fields.LogFields(), DesignStep_Fields.LogFields(), TestConfig_Fields.LogFields(), TestParam_Fields.LogFields()));

            try
            {
                #region Local Variables
                string testId = null;
                string designStepId = null;
                string testConfigId = null;
                string testParamId = null;
                #endregion

                SetupTestFields(Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields, out testId, out designStepId, out testConfigId, out testParamId);

                almContext.TestSystemEntitySupport.AlmOtaTestSetup(testId, designStepId, testConfigId, testParamId, false);

                // FULLY MANAGED BY RULESET ENTITY 

                TestRulesetEntity.RulesetContext.ResetLocalVariables();
                #region Query Target System

                // Works on the test selected just above and on freshly reset ruleset
                // locals.
                bool retVal = almContext.TestSystemEntitySupport.CanDelete("Test");

                #endregion // Query Target System

                UpdateTestFieldsCollections("Test");

                IntegrationHelper.DoPostProcessing(almContext);

                return retVal;
            }
            catch (UIActionResponseException ex)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(ex);
                return false;
            }
            catch (Exception ex)
            {
                // As in Test_CanPost, an unexpected failure reads as "may not delete".
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "Test_CanDelete Failed");
                return false;
            }
        }

        #endregion
    }
}
