/*
 * Handles three requests for a component parameter: create it, check whether it can be posted, and
 * check whether it can be deleted. Each entry point turns the incoming dynamic field sets into
 * component, step and parameter ids. It points the shared almContext entity support at them and
 * calls that support with the entity name "ComponentParam". It then refreshes the matching field
 * collections and finishes with post-processing. Exceptions go to AlmIntegrationHelper, and the
 * two check methods answer false whenever an exception is caught.
 */
using Telsatra.AgiliProve.ALM.API.Ruleset;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Interfaces.System;
using System;
using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.ALM.Data.Enums;
using Telsatra.AgiliProve.Core.Ruleset;
using Telsatra.AgiliProve.ALM.Integration;
using Telsatra.AgiliProve.ALM.Integration.Helpers;
using System.Dynamic;
using Telsatra.AgiliProve.ALM.API;
using Telsatra.AgiliProve.Core.API.Extensions;
using Microsoft.CSharp.RuntimeBinder;

namespace Telsatra.AgiliProve.ALM.Integration.Service
{
    public partial class EntBusComp : Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service.IEntBusComp, Telsatra.AgiliProve.ALM.API.Interfaces.IVirtualFieldSupport
    {
        /// <summary>
        /// Handles a request to create a component parameter. The three entity methods here run the
        /// same steps in the same order: log, read the ids, set up the entity, reset rule
        /// variables, act, refresh collections, post-process. A change to one should be mirrored in
        /// the others.
        /// </summary>
        [FieldsParameter("ComponentFolder_Fields,Component_Fields,ComponentStep_Fields,ComponentParam_Fields")]
        public void ComponentParameter_New(
		            dynamic ComponentFolder_Fields,
		            dynamic Component_Fields,
		            dynamic ComponentStep_Fields,
		            dynamic ComponentParam_Fields)
        {
            // The trace line is built outside the try block, so an exception thrown while
            // formatting these field sets is not caught by the handlers below.
            _logger.Trace((string)string.Format("ComponentParameter_New::ComponentFolder_Fields({0})  Component_Fields({1})  ComponentStep_Fields({2})  ComponentParam_Fields({3})",
                    ObjectExtensions.LogFields(ComponentFolder_Fields),
                    ObjectExtensions.LogFields(Component_Fields),
                    ObjectExtensions.LogFields(ComponentStep_Fields),
                    ObjectExtensions.LogFields(ComponentParam_Fields)));
            try
            {
                // The three ids are assigned only by SetupComponentFields through its out
                // parameters, so they have no value before that call.
                string componentId;
                string componentStepId;
                string componentParamId;
                // ComponentFolder_Fields is logged but not passed here; the component, step and
                // parameter ids are read from the other field sets.
                this.SetupComponentFields(Component_Fields, ComponentStep_Fields, ComponentParam_Fields, out componentId, out componentStepId, out componentParamId);
		            // The entity support must be pointed at the current component, step and parameter
		            // before any rule or entity call below, or those calls would act on whatever
		            // was set up last.
		            this.almContext.ComponentSystemEntitySupport.AlmOtaComponentSetup(componentId, componentStepId, componentParamId, false);

                // Reset runs after the entity support is pointed at the new ids and before the
                // entity action, so rules fired by the action start from reset local variables.
                this.ComponentRulesetEntity.RulesetContext.ResetLocalVariables();

                    // The entity name passed here must match the one given to
                    // UpdateComponentFieldsCollections on the next line, or the refreshed
                    // collections would belong to a different entity.
                    this.almContext.ComponentSystemEntitySupport.New("ComponentParam");
                // Collections are refreshed only after the action, so they reflect any field
                // changes the action made.
                this.UpdateComponentFieldsCollections("ComponentParam");

                // Post-processing is the last step and is reached only when nothing above threw;
                // an exception skips it and goes straight to a handler.
                IntegrationHelper.DoPostProcessing(this.almContext);

            }
            catch (UIActionResponseException exUIActionResponseException)
            {
                // UI action responses get their own handler, separate from unexpected errors; this
                // method returns nothing, so the caller sees only what the handler does.
                AlmIntegrationHelper.HandleUIActionResponseException(exUIActionResponseException);
            }
            catch (Exception ex)
            {
                // Any other exception goes to the generic handler with a fixed title and message.
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "ComponentParams_New Failed");
            }
        }


