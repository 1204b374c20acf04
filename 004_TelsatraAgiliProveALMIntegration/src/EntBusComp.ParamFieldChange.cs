/*
 * Handles two events for editing a component parameter's field: one decides whether a field may
 * take a proposed value, the other reacts once a field has changed. Both run the same sequence.
 * SetupComponentFields pulls the component, step and parameter ids from the dynamic field
 * collections. Those ids feed AlmOtaComponentSetup, and ruleset local variables are reset before
 * the field call runs. The "ComponentParam" collections are then refreshed and post-processing
 * runs. A UIActionResponseException and any other exception each go to their own
 * AlmIntegrationHelper handler.
 */
using System;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.ALM.Integration.Helpers;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service;

namespace Telsatra.AgiliProve.ALM.Integration.Service
{
    using Telsatra.Analyzer.Log;
    
    public partial class EntBusComp : IEntBusComp, IVirtualFieldSupport
    {
        /// <summary>
        /// Returns the result of ComponentSystemEntitySupport.FieldCanChange on success and false
        /// whenever any exception is caught; ComponentFolder_Fields is only written to the trace
        /// log.
        /// </summary>
        [FieldsParameter("ComponentFolder_Fields,Component_Fields,ComponentStep_Fields,ComponentParam_Fields")]
        public bool ComponentParameter_FieldCanChange(dynamic ComponentFolder_Fields, dynamic Component_Fields, dynamic ComponentStep_Fields, dynamic ComponentParam_Fields, string fieldName, dynamic newDynamicValue)
        {
            // The proposed value itself is not logged, only fixed placeholder text.
            _logger.Trace($"ComponentParameter_FieldCanChange::ComponentFolder_Fields({ObjectExtensions.LogFields(ComponentFolder_Fields)})  Component_Fields({ObjectExtensions.LogFields(Component_Fields)})  ComponentStep_Fields({ObjectExtensions.LogFields(ComponentStep_Fields)})  ComponentParam_Fields({ObjectExtensions.LogFields(ComponentParam_Fields)})  fieldName({fieldName.LogParam()})  newDynamicValue(newDynamicValue-dynamic)");

            // Declared outside the try so the general catch can put it in its error message; it is
            // still "" there if conversion failed.
            string newValue = "";
            try
            {

                // A null value is passed on as the empty string, so FieldCanChange never receives
                // null.
                if (newDynamicValue == null) newValue = "";
                else try
                    {
                        newValue = newDynamicValue.ToString();

                    }
                    catch
                    {
                        // Any ToString failure becomes a plain Exception, which the general catch
                        // below turns into a false result.
                        throw new Exception("UnHandledType");
                    }

                // Only the component, step and parameter collections supply ids; the folder
                // collection is not used here.
                SetupComponentFields(Component_Fields, ComponentStep_Fields, ComponentParam_Fields, out string componentId, out string componentStepId, out string componentParamId);
                almContext.ComponentSystemEntitySupport.AlmOtaComponentSetup(componentId, componentStepId, componentParamId, false);
                ComponentRulesetEntity.RulesetContext.ResetLocalVariables();
                var canChange = almContext.ComponentSystemEntitySupport.FieldCanChange(fieldName, newValue);
                // Runs only when the check completed without throwing; on any exception the
                // collections are not refreshed and post-processing is skipped.
                UpdateComponentFieldsCollections("ComponentParam");
                IntegrationHelper.DoPostProcessing(almContext);
                return canChange;
            }
            catch (UIActionResponseException ex)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(ex);
                // Once the helper has dealt with the UI response, the change is reported as not
                // allowed.
                return false;
            }
            catch (Exception ex)
            {
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", $"ComponentParams_FieldCanChange failed to change <{fieldName}> to <{newValue}>");
                return false;
            }
        }

        /// <summary>
        /// Same setup order as the check above but with no value argument; it returns nothing, so
        /// failures surface only through the helpers in the catch blocks.
        /// </summary>
        [FieldsParameter("ComponentFolder_Fields,Component_Fields,ComponentStep_Fields,ComponentParam_Fields")]
        public void ComponentParameter_FieldChange(dynamic ComponentFolder_Fields, dynamic Component_Fields, dynamic ComponentStep_Fields, dynamic ComponentParam_Fields, string fieldName)
        {
            _logger.Trace($"ComponentParameter_FieldChange::ComponentFolder_Fields({ObjectExtensions.LogFields(ComponentFolder_Fields)})  Component_Fields({ObjectExtensions.LogFields(Component_Fields)})  ComponentStep_Fields({ObjectExtensions.LogFields(ComponentStep_Fields)})  ComponentParam_Fields({ObjectExtensions.LogFields(ComponentParam_Fields)})  fieldName({fieldName.LogParam()})");

            try
            {
                SetupComponentFields(Component_Fields, ComponentStep_Fields, ComponentParam_Fields, out string componentId, out string componentStepId, out string componentParamId);
                almContext.ComponentSystemEntitySupport.AlmOtaComponentSetup(componentId, componentStepId, componentParamId, false);
                ComponentRulesetEntity.RulesetContext.ResetLocalVariables();
                almContext.ComponentSystemEntitySupport.FieldChange(fieldName);
                UpdateComponentFieldsCollections("ComponentParam");
                IntegrationHelper.DoPostProcessing(almContext);
            }
            catch (UIActionResponseException ex)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(ex);
            }
            catch (Exception ex)
            {
                // The error text carries only the field name, since no new value is known here.
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", $"ComponentParams_FieldChange failed to change <{fieldName}>");
            }
        }
    }
}
