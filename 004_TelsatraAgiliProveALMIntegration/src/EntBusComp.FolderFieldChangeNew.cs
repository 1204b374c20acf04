/*
 * Handles three folder-level component events by routing each into the component rules engine:
 * checking whether a field may take a new value, applying a field change, and creating a new
 * folder. Each handler first logs the incoming field collections. It then loads the folder fields
 * to get the folder id, points the component system support at that folder, clears the ruleset's
 * local variables and runs the rule call. Finally it writes results back into the field
 * collections and runs post-processing. Exceptions raised inside the try blocks go to
 * AlmIntegrationHelper instead of propagating, and the can-change check then answers false.
 */
using System;
using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service;

using Telsatra.AgiliProve.ALM.API.Ruleset;
using ALM = Telsatra.AgiliProve.ALM.API;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.ALM.Integration.Helpers;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Interfaces.System;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;

using Telsatra.AgiliProve.Core.API.Extensions;

using System.Windows.Forms;
using Telsatra.AgiliProve.ALM.Integration.ClientDialog;

namespace Telsatra.AgiliProve.ALM.Integration.Service
{
    public partial class EntBusComp : IEntBusComp, IVirtualFieldSupport
    {
        #region EntBusComp 'Local' Implementations

        [FieldsParameter("ComponentFolder_Fields,Component_Fields,ComponentStep_Fields,ComponentParam_Fields")]
        public bool ComponentFolder_FieldCanChange(dynamic ComponentFolder_Fields, dynamic Component_Fields, dynamic ComponentStep_Fields, dynamic ComponentParam_Fields, string fieldName, dynamic newDynamicValue)
        {
            // The new value itself is not logged; the message carries only fixed placeholder text
            // in its place.
            _logger.Trace($"ComponentFolder_FieldCanChange::ComponentFolder_Fields({ObjectExtensions.LogFields(ComponentFolder_Fields)})  Component_Fields({ObjectExtensions.LogFields(Component_Fields)})  ComponentStep_Fields({ObjectExtensions.LogFields(ComponentStep_Fields)})  ComponentParam_Fields({ObjectExtensions.LogFields(ComponentParam_Fields)})  fieldName({fieldName.LogParam()})  newDynamicValue(newDynamicValue-dynamic)");

            // Declared outside the try so the general catch can put the value into its error
            // message; it stays empty if conversion fails.
            string newFieldValueAsString = "";
            try
            {
                // Transform parameters into their correct type
                if (newDynamicValue == null)
                {
                    // A null value reaches the rules as an empty string, never as null.
                    newFieldValueAsString = "";
                }
                else
                {
                    try
                    {
                        // The value is dynamic, so this call resolves at run time; any failure
                        // here becomes an "UnHandledType" exception, which the outer catch reports
                        // before returning false.
                        newFieldValueAsString = newDynamicValue.ToString();
                    }
                    catch
                    {
                        // If the specific type is not covered, fail gracefully
                        throw new Exception("UnHandledType");
                    }
                }

                string componentFolderId = null;
                // Must run before the folder setup below, because it supplies the id that setup
                // needs.
                SetupComponentFolderFields(ComponentFolder_Fields, out componentFolderId);

                // The component support has to target this folder before the ruleset evaluates
                // anything against it.
                almContext.ComponentSystemEntitySupport.AlmOtaComponentFolderSetup(componentFolderId, false);

                // Clears variables left by an earlier rule run so they cannot affect this check.
                ComponentRulesetEntity.RulesetContext.ResetLocalVariables();
                bool retVal = (almContext.ComponentSystemEntitySupport).FieldCanChange(fieldName, newFieldValueAsString);
                // Values the rules set during the check are copied back into the field collections
                // even though nothing is changed yet.
                UpdateComponentFieldsCollections("ComponentFolder");
                // Post-processing runs only on success; both catch paths skip it.
                IntegrationHelper.DoPostProcessing(almContext);
                return retVal;
            }
            catch (UIActionResponseException uiActionResponseException)
            {
                // UI action responses are handled apart from other errors, and the change is still
                // refused by returning false.
                AlmIntegrationHelper.HandleUIActionResponseException(uiActionResponseException);
                return false;
            }
            catch (Exception ex)
            {
                // For example, if conversion failed, the message shows the field name with an
                // empty value between the angle brackets.
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", $"ComponentFolder_FieldCanChange failed to change <{fieldName}> to <{newFieldValueAsString}>");
                return false;
            }
        }