        /// <summary>
        /// Runs the same sequence as ComponentParameter_New, but asks the entity support whether
        /// the parameter can be posted and returns that answer.
        /// </summary>
        [FieldsParameter("ComponentFolder_Fields,Component_Fields,ComponentStep_Fields,ComponentParam_Fields")]
        public bool ComponentParameter_CanPost(
		            dynamic ComponentFolder_Fields,
		            dynamic Component_Fields,
		            dynamic ComponentStep_Fields,
		            dynamic ComponentParam_Fields)
        {
            _logger.Trace((string)string.Format("ComponentParameter_CanPost::ComponentFolder_Fields({0})  Component_Fields({1})  ComponentStep_Fields({2})  ComponentParam_Fields({3})",
                    ObjectExtensions.LogFields(ComponentFolder_Fields),
                    ObjectExtensions.LogFields(Component_Fields),
                    ObjectExtensions.LogFields(ComponentStep_Fields),
                    ObjectExtensions.LogFields(ComponentParam_Fields)));
            try
            {
                string componentId;
                string componentStepId;
                string componentParamId;
                this.SetupComponentFields(Component_Fields, ComponentStep_Fields, ComponentParam_Fields, out componentId, out componentStepId, out componentParamId);
		            this.almContext.ComponentSystemEntitySupport.AlmOtaComponentSetup(componentId, componentStepId, componentParamId, false);

                this.ComponentRulesetEntity.RulesetContext.ResetLocalVariables();
                // The verdict is stored before the collection refresh and post-processing, so
                // those later steps cannot change the value returned.
                bool componentParamCanPost = this.almContext.ComponentSystemEntitySupport.CanPost("ComponentParam");
                this.UpdateComponentFieldsCollections("ComponentParam");

                IntegrationHelper.DoPostProcessing(this.almContext);

                    // The stored verdict is returned only after post-processing has finished.
                    return  componentParamCanPost;
            }
            catch (UIActionResponseException exUIActionResponseException)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(exUIActionResponseException);
                    // A UI action response during the check is reported as false, so the caller
                    // treats it as "cannot post".
                    return false;
            }
            catch (Exception ex)
            {
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "ComponentParams_CanPost Failed");
                    // Unexpected errors also yield false, so any failure blocks posting rather
                    // than allowing it.
                    return false;
            }
        }


        /// <summary>
        /// Mirrors ComponentParameter_CanPost, but asks whether the current parameter can be
        /// deleted.
        /// </summary>
        [FieldsParameter("ComponentFolder_Fields,Component_Fields,ComponentStep_Fields,ComponentParam_Fields")]
        public bool ComponentParameter_CanDelete(
		            dynamic ComponentFolder_Fields,
		            dynamic Component_Fields,
		            dynamic ComponentStep_Fields,
		            dynamic ComponentParam_Fields)
        {
            _logger.Trace((string)string.Format("ComponentParameter_CanDelete::ComponentFolder_Fields({0})  Component_Fields({1})  ComponentStep_Fields({2})  ComponentParam_Fields({3})",
                    ObjectExtensions.LogFields(ComponentFolder_Fields),
                    ObjectExtensions.LogFields(Component_Fields),
                    ObjectExtensions.LogFields(ComponentStep_Fields),
                    ObjectExtensions.LogFields(ComponentParam_Fields)));
            try
            {
                string componentId;
                string componentStepId;
                string componentParamId;
                this.SetupComponentFields(Component_Fields, ComponentStep_Fields, ComponentParam_Fields, out componentId, out componentStepId, out componentParamId);
		            this.almContext.ComponentSystemEntitySupport.AlmOtaComponentSetup(componentId, componentStepId, componentParamId, false);

                this.ComponentRulesetEntity.RulesetContext.ResetLocalVariables();
                // As in the post check, the answer is captured before the refresh and
                // post-processing steps run.
                bool componentParamCanDelete = this.almContext.ComponentSystemEntitySupport.CanDelete("ComponentParam");
                this.UpdateComponentFieldsCollections("ComponentParam");

                IntegrationHelper.DoPostProcessing(this.almContext);

                    return  componentParamCanDelete;
            }
            catch (UIActionResponseException exUIActionResponseException)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(exUIActionResponseException);
                    // A UI action response is reported as "cannot delete".
                    return false;
            }
            catch (Exception ex)
            {
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "ComponentParams_CanDelete Failed");
                    // Any unexpected error also returns false, so a failed check never allows the
                    // delete.
                    return false;
            }
        }

    }
}
