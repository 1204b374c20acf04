/*
 * Handles four test lab folder events (new, can-post, can-delete and after-post), and every
 * handler runs the same steps. It reads the folder id from the folder fields and sets up that
 * folder in the system entity support. It then clears the ruleset's local variables, fires the
 * matching "TestLabFolder" event and writes the results back to the field collections before
 * post-processing. Because almContext and the ruleset context are shared, each call rebuilds this
 * state before its event. Exceptions are passed to helpers and never rethrown, and the bool
 * handlers return false when anything throws.
 */
using log4net;
using Telsatra.AgiliProve.ALM.Integration.ClientDialog;
using Telsatra.AgiliProve.ALM.Integration.Helpers;
using Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Ruleset;
using Telsatra.AgiliProve.Core.API.Exceptions;
using System;
using Telsatra.AgiliProve.Core.API.Interfaces.System;
using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.Core.API.Extensions;

namespace Telsatra.AgiliProve.ALM.Integration.Service
{
    partial class EntTestSet : 
        IEntTestSet,
        IVirtualFieldSupport
    {
        [FieldsParameter("TestLabFolder_Fields,TestSet_Fields,TSTest_Fields")]
        public void TestLabFolder_New(object TestLabFolder_Fields, object TestSet_Fields, object TSTest_Fields)
        {
            // string.Format is evaluated before Trace is called, so LogFields runs on all three
            // collections even when trace output is off; in these methods TestSet_Fields and
            // TSTest_Fields are used only here.
            _logger.Trace(string.Format("TestLabFolder_New::TestLabFolder_Fields({0})  TestSet_Fields({1})  TSTest_Fields({2})", TestLabFolder_Fields.LogFields(), TestSet_Fields.LogFields(), TSTest_Fields.LogFields()));
            try
            {
                string testSetFolderId = null;
                // Loads the folder's fields and reads the folder id passed to the ruleset setup.
                // This must happen before the ruleset event runs, so the rules see the current
                // folder and not the previous one.
                SetupTestLabFolderFields(TestLabFolder_Fields, out testSetFolderId);
                // Setup uses the id that SetupTestLabFolderFields just read, so it must follow
                // that call.
                almContext.TestSetSystemEntitySupport.AlmOtaTestLabFolderSetup(testSetFolderId, false);
                // Clears values that an earlier rules run left in the shared ruleset context, so
                // this event starts without them.
                TestSetRulesetEntity.RulesetContext.ResetLocalVariables();
                almContext.TestSetSystemEntitySupport.New("TestLabFolder");
                // Runs after the event so that field changes made by the rules reach the caller's
                // collections.
                UpdateTestLabFieldsCollections("TestLabFolder");

                // Comes last in the try block, so it is skipped whenever the event or the
                // write-back throws.
                IntegrationHelper.DoPostProcessing(almContext);
            }
            catch (UIActionResponseException ex)
            {
                // The exception is handled here and not rethrown, so the caller sees a normal
                // return.
                AlmIntegrationHelper.HandleUIActionResponseException(ex);
            }
            catch (Exception ex)
            {
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "TestLabFolder_New Failed");
            }
        }

        [FieldsParameter("TestLabFolder_Fields,TestSet_Fields,TSTest_Fields")]
        public bool TestLabFolder_CanPost(object TestLabFolder_Fields, object TestSet_Fields, object TSTest_Fields)
        {
            _logger.Trace(string.Format("TestLabFolder_CanPost::TestLabFolder_Fields({0})  TestSet_Fields({1})  TSTest_Fields({2})", TestLabFolder_Fields.LogFields(), TestSet_Fields.LogFields(), TSTest_Fields.LogFields()));
            try
            {
                string testSetFolderId = null;
                SetupTestLabFolderFields(TestLabFolder_Fields, out testSetFolderId);
                almContext.TestSetSystemEntitySupport.AlmOtaTestLabFolderSetup(testSetFolderId, false);
                TestSetRulesetEntity.RulesetContext.ResetLocalVariables();
                // The result is stored first so that the write-back and post-processing still run
                // before it is returned.
                bool testLabFolder_CanPost = almContext.TestSetSystemEntitySupport.CanPost("TestLabFolder");
                UpdateTestLabFieldsCollections("TestLabFolder");

                IntegrationHelper.DoPostProcessing(almContext);
                return testLabFolder_CanPost;
            }
            catch (UIActionResponseException ex)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(ex);
                // A failure counts as a refusal: the caller is told the folder cannot be posted.
                return false;
            }
            catch (Exception ex)
            {
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "TestLabFolder_CanPost Failed");
                return false;
            }
        }

        [FieldsParameter("TestLabFolder_Fields,TestSet_Fields,TSTest_Fields")]
        public bool TestLabFolder_CanDelete(object TestLabFolder_Fields, object TestSet_Fields, object TSTest_Fields)
        {
            _logger.Trace(string.Format("TestLabFolder_CanDelete::TestLabFolder_Fields({0})  TestSet_Fields({1})  TSTest_Fields({2})", TestLabFolder_Fields.LogFields(), TestSet_Fields.LogFields(), TSTest_Fields.LogFields()));
            try
            {
                string testSetFolderId = null;
                SetupTestLabFolderFields(TestLabFolder_Fields, out testSetFolderId);
                almContext.TestSetSystemEntitySupport.AlmOtaTestLabFolderSetup(testSetFolderId, false);
                TestSetRulesetEntity.RulesetContext.ResetLocalVariables();
                // This follows the same order as the can-post handler, and only the ruleset event
                // differs.
                bool testLabFolder_CanDelete = almContext.TestSetSystemEntitySupport.CanDelete("TestLabFolder");
                UpdateTestLabFieldsCollections("TestLabFolder");

                IntegrationHelper.DoPostProcessing(almContext);
                return testLabFolder_CanDelete;
            }
            catch (UIActionResponseException ex)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(ex);
                // As with can-post, any handled exception turns into a refusal to delete.
                return false;
            }
            catch (Exception ex)
            {
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "TestLabFolder_CanDelete Failed");
                return false;
            }
        }

        [FieldsParameter("TestLabFolder_Fields,TestSet_Fields,TSTest_Fields")]
        public void TestLabFolder_AfterPost(object TestLabFolder_Fields, object TestSet_Fields, object TSTest_Fields)
        {
            _logger.Trace(string.Format("TestLabFolder_AfterPost::TestLabFolder_Fields({0})  TestSet_Fields({1})  TSTest_Fields({2})", TestLabFolder_Fields.LogFields(), TestSet_Fields.LogFields(), TSTest_Fields.LogFields()));
            try
            {
                string testSetFolderId = null;
                SetupTestLabFolderFields(TestLabFolder_Fields, out testSetFolderId);
                almContext.TestSetSystemEntitySupport.AlmOtaTestLabFolderSetup(testSetFolderId, false);
                TestSetRulesetEntity.RulesetContext.ResetLocalVariables();
                // No result is returned here; any effect of the rules reaches the caller only
                // through the write-back below.
                almContext.TestSetSystemEntitySupport.AfterPost("TestLabFolder");
                UpdateTestLabFieldsCollections("TestLabFolder");

                IntegrationHelper.DoPostProcessing(almContext);
            }
            catch (UIActionResponseException ex)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(ex);
            }
            catch (Exception ex)
            {
                // The after-post handler has no return value to signal failure, so the exception
                // handler is the only report of one.
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "TestLabFolder_AfterPost Failed");
            }
        }
    }
}
