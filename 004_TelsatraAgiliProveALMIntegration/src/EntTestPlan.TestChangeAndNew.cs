/*
 * Handles two test events raised from ALM: a change to one field of a test, and the creation of a
 * new test. Both handlers run the same steps in order: read the IDs from the passed field sets,
 * load the test context with AlmOtaTestSetup, clear the ruleset's local variables, run the event,
 * update the Test field collections, then do post-processing. Both handlers catch their exceptions
 * instead of rethrowing them. UI action responses go to their own handler, and any other exception
 * gets a generic error message.
 */
using System;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service;
using Telsatra.AgiliProve.ALM.Integration.Helpers;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.Analyzer.Log;

namespace Telsatra.AgiliProve.ALM.Integration.Service
{
    public partial class EntTestPlan : IEntTestPlan, IVirtualFieldSupport
    {
        #region TestPlan
        /// <summary>
        /// Names the five dynamic field set parameters of this method.
        /// </summary>
        [Analyzer.Log.FieldsParameter("TestFolder_Fields,Test_Fields,DesignStep_Fields,TestConfig_Fields,TestParam_Fields")]
        public void Test_FieldChange(dynamic TestFolder_Fields, dynamic Test_Fields, dynamic DesignStep_Fields, dynamic TestConfig_Fields, dynamic TestParam_Fields, string fieldName)
        {
            // Logs every field set and the field name on entry, before any setup can fail.
            _logger.Trace($"Test_FieldChange::TestFolder_Fields({ObjectExtensions.LogFields(TestFolder_Fields)})  Test_Fields({ObjectExtensions.LogFields(Test_Fields)})  DesignStep_Fields({ObjectExtensions.LogFields(DesignStep_Fields)})  TestConfig_Fields({ObjectExtensions.LogFields(TestConfig_Fields)})  TestParam_Fields({ObjectExtensions.LogFields(TestParam_Fields)})  fieldName({fieldName.LogParam()})");

            try
            {
                //Update the state of AgiliProve from ALM. Dialog might be started.
                SetupTestFields(Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields, out string testId, out string designStepId, out string testConfigId, out string testParamId);
                // Setup must run first, with doRefresh false, because the rules below
                // read the test context it loads from these field sets.
                this.almContext.TestSystemEntitySupport.AlmOtaTestSetup(testId, designStepId, testConfigId, testParamId, false);

                // Clears local variables before each event, so values that rules set during an
                // earlier event do not carry into this one.
                this.TestRulesetEntity.RulesetContext.ResetLocalVariables();
                // Only the field name is passed here. The field's value is not handed over in this
                // call.
                this.almContext.TestSystemEntitySupport.FieldChange(fieldName);

                // Runs after the event so that the Test field collections reflect the state the
                // event left behind.
                UpdateTestFieldsCollections("Test");

                //Handle server communication and display of results
                IntegrationHelper.DoPostProcessing(almContext);
            }
            catch (UIActionResponseException exception)
            {
                // UI action responses are handled apart from other failures. Neither catch
                // rethrows, so the caller sees a normal return.
                AlmIntegrationHelper.HandleUIActionResponseException(exception);
            }
            catch (Exception exception)
            {
                // The message includes fieldName so the report shows which field change failed.
                AlmIntegrationHelper.HandleException(exception, "Unexpected Error", $"Test_FieldChange failed to change <{fieldName}>");
            }

        }

        [Analyzer.Log.FieldsParameter("TestFolder_Fields,Test_Fields,DesignStep_Fields,TestConfig_Fields,TestParam_Fields")]
        public void Test_New(dynamic TestFolder_Fields, dynamic Test_Fields, dynamic DesignStep_Fields, dynamic TestConfig_Fields, dynamic TestParam_Fields)
        {
            _logger.Trace($"Test_New::TestFolder_Fields({ObjectExtensions.LogFields(TestFolder_Fields)})  Test_Fields({ObjectExtensions.LogFields(Test_Fields)})  DesignStep_Fields({ObjectExtensions.LogFields(DesignStep_Fields)})  TestConfig_Fields({ObjectExtensions.LogFields(TestConfig_Fields)})  TestParam_Fields({ObjectExtensions.LogFields(TestParam_Fields)})");

            try
            {
                // Uses the same setup as Test_FieldChange, with no refresh, so the new-test rules
                // have a loaded context.
                SetupTestFields(Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields, out string testId, out string designStepId, out string testConfigId, out string testParamId);
                this.almContext.TestSystemEntitySupport.AlmOtaTestSetup(testId, designStepId, testConfigId, testParamId, false);

                this.TestRulesetEntity.RulesetContext.ResetLocalVariables();
                // Passes the entity type as the literal "Test", the same name used by the
                // collection update below.
                this.almContext.TestSystemEntitySupport.New("Test");

                UpdateTestFieldsCollections("Test");

                //Handle server communication and display of results
                IntegrationHelper.DoPostProcessing(almContext);
            }
            catch (UIActionResponseException exception)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(exception);
            }
            catch (Exception exception)
            {
                // No field is involved when a test is created, so this message names only the
                // handler.
                AlmIntegrationHelper.HandleException(exception, "Unexpected Error", "Test_New Failed");
            }

        }
        #endregion
    }
}
