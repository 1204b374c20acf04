/*
 * Handles three UI events for a component step: a field change, creating a new step, and asking
 * whether the step can be posted. Each handler runs the same sequence. It logs the incoming field
 * collections, gets the component, step and parameter ids from them, and loads those ids into the
 * shared almContext. It then clears ruleset local variables, runs its event, refreshes the
 * ComponentStep field collections and does post-processing. A UIActionResponseException and any
 * other exception are each passed to a different AlmIntegrationHelper handler.
 */
using System;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service;
using Telsatra.AgiliProve.ALM.Data;
using Telsatra.AgiliProve.ALM.Integration.Helpers;
using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.ALM.API.Ruleset;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Extensions;
using log4net;

namespace Telsatra.AgiliProve.ALM.Integration.Service
{
	public partial class EntBusComp : IEntBusComp, IVirtualFieldSupport
	{
		[FieldsParameter( "ComponentFolder_Fields,Component_Fields,ComponentStep_Fields,ComponentParam_Fields" )]
		public void ComponentStep_FieldChange(object ComponentFolder_Fields, object Component_Fields, object ComponentStep_Fields, object ComponentParam_Fields, string fieldName)
		{
			      ILog logger = _logger;
                              string message = $"ComponentStep_FieldChange::ComponentFolder_Fields({ComponentFolder_Fields.LogFields()})  Component_Fields({Component_Fields.LogFields()})  ComponentStep_Fields({ComponentStep_Fields.LogFields()})  ComponentParam_Fields({ComponentParam_Fields.LogFields()})  fieldName({fieldName.LogParam()})";
                              logger.Trace(message);
			try
			{
				string componentId = null, componentStepId = null, componentParamId = null;;
				// The three ids start as null and are filled through out parameters; only the
				// component, step and parameter collections are passed in.
				SetupComponentFields(Component_Fields, ComponentStep_Fields, ComponentParam_Fields, out componentId, out componentStepId, out componentParamId);

				// This setup has to run before the ruleset reset and the event, so that the event
				// acts on this step's ids and not on ids left in almContext by an earlier call.
				almContext.ComponentSystemEntitySupport.AlmOtaComponentSetup(componentId, componentStepId, componentParamId, false);
				// Clearing local variables first means values from an earlier ruleset run do not
				// carry over into this event.
				ComponentRulesetEntity.RulesetContext.ResetLocalVariables();
				// The field name is passed through unchanged and also appears in the error message
				// on failure.
				almContext.ComponentSystemEntitySupport.FieldChange( fieldName );
				// This refresh runs after the event, so the ComponentStep collections are rebuilt
				// after any changes the event made.
				UpdateComponentFieldsCollections("ComponentStep");
				IntegrationHelper.DoPostProcessing(almContext);
			}
			catch (UIActionResponseException brEx)
			{
				// This catch comes before the general Exception catch because C# requires the more
				// specific exception type to be caught first.
				AlmIntegrationHelper.HandleUIActionResponseException(brEx);
			}
			catch (Exception ex)
			{
				AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "ComponentStep_FieldChange failed to change <" + fieldName + ">");
			}
		}
		[FieldsParameter( "ComponentFolder_Fields,Component_Fields,ComponentStep_Fields,ComponentParam_Fields" )]
		public void ComponentStep_New(object ComponentFolder_Fields, object Component_Fields, object ComponentStep_Fields, object ComponentParam_Fields)
		{
			      ILog logger = _logger;
                              string message = $"ComponentStep_New::ComponentFolder_Fields({ComponentFolder_Fields.LogFields()})  Component_Fields({Component_Fields.LogFields()})  ComponentStep_Fields({ComponentStep_Fields.LogFields()})  ComponentParam_Fields({ComponentParam_Fields.LogFields()})";
                              logger.Trace(message);
			try
			{
				string componentId = null, componentStepId = null, componentParamId = null;;
				SetupComponentFields(Component_Fields, ComponentStep_Fields, ComponentParam_Fields, out componentId, out componentStepId, out componentParamId);

				almContext.ComponentSystemEntitySupport.AlmOtaComponentSetup(componentId, componentStepId, componentParamId, false);
				ComponentRulesetEntity.RulesetContext.ResetLocalVariables();
				// The entity name given here matches the name of the collections refreshed on the
				// next line.
				almContext.ComponentSystemEntitySupport.New( "ComponentStep" );
				UpdateComponentFieldsCollections("ComponentStep");
				IntegrationHelper.DoPostProcessing(almContext);
			}
			catch (UIActionResponseException brEx)
			{
				AlmIntegrationHelper.HandleUIActionResponseException(brEx);
			}
			catch (Exception ex)
			{
				AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "ComponentStep_New Failed");
			}
		}
		[FieldsParameter( "ComponentFolder_Fields,Component_Fields,ComponentStep_Fields,ComponentParam_Fields" )]
		public bool ComponentStep_CanPost(object ComponentFolder_Fields, object Component_Fields, object ComponentStep_Fields, object ComponentParam_Fields)
		{
			      ILog logger = _logger;
                              string message = $"ComponentStep_CanPost::ComponentFolder_Fields({ComponentFolder_Fields.LogFields()})  Component_Fields({Component_Fields.LogFields()})  ComponentStep_Fields({ComponentStep_Fields.LogFields()})  ComponentParam_Fields({ComponentParam_Fields.LogFields()})";
                              logger.Trace(message);
			try
			{
				string componentId = null, componentStepId = null, componentParamId = null;;
				SetupComponentFields(Component_Fields, ComponentStep_Fields, ComponentParam_Fields, out componentId, out componentStepId, out componentParamId);

				almContext.ComponentSystemEntitySupport.AlmOtaComponentSetup(componentId, componentStepId, componentParamId, false);
				ComponentRulesetEntity.RulesetContext.ResetLocalVariables();
				// The result is stored first so the refresh and post-processing still run before
				// it is returned.
				bool result = almContext.ComponentSystemEntitySupport.CanPost( "ComponentStep" );
				UpdateComponentFieldsCollections("ComponentStep");
				IntegrationHelper.DoPostProcessing(almContext);
				return result;
			}
			catch (UIActionResponseException brEx)
			{
				// No return value is given here; when this handler returns normally, control falls
				// through to the final return false.
				AlmIntegrationHelper.HandleUIActionResponseException(brEx);
			}
			catch (Exception ex)
			{
				AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "ComponentStep_CanPost Failed");
			}
			// This line is reached only after an exception has been handled, so a failed check
			// reports that the step cannot be posted.
			return false;
		}
	}
}
