/*
 * Implements two event handlers for test-configuration fields: one decides whether a field may
 * take a new value, the other reacts after a field has changed. Both run the same sequence. They
 * trace the incoming field collections, derive the test, design step, configuration and parameter
 * ids with SetupTestFields, and load those entities into the ALM context. They then clear ruleset
 * local variables, run the rule call, refresh the field collections under "TestConfiguration" and
 * finish with post-processing. Exceptions go to AlmIntegrationHelper, and the can-change handler
 * then returns false.
 */
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service;
using Telsatra.AgiliProve.ALM.API.Ruleset;
using Telsatra.AgiliProve.ALM.Integration.Helpers;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.Analyzer.Log;
using System;

namespace Telsatra.AgiliProve.ALM.Integration.Service
{
    public partial class EntTestPlan : IEntTestPlan, IVirtualFieldSupport

    {
        /// <summary>
        /// Event handler for can change instruction for test configuration fields.
        /// </summary>
        /// <param name="fieldName">The name of field which is changing.</param>
        /// <param name="newDynamicValue">The new value to change.</param>
        /// <returns>true if change is allowed; false otherwise.</returns>
        [FieldsParameter("TestFolder_Fields,Test_Fields,DesignStep_Fields,TestConfig_Fields,TestParam_Fields")]
        public bool TestConfiguration_FieldCanChange(
            dynamic TestFolder_Fields, dynamic Test_Fields, dynamic DesignStep_Fields, dynamic TestConfig_Fields, dynamic TestParam_Fields,
            string fieldName, dynamic newDynamicValue)
        {

            _logger.Trace(string.Format("TestConfiguration_FieldCanChange::TestFolder_Fields({0})  Test_Fields({1})  DesignStep_Fields({2})  TestConfig_Fields({3})  TestParam_Fields({4})  fieldName({5})  newDynamicValue(newDynamicValue-dynamic)",
                new object[] { ObjectExtensions.LogFields(TestFolder_Fields), ObjectExtensions.LogFields(Test_Fields), ObjectExtensions.LogFields(DesignStep_Fields), ObjectExtensions.LogFields(TestConfig_Fields), ObjectExtensions.LogFields(TestParam_Fields), fieldName.LogParam() }
                ));

            // Declared outside the try so the general error message can include the converted
            // value; if conversion fails it is still empty.
            string newValue = "";

            try
            {

                // A tree-node value is reduced to its Name, so rules compare against the node's
                // name rather than the object.
                if (newDynamicValue is Mercury.TD.Client.Ota.QC9.ISysTreeNode)
                {
                    var x = (Mercury.TD.Client.Ota.QC9.ISysTreeNode)newDynamicValue;

                    newValue = x.Name;
                }
                else if (newDynamicValue == null)
                {
                    // A null value is passed to the rules as an empty string, never as null.
                    newValue = "";
                }
                else
                {
                    try
                    {
                        newValue = ((dynamic)newDynamicValue).ToString();
                    }
                    catch
                    {
                        // Any failure of ToString is replaced by a generic exception, which the
                        // outer general handler reports before returning false.
                        throw new Exception("UnHandledType");
                    }
                }

                // These ids start as null and are filled only through SetupTestFields' out
                // parameters.
                string testId = null;
                string designStepId = null;
                string testConfigId = null;
                string testParamId = null;
                // setup model
                SetupTestFields(Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields, out testId, out designStepId, out testConfigId, out testParamId);

                // The context must be loaded from the current test, design step, configuration and
                // parameter before the rules run, otherwise they evaluate against the previously
                // loaded entity.
                almContext.TestSystemEntitySupport.AlmOtaTestSetup(testId, designStepId, testConfigId, testParamId, false);

                // Runs after the context is loaded and before the rule call, so the evaluation
                // starts with cleared local variables.
                TestRulesetEntity.RulesetContext.ResetLocalVariables();

                // The rule verdict is held and returned only after the collection refresh and
                // post-processing have run, so those steps happen whether the change is allowed or
                // refused.
                var result = almContext.TestSystemEntitySupport.FieldCanChange(fieldName, newValue);

                UpdateTestFieldsCollections("TestConfiguration");

                IntegrationHelper.DoPostProcessing(almContext);

                return result;
            }
            catch (UIActionResponseException arre)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(arre);
                // A UI action response ends the call with false, so the change is refused.
                return false;
            }

            catch (Exception exc)
            {
                AlmIntegrationHelper.HandleException(exc, "Unexpected Error", $"TestConfiguration_FieldCanChange failed to change <{fieldName}> to <{newValue}>");
                // An unexpected error also yields false, so failure never lets the change through.
                return false;
            }
        }

        /// <summary>
        /// Event handler for field change on test configuration rows.
        /// </summary>
        /// <param name="fieldName">The name of the field in the row.</param>
        [FieldsParameter("TestFolder_Fields,Test_Fields,DesignStep_Fields,TestConfig_Fields,TestParam_Fields")]
        public void TestConfiguration_FieldChange(dynamic TestFolder_Fields, dynamic Test_Fields, dynamic DesignStep_Fields, dynamic TestConfig_Fields, dynamic TestParam_Fields, string fieldName)
        {
            _logger.Trace(string.Format("TestConfiguration_FieldChange::TestFolder_Fields({0})  Test_Fields({1})  DesignStep_Fields({2})  TestConfig_Fields({3})  TestParam_Fields({4})  fieldName({5})",
                new object[] { ObjectExtensions.LogFields(TestFolder_Fields), ObjectExtensions.LogFields(Test_Fields), ObjectExtensions.LogFields(DesignStep_Fields), ObjectExtensions.LogFields(TestConfig_Fields), ObjectExtensions.LogFields(TestParam_Fields), fieldName.LogParam() }
                ));

            try
            {
                string testId = null;
                string designStepId = null;
                string testConfigId = null;
                string testParamId = null;

                // The same setup order as in the can-change handler applies: ids first, then
                // context load, then reset, then the rule call.
                SetupTestFields(Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields, out testId, out designStepId, out testConfigId, out testParamId);

                almContext.TestSystemEntitySupport.AlmOtaTestSetup(testId, designStepId, testConfigId, testParamId, false);

                TestRulesetEntity.RulesetContext.ResetLocalVariables();

                // Unlike the can-change handler, only the field name is passed here; no value is
                // converted or supplied.
                almContext.TestSystemEntitySupport.FieldChange(fieldName);

                UpdateTestFieldsCollections("TestConfiguration");

                IntegrationHelper.DoPostProcessing(almContext);

            }
            catch (UIActionResponseException arre)
            {
                // The method returns void, so handled exceptions end here and the caller receives
                // no result signalling failure.
                AlmIntegrationHelper.HandleUIActionResponseException(arre);
            }

            catch (Exception exc)
            {

                // The error message names only the field, because this handler has no new value to
                // report.
                AlmIntegrationHelper.HandleException(exc, "Unexpected Error", $"TestConfiguration_FieldChange failed to change <{fieldName}>");
            }
        }

    }
}
