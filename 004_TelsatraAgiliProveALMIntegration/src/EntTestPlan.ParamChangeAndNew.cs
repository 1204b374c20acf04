using System;
using System.Linq;
using System.Windows.Forms;
using log4net;
using log4net.Core;
using Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service;
using Telsatra.AgiliProve.ALM.Data;
using Telsatra.AgiliProve.ALM.Integration.Helpers;
using Telsatra.AgiliProve.Core.API.Interfaces.System;
using Telsatra.AgiliProve.Core.Ruleset;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Ruleset;
using Telsatra.Analyzer.Log;

namespace Telsatra.AgiliProve.ALM.Integration.Service {
    /// <summary>
    /// Class responsible to support all operations for TestPlan entity
    /// </summary>
    public partial class EntTestPlan : IEntTestPlan, IVirtualFieldSupport {

        #region Ent Test Param

        /// <summary>
        /// Method that is called when a Test Param field is changed
        /// </summary>
        /// <param name="TestFolder_Fields">JSON containing data from TestFolder Ruleset Folder Tree node</param>
        /// <param name="Test_Fields">JSON containing data from Test Ruleset Folder Tree node</param>
        /// <param name="DesignStep_Fields">JSON containing data from DesignStep Ruleset Folder Tree node</param>
        /// <param name="TestConfig_Fields">JSON containing data from TestConfig Ruleset Folder Tree node</param>
        /// <param name="TestParam_Fields">JSON containing data from TestParam Ruleset Folder Tree node</param>
        /// <param name="fieldName">The field name which the value has been changed</param>
        [FieldsParameter("TestFolder_Fields,Test_Fields,DesignStep_Fields,TestConfig_Fields,TestParam_Fields")]
        public void TestParams_FieldChange(dynamic TestFolder_Fields, dynamic Test_Fields, dynamic DesignStep_Fields, dynamic TestConfig_Fields, dynamic TestParam_Fields, string fieldName) {

            // The trace line is built before the try block, so a failure inside the LogFields
            // calls is not passed to the UI error handlers below.
            _logger.Trace(string.Format("TestParams_FieldChange::TestFolder_Fields({0})  Test_Fields({1})  DesignStep_Fields({2})  TestConfig_Fields({3})  TestParam_Fields({4})  fieldName({5})",
                new object[] { ObjectExtensions.LogFields(TestFolder_Fields), ObjectExtensions.LogFields(Test_Fields), ObjectExtensions.LogFields(DesignStep_Fields), ObjectExtensions.LogFields(TestConfig_Fields), ObjectExtensions.LogFields(TestParam_Fields), Log4NetExtensions.LogParam(fieldName) }));

            // The order of steps matters. The entity context must be set up from the tree nodes
            // before local variables are reset, and both must happen before the field-change rules
            // run. Post-processing only runs if every earlier step succeeds.
            try {

                // These values are filled only by SetupTestFields through out parameters. The
                // folder node is not passed to it, so only the test, design step, config and param
                // nodes decide the context.
                string testParamId;
                string testConfigId;
                string designStepId;
                string testId;

                SetupTestFields(Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields,
                    out testId, out designStepId, out testConfigId, out testParamId);

                // Setup Test fields
                this.almContext.TestSystemEntitySupport.AlmOtaTestSetup(testId, designStepId,
                    testConfigId, testParamId);

                // Reset local variables at the end of service or UI Action (Execution finished)
                TestRulesetEntity.RulesetContext.ResetLocalVariables();

                // Do Field Change
                this.almContext.TestSystemEntitySupport.FieldChange(fieldName);
                // Pull Fields again on Virtual UI
                this.UpdateTestFieldsCollections("TestParam");

                // Finish operations
                IntegrationHelper.DoPostProcessing(this.almContext);
            } catch (UIActionResponseException e) {
                // A UIActionResponseException is caught first because it is a response that rule
                // logic meant for the UI, not a fault. Any other exception falls through to the
                // generic handler below.
                AlmIntegrationHelper.HandleUIActionResponseException(e);
            } catch (System.Exception e) {
                // The changed field name goes into the message, so a failure from one field can be
                // told apart from others in the error report.
                AlmIntegrationHelper.HandleException(e, "Unexpected Error", "TestParams_FieldChange failed to change <" + fieldName + ">");
            }
        }

        /// <summary>
        /// Method responsible to support the creation of a new TestParam
        /// </summary>
        /// <param name="TestFolder_Fields">JSON containing data from TestFolder Ruleset Folder Tree node</param>
        /// <param name="Test_Fields">JSON containing data from Test Ruleset Folder Tree node</param>
        /// <param name="DesignStep_Fields">JSON containing data from DesignStep Ruleset Folder Tree node</param>
        /// <param name="TestConfig_Fields">JSON containing data from TestConfig Ruleset Folder Tree node</param>
        /// <param name="TestParam_Fields">JSON containing data from TestParam Ruleset Folder Tree node</param>
        [FieldsParameter("TestFolder_Fields,Test_Fields,DesignStep_Fields,TestConfig_Fields,TestParam_Fields")]
        public void TestParams_New(dynamic TestFolder_Fields, dynamic Test_Fields, dynamic DesignStep_Fields, dynamic TestConfig_Fields, dynamic TestParam_Fields) {

            // log
            _logger.Trace(string.Format("TestParams_New::TestFolder_Fields({0})  Test_Fields({1})  DesignStep_Fields({2})  TestConfig_Fields({3})  TestParam_Fields({4})",
                new object[] { ObjectExtensions.LogFields(TestFolder_Fields), ObjectExtensions.LogFields(Test_Fields), ObjectExtensions.LogFields(DesignStep_Fields), ObjectExtensions.LogFields(TestConfig_Fields), ObjectExtensions.LogFields(TestParam_Fields) }));

            // The steps run in the same order as in TestParams_FieldChange: set up the context,
            // reset local variables, run the new-item logic, refresh the field lists, then
            // post-process.
            try {

                string testParamId;
                string testConfigId;
                string designStepId;
                string testId;

                SetupTestFields(Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields,
                    out testId, out designStepId, out testConfigId, out testParamId);

                // Setup Test fields
                this.almContext.TestSystemEntitySupport.AlmOtaTestSetup(testId, designStepId,
                    testConfigId, testParamId);

                // Reset local variables at the end of service or UI Action (Execution finished)
                TestRulesetEntity.RulesetContext.ResetLocalVariables();

                // New
                this.almContext.TestSystemEntitySupport.New("TestParam");
                // The New call changes which fields the TestParam node holds, so the virtual field
                // lists are pulled again before post-processing; otherwise the UI would keep
                // showing the field set from before the item was created.
                this.UpdateTestFieldsCollections("TestParam");

                // Finish operations
                IntegrationHelper.DoPostProcessing(this.almContext);
            } catch (UIActionResponseException e) {
                AlmIntegrationHelper.HandleUIActionResponseException(e);
            } catch (System.Exception e) {
                // No field name is available here, so the message names only the operation that
                // failed.
                AlmIntegrationHelper.HandleException(e, "Unexpected Error", "TestParams_New Failed");
            }
        }

        #endregion
    }
}
