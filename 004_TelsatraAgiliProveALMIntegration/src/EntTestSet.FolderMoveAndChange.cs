/*
 * Handles three TestLabFolder events (move, can-change check and change) for the test set entity,
 * and all three follow the same steps. Each logs the incoming field collections, takes the folder
 * id out of the folder fields, runs the ALM OTA folder setup, and resets the ruleset's local
 * variables. It then hands the event to almContext.TestSetSystemEntitySupport, refreshes the
 * TestLabFolder field collections and runs post-processing on the shared almContext.
 * UIActionResponseException goes to its own helper handler, and any other exception goes to the
 * general one.
 */
using Mercury.TD.Client.Ota.QC9;
using log4net;
using Telsatra.AgiliProve.ALM.API;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Interfaces.UI;
using Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service;
using Telsatra.AgiliProve.ALM.API.Ruleset;
using Telsatra.AgiliProve.ALM.Integration.Helpers;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.Analyzer.Log;
using Microsoft.CSharp.RuntimeBinder;
using System;

namespace Telsatra.AgiliProve.ALM.Integration.Service
{
    internal partial class EntTestSet : IEntTestSet, IVirtualFieldSupport
    {
        #region TestLabFolder Methods

        [FieldsParameter("TestLabFolder_Fields,TestSet_Fields,TSTest_Fields")]
        public void TestLabFolder_MoveTo(dynamic TestLabFolder_Fields,
            dynamic TestSet_Fields, dynamic TSTest_Fields)
        {
            _logger.Trace($"TestLabFolder_MoveTo::TestLabFolder_Fields({ObjectExtensions.LogFields(TestLabFolder_Fields)})  " +
                $"TestSet_Fields({ObjectExtensions.LogFields(TestSet_Fields)})  TSTest_Fields({ObjectExtensions.LogFields(TSTest_Fields)})");

            try
            {
                // Only the move handler sets isFolder; the can-change and change handlers leave it
                // unchanged.
                isFolder = true;
                string testSetFolderId = null;
                // The folder id comes from the field collection and must be known before the
                // folder setup below runs.
                SetupTestLabFolderFields(TestLabFolder_Fields, out testSetFolderId);

                ((ITestSetSystemEntitySupport)TestSetRulesetEntity.SystemEntitySupport).AlmOtaTestLabFolderSetup(testSetFolderId, false);
                // Local variables are reset after the folder setup and before the event is handed
                // on, so the reset does not undo what the setup prepared.
                TestSetRulesetEntity.RulesetContext.ResetLocalVariables();

                almContext.TestSetSystemEntitySupport.MoveTo("TestLabFolder");
                // The collections are refreshed only after MoveTo returns, so they reflect
                // whatever the move changed.
                UpdateTestLabFieldsCollections("TestLabFolder");
                Helpers.IntegrationHelper.DoPostProcessing(almContext);
            }
            catch (UIActionResponseException e)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(e);
            }
            catch (Exception e)
            {
                // The summary text is fixed for this handler and carries no field name, because a
                // move has none.
                AlmIntegrationHelper.HandleException(e, "Unexpected Error", "TestLabFolder_MoveTo Failed");
            }
        }

