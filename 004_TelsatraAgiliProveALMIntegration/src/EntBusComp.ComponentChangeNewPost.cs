/*
 * Handles three component events (a field change, a new record and a post check) by running the
 * same sequence in each. It gets component, step and parameter ids from the incoming field
 * collections and sets up the component entity support with them. It then clears the ruleset's
 * local variables, runs the event, writes the component field collections back and post-processes
 * the context. UI action responses are handled apart from all other failures, and the folder
 * fields are only logged.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service;
using Telsatra.AgiliProve.ALM.API.Ruleset;
using Telsatra.AgiliProve.ALM.Integration.Helpers;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces.System;
using Telsatra.Analyzer.Log;
using System;
using log4net;

namespace Telsatra.AgiliProve.ALM.Integration.Service
{
    /// <summary>
    /// Business Component EntBusComp
    /// </summary>
    public partial class EntBusComp : IEntBusComp, IVirtualFieldSupport
    {
        /// <summary>
        /// The fieldName argument drives the entity support's FieldChange and also appears in the
        /// error text, so a failure message names the field being changed.
        /// </summary>
        [FieldsParameter("ComponentFolder_Fields,Component_Fields,ComponentStep_Fields,ComponentParam_Fields")]
        public void Component_FieldChange(dynamic ComponentFolder_Fields, dynamic Component_Fields, dynamic ComponentStep_Fields, dynamic ComponentParam_Fields, string fieldName)
      {
             // The trace call sits outside the try, so an exception raised while building this log
             // line does not reach the handlers below.
             _logger.Trace(string.Format("Component_FieldChange::ComponentFolder_Fields({0})  Component_Fields({1})  ComponentStep_Fields({2})  ComponentParam_Fields({3})  fieldName({4})", new object[] { ObjectExtensions.LogFields(ComponentFolder_Fields), ObjectExtensions.LogFields(Component_Fields), ObjectExtensions.LogFields(ComponentStep_Fields), ObjectExtensions.LogFields(ComponentParam_Fields), fieldName.LogParam() }));

          try
         {
            // The three ids come back through out parameters and feed the setup call on the next
            // line, so this call must come first.
            SetupComponentFields(Component_Fields, ComponentStep_Fields, ComponentParam_Fields, out string componentId, out string componentStepId, out string componentParamId);

            almContext.ComponentSystemEntitySupport.AlmOtaComponentSetup(componentId, componentStepId, componentParamId, false);

            // Local variables are cleared after setup and before the event runs, so values left in
            // the ruleset context by an earlier call do not carry into this one.
            ComponentRulesetEntity.RulesetContext.ResetLocalVariables();

            almContext.ComponentSystemEntitySupport.FieldChange(fieldName);

            // This runs after the event, so the collections are refreshed from the state the event
            // left behind.
            UpdateComponentFieldsCollections("Component");

            // Post-processing comes last, after the field collections have been written back.
            IntegrationHelper.DoPostProcessing(almContext);
         }
         catch (UIActionResponseException exception)
         {
            // A UIActionResponseException is caught before the general Exception clause, so it
            // goes to its own handler rather than the generic error path.
            AlmIntegrationHelper.HandleUIActionResponseException(exception);
         }
         catch (Exception exception)
         {
            AlmIntegrationHelper.HandleException(exception, "Unexpected Error", "Component_FieldChange failed to change <" + fieldName + ">");
         }
      }

        [FieldsParameter("ComponentFolder_Fields,Component_Fields,ComponentStep_Fields,ComponentParam_Fields")]
        public void Component_New(dynamic ComponentFolder_Fields, dynamic Component_Fields, dynamic ComponentStep_Fields, dynamic ComponentParam_Fields)
      {
         _logger.Trace(string.Format("Component_New::ComponentFolder_Fields({0})  Component_Fields({1})  ComponentStep_Fields({2})  ComponentParam_Fields({3})", new object[] { ObjectExtensions.LogFields(ComponentFolder_Fields), ObjectExtensions.LogFields(Component_Fields), ObjectExtensions.LogFields(ComponentStep_Fields), ObjectExtensions.LogFields(ComponentParam_Fields) }));

         try
         {
            SetupComponentFields(Component_Fields, ComponentStep_Fields, ComponentParam_Fields, out string componentId, out string componentStepId, out string componentParamId);

            almContext.ComponentSystemEntitySupport.AlmOtaComponentSetup(componentId, componentStepId, componentParamId, false);

            ComponentRulesetEntity.RulesetContext.ResetLocalVariables();

            // This handler differs from the field-change one only in this step, which calls New
            // for the "Component" entity instead of FieldChange.
            almContext.ComponentSystemEntitySupport.New("Component");

            UpdateComponentFieldsCollections("Component");

            IntegrationHelper.DoPostProcessing(almContext);
         }
         catch (UIActionResponseException exception)
         {
            AlmIntegrationHelper.HandleUIActionResponseException(exception);
         }
         catch (Exception exception)
         {
            AlmIntegrationHelper.HandleException(exception, "Unexpected Error", "Component_New Failed");
         }
      }

        [FieldsParameter("ComponentFolder_Fields,Component_Fields,ComponentStep_Fields,ComponentParam_Fields")]
        public bool Component_CanPost(dynamic ComponentFolder_Fields, dynamic Component_Fields, dynamic ComponentStep_Fields, dynamic ComponentParam_Fields)
      {
         _logger.Trace(string.Format("Component_CanPost::ComponentFolder_Fields({0})  Component_Fields({1})  ComponentStep_Fields({2})  ComponentParam_Fields({3})", new object[] { ObjectExtensions.LogFields(ComponentFolder_Fields), ObjectExtensions.LogFields(Component_Fields), ObjectExtensions.LogFields(ComponentStep_Fields), ObjectExtensions.LogFields(ComponentParam_Fields) }));

         try
         {
            SetupComponentFields(Component_Fields, ComponentStep_Fields, ComponentParam_Fields, out string componentId, out string componentStepId, out string componentParamId);

            almContext.ComponentSystemEntitySupport.AlmOtaComponentSetup(componentId, componentStepId, componentParamId, false);

            ComponentRulesetEntity.RulesetContext.ResetLocalVariables();

            // The result is held while the collections are updated and the context is
            // post-processed, so both steps still run before the answer is returned.
            bool result = almContext.ComponentSystemEntitySupport.CanPost("Component");

            UpdateComponentFieldsCollections("Component");

            IntegrationHelper.DoPostProcessing(almContext);

            return result;
         }
         catch (UIActionResponseException exception)
         {
            AlmIntegrationHelper.HandleUIActionResponseException(exception);
            // A failure reports false, so the post is refused whenever the check throws.
            return false;
         }
         catch (Exception exception)
         {
            AlmIntegrationHelper.HandleException(exception, "Unexpected Error", "Component_CanPost Failed");
            // Any other exception also yields false, after the generic handler has reported it.
            return false;
         }
      }

    }
}
