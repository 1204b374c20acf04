/*
 * Decides whether a test parameter may be posted or deleted, given the field sets of its test
 * folder, test, design step, test configuration and the parameter itself. Both methods run the
 * same sequence: log every incoming field set, extract four ids with SetupTestFields, load them
 * into the shared TestSystemEntitySupport with AlmOtaTestSetup, reset the ruleset's local
 * variables, evaluate the "TestParam" rule, write results back with UpdateTestFieldsCollections
 * and run IntegrationHelper post-processing. Exceptions caught in the method body are passed to
 * AlmIntegrationHelper and turned into a false result, so the caller gets a boolean rather than an
 * exception.
 */
using Telsatra.AgiliProve.ALM.API.Ruleset;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.ALM.API;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service;
using Telsatra.AgiliProve.ALM.Data;
using Telsatra.AgiliProve.ALM.Integration.Helpers;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Interfaces.System;
using Telsatra.Analyzer.Log;
using System;
using System.Diagnostics;

namespace Telsatra.AgiliProve.ALM.Integration.Service
{
    public partial class EntTestPlan : IEntTestPlan, IVirtualFieldSupport
    {
        #region TestParams

        /// <summary>
        /// The attribute string lists the five parameter names in the same order as they are
        /// declared below.
        /// </summary>
        [FieldsParameter("TestFolder_Fields,Test_Fields,DesignStep_Fields,TestConfig_Fields,TestParam_Fields")]
        public bool TestParams_CanPost(dynamic TestFolder_Fields,
                                        dynamic Test_Fields,
                                        dynamic DesignStep_Fields,
                                        dynamic TestConfig_Fields,
                                        dynamic TestParam_Fields)
        {
            // TestFolder_Fields is only logged; the setup below reads the other four field sets.
            _logger.Trace(string.Format("TestParams_CanPost::TestFolder_Fields({0})  Test_Fields({1})  DesignStep_Fields({2})  TestConfig_Fields({3})  TestParam_Fields({4})",
                                        new object[]
                                        {
                                            ObjectExtensions.LogFields(TestFolder_Fields),
                                            ObjectExtensions.LogFields(Test_Fields),
                                            ObjectExtensions.LogFields(DesignStep_Fields),
                                            ObjectExtensions.LogFields(TestConfig_Fields),
                                            ObjectExtensions.LogFields(TestParam_Fields)
                                        }));
            try
            {
                // These empty values are placeholders, because SetupTestFields assigns all four
                // ids through its out parameters.
                var testId = "";
                var designStepId = "";
                var testConfigId = "";
                var testParamId = "";
                SetupTestFields(Test_Fields,
                                DesignStep_Fields,
                                TestConfig_Fields,
                                TestParam_Fields,
                                out testId,
                                out designStepId,
                                out testConfigId,
                                out testParamId);
                // The ids are placed on the shared support object before the rule is evaluated, so
                // the check runs against this test, step, configuration and parameter.
                this.almContext.TestSystemEntitySupport.AlmOtaTestSetup(testId, designStepId, testConfigId, testParamId);

                // Clears local ruleset variables so values from an earlier evaluation do not
                // affect this check.
                TestRulesetEntity.RulesetContext.ResetLocalVariables();
                bool result = this.almContext.TestSystemEntitySupport.CanPost("TestParam");
                // This runs after the rule check so that any field changes it made reach the test
                // field collections before post-processing.
                UpdateTestFieldsCollections("TestParam");
                IntegrationHelper.DoPostProcessing(this.almContext);

                return result;
            }
            catch (UIActionResponseException ex)
            {
                // A UI action response is given to its own handler, and the post is then refused.
                AlmIntegrationHelper.HandleUIActionResponseException(ex);
                return false;
            }
            catch (Exception ex)
            {
                // Any other failure is reported as an unexpected error, and false blocks the post.
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "TestParams_CanPost Failed");
                return false;
            }
        }

        /// <summary>
        /// Follows the same steps as TestParams_CanPost; only the rule call and the error text
        /// differ.
        /// </summary>
        [FieldsParameter("TestFolder_Fields,Test_Fields,DesignStep_Fields,TestConfig_Fields,TestParam_Fields")]
        public bool TestParams_CanDelete(dynamic TestFolder_Fields,
                                          dynamic Test_Fields,
                                          dynamic DesignStep_Fields,
                                          dynamic TestConfig_Fields,
                                          dynamic TestParam_Fields)
        {
            _logger.Trace(string.Format("TestParams_CanDelete::TestFolder_Fields({0})  Test_Fields({1})  DesignStep_Fields({2})  TestConfig_Fields({3})  TestParam_Fields({4})",
                                        new object[]
                                        {
                                            ObjectExtensions.LogFields(TestFolder_Fields),
                                            ObjectExtensions.LogFields(Test_Fields),
                                            ObjectExtensions.LogFields(DesignStep_Fields),
                                            ObjectExtensions.LogFields(TestConfig_Fields),
                                            ObjectExtensions.LogFields(TestParam_Fields)
                                        }));
            try
            {
                var testId = "";
                var designStepId = "";
                var testConfigId = "";
                var testParamId = "";
                SetupTestFields(Test_Fields,
                                DesignStep_Fields,
                                TestConfig_Fields,
                                TestParam_Fields,
                                out testId,
                                out designStepId,
                                out testConfigId,
                                out testParamId);
                // As in the post check, the ids must be loaded before the rule is evaluated.
                this.almContext.TestSystemEntitySupport.AlmOtaTestSetup(testId, designStepId, testConfigId, testParamId);

                TestRulesetEntity.RulesetContext.ResetLocalVariables();
                // Evaluates the delete rule for "TestParam" instead of the post rule.
                bool result = this.almContext.TestSystemEntitySupport.CanDelete("TestParam");
                UpdateTestFieldsCollections("TestParam");
                IntegrationHelper.DoPostProcessing(this.almContext);

                return result;
            }
            catch (UIActionResponseException ex)
            {
                // A UI action response is handled separately, and the delete is then refused.
                AlmIntegrationHelper.HandleUIActionResponseException(ex);
                return false;
            }
            catch (Exception ex)
            {
                // Any other failure is reported as an unexpected error, and false blocks the
                // delete.
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "TestParams_CanDelete Failed");
                return false;
            }
        }
        #endregion
    }
}
