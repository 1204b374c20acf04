/*
 * Runs the rule engine for three component events in an ALM integration: whether a component step
 * may be deleted, what happens after a step is posted, and moving a component parameter. Each
 * handler follows the same order. It logs the incoming field collections, derives the component,
 * step and parameter ids from them, and prepares the component context with those ids. It then
 * resets the ruleset's local variables, runs one action on the component system entity support,
 * writes back the field collections and runs post-processing. All handlers share the instance's
 * almContext and ComponentRulesetEntity, and none lets an exception escape.
 */
using System;
using System.Diagnostics;
using System.Security.Cryptography;

using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces.System;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.UI;
using Telsatra.AgiliProve.Core.Ruleset;

using Telsatra.AgiliProve.ALM.API;
using Telsatra.AgiliProve.ALM.API.Ruleset;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.UI;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service;
using Telsatra.AgiliProve.ALM.Integration.Helpers;

using Telsatra.Analyzer.Log;

namespace Telsatra.AgiliProve.ALM.Integration.Service
{
	public partial class EntBusComp :
		IEntBusComp, IVirtualFieldSupport
	{
		#region EntBusComp Methods
		/// <summary>
		/// Returns the rules' verdict on deleting a step; the attribute names the four dynamic
		/// field collections that the caller supplies.
		/// </summary>
		[FieldsParameter("ComponentFolder_Fields,Component_Fields,ComponentStep_Fields,ComponentParam_Fields")]
		public bool ComponentStep_CanDelete(dynamic ComponentFolder_Fields, dynamic Component_Fields, dynamic ComponentStep_Fields, dynamic ComponentParam_Fields)
		{
            // All four collections are logged on entry, before any setup, so the trace shows the
            // raw input even when setup later throws.
            _logger.Trace(string.Format("ComponentStep_CanDelete::ComponentFolder_Fields({0})  Component_Fields({1})  ComponentStep_Fields({2})  ComponentParam_Fields({3})", new object[] { ObjectExtensions.LogFields(ComponentFolder_Fields), ObjectExtensions.LogFields(Component_Fields), ObjectExtensions.LogFields(ComponentStep_Fields), ObjectExtensions.LogFields(ComponentParam_Fields) }));

            try
            {
                // Setup must run first: it yields the component, step and parameter ids that
                // AlmOtaComponentSetup needs, so the rules see the current component, step and
                // parameter rather than those of an earlier event.
                this.SetupComponentFields(Component_Fields, ComponentStep_Fields, ComponentParam_Fields, out string componentId, out string componentStepId, out string componentParamId);
                almContext.ComponentSystemEntitySupport.AlmOtaComponentSetup(componentId, componentStepId, componentParamId, false);


                // Local variables are cleared only after setup and just before the rule action, so
                // each event's rules start without values left from an earlier run.
                ComponentRulesetEntity.RulesetContext.ResetLocalVariables();

                // The verdict is held while the field collections are written back and
                // post-processing runs, and only then returned.
                bool result = almContext.ComponentSystemEntitySupport.CanDelete("ComponentStep");
                                
                // The entity name passed here matches the one given to the rule action, so the
                // same "ComponentStep" collections are refreshed.
                UpdateComponentFieldsCollections("ComponentStep");
                IntegrationHelper.DoPostProcessing(almContext);

                return result;
            }
            catch (UIActionResponseException eResponse)
            {
                // A UI action response is passed to its own handler, and the method then reports
                // false, so such a response prevents the delete.
                AlmIntegrationHelper.HandleUIActionResponseException(eResponse);
                return false;
            }
            catch (Exception ex)
            {
                // Any other failure also returns false, so an error denies the delete rather than
                // allowing it.
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "ComponentStep_CanDelete Failed");
                return false;
            }
        }
        /// <summary>
        /// Runs the after-post rules for a step with the same setup as the delete check, but
        /// returns nothing; failures are handled here and not rethrown to the caller.
        /// </summary>
        [FieldsParameter("ComponentFolder_Fields,Component_Fields,ComponentStep_Fields,ComponentParam_Fields")]
        public void ComponentStep_AfterPost(dynamic ComponentFolder_Fields, dynamic Component_Fields, dynamic ComponentStep_Fields, dynamic ComponentParam_Fields)
        {
            _logger.Trace(string.Format("ComponentStep_AfterPost::ComponentFolder_Fields({0})  Component_Fields({1})  ComponentStep_Fields({2})  ComponentParam_Fields({3})", new object[] { ObjectExtensions.LogFields(ComponentFolder_Fields), ObjectExtensions.LogFields(Component_Fields), ObjectExtensions.LogFields(ComponentStep_Fields), ObjectExtensions.LogFields(ComponentParam_Fields) }));

            try
            {
                this.SetupComponentFields(Component_Fields, ComponentStep_Fields, ComponentParam_Fields, out string componentId, out string componentStepId, out string componentParamId);
                almContext.ComponentSystemEntitySupport.AlmOtaComponentSetup(componentId, componentStepId, componentParamId, false);


                ComponentRulesetEntity.RulesetContext.ResetLocalVariables();

                // Unlike CanDelete, this action yields no result, so the handler's effect lies
                // entirely in what the rules and post-processing do.
                almContext.ComponentSystemEntitySupport.AfterPost("ComponentStep");

                UpdateComponentFieldsCollections("ComponentStep");
                IntegrationHelper.DoPostProcessing(almContext);
            }
            catch (UIActionResponseException eResponse)
            {
                // The response is handled and the method simply returns, so the caller sees a
                // normal completion.
                AlmIntegrationHelper.HandleUIActionResponseException(eResponse);
            }
            catch (Exception ex)
            {
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "ComponentStep_AfterPost Failed");
            }
        }
        /// <summary>
        /// Runs the move rules for a component parameter with the same setup, reset, update and
        /// post-processing order as the step handlers.
        /// </summary>
        [FieldsParameter("ComponentFolder_Fields,Component_Fields,ComponentStep_Fields,ComponentParam_Fields")]
		public void ComponentParameter_MoveTo(dynamic ComponentFolder_Fields, dynamic Component_Fields, dynamic ComponentStep_Fields, dynamic ComponentParam_Fields)
        {
            _logger.Trace(string.Format("ComponentParameter_MoveTo::ComponentFolder_Fields({0})  Component_Fields({1})  ComponentStep_Fields({2})  ComponentParam_Fields({3})", new object[] { ObjectExtensions.LogFields(ComponentFolder_Fields), ObjectExtensions.LogFields(Component_Fields), ObjectExtensions.LogFields(ComponentStep_Fields), ObjectExtensions.LogFields(ComponentParam_Fields) }));

            try
            {
                // Only this handler sets the shared isFolder flag, clearing it before setup runs.
                isFolder = false;
                this.SetupComponentFields(Component_Fields, ComponentStep_Fields, ComponentParam_Fields, out string componentId, out string componentStepId, out string componentParamId);
                ((IComponentSystemEntitySupport)ComponentRulesetEntity.SystemEntitySupport).AlmOtaComponentSetup(componentId, componentStepId, componentParamId, false);


                this.almContext.RulesetContext.ResetLocalVariables();

                // The entity name here is "ComponentParam", and the same name is passed to the
                // collection update that follows.
                almContext.ComponentSystemEntitySupport.MoveTo("ComponentParam");

                UpdateComponentFieldsCollections("ComponentParam");
                IntegrationHelper.DoPostProcessing(almContext);
            }
            catch (UIActionResponseException eResponse)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(eResponse);
            }
            catch (Exception ex)
            {
                // Any failure is handled and not rethrown, so the move event always completes from
                // the caller's view.
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "ComponentParams_MoveTo Failed");
            }
        }

        #endregion

    }
}