        [FieldsParameter("ComponentFolder_Fields,Component_Fields,ComponentStep_Fields,ComponentParam_Fields")]
        public void ComponentFolder_FieldChange(dynamic ComponentFolder_Fields, dynamic Component_Fields, dynamic ComponentStep_Fields, dynamic ComponentParam_Fields, string fieldName)
        {
            _logger.Trace($"ComponentFolder_FieldChange::ComponentFolder_Fields({ObjectExtensions.LogFields(ComponentFolder_Fields)})  Component_Fields({ObjectExtensions.LogFields(Component_Fields)})  ComponentStep_Fields({ObjectExtensions.LogFields(ComponentStep_Fields)})  ComponentParam_Fields({ObjectExtensions.LogFields(ComponentParam_Fields)})  fieldName({fieldName.LogParam()})");

            try
            {
                string componentFolderId = null;
                // Same order as the can-change check: load fields, set up the folder context,
                // reset rule variables, then apply the change.
                SetupComponentFolderFields(ComponentFolder_Fields, out componentFolderId);

                almContext.ComponentSystemEntitySupport.AlmOtaComponentFolderSetup(componentFolderId, false);

                ComponentRulesetEntity.RulesetContext.ResetLocalVariables();
                (almContext.ComponentSystemEntitySupport).FieldChange(fieldName);
                // Pushes whatever the rules changed during FieldChange back into the collections
                // the caller passed in.
                UpdateComponentFieldsCollections("ComponentFolder");
                IntegrationHelper.DoPostProcessing(almContext);
            }
            catch (UIActionResponseException uiActionResponseException)
            {
                // With no return value, a handled UI response leaves the caller with no sign of
                // failure beyond what the helper does.
                AlmIntegrationHelper.HandleUIActionResponseException(uiActionResponseException);
            }
            catch (Exception ex)
            {
                // The message names only the field, since this handler receives no new value.
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", $"ComponentFolder_FieldChange failed to change <{fieldName}>");
            }
        }

        [FieldsParameter("ComponentFolder_Fields,Component_Fields,ComponentStep_Fields,ComponentParam_Fields")]
        public void ComponentFolder_New(dynamic ComponentFolder_Fields, dynamic Component_Fields, dynamic ComponentStep_Fields, dynamic ComponentParam_Fields)
        {
            _logger.Trace($"ComponentFolder_New::ComponentFolder_Fields({ObjectExtensions.LogFields(ComponentFolder_Fields)})  Component_Fields({ObjectExtensions.LogFields(Component_Fields)})  ComponentStep_Fields({ObjectExtensions.LogFields(ComponentStep_Fields)})  ComponentParam_Fields({ObjectExtensions.LogFields(ComponentParam_Fields)})");

            try
            {
                string componentFolderId = null;
                SetupComponentFolderFields(ComponentFolder_Fields, out componentFolderId);

                // Setup Component System Context for ComponentFolder
                almContext.ComponentSystemEntitySupport.AlmOtaComponentFolderSetup(componentFolderId, false);

                // Reset rules engine
                ComponentRulesetEntity.RulesetContext.ResetLocalVariables();
                (almContext.ComponentSystemEntitySupport).New("ComponentFolder");
                // Writes the defaults the rules set for the new folder back into the caller's
                // collections.
                UpdateComponentFieldsCollections("ComponentFolder");
                IntegrationHelper.DoPostProcessing(almContext);
            }
            catch (UIActionResponseException uiActionResponseException)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(uiActionResponseException);
            }
            catch (Exception ex)
            {
                // Any failure during creation is reported here with a fixed message, and the
                // collections may then hold partly updated values.
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", $"ComponentFolder_New Failed");
            }
        }
        #endregion

    }
}
