/*
 * Handles Test module events for the test plan: after a test is posted, on entering and leaving
 * the module, and when asked whether components may be added to a test. Each handler logs at trace
 * level, resets the ruleset's local variables, delegates to almContext.TestSystemEntitySupport,
 * then calls IntegrationHelper.DoPostProcessing. The two handlers that take field objects first
 * resolve ids with SetupTestFields and pass them to AlmOtaTestSetup, and afterwards refresh the
 * "Test" field collections. A UIActionResponseException goes to its own helper; any other
 * exception goes to HandleException with a caption and message.
 */
using System;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.ALM.API;
using Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service;
using System.Windows.Forms;
using Telsatra.AgiliProve.ALM.Integration.Helpers;
using log4net;
using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.AgiliProve.Core.Ruleset;
using System.Diagnostics;
using Telsatra.AgiliProve.ALM.API.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.System;

namespace Telsatra.AgiliProve.ALM.Integration.Service
{
    public partial class EntTestPlan : IEntTestPlan, IVirtualFieldSupport
    {
        /// <summary>
        /// Runs after a test is posted, in a fixed order: ids are resolved, the entity support is
        /// set up with them, locals are reset, AfterPost runs, and only then are field collections
        /// refreshed, so the refresh reads state after AfterPost.
        /// </summary>
        [FieldsParameterAttribute("TestFolder_Fields,Test_Fields,DesignStep_Fields,TestConfig_Fields,TestParam_Fields")]
        public void Test_AfterPost(object TestFolder_Fields, object Test_Fields, object DesignStep_Fields, object TestConfig_Fields, object TestParam_Fields)
        {
            // TestFolder_Fields appears only in this log line; it is not passed to
            // SetupTestFields.
            _logger.Trace(string.Format("Test_AfterPost::TestFolder_Fields({0})  Test_Fields({1})  DesignStep_Fields({2})  TestConfig_Fields({3})  TestParam_Fields({4})", TestFolder_Fields.LogFields(), Test_Fields.LogFields(), DesignStep_Fields.LogFields(), TestConfig_Fields.LogFields(), TestParam_Fields.LogFields()));
            try
            {
                string testId; 
                string designStepId;
                string testConfigId;
                string testParamId;

                // Fills the four ids from the test, design step, config and parameter field
                // objects.
                SetupTestFields(Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields, out testId, out designStepId, out testConfigId, out testParamId);

                // Needs the ids from the previous step, so the two calls cannot be swapped.
                almContext.TestSystemEntitySupport.AlmOtaTestSetup(testId, designStepId, testConfigId, testParamId, false);

                this.TestRulesetEntity.RulesetContext.ResetLocalVariables();

                ((ISystemEntitySupport)almContext.TestSystemEntitySupport).AfterPost("Test");

                // Runs after AfterPost, so the "Test" collections are refreshed from the state it
                // leaves behind.
                UpdateTestFieldsCollections("Test");

                IntegrationHelper.DoPostProcessing(almContext);
            }
            catch (UIActionResponseException ex)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(ex);
            }
            catch (Exception ex)
            {
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "Test_AfterPost Failed");
            }

        }

        /// <summary>
        /// Has no field inputs, so there are no ids to resolve and no AlmOtaTestSetup call before
        /// delegating.
        /// </summary>
        public void EnterModule()
        {
            _logger.Trace("EnterModule::");
            try
            {
                // Locals are reset before the entity support handles the module entry.
                this.TestRulesetEntity.RulesetContext.ResetLocalVariables();

                almContext.TestSystemEntitySupport.EnterModule();

                IntegrationHelper.DoPostProcessing(almContext);
            }
            catch (UIActionResponseException ex)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(ex);
            }
            catch (Exception ex)
            {
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "EnterModule failed");
            }
        }

        /// <summary>
        /// Mirrors EnterModule, delegating to ExitModule instead.
        /// </summary>
        public void ExitModule()
        {
            _logger.Trace("ExitModule::");
            try
            {
                this.TestRulesetEntity.RulesetContext.ResetLocalVariables();

                almContext.TestSystemEntitySupport.ExitModule();

                IntegrationHelper.DoPostProcessing(almContext);

            }
            catch (UIActionResponseException ex)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(ex);
            }
            catch (Exception ex)
            {
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "ExitModule failed");
            }

        }

        /// <summary>
        /// Returns the entity support's answer on success and false whenever an exception is
        /// caught, so a failure reads as a refusal.
        /// </summary>
        [FieldsParameterAttribute("TestFolder_Fields,Test_Fields,DesignStep_Fields,TestConfig_Fields,TestParam_Fields")]
        public bool Test_CanAddComponentsToTest(object TestFolder_Fields, object Test_Fields, object DesignStep_Fields, object TestConfig_Fields, object TestParam_Fields)
        {
            _logger.Trace(string.Format("Test_CanAddComponentsToTest::TestFolder_Fields({0})  Test_Fields({1})  DesignStep_Fields({2})  TestConfig_Fields({3})  TestParam_Fields({4})", TestFolder_Fields.LogFields(), Test_Fields.LogFields(), DesignStep_Fields.LogFields(), TestConfig_Fields.LogFields(), TestParam_Fields.LogFields()));
            try
            {
                string testId;
                string designStepId;
                string testConfigId;
                string testParamId;

                SetupTestFields(Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields, out testId, out designStepId, out testConfigId, out testParamId);

                almContext.TestSystemEntitySupport.AlmOtaTestSetup(testId, designStepId, testConfigId, testParamId, false);
                this.TestRulesetEntity.RulesetContext.ResetLocalVariables();

                // The answer is kept while field collections are refreshed and post-processing
                // runs, and is returned only after both.
                bool retVal = almContext.TestSystemEntitySupport.CanAddComponentsToTest();

                UpdateTestFieldsCollections("Test");

                IntegrationHelper.DoPostProcessing(almContext);

                return retVal;
            }
            catch (UIActionResponseException ex)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(ex);
                // Returns false even after the UI action response has been handled.
                return false;
            }
            catch (Exception ex)
            {
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "Test_CanAddComponentsToTest Failed");
                return false;
            }
        }
    }
}
