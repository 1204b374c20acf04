/*
 * Handles test-plan callbacks from the ALM client: after a test parameter is posted, when a named
 * dialog opens or closes, and a generic call. The post and dialog handlers follow the same path.
 * They log their inputs, turn the dynamic field sets into ids, set up the OTA test or folder
 * context, and reset ruleset local variables. They then forward the event to the entity support
 * and refresh the matching field collections. The isNewTestDialog, isDefectForward and isFolder
 * flags are shared with the rest of the class. Exceptions go to AlmIntegrationHelper instead of
 * escaping to the caller.
 */
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service;
using Telsatra.AgiliProve.ALM.Integration.Helpers;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.Ruleset;
using Telsatra.Analyzer.Log;
using log4net;
using System;

namespace Telsatra.AgiliProve.ALM.Integration.Service
{
    public partial class EntTestPlan : IEntTestPlan, IVirtualFieldSupport
    {
        /// <summary>
        /// The attribute lists the same five field-set names as the parameters, in the same order.
        /// </summary>
        [FieldsParameter("TestFolder_Fields,Test_Fields,DesignStep_Fields,TestConfig_Fields,TestParam_Fields")]
        public void TestParams_AfterPost(dynamic TestFolder_Fields, dynamic Test_Fields, dynamic DesignStep_Fields, dynamic TestConfig_Fields, dynamic TestParam_Fields)
        {
            _logger.Trace($"TestParams_AfterPost::TestFolder_Fields({ObjectExtensions.LogFields(TestFolder_Fields)})  Test_Fields({ObjectExtensions.LogFields(Test_Fields)})  DesignStep_Fields({ObjectExtensions.LogFields(DesignStep_Fields)})  TestConfig_Fields({ObjectExtensions.LogFields(TestConfig_Fields)})  TestParam_Fields({ObjectExtensions.LogFields(TestParam_Fields)})");
            try
            {
                string testId = null;
                string designStepId = null;
                string testConfigId = null;
                string testParamId = null;
                // The four ids are taken from the field sets and passed straight to
                // AlmOtaTestSetup.
                SetupTestFields(Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields, out testId, out designStepId, out testConfigId, out testParamId);
                almContext.TestSystemEntitySupport.AlmOtaTestSetup(testId, designStepId, testConfigId, testParamId, false);
                // Local variables are cleared before AfterPost runs, so rules triggered by the
                // post start without values left from an earlier event.
                TestRulesetEntity.RulesetContext.ResetLocalVariables();
                almContext.TestSystemEntitySupport.AfterPost("TestParam");
                // The TestParam collections are refreshed before post-processing runs on the
                // context.
                UpdateTestFieldsCollections("TestParam");
                IntegrationHelper.DoPostProcessing(almContext);
            }
            catch (UIActionResponseException ex)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(ex);
            }
            catch (Exception ex)
            {
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "TestParams_AfterPost Failed");
            }
        }

        [FieldsParameter("TestFolder_Fields,Test_Fields,DesignStep_Fields,TestConfig_Fields,TestParam_Fields")]
        public void DialogBox(dynamic TestFolder_Fields, dynamic Test_Fields, dynamic DesignStep_Fields, dynamic TestConfig_Fields, dynamic TestParam_Fields, string name, bool isOpen)
        {
            _logger.Trace($"DialogBox::TestFolder_Fields({ObjectExtensions.LogFields(TestFolder_Fields)})  Test_Fields({ObjectExtensions.LogFields(Test_Fields)})  DesignStep_Fields({ObjectExtensions.LogFields(DesignStep_Fields)})  TestConfig_Fields({ObjectExtensions.LogFields(TestConfig_Fields)})  TestParam_Fields({ObjectExtensions.LogFields(TestParam_Fields)})  name({name.LogParam()})  isOpen({isOpen.LogParam()})");
            try
            {
                // The comparisons are exact and case-sensitive. A null name throws here and ends
                // up in the general Exception handler.
                if (name.Equals("New Test"))
                {
                    // The flag follows the New Test dialog: true while it is open, false once it
                    // closes.
                    isNewTestDialog = isOpen;
                }
                if (name.Equals("Bug Details") || name.Equals("New Bug"))
                {
                    // The flag is true while either bug dialog is open and false on close. It is
                    // only set here, not read.
                    isDefectForward = isOpen;
                }
                // Example: with isFolder true and the New Test dialog opening, isNewTestDialog is
                // true, so the test branch runs instead of the folder branch.
                if (isFolder && !isNewTestDialog)
                {
                    //target folder, dont save
                    string testFolderId = null;
                    SetupTestFolderFields(TestFolder_Fields, out testFolderId);
                    almContext.TestSystemEntitySupport.AlmOtaTestFolderSetup(testFolderId, false);
                }
                else
                {
                    string testId = null;
                    string designStepId = null;
                    string testConfigId = null;
                    string testParamId = null;
                    SetupTestFields(Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields, out testId, out designStepId, out testConfigId, out testParamId);
                    almContext.TestSystemEntitySupport.AlmOtaTestSetup(testId, designStepId, testConfigId, testParamId, false);
                }
                almContext.RulesetContext.ResetLocalVariables();
                almContext.TestSystemEntitySupport.DialogBox(name, isOpen);
                // The condition is checked again so that the refreshed collection, TestFolder or
                // Test, matches the setup branch taken above.
                if (isFolder && !isNewTestDialog)
                {
                    UpdateTestFieldsCollections("TestFolder");
                }
                else
                {
                    UpdateTestFieldsCollections("Test");
                }
            }
            catch (UIActionResponseException ex)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(ex);
            }
            catch (Exception ex)
            {
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "TestPlan DialogBox Failed");
            }
        }

        /// <summary>
        /// GenericCall only logs callName and returns true for any call. It never reads parameters.
        /// </summary>
        public bool GenericCall(string callName, dynamic parameters)
        {
            _logger.Trace($"GenericCall::callName({callName.LogParam()})  parameters(parameters-dynamic)");

            return true;
        }
    }
}
