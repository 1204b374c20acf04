/*
 * Handles two test-parameter events from ALM: running the ruleset's MoveTo step for TestParam, and
 * asking the ruleset whether a TestParam field may take a new value. Both methods log their
 * incoming field collections and get the test, design step, configuration and parameter ids
 * through SetupTestFields. They then prime the OTA test context with those ids, reset ruleset
 * local variables and run the ruleset step. Afterwards they refresh the TestParam field
 * collections and run post-processing. Exceptions go to AlmIntegrationHelper handlers and are not
 * rethrown, so MoveTo returns normally and the change check answers false.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Ruleset;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.Integration.Helpers;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.Ruleset;
using Mercury.TD.Client.Ota.QC9;
using Telsatra.Analyzer.Log;
using System;
using Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service;
using Telsatra.AgiliProve.Core.API.Extensions;

namespace Telsatra.AgiliProve.ALM.Integration.Service
{
    public partial class EntTestPlan : IEntTestPlan, IVirtualFieldSupport
    {
        [FieldsParameter("TestFolder_Fields,Test_Fields,DesignStep_Fields,TestConfig_Fields,TestParam_Fields")]
        public void TestParams_MoveTo(dynamic TestFolder_Fields, dynamic Test_Fields, dynamic DesignStep_Fields, dynamic TestConfig_Fields, dynamic TestParam_Fields)
        {
            _logger.Trace((string)string.Format("TestParams_MoveTo::TestFolder_Fields({0})  Test_Fields({1})  DesignStep_Fields({2})  TestConfig_Fields({3})  TestParam_Fields({4})", ObjectExtensions.LogFields(TestFolder_Fields), ObjectExtensions.LogFields(Test_Fields), ObjectExtensions.LogFields(DesignStep_Fields), ObjectExtensions.LogFields(TestConfig_Fields), ObjectExtensions.LogFields(TestParam_Fields)));
            try
            {
                // Clears the class-level isFolder flag before setup; the change check below does
                // not touch it.
                isFolder = false;
                string testId = null;
                string designStepId = null;
                string testConfigId = null;
                string testParamId = null;

                // TestFolder_Fields is not passed here, so folder fields are only logged and play
                // no part in finding the ids.
                SetupTestFields(Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields, out testId, out designStepId, out testConfigId, out testParamId);
                ((ITestSystemEntitySupport)TestRulesetEntity.SystemEntitySupport).AlmOtaTestSetup(testId, designStepId, testConfigId, testParamId, false);
                // Runs after the OTA setup and before MoveTo, so the MoveTo rules start without
                // local variables from an earlier call.
                almContext.RulesetContext.ResetLocalVariables();
                almContext.TestSystemEntitySupport.MoveTo(@"TestParam");
                // The field collections are refreshed only after the ruleset step, so they pick up
                // values the rules changed; post-processing comes last.
                UpdateTestFieldsCollections(@"TestParam");
                IntegrationHelper.DoPostProcessing(almContext);
            }
            catch (UIActionResponseException oUIEx)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(oUIEx);
            }
            catch (Exception oEx)
            {
                AlmIntegrationHelper.HandleException(oEx, "Unexpected Error", "TestParams_MoveTo Failed");
            }
        } // TestParams_MoveTo...

        [FieldsParameter("TestFolder_Fields,Test_Fields,DesignStep_Fields,TestConfig_Fields,TestParam_Fields")]
        public bool TestParams_FieldCanChange(dynamic TestFolder_Fields, dynamic Test_Fields, dynamic DesignStep_Fields, dynamic TestConfig_Fields, dynamic TestParam_Fields, string fieldName, dynamic newDynamicValue)
        {
            // fieldName goes through LogParam, while newDynamicValue is written as fixed text and
            // its value is not logged.
            _logger.Trace((string)string.Format("TestParams_FieldCanChange::TestFolder_Fields({0})  Test_Fields({1})  DesignStep_Fields({2})  TestConfig_Fields({3})  TestParam_Fields({4})  fieldName({5})  newDynamicValue(newDynamicValue-dynamic)", 
                ObjectExtensions.LogFields(TestFolder_Fields)
                , ObjectExtensions.LogFields(Test_Fields)
                , ObjectExtensions.LogFields(DesignStep_Fields)
                , ObjectExtensions.LogFields(TestConfig_Fields)
                , ObjectExtensions.LogFields(TestParam_Fields)
                , fieldName.LogParam()
                ));
            // Starts as an empty string so the failure message in the outer catch still has a
            // value when conversion throws.
            string newValue = "";
            try
            {
                // A tree node is compared by its Name, null becomes an empty string so the rules
                // see a cleared field, and anything else uses ToString; an integer 5 becomes "5".
                if (newDynamicValue is ISysTreeNode)
                {
                    var node = (ISysTreeNode)newDynamicValue;
                    newValue = node.Name;
                }
                else if (newDynamicValue == null)
                {
                    newValue = ""; //for clearing the value
                }
                else
                {
                    try
                    {
                        newValue = newDynamicValue.ToString();
                    }
                    catch
                    {
                        // A failing ToString becomes a plain Exception, which the outer catch
                        // turns into a false answer.
                        throw new Exception("UnHandledType");
                    }
                }

                string testId = null;
                string designStepId = null;
                string testConfigId = null;
                string testParamId = null;

                // Uses the same id setup as MoveTo, but calls AlmOtaTestSetup without a cast and
                // resets locals through TestRulesetEntity.
                SetupTestFields(Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields, out testId, out designStepId, out testConfigId, out testParamId);
                almContext.TestSystemEntitySupport.AlmOtaTestSetup(testId, designStepId, testConfigId, testParamId, false);
                TestRulesetEntity.RulesetContext.ResetLocalVariables();

                // The answer is kept before the refresh and post-processing, which run whether the
                // change is allowed or not.
                var oFieldCanChange = almContext.TestSystemEntitySupport.FieldCanChange(fieldName, newValue);

                UpdateTestFieldsCollections(@"TestParam");

                IntegrationHelper.DoPostProcessing(almContext);

                return oFieldCanChange;
            }
            catch (UIActionResponseException oUIEx)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(oUIEx);
                // A UI action response also counts as a denial once it has been handled.
                return false;
            }
            catch (Exception oEx)
            {
                AlmIntegrationHelper.HandleException(oEx, "Unexpected Error", "TestParams_FieldCanChange failed to change <" + fieldName + "> to <" + newValue + ">");
                return false; //if there was an error asking if the field can change, always deny
            }
        }  // TestParams_FieldCanChange...
    } // Class...
} // Namespace...
