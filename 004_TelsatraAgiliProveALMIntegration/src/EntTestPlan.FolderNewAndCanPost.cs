/*
 * Handles two events for a test folder: creating a new one and checking whether it can be posted.
 * Both methods log all five field sets, read the folder fields to get its id, set up the OTA
 * folder with that id, clear the ruleset's local variables, run the entity-support step, refresh
 * the test field collections and run post-processing, in that order. UI action response exceptions
 * and any other exception are passed to helper handlers, and the CanPost variant then returns
 * false.
 */
using Telsatra.AgiliProve.ALM.API;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service;
using Telsatra.AgiliProve.ALM.Data;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.Analyzer.Log;
using System;
using static Telsatra.AgiliProve.ALM.Integration.Helpers.IntegrationHelper;

namespace Telsatra.AgiliProve.ALM.Integration.Service
{
    public partial class EntTestPlan : IEntTestPlan, IVirtualFieldSupport
    {
        #region New Methods

        /// <summary>
        /// Only TestFolder_Fields feeds the logic here; the other four field sets are just written
        /// to the trace log.
        /// </summary>
        [Analyzer.Log.FieldsParameter("TestFolder_Fields,Test_Fields,DesignStep_Fields,TestConfig_Fields,TestParam_Fields")]
        public void TestFolder_New(object TestFolder_Fields, object Test_Fields, object DesignStep_Fields, object TestConfig_Fields, object TestParam_Fields)
        {
         _logger.Trace(string.Format("TestFolder_New::TestFolder_Fields({0})  Test_Fields({1})  DesignStep_Fields({2})  TestConfig_Fields({3})  TestParam_Fields({4})",
             TestFolder_Fields.LogFields(),
             Test_Fields.LogFields(),
             DesignStep_Fields.LogFields(),
             TestConfig_Fields.LogFields(),
             TestParam_Fields.LogFields()));
         try
         {
            SetupTestFolderFields(TestFolder_Fields, out var testFolderId);
            // The folder id must be set before the rule step runs. It comes from
            // SetupTestFolderFields, so this call has to stay after it.
            almContext.TestSystemEntitySupport.AlmOtaTestFolderSetup(testFolderId, false);
            // Reset before the New step so that step starts without local variables left by an
            // earlier call.
            TestRulesetEntity.RulesetContext.ResetLocalVariables();
            almContext.TestSystemEntitySupport.New("TestFolder");

            UpdateTestFieldsCollections("TestFolder"); // FORCE UP THE FIELD PROPERTIES FROM THE EXISTING VALUES.

            // Comes last so post-processing works on the field collections just refreshed.
            Helpers.IntegrationHelper.DoPostProcessing(this.almContext);
         }
         catch (UIActionResponseException e)
         {
             AlmIntegrationHelper.HandleUIActionResponseException(e);
         }
         catch (Exception ex)
         {
             // Any failure other than a UI action response is reported under this generic caption
             // and message.
             AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "TestFolder_New Failed");
         }
        }
        #endregion New

        #region CanPost Methods

        [Analyzer.Log.FieldsParameter("TestFolder_Fields,Test_Fields,DesignStep_Fields,TestConfig_Fields,TestParam_Fields")]
        public bool TestFolder_CanPost(object TestFolder_Fields, object Test_Fields, object DesignStep_Fields, object TestConfig_Fields, object TestParam_Fields)
        {
            _logger.Trace(string.Format("TestFolder_CanPost::TestFolder_Fields({0})  Test_Fields({1})  DesignStep_Fields({2})  TestConfig_Fields({3})  TestParam_Fields({4})",
             TestFolder_Fields.LogFields(),
             Test_Fields.LogFields(),
             DesignStep_Fields.LogFields(),
             TestConfig_Fields.LogFields(),
             TestParam_Fields.LogFields()));
            try
            {
                // Same setup order as TestFolder_New: the id from this call is needed by the OTA
                // folder setup on the next line.
                SetupTestFolderFields(TestFolder_Fields, out var testFolderId);
                almContext.TestSystemEntitySupport.AlmOtaTestFolderSetup(testFolderId, false);
                this.TestRulesetEntity.RulesetContext.ResetLocalVariables();
                // The answer is kept before the refresh and post-processing, so those steps run
                // whether it is true or false and do not change it.
                var result = almContext.TestSystemEntitySupport.CanPost("TestFolder");
                UpdateTestFieldsCollections("TestFolder"); // FORCE UP THE FIELD PROPERTIES FROM THE EXISTING VALUES.
                Helpers.IntegrationHelper.DoPostProcessing(this.almContext);
                return result;
            }
            catch (UIActionResponseException e)
            {
               AlmIntegrationHelper.HandleUIActionResponseException(e);
               // If the handler returns, a failed check is reported to the caller as "cannot
               // post".
               return false;
            }
            catch (Exception ex)
            {
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "TestFolder_CanPost Failed");
                return false;
            }
        }
        #endregion CanPost
    }
}
