/*
 * Runs the rule engine for edits to a test folder's fields: one method asks whether a field may
 * take a new value, the other reacts once a field has changed. Both follow the same order: read
 * the folder fields to get its id, hand that id to the test system support, clear ruleset local
 * variables, run the rule call, then refresh the "TestFolder" field collections and do
 * post-processing. Failures go to the integration helpers rather than out to the caller.
 */
using Mercury.TD.Client.Ota.QC9;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.Windows.Forms;
using Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Ruleset;
using Telsatra.AgiliProve.ALM.Integration.Helpers;

namespace Telsatra.AgiliProve.ALM.Integration.Service
{
    public partial class EntTestPlan: IEntTestPlan, IVirtualFieldSupport
    {
        /// <summary>
        /// Returns the rule engine's verdict on setting fieldName to newDynamicValue, or false when
        /// either catch handles an exception.
        /// </summary>
        [FieldsParameter("TestFolder_Fields,Test_Fields,DesignStep_Fields,TestConfig_Fields,TestParam_Fields")]
        public bool TestFolder_FieldCanChange(dynamic TestFolder_Fields, dynamic Test_Fields, dynamic DesignStep_Fields, dynamic TestConfig_Fields, dynamic TestParam_Fields, string fieldName, dynamic newDynamicValue)
        {
            _logger.Trace($"TestFolder_FieldCanChange::TestFolder_Fields({ObjectExtensions.LogFields(TestFolder_Fields)})  Test_Fields({ObjectExtensions.LogFields(Test_Fields)})  DesignStep_Fields({ObjectExtensions.LogFields(DesignStep_Fields)})  TestConfig_Fields({ObjectExtensions.LogFields(TestConfig_Fields)})  TestParam_Fields({ObjectExtensions.LogFields(TestParam_Fields)})  fieldName({fieldName.LogParam()})  newDynamicValue(newDynamicValue-dynamic)");

            //ISysTreeNode - SubjectTreeNode for TestFolder
            string string_value = "";
            try
            {
                // Reduces the value to a string for the rules: a tree node gives its Name, null
                // gives "", and anything else gives ToString(), so a node named "Smoke" is checked
                // as "Smoke".
                if (newDynamicValue is ISysTreeNode)
                {
                    ISysTreeNode sysTreeNode = (ISysTreeNode)newDynamicValue;
                    string_value = sysTreeNode.Name;
                }
                else if (newDynamicValue == null)
                {
                    string_value = "";
                }
                else
                {
                    try
                    {
                        string_value = newDynamicValue.ToString();
                    }
                    catch
                    {
                        // A ToString failure becomes a generic exception, which the outer catch
                        // reports with string_value still "".
                        throw new Exception("UnHandledType");
                    }
                }

                String testFolderId = null;
                SetupTestFolderFields(TestFolder_Fields, out testFolderId);

                // The folder id from SetupTestFolderFields must be set before the rule engine
                // runs, so rules see the folder being edited.
                almContext.TestSystemEntitySupport.AlmOtaTestFolderSetup(testFolderId);

                // Cleared before each check so rule variables left by an earlier rule run do not
                // affect this one.
                TestRulesetEntity.RulesetContext.ResetLocalVariables();
                bool success = almContext.TestSystemEntitySupport.FieldCanChange(fieldName, string_value);

                // Reached whenever FieldCanChange returns without throwing, so a false verdict
                // still refreshes the collections and runs post-processing.
                UpdateTestFieldsCollections("TestFolder");
                IntegrationHelper.DoPostProcessing(almContext);

                return success;
            }
            catch (UIActionResponseException response)
            {
                // A UI action response goes to its own handler and the change is refused.
                AlmIntegrationHelper.HandleUIActionResponseException(response);
                return false;
            }
            catch (Exception e)
            {
                // The message carries both the field name and the converted value so the failed
                // edit can be identified.
                AlmIntegrationHelper.HandleException(e, "Unexpected Error", "TestFolder_FieldCanChange failed to change <" + fieldName + "> to <" + string_value + ">");
                return false;
            }
        }

        /// <summary>
        /// Same setup and ordering as TestFolder_FieldCanChange but takes no new value; it runs the
        /// rules that react to fieldName after it has changed.
        /// </summary>
        [FieldsParameter("TestFolder_Fields,Test_Fields,DesignStep_Fields,TestConfig_Fields,TestParam_Fields")]
        public void TestFolder_FieldChange(dynamic TestFolder_Fields, dynamic Test_Fields, dynamic DesignStep_Fields, dynamic TestConfig_Fields, dynamic TestParam_Fields, string fieldName)
        {
            _logger.Trace($"TestFolder_FieldChange::TestFolder_Fields({ObjectExtensions.LogFields(TestFolder_Fields)})  Test_Fields({ObjectExtensions.LogFields(Test_Fields)})  DesignStep_Fields({ObjectExtensions.LogFields(DesignStep_Fields)})  TestConfig_Fields({ObjectExtensions.LogFields(TestConfig_Fields)})  TestParam_Fields({ObjectExtensions.LogFields(TestParam_Fields)})  fieldName({fieldName.LogParam()})");

            try
            {
                String testFolderId = null;
                SetupTestFolderFields(TestFolder_Fields, out testFolderId);

                almContext.TestSystemEntitySupport.AlmOtaTestFolderSetup(testFolderId);

                TestRulesetEntity.RulesetContext.ResetLocalVariables();

                almContext.TestSystemEntitySupport.FieldChange(fieldName);

                UpdateTestFieldsCollections("TestFolder");
                IntegrationHelper.DoPostProcessing(almContext);
            }
            catch (UIActionResponseException response)
            {
                // Being void, this method only reports errors; the caller gets no signal that the
                // rules failed.
                AlmIntegrationHelper.HandleUIActionResponseException(response);
            }
            catch (Exception e)
            {
                AlmIntegrationHelper.HandleException(e, "Unexpected Error", "TestFolder_FieldChange failed to change <" + fieldName + ">");
            }
        }
    }
}
