/*
 * Runs the ALM component-folder post and delete hooks: each takes the four field collections, logs
 * them at trace level, then prepares the folder. Preparation fills the folder fields and gets its
 * id, sets up the folder through the component entity support and resets the ruleset's local
 * variables. Each hook then runs its own check or action for "ComponentFolder", updates the
 * component field collections and does the shared post-processing. Exceptions are caught and
 * handed to the integration helper, so a failure surfaces as a false result or, for AfterPost, as
 * a quiet return.
 */
using Telsatra.Analyzer.Log;

namespace Telsatra.AgiliProve.ALM.Integration.Service
{
	using System;
	using Telsatra.AgiliProve.ALM.API;
	using Telsatra.AgiliProve.ALM.API.Interfaces;
	using Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service;
	using Telsatra.AgiliProve.ALM.API.Ruleset;
	using Telsatra.AgiliProve.Core.API.Exceptions;
	using Telsatra.AgiliProve.ALM.Integration.Helpers;
	using Telsatra.AgiliProve.Core.API.Extensions;
	using Telsatra.AgiliProve.Core.API.Interfaces.System;
    using Telsatra.Analyzer.Log;

    public partial class EntBusComp : IEntBusComp, IVirtualFieldSupport
    {
        /// <summary>
        /// The attribute string names the four dynamic parameters in the same order as the method
        /// signature.
        /// </summary>
        [FieldsParameter("ComponentFolder_Fields,Component_Fields,ComponentStep_Fields,ComponentParam_Fields")]
        public bool ComponentFolder_CanPost(dynamic ComponentFolder_Fields, dynamic Component_Fields, dynamic ComponentStep_Fields, dynamic ComponentParam_Fields)
        {
            // All four collections are logged before the try block, so the inputs are recorded
            // even when setup later throws.
            _logger.Trace(string.Format("ComponentFolder_CanPost::ComponentFolder_Fields({0})  Component_Fields({1})  ComponentStep_Fields({2})  ComponentParam_Fields({3})", new object[] { ObjectExtensions.LogFields(ComponentFolder_Fields), ObjectExtensions.LogFields(Component_Fields), ObjectExtensions.LogFields(ComponentStep_Fields), ObjectExtensions.LogFields(ComponentParam_Fields) }));

            try
            {
                // Only ComponentFolder_Fields is read past this point; the component, step and
                // parameter collections are only logged.
                SetupComponentFolderFields(ComponentFolder_Fields, out string componentFolderId);

                almContext.ComponentSystemEntitySupport.AlmOtaComponentFolderSetup(componentFolderId, false);
                // The reset comes after folder setup and before the check, so local ruleset values
                // from an earlier hook call are not carried into this one.
                ComponentRulesetEntity.RulesetContext.ResetLocalVariables();

                var result = almContext.ComponentSystemEntitySupport.CanPost("ComponentFolder");

                // The collection update and post-processing run only when the check returns
                // normally; if it throws, control goes straight to a catch and neither step
                // happens.
                UpdateComponentFieldsCollections("ComponentFolder");

				IntegrationHelper.DoPostProcessing(almContext);

                return result;
            }
            catch (UIActionResponseException exception)
            {
                // A UI action response goes to its own handler, and the hook then answers false,
                // refusing the post.
                AlmIntegrationHelper.HandleUIActionResponseException(exception);
                return false;
            }
            catch (Exception exception)
            {
                // Any other exception is reported under a fixed caption with a method-specific
                // message, and also yields false, so no exception reaches the caller.
                AlmIntegrationHelper.HandleException(exception, "Unexpected Error", "ComponentFolder_CanPost Failed");
                return false;
            }
        }

        [FieldsParameter("ComponentFolder_Fields,Component_Fields,ComponentStep_Fields,ComponentParam_Fields")]
        public bool ComponentFolder_CanDelete(dynamic ComponentFolder_Fields, dynamic Component_Fields, dynamic ComponentStep_Fields, dynamic ComponentParam_Fields)
        {
            _logger.Trace(string.Format("ComponentFolder_CanDelete::ComponentFolder_Fields({0})  Component_Fields({1})  ComponentStep_Fields({2})  ComponentParam_Fields({3})", new object[] { ObjectExtensions.LogFields(ComponentFolder_Fields), ObjectExtensions.LogFields(Component_Fields), ObjectExtensions.LogFields(ComponentStep_Fields), ObjectExtensions.LogFields(ComponentParam_Fields) }));

            try
            {
                // This follows the same sequence as ComponentFolder_CanPost; only the
                // entity-support call differs.
                SetupComponentFolderFields(ComponentFolder_Fields, out string componentFolderId);

                almContext.ComponentSystemEntitySupport.AlmOtaComponentFolderSetup(componentFolderId, false);
                ComponentRulesetEntity.RulesetContext.ResetLocalVariables();

                // The CanDelete result is kept and returned only after the collections are updated
                // and post-processing has run.
                var result = almContext.ComponentSystemEntitySupport.CanDelete("ComponentFolder");

                UpdateComponentFieldsCollections("ComponentFolder");

				IntegrationHelper.DoPostProcessing(almContext);

                return result;
            }
            catch (UIActionResponseException exception)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(exception);
                return false;
            }
            catch (Exception exception)
            {
                AlmIntegrationHelper.HandleException(exception, "Unexpected Error", "ComponentFolder_CanDelete Failed");
                return false;
            }
        }

        /// <summary>
        /// Runs after a folder is posted and returns nothing, so it cannot refuse the post.
        /// </summary>
        [FieldsParameter("ComponentFolder_Fields,Component_Fields,ComponentStep_Fields,ComponentParam_Fields")]
        public void ComponentFolder_AfterPost(dynamic ComponentFolder_Fields, dynamic Component_Fields, dynamic ComponentStep_Fields, dynamic ComponentParam_Fields)
        {
            _logger.Trace(string.Format("ComponentFolder_AfterPost::ComponentFolder_Fields({0})  Component_Fields({1})  ComponentStep_Fields({2})  ComponentParam_Fields({3})", new object[] { ObjectExtensions.LogFields(ComponentFolder_Fields), ObjectExtensions.LogFields(Component_Fields), ObjectExtensions.LogFields(ComponentStep_Fields), ObjectExtensions.LogFields(ComponentParam_Fields) }));

            try
            {
                SetupComponentFolderFields(ComponentFolder_Fields, out string componentFolderId);

                almContext.ComponentSystemEntitySupport.AlmOtaComponentFolderSetup(componentFolderId, false);
                ComponentRulesetEntity.RulesetContext.ResetLocalVariables();
                // The after-post action runs once the folder is set up and the ruleset variables
                // are reset, mirroring the order used by the check methods.
                almContext.ComponentSystemEntitySupport.AfterPost("ComponentFolder");

                UpdateComponentFieldsCollections("ComponentFolder");

				IntegrationHelper.DoPostProcessing(almContext);
            }
            catch (UIActionResponseException exception)
            {
                // With no return value, a handled UI action response leaves the caller unable to
                // see that the after-post step stopped early.
                AlmIntegrationHelper.HandleUIActionResponseException(exception);
            }
            catch (Exception exception)
            {
                AlmIntegrationHelper.HandleException(exception, "Unexpected Error", "ComponentFolder_AfterPost Failed");
            }
        }
    }
}
