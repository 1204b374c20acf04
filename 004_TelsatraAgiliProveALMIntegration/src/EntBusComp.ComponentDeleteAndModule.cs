/*
 * These handlers pass component-module events (deleting a component, saving it, entering or
 * leaving the module, and moving a folder) to the component ruleset support held on almContext.
 * Each handler that takes field collections loads them through a Setup helper that yields ids. It
 * then runs the matching AlmOta setup on ComponentSystemEntitySupport, clears the ruleset's local
 * variables, fires the event, writes the collections back and finally calls
 * IntegrationHelper.DoPostProcessing. EnterModule and ExitModule skip the field and setup steps.
 * In every handler, exceptions go to AlmIntegrationHelper instead of leaving the method directly.
 */
using System;
using Telsatra.AgiliProve.ALM.API;
using Telsatra.AgiliProve.ALM.API.Ruleset;
using Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.Integration.Helpers;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.Analyzer.Log;

namespace Telsatra.AgiliProve.ALM.Integration.Service
{
   public partial class EntBusComp : Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service.IEntBusComp, IVirtualFieldSupport
    {
        /// <summary>
        /// Returns the ruleset's verdict on deleting the current component. ComponentFolder_Fields
        /// is only logged here and is never loaded. When any step throws, the exception is handed
        /// to a helper and control falls through to return false, so a failure reads to the caller
        /// as "cannot delete" unless that helper throws on its own.
        /// </summary>
        [FieldsParameter("ComponentFolder_Fields,Component_Fields,ComponentStep_Fields,ComponentParam_Fields")]
        public bool Component_CanDelete(dynamic ComponentFolder_Fields, dynamic Component_Fields, dynamic ComponentStep_Fields, dynamic ComponentParam_Fields) 
        {
           // Logging happens before the try block, so the incoming collections are recorded even
           // when setup later fails.
           _logger.Trace(String.Format("Component_CanDelete::ComponentFolder_Fields({0})  Component_Fields({1})  ComponentStep_Fields({2})  ComponentParam_Fields({3})",
                 new object[]
                 {
                    ObjectExtensions.LogFields(ComponentFolder_Fields),
                    ObjectExtensions.LogFields(Component_Fields),
                    ObjectExtensions.LogFields(ComponentStep_Fields),
                    ObjectExtensions.LogFields(ComponentParam_Fields)
                 }));
           

            try
            {
                //Setup the collections, which will pull data from collections that were passed in correctly to the entity under the proper local variable name
                string componentId;
                string componentStepId;
                string componentParamId;
                // The three ids come from the step, component and parameter collections, and they
                // must exist before the AlmOta setup call that follows uses them.
                SetupComponentFields(Component_Fields, ComponentStep_Fields, ComponentParam_Fields, out componentId, out componentStepId, out componentParamId);

                //Setup 
                almContext.ComponentSystemEntitySupport.AlmOtaComponentSetup(componentId, componentStepId, componentParamId, false);
                // Local variables are cleared after setup and before the event, so values left by
                // an earlier rule run do not carry into this one.
                ComponentRulesetEntity.RulesetContext.ResetLocalVariables();

                // The entity name "Component" picks what the event applies to, and the same name
                // is passed to the write-back call so it updates the matching collection.
                var result = almContext.ComponentSystemEntitySupport.CanDelete("Component");

                //Write back those items updated in the collections onto the entity under the proper local variable name
                UpdateComponentFieldsCollections("Component");
                // Post-processing runs only on the success path and before the result is returned,
                // so its effects are applied before the caller sees the answer.
                IntegrationHelper.DoPostProcessing(almContext);
                return result;
            }
            catch (UIActionResponseException ex)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(ex);
            }
            catch (Exception ex)
            {
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "Component_CanDelete Failed");
            }
            // Reached only after one of the catch blocks has handled an exception.
            return false;
        }

        /// <summary>
        /// Uses the same setup, reset, event, write-back and post-processing order as
        /// Component_CanDelete, but fires AfterPost and returns nothing. A failure is passed to the
        /// helpers and is not reported back to the caller.
        /// </summary>
        [FieldsParameter("ComponentFolder_Fields,Component_Fields,ComponentStep_Fields,ComponentParam_Fields")]
        public void Component_AfterPost(dynamic ComponentFolder_Fields, dynamic Component_Fields, dynamic ComponentStep_Fields, dynamic ComponentParam_Fields) 
        {
           _logger.Trace(String.Format("Component_AfterPost::ComponentFolder_Fields({0})  Component_Fields({1})  ComponentStep_Fields({2})  ComponentParam_Fields({3})",
                 new object[]
                 {
                    ObjectExtensions.LogFields(ComponentFolder_Fields),
                    ObjectExtensions.LogFields(Component_Fields),
                    ObjectExtensions.LogFields(ComponentStep_Fields),
                    ObjectExtensions.LogFields(ComponentParam_Fields)
                 }));
           

            try
            {
                //Setup the collections, which will pull data from collections that were passed in correctly to the entity under the proper local variable name
                string componentId;
                string componentStepId;
                string componentParamId;
                SetupComponentFields(Component_Fields, ComponentStep_Fields, ComponentParam_Fields, out componentId, out componentStepId, out componentParamId);

                //Setup 
                almContext.ComponentSystemEntitySupport.AlmOtaComponentSetup(componentId, componentStepId, componentParamId, false);
                ComponentRulesetEntity.RulesetContext.ResetLocalVariables();

                // AfterPost runs after the reset, so rules triggered by the save start with
                // cleared local variables.
                almContext.ComponentSystemEntitySupport.AfterPost("Component");
               
                //Write back those items updated in the collections onto the entity under the proper local variable name
                UpdateComponentFieldsCollections("Component");
                IntegrationHelper.DoPostProcessing(almContext);

            }
            catch (UIActionResponseException ex)
            {
               AlmIntegrationHelper.HandleUIActionResponseException(ex);
            }
            catch (Exception ex)
            {
               AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "Component_AfterPost Failed");
            }
        }
        /// <summary>
        /// Takes no field collections and runs no AlmOta setup. It only clears the ruleset locals,
        /// fires EnterModule and post-processes.
        /// </summary>
        public void EnterModule()
        {
            _logger.Trace(String.Format("EnterModule::"));
            

            try
            {
                ComponentRulesetEntity.RulesetContext.ResetLocalVariables();

                // No write-back follows, so any field changes made by this event are not copied
                // into collections here.
                almContext.ComponentSystemEntitySupport.EnterModule();
                
                IntegrationHelper.DoPostProcessing(almContext);
            }
            catch (UIActionResponseException ex)
            {
               AlmIntegrationHelper.HandleUIActionResponseException(ex);
            }
            catch (Exception ex)
            {
               AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "EnterModule failed");
            }
        }
        /// <summary>
        /// Mirrors EnterModule for leaving the module: reset, ExitModule event, then
        /// post-processing, with the same exception routing.
        /// </summary>
        public void ExitModule()
        {
            _logger.Trace(String.Format("ExitModule::"));
            

            try
            {
                ComponentRulesetEntity.RulesetContext.ResetLocalVariables();

                almContext.ComponentSystemEntitySupport.ExitModule();
                
                IntegrationHelper.DoPostProcessing(almContext);
            }
            catch (UIActionResponseException ex)
            {
               AlmIntegrationHelper.HandleUIActionResponseException(ex);
            }
            catch (Exception ex)
            {
               AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "ExitModule failed");
            }
        }
        
        /// <summary>
        /// Works on a folder rather than a component. Only ComponentFolder_Fields is loaded, and
        /// the other three collections are just logged.
        /// </summary>
        [FieldsParameter("ComponentFolder_Fields,Component_Fields,ComponentStep_Fields,ComponentParam_Fields")]
        public void ComponentFolder_MoveTo(dynamic ComponentFolder_Fields, dynamic Component_Fields, dynamic ComponentStep_Fields, dynamic ComponentParam_Fields) 
        {
           _logger.Trace(String.Format("ComponentFolder_MoveTo::ComponentFolder_Fields({0})  Component_Fields({1})  ComponentStep_Fields({2})  ComponentParam_Fields({3})",
                 new object[]
                 {
                    ObjectExtensions.LogFields(ComponentFolder_Fields),
                    ObjectExtensions.LogFields(Component_Fields),
                    ObjectExtensions.LogFields(ComponentStep_Fields),
                    ObjectExtensions.LogFields(ComponentParam_Fields)
                 }));
           

            try
            {
                // isFolder is a field shared across the partial class. It is set before setup, and
                // nothing in this method sets it back, so it stays true after the call, including
                // when an exception is caught.
                isFolder = true;
                
                //Setup the collections, which will pull data from collections that were passed in correctly to the entity under the proper local variable name
                string componentFolderId;
                SetupComponentFolderFields(ComponentFolder_Fields, out componentFolderId);

                //Setup 
                almContext.ComponentSystemEntitySupport.AlmOtaComponentFolderSetup(componentFolderId, false);
                ComponentRulesetEntity.RulesetContext.ResetLocalVariables();

                // "ComponentFolder" names the entity for both MoveTo and the write-back, so the
                // folder collection is the one updated.
                almContext.ComponentSystemEntitySupport.MoveTo("ComponentFolder");
               
                //Write back those items updated in the collections onto the entity under the proper local variable name
                UpdateComponentFieldsCollections("ComponentFolder");
                IntegrationHelper.DoPostProcessing(almContext);

            }
            catch (UIActionResponseException ex)
            {
               AlmIntegrationHelper.HandleUIActionResponseException(ex);
            }
            catch (Exception ex)
            {
               AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "ComponentFolder_MoveTo Failed");
            }
        }
    }
}
