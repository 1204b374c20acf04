/*
 * Handles two design-step events from the ALM test plan: moving to a design step, and checking
 * whether a design-step field may take a new value. Both follow the same path. They log the
 * incoming field collections and derive the test, design step, configuration and parameter ids
 * with SetupTestFields. They prime the test system entity support with those ids, reset the
 * ruleset's local variables and run the rule action. Then they refresh the "DesginStep" field
 * collections and run post-processing. Failures go to AlmIntegrationHelper, with UI action
 * responses handled apart from other exceptions.
 */
using Telsatra.AgiliProve.ALM.API.Ruleset;
using Telsatra.Analyzer.Log;
using System;
using System.Windows.Forms;
using log4net;
using Mercury.TD.Client.Ota.QC9;
using Telsatra.AgiliProve.ALM.API;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.Data;
using Telsatra.AgiliProve.ALM.Integration.Helpers;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Exceptions;


namespace Telsatra.AgiliProve.ALM.Integration.Service
{
    public partial class EntTestPlan : API.Interfaces.UI.Service.IEntTestPlan, global::Telsatra.AgiliProve.ALM.API.Interfaces.IVirtualFieldSupport
    {
        /// <summary>
        /// 	DesignStep_MoveTo
        /// </summary>
        [Telsatra.Analyzer.Log.FieldsParameterAttribute("TestFolder_Fields,Test_Fields,DesignStep_Fields,TestConfig_Fields,TestParam_Fields")]
        public void DesignStep_MoveTo(dynamic TestFolder_Fields, dynamic Test_Fields, dynamic DesignStep_Fields, dynamic TestConfig_Fields, dynamic TestParam_Fields)
        {
            // TestFolder_Fields is only logged here; it is not passed to SetupTestFields or used
            // anywhere else in this method.
            EntTestPlan._logger.Trace((string)String.Format("DesignStep_MoveTo::TestFolder_Fields({0})  Test_Fields({1})  DesignStep_Fields({2})  TestConfig_Fields({3})  TestParam_Fields({4})", ObjectExtensions.LogFields(TestFolder_Fields), ObjectExtensions.LogFields(Test_Fields), ObjectExtensions.LogFields(DesignStep_Fields), ObjectExtensions.LogFields(TestConfig_Fields), ObjectExtensions.LogFields(TestParam_Fields)));
            try
            {
                // The isFolder field is cleared before it is handed to AlmOtaTestSetup, so the
                // setup is told the target is not a folder.
                this.isFolder = false;
                string testId = null;
                string designStepId = null, testConfigId = null, testParamId = null;
                // SetupTestFields fills testId, designStepId, testConfigId and testParamId from the
                // current test data, which must happen before the rules engine is set up with them.
                this.SetupTestFields(Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields, out testId, out designStepId, out testConfigId, out testParamId);

                ((ITestSystemEntitySupport)this.TestRulesetEntity.SystemEntitySupport).AlmOtaTestSetup(testId, designStepId, testConfigId, testParamId, this.isFolder);
                // Reset comes after AlmOtaTestSetup and before MoveTo, so the move rules start
                // without local variables from an earlier run.
                this.almContext.RulesetContext.ResetLocalVariables();
                // The entity name passed here is the same literal later given to
                // UpdateTestFieldsCollections.
                this.almContext.TestSystemEntitySupport.MoveTo("DesginStep");
                this.UpdateTestFieldsCollections("DesginStep");
                // Post-processing runs last, after the field collections have been refreshed.
                IntegrationHelper.DoPostProcessing(this.almContext);
            }
            catch (global::Telsatra.AgiliProve.Core.API.Exceptions.UIActionResponseException ex)
            {
                // This catch comes before the general one, so UI action responses get their own
                // handling instead of the generic error path.
                AlmIntegrationHelper.HandleUIActionResponseException(ex);
            }
            catch (global::System.Exception ex2)
            {
                AlmIntegrationHelper.HandleException(ex2, "Unexpected Error", "DesignStep_MoveTo Failed");
            }
        }

        /// <summary>
        /// 	DesignStep_FieldCanChange
        /// </summary>
        [Telsatra.Analyzer.Log.FieldsParameterAttribute("TestFolder_Fields,Test_Fields,DesignStep_Fields,TestConfig_Fields,TestParam_Fields")]
        public bool DesignStep_FieldCanChange(dynamic TestFolder_Fields, dynamic Test_Fields, dynamic DesignStep_Fields, dynamic TestConfig_Fields, dynamic TestParam_Fields, string fieldName, dynamic newDynamicValue)
        {
            EntTestPlan._logger.Trace((string)String.Format("DesignStep_FieldCanChange::TestFolder_Fields({0})  Test_Fields({1})  DesignStep_Fields({2})  TestConfig_Fields({3})  TestParam_Fields({4})  fieldName({5})  newDynamicValue(newDynamicValue-dynamic)", ObjectExtensions.LogFields(TestFolder_Fields), ObjectExtensions.LogFields(Test_Fields), ObjectExtensions.LogFields(DesignStep_Fields), ObjectExtensions.LogFields(TestConfig_Fields), ObjectExtensions.LogFields(TestParam_Fields), fieldName.LogParam()));

            // Starts as an empty string so the error message built in the general catch still has
            // a value if conversion fails.
            string value = "";

            try
            {
                // Tree nodes are reduced to their Name; for example, a node named "Root" is
                // checked as "Root".
                if (newDynamicValue is ISysTreeNode)
                {
                    value = ((ISysTreeNode)newDynamicValue).Name;
                }
                else if (newDynamicValue == null)
                {
                    // Null is mapped to an empty string before any ToString call is made on it.
                    value = "";
                }
                else
                {
                    try
                    {
                        value = newDynamicValue.ToString();
                    }
                    catch
                    {
                        // Any conversion failure becomes a plain exception, which the outer
                        // general catch turns into a false result.
                        throw new Exception("UnHandledType");
                    }
                }

                string testId = null;
                string designStepId = null, testConfigId = null, testParamId = null;
                this.SetupTestFields(Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields, out testId, out designStepId, out testConfigId, out testParamId);

                // Passes false directly and leaves the isFolder field untouched, unlike
                // DesignStep_MoveTo.
                this.almContext.TestSystemEntitySupport.AlmOtaTestSetup(testId, designStepId, testConfigId, testParamId, false);

                this.TestRulesetEntity.RulesetContext.ResetLocalVariables();
                // The rule verdict is captured here, but it is only returned after the field
                // collections are refreshed and post-processing has run.
                bool result = this.almContext.TestSystemEntitySupport.FieldCanChange(fieldName, value);

                this.UpdateTestFieldsCollections("DesginStep");
                IntegrationHelper.DoPostProcessing(this.almContext);
                return result;
            }
            catch (global::Telsatra.AgiliProve.Core.API.Exceptions.UIActionResponseException ex)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(ex);
                // Any handled failure makes the method report that the field cannot change.
                return false;
            }
            catch (global::System.Exception ex2)
            {
                AlmIntegrationHelper.HandleException(ex2, "Unexpected Error", "DesignStep_FieldCanChange failed to change <" + fieldName + "> to <" + value + ">");
                return false;
            }
        }
    }
}
