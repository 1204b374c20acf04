/*
 * Handles two ruleset events for a component step: moving to it and checking whether one of its
 * fields may change. Both follow the same path. They log the incoming field sets and derive the
 * component, step and parameter ids from them. They then prepare the component entity with those
 * ids, clear the ruleset's local variables, run the ruleset operation, refresh the ComponentStep
 * field collections and run post-processing. A UIActionResponseException goes to its own handler,
 * and any other exception is reported as an unexpected error.
 */
using System;
using System.Dynamic;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service;
using Telsatra.AgiliProve.ALM.API.Ruleset;
using Telsatra.AgiliProve.ALM.Data.Interfaces;
using Telsatra.AgiliProve.ALM.Integration.Helpers;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Helpers;
using Telsatra.AgiliProve.Core.API.Interfaces.System;
using Telsatra.AgiliProve.Core.Ruleset;
using Telsatra.Analyzer.Log;

namespace Telsatra.AgiliProve.ALM.Integration.Service
{
    public partial class EntBusComp : IEntBusComp
    {
        #region AlmUIEntBusCompBase

        [FieldsParameter("ComponentFolder_Fields,Component_Fields,ComponentStep_Fields,ComponentParam_Fields")]
        public void ComponentStep_MoveTo(dynamic ComponentFolder_Fields, dynamic Component_Fields, dynamic ComponentStep_Fields, dynamic ComponentParam_Fields)
        {
            _logger.Trace((string)string.Format("ComponentStep_MoveTo::ComponentFolder_Fields({0})  Component_Fields({1})  ComponentStep_Fields({2})  ComponentParam_Fields({3})", ObjectExtensions.LogFields(ComponentFolder_Fields), ObjectExtensions.LogFields(Component_Fields), ObjectExtensions.LogFields(ComponentStep_Fields), ObjectExtensions.LogFields(ComponentParam_Fields)));

            try
            {
                // Resets the instance-wide isFolder flag at the start of the call, because it is
                // state shared across this partial class rather than a local.
                isFolder = false;

                string componentId = null;
                string componentStepId = null;
                string componentParamId = null;
                // Only the component, step and parameter field sets feed the ids;
                // ComponentFolder_Fields is used solely in the trace above.
                SetupComponentFields(Component_Fields, ComponentStep_Fields, ComponentParam_Fields, out componentId, out componentStepId, out componentParamId);

                ((IComponentSystemEntitySupport)ComponentRulesetEntity.SystemEntitySupport).AlmOtaComponentSetup(componentId, componentStepId, componentParamId, false);

                // Local variables are cleared after the entity setup and before MoveTo, so the
                // move starts without values left over from an earlier call.
                almContext.RulesetContext.ResetLocalVariables();


                almContext.ComponentSystemEntitySupport.MoveTo("ComponentStep");
                // Field collections are refreshed after the move so that changes the ruleset made
                // to ComponentStep fields are carried back.
                UpdateComponentFieldsCollections("ComponentStep");
                IntegrationHelper.DoPostProcessing(almContext);
            }
            catch (UIActionResponseException exception)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(exception);
            }
            catch (Exception e)
            {
                AlmIntegrationHelper.HandleException(e, "Unexpected Error", string.Format("ComponentStep_MoveTo Failed"));
            }
        }

        [FieldsParameter("ComponentFolder_Fields,Component_Fields,ComponentStep_Fields,ComponentParam_Fields")]
        public bool ComponentStep_FieldCanChange(dynamic ComponentFolder_Fields, dynamic Component_Fields, dynamic ComponentStep_Fields, dynamic ComponentParam_Fields, string fieldName, dynamic newDynamicValue)
        {
            _logger.Trace((string)String.Format("ComponentStep_FieldCanChange::ComponentFolder_Fields({0})  Component_Fields({1})  ComponentStep_Fields({2})  ComponentParam_Fields({3})  fieldName({4})  newDynamicValue(newDynamicValue-dynamic)", ObjectExtensions.LogFields(ComponentFolder_Fields), ObjectExtensions.LogFields(Component_Fields), ObjectExtensions.LogFields(ComponentStep_Fields), ObjectExtensions.LogFields(ComponentParam_Fields), fieldName.LogParam()));

            string OldValue = "";
            try
            {
                // The proposed value is passed on as a string: null becomes "", and a value of 5
                // becomes "5".
                if (newDynamicValue == null)
                {
                    OldValue = "";
                }
                else
                {
                    try
                    {
                        OldValue = newDynamicValue.ToString();
                    }
                    catch
                    {
                        // A value whose ToString fails is rethrown as a plain exception. The outer
                        // catch then reports "failed to change <fieldName> to <>" because OldValue
                        // is still "".
                        throw new Exception("UnHandledType");
                    }
                }

                string componentId = null;
                string componentStepId = null;
                string componentParamId = null;
                SetupComponentFields(Component_Fields, ComponentStep_Fields, ComponentParam_Fields, out componentId, out componentStepId, out componentParamId);

                almContext.ComponentSystemEntitySupport.AlmOtaComponentSetup(componentId, componentStepId, componentParamId, false);

                ComponentRulesetEntity.RulesetContext.ResetLocalVariables();

                // The ruleset decides whether the change is allowed. Its answer is kept until the
                // collections are refreshed and post-processing has run, whichever way it went.
                var res = almContext.ComponentSystemEntitySupport.FieldCanChange(fieldName, OldValue);


                UpdateComponentFieldsCollections("ComponentStep");
                IntegrationHelper.DoPostProcessing(almContext);

                return res;
            }
            catch (UIActionResponseException exception)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(exception);
                // After handling, the method returns false so the caller treats the change as
                // refused.
                return false;
            }
            catch (Exception e)
            {
                AlmIntegrationHelper.HandleException(e, "Unexpected Error", string.Format("ComponentStep_FieldCanChange failed to change <{0}> to <{1}>", fieldName, OldValue));
                // Any other failure, including the conversion failure above, also refuses the
                // change.
                return false;
            }
        }

        #endregion AlmUIEntBusCompBase
    }
}
