/*
 * Handles three test set events: creating a test set, and answering whether one may be posted or
 * deleted. Each handler follows the same path. It traces the three field sets and reads the test
 * set and test instance ids from the fields. It then prepares the ruleset entity with those ids,
 * resets rule local variables, makes its one entity-support call, and finishes by updating the
 * test lab field collections and running post-processing. An exception skips the remaining steps
 * and goes to a helper, and the two query methods then answer false.
 */
using log4net;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service;
using Telsatra.AgiliProve.ALM.API.Ruleset;
using Telsatra.AgiliProve.ALM.Integration.Helpers;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Interfaces.System;
using Telsatra.Analyzer.Log;
using System;

namespace Telsatra.AgiliProve.ALM.Integration.Service
{
    internal partial class EntTestSet : IEntTestSet, IVirtualFieldSupport
    {
        /// <summary>
        /// The attribute lists the three dynamic parameters in one comma-separated string, in the
        /// same order as the signature; the other two handlers carry the same list.
        /// </summary>
        [FieldsParameter("TestLabFolder_Fields,TestSet_Fields,TSTest_Fields")]
        public void TestSet_New(dynamic TestLabFolder_Fields, dynamic TestSet_Fields, dynamic TSTest_Fields)
        {
            // The trace is written before any other work, so the inputs are logged even when a
            // later step throws.
            _logger.Trace($"TestSet_New::TestLabFolder_Fields({ObjectExtensions.LogFields(TestLabFolder_Fields)})  TestSet_Fields({ObjectExtensions.LogFields(TestSet_Fields)})  TSTest_Fields({ObjectExtensions.LogFields(TSTest_Fields)})");

            try
            {
                string testSetId = null;
                string tsTestId = null;

                // The ids must be loaded first, because the rules entity is prepared from them
                // on the next line.
                SetupTestSetFields(TestSet_Fields, TSTest_Fields, out testSetId, out tsTestId);

                ((ITestSetSystemEntitySupport)TestSetRulesetEntity.SystemEntitySupport).AlmOtaTestSetSetup(testSetId, tsTestId, false);

                // Runs after the entity setup and before the ruleset call, the same order used in
                // the other two handlers.
                almContext.RulesetContext.ResetLocalVariables();

                almContext.TestSetSystemEntitySupport.New("TestSet");

                // Gets the same "TestSet" name as the ruleset call, and runs only if that call
                // returned without throwing.
                UpdateTestLabFieldsCollections("TestSet");

                // Post-processing is on the success path only; an exception in any earlier step
                // skips it.
                IntegrationHelper.DoPostProcessing(almContext);
            }
            catch (UIActionResponseException ex)
            {
                // This catch must stay above the general one, because C# rejects a more specific
                // catch placed after a catch of Exception.
                AlmIntegrationHelper.HandleUIActionResponseException(ex);
            }
            catch (Exception ex)
            {
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "TestSet_New Failed");
            }
        }

        [FieldsParameter("TestLabFolder_Fields,TestSet_Fields,TSTest_Fields")]
        public bool TestSet_CanPost(dynamic TestLabFolder_Fields, dynamic TestSet_Fields, dynamic TSTest_Fields)
        {
            _logger.Trace($"TestSet_CanPost::TestLabFolder_Fields({ObjectExtensions.LogFields(TestLabFolder_Fields)})  TestSet_Fields({ObjectExtensions.LogFields(TestSet_Fields)})  TSTest_Fields({ObjectExtensions.LogFields(TSTest_Fields)})");

            try
            {
                string testSetId = null;
                string tsTestId = null;

                SetupTestSetFields(TestSet_Fields, TSTest_Fields, out testSetId, out tsTestId);

                ((ITestSetSystemEntitySupport)TestSetRulesetEntity.SystemEntitySupport).AlmOtaTestSetSetup(testSetId, tsTestId, false);

                almContext.RulesetContext.ResetLocalVariables();

                // The answer is held here while the collections update and post-processing still
                // run before it is returned.
                bool result = almContext.TestSetSystemEntitySupport.CanPost("TestSet");

                UpdateTestLabFieldsCollections("TestSet");

                IntegrationHelper.DoPostProcessing(almContext);

                return result;
            }
            catch (UIActionResponseException ex)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(ex);
                // If the helper returns, the caller gets false, so a failure looks the same as a
                // refusal to post.
                return false;
            }
            catch (Exception ex)
            {
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "TestSet_CanPost Failed");
                return false;
            }
        }

        [FieldsParameter("TestLabFolder_Fields,TestSet_Fields,TSTest_Fields")]
        public bool TestSet_CanDelete(dynamic TestLabFolder_Fields, dynamic TestSet_Fields, dynamic TSTest_Fields)
        {
            _logger.Trace($"TestSet_CanDelete::TestLabFolder_Fields({ObjectExtensions.LogFields(TestLabFolder_Fields)})  TestSet_Fields({ObjectExtensions.LogFields(TestSet_Fields)})  TSTest_Fields({ObjectExtensions.LogFields(TSTest_Fields)})");

            try
            {
                string testSetId = null;
                string tsTestId = null;

                SetupTestSetFields(TestSet_Fields, TSTest_Fields, out testSetId, out tsTestId);

                ((ITestSetSystemEntitySupport)TestSetRulesetEntity.SystemEntitySupport).AlmOtaTestSetSetup(testSetId, tsTestId, false);

                almContext.RulesetContext.ResetLocalVariables();

                bool result = almContext.TestSetSystemEntitySupport.CanDelete("TestSet");

                UpdateTestLabFieldsCollections("TestSet");

                IntegrationHelper.DoPostProcessing(almContext);

                return result;
            }
            catch (UIActionResponseException ex)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(ex);
                // As in TestSet_CanPost, an error is reported to the caller as deletion not being
                // allowed.
                return false;
            }
            catch (Exception ex)
            {
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "TestSet_CanDelete Failed");
                return false;
            }
        }
    }
}
