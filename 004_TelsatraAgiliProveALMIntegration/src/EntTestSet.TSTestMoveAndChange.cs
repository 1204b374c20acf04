/*
 * Handles three test-instance (TSTest) events from the test lab by handing them to the ruleset's
 * test set entity support: moving to an instance, asking whether a field may change, and reacting
 * once a field has changed. Each handler keeps the same order. It logs the incoming field
 * collections, reads the test set and instance ids from the passed fields, and sets up the test
 * set for those ids. It then clears ruleset local variables, runs the ruleset action, refreshes
 * the TSTest field collections and runs post-processing. Exceptions are caught in each handler,
 * with UI action responses and other errors going to separate AlmIntegrationHelper handlers.
 */
using System;

using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service;
using Telsatra.AgiliProve.ALM.API.Ruleset;
using Telsatra.AgiliProve.ALM.API;
using Telsatra.AgiliProve.ALM.Data;
using Telsatra.AgiliProve.ALM.Integration.Helpers;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.Analyzer.Log;
using log4net;
using System.Windows.Forms;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;

namespace Telsatra.AgiliProve.ALM.Integration.Service
{
    internal partial class EntTestSet : IEntTestSet, IVirtualFieldSupport
    {
        #region IVirtualFieldSupport definition

        [FieldsParameter("TestLabFolder_Fields,TestSet_Fields,TSTest_Fields")]
        public void TSTest_MoveTo(dynamic TestLabFolder_Fields, dynamic TestSet_Fields, dynamic TSTest_Fields)
        {
            _logger.Trace(string.Format("TSTest_MoveTo::TestLabFolder_Fields({0})  TestSet_Fields({1})  TSTest_Fields({2})", (object)ObjectExtensions.LogFields(TestLabFolder_Fields), (object)ObjectExtensions.LogFields(TestSet_Fields), (object)ObjectExtensions.LogFields(TSTest_Fields)));

            try
            {
                string testSetId = null;
                string tsTestId = null;

                // Each event reloads the test set and test instance ids from the passed fields,
                // because the same instance serves events from different test sets.
                SetupTestSetFields(TestSet_Fields, TSTest_Fields, out testSetId, out tsTestId);
                ((ITestSetSystemEntitySupport)TestSetRulesetEntity.SystemEntitySupport).AlmOtaTestSetSetup(testSetId, tsTestId, false);

                // Local variables are cleared only after the test set setup, so the ruleset action
                // that follows starts from an empty local state for this event.
                almContext.RulesetContext.ResetLocalVariables();

                (almContext.TestSetSystemEntitySupport).MoveTo("TSTest");
                // Runs after MoveTo, so the TSTest field collections reflect what the ruleset did
                // during the move.
                UpdateTestLabFieldsCollections("TSTest");

                // Post-processing comes last, after the field collections have been refreshed.
                IntegrationHelper.DoPostProcessing(almContext);
            }
            catch (UIActionResponseException ex)
            {
                // A UI action response is handled apart from other failures and is not reported as
                // an unexpected error.
                AlmIntegrationHelper.HandleUIActionResponseException(ex);
            }
            catch (Exception ex)
            {
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "TSTest_MoveTo Failed");
            }
        }

        [FieldsParameter("TestLabFolder_Fields,TestSet_Fields,TSTest_Fields")]
        public bool TSTest_FieldCanChange(dynamic TestLabFolder_Fields, dynamic TestSet_Fields, dynamic TSTest_Fields, string fieldName, dynamic newDynamicValue)
        {
            // Only the field name is logged as a parameter; the new value appears as fixed
            // placeholder text.
            _logger.Trace(string.Format("TSTest_FieldCanChange::TestLabFolder_Fields({0})  TestSet_Fields({1})  TSTest_Fields({2})  fieldName({3})  newDynamicValue(newDynamicValue-dynamic)", (object)ObjectExtensions.LogFields(TestLabFolder_Fields), (object)ObjectExtensions.LogFields(TestSet_Fields), (object)ObjectExtensions.LogFields(TSTest_Fields), fieldName.LogParam()));

            // Starts as empty so the error message below can include it even when conversion
            // throws before assignment.
            string newValue = "";

            try
            {
                // Turns the dynamic value into a string: a tree node gives its Name, null gives an
                // empty string, and anything else uses ToString.
                if (newDynamicValue is Mercury.TD.Client.Ota.QC9.ISysTreeNode)
                    newValue = ((Mercury.TD.Client.Ota.QC9.ISysTreeNode)newDynamicValue).Name;
                else if (newDynamicValue == null)
                    newValue = "";
                else
                {
                    try
                    {
                        newValue = newDynamicValue.ToString();
                    }
                    catch
                    {
                        // A failing ToString is replaced by a generic exception, which the outer
                        // catch reports with the field name and an empty value.
                        throw new Exception("UnHandledType");
                    }
                }

                string testSetId = null;
                string tsTestId = null;

                SetupTestSetFields(TestSet_Fields, TSTest_Fields, out testSetId, out tsTestId);

                ((ITestSetSystemEntitySupport)TestSetRulesetEntity.SystemEntitySupport).AlmOtaTestSetSetup(testSetId, tsTestId, false);
                almContext.RulesetContext.ResetLocalVariables();

                // The ruleset's answer is held until the collections are refreshed and
                // post-processing has run, and only then returned.
                var result = (almContext.TestSetSystemEntitySupport).FieldCanChange(fieldName, newValue);

                UpdateTestLabFieldsCollections("TSTest");
                IntegrationHelper.DoPostProcessing(almContext);

                return result;
            }
            catch (UIActionResponseException ex)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(ex);
                // If a UI action response occurs while checking, the change is refused.
                return false;
            }
            catch (Exception ex)
            {
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "TSTest_FieldCanChange failed to change <" + fieldName + "> to <" + newValue + ">");
                // Any other failure also refuses the change, after reporting the field name and
                // the converted value.
                return false;
            }
        }

        [FieldsParameter("TestLabFolder_Fields,TestSet_Fields,TSTest_Fields")]
        public void TSTest_FieldChange(dynamic TestLabFolder_Fields, dynamic TestSet_Fields, dynamic TSTest_Fields, string fieldName)
        {
            _logger.Trace(string.Format("TSTest_FieldChange::TestLabFolder_Fields({0})  TestSet_Fields({1})  TSTest_Fields({2})  fieldName({3})", (object)ObjectExtensions.LogFields(TestLabFolder_Fields), (object)ObjectExtensions.LogFields(TestSet_Fields), (object)ObjectExtensions.LogFields(TSTest_Fields), fieldName.LogParam()));

            try
            {
                string testSetId = null;
                string tsTestId = null;

                // The ids are read again from the passed fields on every call instead of being
                // reused from an earlier event.
                SetupTestSetFields(TestSet_Fields, TSTest_Fields, out testSetId, out tsTestId);

                ((ITestSetSystemEntitySupport)TestSetRulesetEntity.SystemEntitySupport).AlmOtaTestSetSetup(testSetId, tsTestId, false);

                almContext.RulesetContext.ResetLocalVariables();

                (almContext.TestSetSystemEntitySupport).FieldChange(fieldName);
                // Refreshes the TSTest collections after the ruleset has handled the change.
                UpdateTestLabFieldsCollections("TSTest");

                IntegrationHelper.DoPostProcessing(almContext);
            }
            catch (UIActionResponseException ex)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(ex);
            }
            catch (Exception ex)
            {
                // The message names the field but not its value, which this handler does not
                // receive.
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "TSTest_FieldChange failed to change <" + fieldName + ">");
            }
        }
        #endregion
    }
}
