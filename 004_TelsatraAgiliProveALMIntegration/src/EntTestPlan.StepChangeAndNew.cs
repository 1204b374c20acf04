/*
 * Handles two UI events for a test's design steps: a change to one field and the creation of a new
 * step. Both handlers run the same sequence. SetupTestFields turns the field objects into ids,
 * AlmOtaTestSetup receives those ids, and the ruleset's local variables are reset. The event then
 * goes to TestSystemEntitySupport, the field collections are refreshed, and post-processing runs.
 * A UIActionResponseException has its own handler, and any other exception is reported as an
 * unexpected error.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service;
using Telsatra.AgiliProve.ALM.API.Ruleset;
using Telsatra.AgiliProve.ALM.Integration.Helpers;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Exceptions;
using System;
using Telsatra.Analyzer.Log;

namespace Telsatra.AgiliProve.ALM.Integration.Service
{
    public partial class EntTestPlan : IEntTestPlan, IVirtualFieldSupport
    {

        #region DesignStep_FieldChange

        /// <summary>
        /// The attribute names the five field-object parameters and must match the parameter names
        /// below. TestFolder_Fields is only logged and is not passed to SetupTestFields.
        /// </summary>
        [FieldsParameter("TestFolder_Fields,Test_Fields,DesignStep_Fields,TestConfig_Fields,TestParam_Fields")]
        public void DesignStep_FieldChange(object TestFolder_Fields, object Test_Fields, object DesignStep_Fields, object TestConfig_Fields, object TestParam_Fields, string fieldName)
        {
            _logger.Trace($"{nameof(DesignStep_FieldChange)}::TestFolder_Fields({TestFolder_Fields.LogFields()})  Test_Fields({Test_Fields.LogFields()})  DesignStep_Fields({DesignStep_Fields.LogFields()})  TestConfig_Fields({TestConfig_Fields.LogFields()})  TestParam_Fields({TestParam_Fields.LogFields()})  fieldName({fieldName.LogParam()})");

            try
            {
                string testId = null;
                string designStepId = null;
                string testConfigId = null;
                string testParamId = null;

                // The four ids start as null and are filled only through these out parameters.
                // AlmOtaTestSetup needs them, so this call must come first.
                SetupTestFields(Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields, out testId, out designStepId, out testConfigId, out testParamId);

                almContext.TestSystemEntitySupport.AlmOtaTestSetup(testId, designStepId, testConfigId, testParamId);

                this.TestRulesetEntity.RulesetContext.ResetLocalVariables();


                // fieldName is passed on unchanged and also appears in the error text if any step
                // in the try block throws.
                almContext.TestSystemEntitySupport.FieldChange(fieldName);

                // The same "DesginStep" key is used in DesignStep_New, so changing it in one
                // handler only makes the two refresh different collections.
                UpdateTestFieldsCollections("DesginStep");


                IntegrationHelper.DoPostProcessing(almContext);
            }
            catch (UIActionResponseException ex)
            {
                 // This catch must come before the general Exception catch, because C# rejects a
                 // specific catch placed after a broader one.
                 AlmIntegrationHelper.HandleUIActionResponseException(ex); 
            }
            catch (Exception ex)
            {
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "DesignStep_FieldChange failed to change <" + fieldName + ">");
            }

        }


        #endregion


        #region DesignStep_New

        [FieldsParameter("TestFolder_Fields,Test_Fields,DesignStep_Fields,TestConfig_Fields,TestParam_Fields")]
        public void DesignStep_New(object TestFolder_Fields, object Test_Fields, object DesignStep_Fields, object TestConfig_Fields, object TestParam_Fields)
        {
            _logger.Trace($"{nameof(DesignStep_New)}::TestFolder_Fields({TestFolder_Fields.LogFields()})  Test_Fields({Test_Fields.LogFields()})  DesignStep_Fields({DesignStep_Fields.LogFields()})  TestConfig_Fields({TestConfig_Fields.LogFields()})  TestParam_Fields({TestParam_Fields.LogFields()})");

            try
            {
                string testId = null;
                string designStepId = null;
                string testConfigId = null;
                string testParamId = null;

                SetupTestFields(Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields, out testId, out designStepId, out testConfigId, out testParamId);

                almContext.TestSystemEntitySupport.AlmOtaTestSetup(testId, designStepId, testConfigId, testParamId);

                this.TestRulesetEntity.RulesetContext.ResetLocalVariables();


                // The entity key given to New matches the one passed to
                // UpdateTestFieldsCollections below.
                almContext.TestSystemEntitySupport.New("DesginStep");

                UpdateTestFieldsCollections("DesginStep");

                IntegrationHelper.DoPostProcessing(almContext);
            }
            catch (UIActionResponseException ex)
            {
                 AlmIntegrationHelper.HandleUIActionResponseException(ex); 
            }
            catch (Exception ex)
            {
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "DesignStep_New Failed");
            }
        }

        #endregion



    }
}
