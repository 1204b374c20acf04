using log4net;
using Telsatra.AgiliProve.ALM.API.Exceptions;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.UI;
using Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service;
using Telsatra.AgiliProve.ALM.API.Ruleset;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Interfaces.System;
using Telsatra.Analyzer.Log;
using Microsoft.CodeAnalysis.Scripting;
using System;
using System.Windows.Forms;

namespace Telsatra.AgiliProve.ALM.Integration.Service
{
    [AnalyzeLogging]
    internal partial class EntTestSet : IEntTestSet, IVirtualFieldSupport
    {
        /// <summary>
        /// Only the setter is public; reads are limited to this class and its subclasses.
        /// </summary>
        public object ActiveTreeSelection { protected get; set; } = null;
        private AlmContext almContext = null;

        /// <summary>
        /// This and the AlmContext are fixed by the constructor and shared by every event handled
        /// by this instance.
        /// </summary>
        internal TestSetRulesetEntity TestSetRulesetEntity = null;

        private bool isFolder = false;
        private bool isNewTestSetDialog = false;
        private bool isDefectForward = false;
        private string[] addlHideFields = null;

        /// <summary>
        /// These fields are hidden by the event parameters of the same name, so the handlers here
        /// never read or write them.
        /// </summary>
        private object TestSet_Fields = null;
        private object TSTest_Fields = null;
        private object TestLabFolder_Fields = null;


        public EntTestSet(AlmContext almContext, TestSetRulesetEntity testSetRulesetEntity) : base()
        {
            _logger.Trace("<constructor>EntTestSet::almContext(" + Log4NetExtensions.LogParam(almContext) + ")  testSetRulesetEntity(" + Log4NetExtensions.LogParam(testSetRulesetEntity) + ")");

            this.almContext = almContext;
            this.TestSetRulesetEntity = testSetRulesetEntity;
        }

        /// <summary>
        /// Called as a pre-operation indication that a test set was moved.
        /// </summary>
        /// <param name="TestLabFolder_Fields">a dynamic object with a properties ending in the TestLabFolder object name as all as all virtual fields</param>
        /// <param name="TestSet_Fields">a dynamic object with a properties ending in the TestSet object name as all as all virtual fields</param>
        /// <param name="TSTest_Fields">a dynamic object with a properties ending in the TSTest object name as all as all virtual fields</param>
        [FieldsParameter("TestLabFolder_Fields,TestSet_Fields,TSTest_Fields")]
        public void TestSet_MoveTo(dynamic TestLabFolder_Fields, dynamic TestSet_Fields, dynamic TSTest_Fields)
        {
            _logger.Trace(string.Format("TestSet_MoveTo::TestLabFolder_Fields({0})  TestSet_Fields({1})  TSTest_Fields({2})", (object)ObjectExtensions.LogFields(TestLabFolder_Fields), (object)ObjectExtensions.LogFields(TestSet_Fields), (object)ObjectExtensions.LogFields(TSTest_Fields)));

            try
            {
                // Every move handled here is of a test set, so the folder flag is always cleared
                // before the rules run.
                isFolder = false;

                string testSetId = null;
                string tsTestId = null;

                SetupTestSetFields(TestSet_Fields, TSTest_Fields, out testSetId, out tsTestId);

                // The third argument is always false in these three events.
                almContext.TestSetSystemEntitySupport.AlmOtaTestSetSetup(testSetId, tsTestId, false);
                this.almContext.RulesetContext.ResetLocalVariables();

                // The move rule is applied to the "TestSet" entity, and the collections are
                // refreshed under the same name.
                this.almContext.TestSetSystemEntitySupport.MoveTo("TestSet");

                // The collections are refreshed after the rule call so that changes the ruleset
                // made to the fields are there for post-processing.
                UpdateTestLabFieldsCollections("TestSet");

                // Post-processing runs last and only on success; an exception thrown earlier skips
                // it and goes to the handlers below.
                Helpers.IntegrationHelper.DoPostProcessing(this.almContext);
            }
            catch (UIActionResponseException ex)
            {
                // Exceptions raised as UI action responses get their own handling; every other
                // exception is reported as an unexpected error.
                AlmIntegrationHelper.HandleUIActionResponseException(ex);
            }
            catch (Exception ex)
            {
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "TestSet_MoveTo Failed");
            }
        }

