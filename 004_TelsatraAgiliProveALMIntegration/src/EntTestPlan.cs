/*
 * Connects test-plan actions from the UI to ALM ruleset processing for a single test. Each public
 * method logs its field collections, gets the test, design step, configuration and parameter ids
 * from them, prepares the OTA test context and resets ruleset local variables. It then runs the
 * action on the test system entity support, updates the field collections for "Test" and runs
 * post-processing. Exceptions are passed to AlmIntegrationHelper handlers; Test_FieldCanChange
 * then returns false.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using log4net;

using Telsatra.Analyzer.Log;

using Mercury.TD.Client.Ota.QC9;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Ruleset;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Interfaces.System;
using Telsatra.AgiliProve.ALM.Integration.Helpers;
using Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service;
using Telsatra.AgiliProve.Core.API.Extensions;

namespace Telsatra.AgiliProve.ALM.Integration.Service
{
    [AnalyzeLogging]
    public partial class EntTestPlan : IEntTestPlan, IVirtualFieldSupport
    {
        /// <summary>
        /// Set by the constructor and used for the ruleset context, the test system entity support
        /// and post-processing.
        /// </summary>
        private AlmContext almContext = null;
        /// <summary>
        /// Ruleset entity whose SystemEntitySupport prepares the OTA context in Test_MoveTo and
        /// whose RulesetContext is reset in Test_FieldCanChange.
        /// </summary>
        internal TestRulesetEntity TestRulesetEntity = null;
        public object ActiveTreeSelection { protected get; set; }
        private bool isFolder = false;
        private bool isNewTestDialog = false;
        private bool isDefectForward = false;

        private string[] addlHideFields = null;
        private object Test_Fields = null;
        private object DesignStep_Fields = null;
        private object TestConfig_Fields = null;
        private object TestParam_Fields = null;
        private object TestFolder_Fields = null;


        public EntTestPlan(AlmContext almContext, TestRulesetEntity rulesetEntityTestPlan)
        {
            _logger.Trace($"<constructor>EntTestPlan::almContext({Log4NetExtensions.LogParam(almContext)})" +
                $"  rulesetEntityTestPlan({Log4NetExtensions.LogParam(rulesetEntityTestPlan)})");
            this.almContext = almContext;
            this.TestRulesetEntity = rulesetEntityTestPlan;
        }

        #region ************** Interface Methods
        #region *************** Test Plan
        /// <summary>
        /// The attribute names the five collection parameters, comma-separated, exactly as they are
        /// spelled in the method signature.
        /// </summary>
        [FieldsParameter("TestFolder_Fields,Test_Fields,DesignStep_Fields,TestConfig_Fields,TestParam_Fields")]


        public void Test_MoveTo(object TestFolder_Fields, object Test_Fields, object DesignStep_Fields, object TestConfig_Fields, object TestParam_Fields)
        {
            // Each collection is formatted with LogFields, so one trace line shows the whole input
            // of the move.
            _logger.Trace(string.Format("Test_MoveTo::TestFolder_Fields({0})" +
                "  Test_Fields({1})  DesignStep_Fields({2})" +
                "  TestConfig_Fields({3})  TestParam_Fields({4})"
                , TestFolder_Fields.LogFields()
                , Test_Fields.LogFields(), DesignStep_Fields.LogFields()
                , TestConfig_Fields.LogFields(), TestParam_Fields.LogFields()));

            try
            {
                // Cleared at the start of the move, so a value left by an earlier call does not
                // carry into this action.
                isFolder = false;
                // set up our QC context
                string testId = null;
                string designStepId = null;
                string testConfigId = null;
                string testParamId = null;
                // Test_Fields and the related collections give the test, design step,
                // configuration and parameter ids that the OTA test context is prepared with.
                SetupTestFields(Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields, out testId, out designStepId, out testConfigId, out testParamId);
                ((ITestSystemEntitySupport)TestRulesetEntity.SystemEntitySupport).AlmOtaTestSetup(testId, designStepId, testConfigId, testParamId, false);
                // Reset after the OTA context is prepared and before the move runs, so rules start
                // without local values from a previous action.
                almContext.RulesetContext.ResetLocalVariables();

                // move the test
                almContext.TestSystemEntitySupport.MoveTo("Test");
                // Uses the same entity name, "Test", that was passed to MoveTo.
                UpdateTestFieldsCollections("Test");
                // save results before exiting
                IntegrationHelper.DoPostProcessing(almContext);
            }
            catch (UIActionResponseException uex)
            {
                // Errors are handed to the helpers and not rethrown, so the caller gets no return
                // value or exception from a failed move.
                AlmIntegrationHelper.HandleUIActionResponseException(uex);
            }
            catch (Exception ex)
            {
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "Test_MoveTo Failed");
            }
        }




        /// <summary>
        /// Is property/field changeable
        /// </summary>
        /// <param name="fieldName">Name of the field to check</param>
        /// <param name="newDynamicValue">New field value</param>
        /// <returns>Is it changeable</returns>
        [FieldsParameter("TestFolder_Fields,Test_Fields,DesignStep_Fields,TestConfig_Fields,TestParam_Fields")]
        public bool Test_FieldCanChange(object TestFolder_Fields, object Test_Fields, object DesignStep_Fields,
            object TestConfig_Fields, object TestParam_Fields, string fieldName, dynamic newDynamicValue)
        {
            _logger.Trace(string.Format("Test_FieldCanChange::TestFolder_Fields({0})" +
                "  Test_Fields({1})  DesignStep_Fields({2})" +
                "  TestConfig_Fields({3})  TestParam_Fields({4})" +
                "  fieldName({5})  newDynamicValue(newDynamicValue-dynamic)"
                , TestFolder_Fields.LogFields()
                , Test_Fields.LogFields(), DesignStep_Fields.LogFields()
                , TestConfig_Fields.LogFields(), TestParam_Fields.LogFields()
                , Log4NetExtensions.LogParam(fieldName)));
            // Starts empty so the failure message in the last catch always has a value, even if
            // conversion fails before it is assigned.
            string newPropertyValue = "";


            try
            {
                bool allowChange;
                // A tree node is compared by its Name. A folder node picked for the field gives
                // its display name, not the node object.
                if (newDynamicValue is ISysTreeNode)
                {
                    ISysTreeNode sysTreeNode = (ISysTreeNode)newDynamicValue;
                    newPropertyValue = sysTreeNode.Name;
                }
                else if (newDynamicValue == null)
                {
                    // A null value becomes an empty string, so clearing a field is checked as the
                    // value "".
                    newPropertyValue = "";
                }
                else
                {
                    try
                    {
                        newPropertyValue = newDynamicValue.ToString();
                    }
                    catch
                    {
                        // A failing ToString is turned into a generic exception. The outer catch
                        // then reports it and the method returns false.
                        throw new Exception("UnHandledType");
                    }
                }

                // set up our QC context
                string testId = null;
                string designStepId = null;
                string testConfigId = null;
                string testParamId = null;
                SetupTestFields(Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields, out testId, out designStepId, out testConfigId, out testParamId);
                // Unlike Test_MoveTo, the OTA context is prepared through
                // almContext.TestSystemEntitySupport, the same object that later answers
                // FieldCanChange.
                almContext.TestSystemEntitySupport.AlmOtaTestSetup(testId, designStepId, testConfigId, testParamId, false);

                // Checkout is skipped when the field is TS_SUBJECT, so changing a test's folder
                // never checks it out. Every other field on a version-controlled test is checked
                // out first, and alreadyCheckedOut is passed as out only to satisfy the call.
                if (almContext.TestSystemEntitySupport.IsVersionControl() && !fieldName.Equals("TS_SUBJECT"))
                {
                    bool alreadyCheckedOut = false;
                    almContext.TestSystemEntitySupport.CheckOut("", true, out alreadyCheckedOut);
                }
                // Local variables are reset after any checkout and before the rules decide, so the
                // decision uses only this request.
                TestRulesetEntity.RulesetContext.ResetLocalVariables();
                // The string form of the new value is passed. For example, a tree node named
                // "Regression" is checked as "Regression".
                allowChange = almContext.TestSystemEntitySupport.FieldCanChange(fieldName, newPropertyValue);
                UpdateTestFieldsCollections("Test");
                // save results before exiting
                IntegrationHelper.DoPostProcessing(almContext);

                // The decision is returned only after the collections are updated and
                // post-processing has run.
                return allowChange;
            }
            catch (UIActionResponseException uex)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(uex);
                // When the UI-action exception is handled, the change is refused.
                return false;
            }
            catch (Exception ex)
            {
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "Test_FieldCanChange failed to change <" + fieldName + "> to <" + newPropertyValue + ">");
                // Any other failure also refuses the change, and the message names the field and
                // the value that was tried.
                return false;
            }
        }

        #endregion

        #endregion

    }
}
