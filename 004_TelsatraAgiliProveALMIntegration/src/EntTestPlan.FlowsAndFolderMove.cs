/*
 * Runs two test-plan actions against the ALM context: checking whether flows can be removed from a
 * test, and moving a test folder. Each one logs its field sets, turns the relevant fields into
 * ids, sets up the ALM entity context for those ids and clears the ruleset's local variables. It
 * then performs the action, refreshes the field collections for that entity kind and runs
 * post-processing. Any exception goes to a helper instead of reaching the caller.
 */
using System;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using Telsatra.AgiliProve.ALM.API;
using Telsatra.AgiliProve.ALM.Integration.ClientDialog;
using Telsatra.AgiliProve.ALM.Integration.Helpers;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.Analyzer.Log;

namespace Telsatra.AgiliProve.ALM.Integration.Service {
    public partial class EntTestPlan : Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service.IEntTestPlan, Telsatra.AgiliProve.ALM.API.Interfaces.IVirtualFieldSupport {

        #region Test_IMPLEMENTED_METHODS

        /// <inheritdoc />
        [FieldsParameter("TestFolder_Fields,Test_Fields,DesignStep_Fields,TestConfig_Fields,TestParam_Fields")]
        public bool Test_CanRemoveFlowsFromTest(object TestFolder_Fields, object Test_Fields, object DesignStep_Fields, object TestConfig_Fields, object TestParam_Fields) {
            // The trace runs before the try block, so all five inputs are logged even when setup
            // later throws.
            _logger.Trace($"Test_CanRemoveFlowsFromTest::TestFolder_Fields({TestFolder_Fields.LogFields()})  Test_Fields({Test_Fields.LogFields()})  DesignStep_Fields({DesignStep_Fields.LogFields()})  TestConfig_Fields({TestConfig_Fields.LogFields()})  TestParam_Fields({TestParam_Fields.LogFields()})");
            try {
                // Only the test, design step, config and parameter fields become ids here;
                // TestFolder_Fields is logged but never read by this method.
                SetupTestFields(Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields, out string testId, out string designStepId, out string testConfigId, out string testParamId);
                almContext.TestSystemEntitySupport.AlmOtaTestSetup(testId, designStepId, testConfigId, testParamId, false);
                TestRulesetEntity.RulesetContext.ResetLocalVariables();
                bool canRemoveFlowsFromTest = almContext.TestSystemEntitySupport.CanRemoveFlowsFromTest();
                // Collection refresh and post-processing run only when the check succeeds; a
                // thrown exception skips both.
                UpdateTestFieldsCollections("Test");
                IntegrationHelper.DoPostProcessing(almContext);
                return canRemoveFlowsFromTest;

            } catch (UIActionResponseException ex) {
                //Gestisco le eccezioni di tipo UIActionResponseException
                //che richiedono un azione da parte dell'utente
                AlmIntegrationHelper.HandleUIActionResponseException(ex);
                // A check that needs user action reports false, so the caller cannot tell it apart
                // from a real "cannot remove".
                return false;
            } catch (Exception ex) {
                //Gestisco le eccezioni di generiche
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "Test_CanRemoveFlowsFromTest Failed");
                // Unexpected errors also yield false after the helper has handled them.
                return false;
            }
        }

        #endregion Test_IMPLEMENTED_METHODS

        #region TestFolder_IMPLEMENTED_METHODS

         /// <inheritdoc />
        [FieldsParameter("TestFolder_Fields,Test_Fields,DesignStep_Fields,TestConfig_Fields,TestParam_Fields")]
        public void TestFolder_MoveTo(object TestFolder_Fields, object Test_Fields, object DesignStep_Fields, object TestConfig_Fields, object TestParam_Fields) {
            _logger.Trace($"TestFolder_MoveTo::TestFolder_Fields({TestFolder_Fields.LogFields()})  Test_Fields({Test_Fields.LogFields()})  DesignStep_Fields({DesignStep_Fields.LogFields()})  TestConfig_Fields({TestConfig_Fields.LogFields()})  TestParam_Fields({TestParam_Fields.LogFields()})");
            try {
                //Indico che siamo nel contesto della cartella
                isFolder = true;
                // Only the folder fields are used; the other four field sets are only logged.
                SetupTestFolderFields(TestFolder_Fields, out string testFolderId);
                almContext.TestSystemEntitySupport.AlmOtaTestFolderSetup(testFolderId, false);
                TestRulesetEntity.RulesetContext.ResetLocalVariables();
                almContext.TestSystemEntitySupport.MoveTo("TestFolder");
                UpdateTestFieldsCollections("TestFolder");
                IntegrationHelper.DoPostProcessing(almContext);
            } catch (UIActionResponseException ex) {
                //Gestisco le eccezioni di tipo UIActionResponseException
                //che richiedono un azione da parte dell'utente
                AlmIntegrationHelper.HandleUIActionResponseException(ex);
            } catch (Exception ex) {
                //Gestisco le eccezioni di generiche
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "TestFolder_MoveTo Failed");
            }
        }

        #endregion TestFolder_IMPLEMENTED_METHODS
    }
}