        /// <summary>
        /// Called before a virtual field is modified so we can evaluate its change.
        /// </summary>
        /// <param name="TestLabFolder_Fields">a dynamic object with a properties ending in the TestLabFolder object name as all as all virtual fields</param>
        /// <param name="TestSet_Fields">a dynamic object with a properties ending in the TestSet object name as all as all virtual fields</param>
        /// <param name="TSTest_Fields">a dynamic object with a properties ending in the TSTest object name as all as all virtual fields</param>
        /// <param name="fieldName">Name of the field to be evaluated for change.</param>
        /// <param name="newDynamicValue">dynamic value being assigned to the field.</param>
        /// <returns>True/False to indicate the OTA operation is valid.</returns>
        [FieldsParameter("TestLabFolder_Fields,TestSet_Fields,TSTest_Fields")]
        public bool TestSet_FieldCanChange(dynamic TestLabFolder_Fields, dynamic TestSet_Fields, dynamic TSTest_Fields,
            string fieldName, dynamic newDynamicValue)
        {
            _logger.Trace(string.Format("TestSet_FieldCanChange::TestLabFolder_Fields({0})  TestSet_Fields({1})  TSTest_Fields({2})  fieldName({3})  newDynamicValue(newDynamicValue-dynamic)", (object)ObjectExtensions.LogFields(TestLabFolder_Fields), (object)ObjectExtensions.LogFields(TestSet_Fields), (object)ObjectExtensions.LogFields(TSTest_Fields), Log4NetExtensions.LogParam(fieldName)));

            // Set before the try so the catch blocks can put the converted value in the error
            // message; it stays empty if conversion never ran.
            string newValue = "";

            try
            {
                // A tree-node value (for example a folder picked in a tree field) is reduced to
                // its Name, so the ruleset compares node names rather than node objects.
                if (newDynamicValue is Mercury.TD.Client.Ota.QC9.ISysTreeNode)
                {
                    Mercury.TD.Client.Ota.QC9.ISysTreeNode sysTreeNode = (Mercury.TD.Client.Ota.QC9.ISysTreeNode)newDynamicValue;
                    newValue = sysTreeNode.Name;
                }
                else if (newDynamicValue == null)
                {
                    newValue = "";
                }
                else
                {
                    try
                    {
                        // convert newValue to string if needed
                        newValue = newDynamicValue.ToString();
                    }
                    catch
                    {
                        // Any failure of ToString on the dynamic value is replaced by this generic
                        // exception, which the outer handler reports; the original exception and
                        // its message are not kept.
                        throw new Exception("UnHandledType");
                    }
                }

                string testSetId = null;
                string tsTestId = null;

                SetupTestSetFields(TestSet_Fields, TSTest_Fields, out testSetId, out tsTestId);

                // The test set is set up again on every event from the ids just read, so
                // the rules see the entity the host passed in, not one left from an earlier event.
                almContext.TestSetSystemEntitySupport.AlmOtaTestSetSetup(testSetId, tsTestId, false);
                // Local ruleset variables are cleared after setup and before the rule call, so
                // values from a previous event do not leak into this one.
                this.almContext.RulesetContext.ResetLocalVariables();

                // The ruleset's answer is returned only after the field collections are refreshed
                // and post-processing has run; a throw at either step turns the answer into false.
                bool canChangeResolve = this.almContext.TestSetSystemEntitySupport.FieldCanChange(fieldName, newValue);

                UpdateTestLabFieldsCollections("TestSet");

                Helpers.IntegrationHelper.DoPostProcessing(this.almContext);

                return canChangeResolve;
            }
            catch (UIActionResponseException ex)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(ex);
                // A UI action response ends the event with false, so the host rejects the change.
                return false;
            }
            catch (Exception ex)
            {
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", $"TestSet_FieldCanChange failed to change <{fieldName}> to <{newValue}>");
                // Any other failure also rejects the change, and its message names the field and
                // the converted value.
                return false;
            }
        }

        /// <summary>
        /// Called after a virtual field has been modified.
        /// </summary>
        /// <param name="TestLabFolder_Fields">a dynamic object with a properties ending in the TestLabFolder object name as all as all virtual fields</param>
        /// <param name="TestSet_Fields">a dynamic object with a properties ending in the TestSet object name as all as all virtual fields</param>
        /// <param name="TSTest_Fields">a dynamic object with a properties ending in the TSTest object name as all as all virtual fields</param>
        /// <param name="fieldName">Name of the field tat was changed.</param>
        [FieldsParameter("TestLabFolder_Fields,TestSet_Fields,TSTest_Fields")]
        public void TestSet_FieldChange(dynamic TestLabFolder_Fields, dynamic TestSet_Fields, dynamic TSTest_Fields,
            string fieldName)
        {
            _logger.Trace(string.Format("TestSet_FieldChange::TestLabFolder_Fields({0})  TestSet_Fields({1})  TSTest_Fields({2})  fieldName({3})", (object)ObjectExtensions.LogFields(TestLabFolder_Fields), (object)ObjectExtensions.LogFields(TestSet_Fields), (object)ObjectExtensions.LogFields(TSTest_Fields), Log4NetExtensions.LogParam(fieldName)));

            try
            {
                string testSetId = null;
                string tsTestId = null;

                SetupTestSetFields(TestSet_Fields, TSTest_Fields, out testSetId, out tsTestId);

                almContext.TestSetSystemEntitySupport.AlmOtaTestSetSetup(testSetId, tsTestId, false);
                this.almContext.RulesetContext.ResetLocalVariables();

                // FieldChange runs after the change has been made, so unlike FieldCanChange it
                // returns nothing and cannot veto.
                this.almContext.TestSetSystemEntitySupport.FieldChange(fieldName);

                UpdateTestLabFieldsCollections("TestSet");

                Helpers.IntegrationHelper.DoPostProcessing(this.almContext);
            }
            catch (UIActionResponseException ex)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(ex);
            }
            catch (Exception ex)
            {
                // Failures are only reported; the change that was already made is not undone here.
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", $"TestSet_FieldChange failed to change <{fieldName}>");
            }
        }
    }
}
