namespace Telsatra.AgiliProve.ALM.Integration.Service
{
    using System;
    using log4net;

    using Telsatra.Analyzer.Log;
    using Telsatra.AgiliProve.Core.API.Extensions;
    using Telsatra.AgiliProve.ALM.API.Ruleset;
    using Telsatra.AgiliProve.Core.API.Exceptions;
    using Telsatra.AgiliProve.ALM.Integration.Helpers;

    using Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service;
    using Telsatra.AgiliProve.Core.API.Interfaces.System;

    using Telsatra.AgiliProve.ALM.API.Interfaces;

    public partial class EntTestPlan : IEntTestPlan, IVirtualFieldSupport
    {
        /// <summary>
        /// The attribute lists the five parameter names in the same order as the signature; keep
        /// them in step if a parameter is added, removed or renamed.
        /// </summary>
        [FieldsParameter("TestFolder_Fields,Test_Fields,DesignStep_Fields,TestConfig_Fields,TestParam_Fields")]
        public bool TestFolder_CanDelete(object TestFolder_Fields, object Test_Fields, object DesignStep_Fields, object TestConfig_Fields, object TestParam_Fields)
        {
            // Every argument is passed through LogFields before the try block, so anything that
            // call throws here is not reported through AlmIntegrationHelper.
            _logger.Trace(string.Format("TestFolder_CanDelete::TestFolder_Fields({0})  Test_Fields({1})  DesignStep_Fields({2})  TestConfig_Fields({3})  TestParam_Fields({4})"
                , TestFolder_Fields.LogFields() , Test_Fields.LogFields() , DesignStep_Fields.LogFields() , TestConfig_Fields.LogFields() , TestParam_Fields.LogFields()));

            try
            {
                string testFolderId = null;
                SetupTestFolderFields(TestFolder_Fields, out testFolderId);
                // The folder setup must come after SetupTestFolderFields, which supplies the folder
                // id through its out parameter; null is only the starting value.
                almContext.TestSystemEntitySupport.AlmOtaTestFolderSetup(testFolderId, false);
                // Some rules cache can exist. We reset the cache into Ruleset because otherwise the information in Ruleset's log could be not updated
                TestRulesetEntity.RulesetContext.ResetLocalVariables();
                // The verdict is captured here but returned only after the field collections are
                // refreshed and post-processing runs, so those steps happen on the allow and the
                // deny path alike.
                bool canDelete = almContext.TestSystemEntitySupport.CanDelete("TestFolder");
                // This function can call external functions. For this reason we must to control if the fields changed there was updated in All "Set" before use it. 
                UpdateTestFieldsCollections("TestFolder");
                IntegrationHelper.DoPostProcessing(almContext);
                return canDelete;
            }
            catch (UIActionResponseException e)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(e);
                // A UI action response also denies the delete: every failure path returns false,
                // so a folder is deletable only when CanDelete itself returned true.
                return false;
            }
            catch (Exception e)
            {
                AlmIntegrationHelper.HandleException(e, "Unexpected Error", "TestFolder_CanDelete Failed");
                return false;
            }
        }

        [FieldsParameter("TestFolder_Fields,Test_Fields,DesignStep_Fields,TestConfig_Fields,TestParam_Fields")]
        public void TestFolder_AfterPost(object TestFolder_Fields, object Test_Fields, object DesignStep_Fields, object TestConfig_Fields, object TestParam_Fields)
        {
            _logger.Trace(string.Format("TestFolder_AfterPost::TestFolder_Fields({0})  Test_Fields({1})  DesignStep_Fields({2})  TestConfig_Fields({3})  TestParam_Fields({4})"
                , TestFolder_Fields.LogFields() , Test_Fields.LogFields() , DesignStep_Fields.LogFields() , TestConfig_Fields.LogFields() , TestParam_Fields.LogFields()));

            try
            {
                string testFolderId = null;
                SetupTestFolderFields(TestFolder_Fields, out testFolderId);
                almContext.TestSystemEntitySupport.AlmOtaTestFolderSetup(testFolderId, false);
                // Some rules cache can exist. We reset the cache into Ruleset because otherwise the information in Ruleset's log could be not updated
                TestRulesetEntity.RulesetContext.ResetLocalVariables();
                // Unlike CanDelete, this has no result to hand back, so both catch blocks only
                // report the failure and the event then ends normally.
                almContext.TestSystemEntitySupport.AfterPost("TestFolder");
                // This function can call external functions. For this reason we must to control if the fields changed there was updated in All "Set" before use it. 
                UpdateTestFieldsCollections("TestFolder");
                IntegrationHelper.DoPostProcessing(almContext);
            }
            catch (UIActionResponseException e)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(e);
            }
            catch (Exception e)
            {
                AlmIntegrationHelper.HandleException(e, "Unexpected Error", "TestFolder_AfterPost Failed");
            }
        }
    }
}
