/*
 * Connects Test Lab UI events for test sets to the ruleset engine. Each handler logs its input and
 * resets ruleset local variables. It then has the test set system entity support run the matching
 * step, and finishes with test lab field updates and post-processing. The handlers that receive
 * field collections first fill the test set fields and ids, then run AlmOtaTestSetSetup, before
 * any rule runs. Every handler catches failures itself: UIActionResponseException and general
 * exceptions go to separate helpers, and the bool handlers then return false.
 */
using log4net;
using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service;
using Telsatra.AgiliProve.ALM.API.Ruleset;
using Telsatra.AgiliProve.ALM.Integration.Helpers;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Interfaces.System;
using System;

namespace Telsatra.AgiliProve.ALM.Integration.Service
{
    /// <summary>
    /// This class contains the entry points for TestSet UI events
    /// </summary>
    partial class EntTestSet : IEntTestSet, IVirtualFieldSupport
    {
        /// <summary>
        /// Called after a Test Set is added in Test Lab
        /// </summary>
        /// <remarks>
        /// see UI Bridge Guide for details
        /// </remarks>
        [FieldsParameter("TestLabFolder_Fields,TestSet_Fields,TSTest_Fields")]
        public void TestSet_AfterPost(dynamic TestLabFolder_Fields, dynamic TestSet_Fields, dynamic TSTest_Fields)
        {
            // The arguments are cast to object because the LogFields results are dynamic, which
            // would otherwise make the whole String.Format call dynamically bound.
            _logger.Trace(String.Format("TestSet_AfterPost::TestLabFolder_Fields({0})  TestSet_Fields({1})  TSTest_Fields({2})", (object)ObjectExtensions.LogFields(TestLabFolder_Fields), (object)ObjectExtensions.LogFields(TestSet_Fields), (object)ObjectExtensions.LogFields(TSTest_Fields)));
            try
            {
                // Both ids start as null and are filled in by SetupTestSetFields through its out
                // parameters.
                String testSetId = null;
                String tsTestId = null;
                // This must run first because it yields the test set and test instance ids
                // that the test-set setup on the next line needs.
                SetupTestSetFields(TestSet_Fields, TSTest_Fields, out testSetId, out tsTestId);
                ((ITestSetSystemEntitySupport)TestSetRulesetEntity.SystemEntitySupport).AlmOtaTestSetSetup(testSetId, tsTestId, false);
                
                // Local variables are reset after the setup and before the AfterPost rules run for
                // this event.
                almContext.RulesetContext.ResetLocalVariables();
                // The rules run first, then UpdateTestLabFieldsCollections("TestSet") and
                // DoPostProcessing, in that order.
                almContext.TestSetSystemEntitySupport.AfterPost("TestSet");
                UpdateTestLabFieldsCollections("TestSet");
                IntegrationHelper.DoPostProcessing(almContext);
            }
            catch (UIActionResponseException exc)
            {
                // This catch must come before the general Exception catch, which would otherwise
                // take UIActionResponseException as well.
                AlmIntegrationHelper.HandleUIActionResponseException(exc);
            }
            catch (Exception exc)
            {
                AlmIntegrationHelper.HandleException(exc, "Unexpected Error", "TestSet_AfterPost Failed");
            }
        }
        /// <summary>
        /// Module entry gets no field collections, so there is no field setup or AlmOtaTestSetSetup
        /// here; it resets locals through TestSetRulesetEntity.RulesetContext and then runs the
        /// entry rules.
        /// </summary>
        public void EnterModule()
        {
            _logger.Trace("EnterModule::");
            try
            {
                TestSetRulesetEntity.RulesetContext.ResetLocalVariables();
                almContext.TestSetSystemEntitySupport.EnterModule();
                IntegrationHelper.DoPostProcessing(almContext);
            }
            catch (UIActionResponseException exc)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(exc);
            }
            catch (Exception exc)
            {
                AlmIntegrationHelper.HandleException(exc, "Unexpected Error", "EnterModule failed");
            }
        }