        [FieldsParameter("TestLabFolder_Fields,TestSet_Fields,TSTest_Fields")]
        public bool TestLabFolder_FieldCanChange(dynamic TestLabFolder_Fields,
            dynamic TestSet_Fields, dynamic TSTest_Fields, string fieldName, dynamic newDynamicValue)
        {
            _logger.Trace($"TestLabFolder_FieldCanChange::TestLabFolder_Fields({ObjectExtensions.LogFields(TestLabFolder_Fields)})  " +
                $"TestSet_Fields({ObjectExtensions.LogFields(TestSet_Fields)})  TSTest_Fields({ObjectExtensions.LogFields(TSTest_Fields)})  fieldName({fieldName.LogParam()})  newDynamicValue(newDynamicValue-dynamic)");

            // It starts as an empty string so the error message in the general catch has a value
            // even if conversion fails first.
            var newValue = "";

            try
            {
                // A tree node yields its Name, null yields an empty string, and anything else
                // yields ToString(). For example, a tree node named "Release 1" is checked as
                // "Release 1", not by its object text.
                if (newDynamicValue is ISysTreeNode)
                {
                    ISysTreeNode treeNode = (ISysTreeNode)newDynamicValue;
                    newValue = treeNode.Name;
                }
                else if (newDynamicValue == null)
                {
                    newValue = "";
                }
                else
                {
                    try
                    {
                        newValue = newDynamicValue.ToString();
                    }
                    catch
                    {
                        // Any failure in ToString() becomes a generic exception. The outer general
                        // catch handles it, so the caller gets false.
                        throw new Exception("UnHandledType");
                    }
                }

                string testSetFolderId = null;
                // The folder setup runs after the value conversion, so a value that cannot be
                // converted fails before any folder setup or ruleset reset happens.
                SetupTestLabFolderFields(TestLabFolder_Fields, out testSetFolderId);
                ((ITestSetSystemEntitySupport)TestSetRulesetEntity.SystemEntitySupport).AlmOtaTestLabFolderSetup(testSetFolderId, false);
                TestSetRulesetEntity.RulesetContext.ResetLocalVariables();

                // The answer is held while collections are refreshed and post-processing runs, and
                // only then returned.
                var retvalue = almContext.TestSetSystemEntitySupport.FieldCanChange(fieldName, newValue);
                UpdateTestLabFieldsCollections("TestLabFolder");
                Helpers.IntegrationHelper.DoPostProcessing(almContext);
                return retvalue;
            }
            catch (UIActionResponseException e)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(e);
                // After a UI action response the change is reported as not allowed.
                return false;
            }
            catch (Exception e)
            {
                AlmIntegrationHelper.HandleException(e, "Unexpected Error", $"TestLabFolder_FieldCanChange failed to change <{fieldName}> to <{newValue}>");
                // An unexpected error also answers false, and the message shows the field and the
                // converted value that was attempted.
                return false;
            }
        }

        [FieldsParameter("TestLabFolder_Fields,TestSet_Fields,TSTest_Fields")]
        public void TestLabFolder_FieldChange(dynamic TestLabFolder_Fields,
            dynamic TestSet_Fields, dynamic TSTest_Fields, string fieldName)
        {
            _logger.Trace($"TestLabFolder_FieldChange::TestLabFolder_Fields({ObjectExtensions.LogFields(TestLabFolder_Fields)})  " +
             $"TestSet_Fields({ObjectExtensions.LogFields(TestSet_Fields)})  TSTest_Fields({ObjectExtensions.LogFields(TSTest_Fields)})  fieldName({fieldName.LogParam()})");

            try
            {
                string testSetFolderId = null;
                SetupTestLabFolderFields(TestLabFolder_Fields, out testSetFolderId);

                ((ITestSetSystemEntitySupport)TestSetRulesetEntity.SystemEntitySupport).AlmOtaTestLabFolderSetup(testSetFolderId, false);
                TestSetRulesetEntity.RulesetContext.ResetLocalVariables();

                // Only the field name is passed on. No new value reaches the system support from
                // this handler, unlike the can-change check.
                almContext.TestSetSystemEntitySupport.FieldChange(fieldName);
                UpdateTestLabFieldsCollections("TestLabFolder");
                Helpers.IntegrationHelper.DoPostProcessing(almContext);
            }
            catch (UIActionResponseException e)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(e);
            }
            catch (Exception e)
            {
                // The field name is included in the message so the failing field can be found in
                // the log.
                AlmIntegrationHelper.HandleException(e, "Unexpected Error", $"TestLabFolder_FieldChange failed to change <{fieldName}>");
            }
        }
        #endregion
    }
}
