/*
 * Handles three TSTest events (new, can-post, can-delete) by running the matching ruleset action
 * for "TSTest" through the shared almContext. Each method logs its three dynamic field
 * collections, loads the test set and test fields to read their ids, and sets up the test set for
 * those ids. It then resets ruleset local variables, runs the action, updates the test lab field
 * collections and post-processes the context, in that order. Exceptions go to helpers, with UI
 * action responses handled apart from all others, and the boolean checks return false whenever an
 * exception is caught.
 */
using Telsatra.AgiliProve.ALM.API;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service;
using Telsatra.AgiliProve.ALM.API.Ruleset;
using Telsatra.AgiliProve.ALM.Integration.Helpers;
using Telsatra.AgiliProve.Core.API;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Interfaces.System;
using Telsatra.AgiliProve.Core.Ruleset;
using Telsatra.Analyzer.Log;
using System;

namespace Telsatra.AgiliProve.ALM.Integration.Service
{
    internal partial class EntTestSet : IEntTestSet, IVirtualFieldSupport
    {
        /// <summary>
        /// Runs the ruleset New action for a TSTest; TestLabFolder_Fields is used only in the trace
        /// message.
        /// </summary>
        [FieldsParameter("TestLabFolder_Fields,TestSet_Fields,TSTest_Fields")]
        public void TSTest_New(dynamic TestLabFolder_Fields, dynamic TestSet_Fields, dynamic TSTest_Fields)
        {
            // Casting each dynamic LogFields result to object lets string.Format bind at compile
            // time instead of through the dynamic binder.
            _logger.Trace(string.Format("TSTest_New::TestLabFolder_Fields({0})  TestSet_Fields({1})  TSTest_Fields({2})", (object)ObjectExtensions.LogFields(TestLabFolder_Fields), (object)ObjectExtensions.LogFields(TestSet_Fields), (object)ObjectExtensions.LogFields(TSTest_Fields)));
            try
            {
                // The test set and test fields must be loaded and the ids read before the
                // setup call below, which uses these ids.
                SetupTestSetFields(TestSet_Fields, TSTest_Fields, out string testSetId, out string tsTestId);
                ((ITestSetSystemEntitySupport)TestSetRulesetEntity.SystemEntitySupport).AlmOtaTestSetSetup(testSetId, tsTestId, false);

                // Local variables are reset after the setup and before the action, so the action
                // starts with none left from an earlier ruleset call.
                almContext.RulesetContext.ResetLocalVariables();

                almContext.TestSetSystemEntitySupport.New("TSTest");

                // Field collections are updated before post-processing, so post-processing sees
                // the values the action left.
                UpdateTestLabFieldsCollections("TSTest");
                IntegrationHelper.DoPostProcessing(almContext);
            }
            catch (UIActionResponseException uiEx)
            {
                // This catch must precede the general Exception catch, since C# rejects a more
                // specific catch placed after a broader one.
                AlmIntegrationHelper.HandleUIActionResponseException(uiEx);
            }
            catch (Exception e)
            {
                AlmIntegrationHelper.HandleException(e, "Unexpected Error", "TSTest_New Failed");
            }
        }

        /// <summary>
        /// Returns the ruleset's verdict on posting the TSTest, or false if any exception is
        /// caught.
        /// </summary>
        [FieldsParameter("TestLabFolder_Fields,TestSet_Fields,TSTest_Fields")]
        public bool TSTest_CanPost(dynamic TestLabFolder_Fields, dynamic TestSet_Fields, dynamic TSTest_Fields)
        {
            _logger.Trace(string.Format("TSTest_CanPost::TestLabFolder_Fields({0})  TestSet_Fields({1})  TSTest_Fields({2})", (object)ObjectExtensions.LogFields(TestLabFolder_Fields), (object)ObjectExtensions.LogFields(TestSet_Fields), (object)ObjectExtensions.LogFields(TSTest_Fields)));
            try
            {
                SetupTestSetFields(TestSet_Fields, TSTest_Fields, out string testSetId, out string tsTestId);
                ((ITestSetSystemEntitySupport)TestSetRulesetEntity.SystemEntitySupport).AlmOtaTestSetSetup(testSetId, tsTestId, false);

                almContext.RulesetContext.ResetLocalVariables();

                // The verdict is held in result so that the field update and post-processing still
                // run before it is returned.
                bool result = almContext.TestSetSystemEntitySupport.CanPost("TSTest");

                UpdateTestLabFieldsCollections("TSTest");
                IntegrationHelper.DoPostProcessing(almContext);

                return result;
            }
            catch (UIActionResponseException uiEx)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(uiEx);
                // After the UI response is handled, the method reports false rather than
                // rethrowing.
                return false;
            }
            catch (Exception e)
            {
                AlmIntegrationHelper.HandleException(e, "Unexpected Error", "TSTest_CanPost Failed");
                return false;
            }
        }

        /// <summary>
        /// Same sequence as TSTest_CanPost, but asks the ruleset whether the TSTest may be deleted.
        /// </summary>
        [FieldsParameter("TestLabFolder_Fields,TestSet_Fields,TSTest_Fields")]
        public bool TSTest_CanDelete(dynamic TestLabFolder_Fields, dynamic TestSet_Fields, dynamic TSTest_Fields)
        {
            _logger.Trace(string.Format("TSTest_CanDelete::TestLabFolder_Fields({0})  TestSet_Fields({1})  TSTest_Fields({2})", (object)ObjectExtensions.LogFields(TestLabFolder_Fields), (object)ObjectExtensions.LogFields(TestSet_Fields), (object)ObjectExtensions.LogFields(TSTest_Fields)));
            try
            {
                SetupTestSetFields(TestSet_Fields, TSTest_Fields, out string testSetId, out string tsTestId);
                ((ITestSetSystemEntitySupport)TestSetRulesetEntity.SystemEntitySupport).AlmOtaTestSetSetup(testSetId, tsTestId, false);

                almContext.RulesetContext.ResetLocalVariables();

                // A ruleset answer of false is returned as is, with the same field update and
                // post-processing as a true answer.
                bool result = almContext.TestSetSystemEntitySupport.CanDelete("TSTest");

                UpdateTestLabFieldsCollections("TSTest");
                IntegrationHelper.DoPostProcessing(almContext);

                return result;
            }
            catch (UIActionResponseException uiEx)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(uiEx);
                return false;
            }
            catch (Exception e)
            {
                // Any other failure is reported with a "TSTest_CanDelete Failed" message, and the
                // method then returns false.
                AlmIntegrationHelper.HandleException(e, "Unexpected Error", "TSTest_CanDelete Failed");
                return false;
            }
        }
    }
}