        /// <summary>
        /// Mirrors EnterModule for leaving the module, with the same reset, rule call and
        /// post-processing order.
        /// </summary>
        public void ExitModule()
        {
            _logger.Trace("ExitModule::");
            try
            {
                TestSetRulesetEntity.RulesetContext.ResetLocalVariables();
                almContext.TestSetSystemEntitySupport.ExitModule();
                IntegrationHelper.DoPostProcessing(almContext);
            }
            catch (UIActionResponseException exc)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(exc);
            }
            catch (Exception exc)
            {
                AlmIntegrationHelper.HandleException(exc, "Unexpected Error", "ExitModule failed");
            }
        }

        [FieldsParameter("TestLabFolder_Fields,TestSet_Fields,TSTest_Fields")]
        public bool TestSet_CanAddTests(dynamic TestLabFolder_Fields, dynamic TestSet_Fields, dynamic TSTest_Fields, String TestIds)
        {
            // TestIds goes through LogParam while the three field collections go through
            // LogFields.
            _logger.Trace(String.Format("TestSet_CanAddTests::TestLabFolder_Fields({0})  TestSet_Fields({1})  TSTest_Fields({2})  TestIds({3})", new object[] { ObjectExtensions.LogFields(TestLabFolder_Fields), ObjectExtensions.LogFields(TestSet_Fields), ObjectExtensions.LogFields(TSTest_Fields), TestIds.LogParam() }));
            try
            {
                String testSetId = null;
                String tsTestId = null;
                // This has the same setup order as after-post: fields and ids first, then the
                // test-set setup, then the rules.
                SetupTestSetFields(TestSet_Fields, TSTest_Fields, out testSetId, out tsTestId);
                ((ITestSetSystemEntitySupport)TestSetRulesetEntity.SystemEntitySupport).AlmOtaTestSetSetup(testSetId, tsTestId, false);

                almContext.RulesetContext.ResetLocalVariables();
                // TestIds is set after ResetLocalVariables; set before it, the reset would run
                // after it and could remove it before CanAddTests reads it.
                almContext.RulesetContext.SetVariable("TestIds", TestIds, RulesetVarType.Local);
                // The rules' answer is held in result so that the field updates and
                // post-processing still run before it is returned.
                bool result = almContext.TestSetSystemEntitySupport.CanAddTests();
                UpdateTestLabFieldsCollections("TestSet");
                IntegrationHelper.DoPostProcessing(almContext);
                // The TestIds local is removed only on the normal path; if anything above throws,
                // this line is skipped.
                almContext.RulesetContext.RemoveVariable("TestIds", RulesetVarType.Local);
                return result;
            }
            catch (UIActionResponseException exc)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(exc);
                // A UI action response during the check makes the handler report false, so the add
                // is refused.
                return false;
            }
            catch (Exception exc)
            {
                AlmIntegrationHelper.HandleException(exc, "Unexpected Error", "TestSet_CanAddTests Failed");
                // Any other failure is reported through HandleException and also yields false.
                return false;
            }
        }

        /// <summary>
        /// Follows the same order as TestSet_CanAddTests, but passes the test instance ids as
        /// TSTestIds and asks CanRemoveTests.
        /// </summary>
        [FieldsParameter("TestLabFolder_Fields,TestSet_Fields,TSTest_Fields")]
        public bool TestSet_CanRemoveTests(dynamic TestLabFolder_Fields, dynamic TestSet_Fields, dynamic TSTest_Fields, string TSTestIds)
        {
            _logger.Trace(String.Format("TestSet_CanRemoveTests::TestLabFolder_Fields({0})  TestSet_Fields({1})  TSTest_Fields({2})  TSTestIds({3})", new object[] { ObjectExtensions.LogFields(TestLabFolder_Fields), ObjectExtensions.LogFields(TestSet_Fields), ObjectExtensions.LogFields(TSTest_Fields), TSTestIds.LogParam() }));
            try
            {
                String testSetId = null;
                String tsTestId = null;
                SetupTestSetFields(TestSet_Fields, TSTest_Fields, out testSetId, out tsTestId);
                ((ITestSetSystemEntitySupport)TestSetRulesetEntity.SystemEntitySupport).AlmOtaTestSetSetup(testSetId, tsTestId, false);

                almContext.RulesetContext.ResetLocalVariables();
                // The variable name differs from TestIds in TestSet_CanAddTests because these are
                // ids of test instances in the set.
                almContext.RulesetContext.SetVariable("TSTestIds", TSTestIds, RulesetVarType.Local);
                bool result = almContext.TestSetSystemEntitySupport.CanRemoveTests();
                UpdateTestLabFieldsCollections("TestSet");
                IntegrationHelper.DoPostProcessing(almContext);
                almContext.RulesetContext.RemoveVariable("TSTestIds", RulesetVarType.Local);
                return result;
            }
            catch (UIActionResponseException exc)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(exc);
                // As with adding, a UI action response turns the removal check into false.
                return false;
            }
            catch (Exception exc)
            {
                AlmIntegrationHelper.HandleException(exc, "Unexpected Error", "TestSet_CanRemoveTests Failed");
                // An unexpected error is reported through HandleException and yields false, so the
                // removal is refused.
                return false;
            }
        }
       
    }
}
