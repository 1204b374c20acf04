using System;
using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Interfaces.System;
using Telsatra.AgiliProve.ALM.API.Ruleset;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.ALM.Integration.Helpers;
using Telsatra.AgiliProve.ALM.API.Exceptions;

namespace Telsatra.AgiliProve.ALM.Integration.Service
{
    public partial class EntBusComp : Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service.IEntBusComp, Telsatra.AgiliProve.ALM.API.Interfaces.IVirtualFieldSupport
    {
        /// <summary>
        /// <para><b>Summary: </b></para><para>
        /// This method implements ComponentParameter After Post Event handler.
        /// </para>
        /// <seealso cref="Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset.IALMSystemEntitySupport.AfterPost"/>
        /// <seealso cref="Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service.IEntBusComp.ComponentParameter_AfterPost"/>
        /// </summary>
        [FieldsParameter("ComponentFolder_Fields,Component_Fields,ComponentStep_Fields,ComponentParam_Fields")]
        public void ComponentParameter_AfterPost(dynamic ComponentFolder_Fields, dynamic Component_Fields, dynamic ComponentStep_Fields, dynamic ComponentParam_Fields)
        {
            // Every field set is written to the trace before any processing, so the log still
            // shows the inputs when a later step throws.
            _logger.Trace($"ComponentParameter_AfterPost::ComponentFolder_Fields({ObjectExtensions.LogFields(ComponentFolder_Fields)})  Component_Fields({ObjectExtensions.LogFields(Component_Fields)})  ComponentStep_Fields({ObjectExtensions.LogFields(ComponentStep_Fields)})  ComponentParam_Fields({ObjectExtensions.LogFields(ComponentParam_Fields)})");
            try
            {
                // The three out values feed the component setup on the next line, so the fields
                // have to be read first.
                SetupComponentFields(Component_Fields, ComponentStep_Fields, ComponentParam_Fields, out string componentId, out string componentStepId, out string componentParamId);
                // Update the AlmOtaComponent entity with the new field values.
                almContext.ComponentSystemEntitySupport.AlmOtaComponentSetup(componentId, componentStepId, componentParamId, false);
                // Resetting Local Variables
                ComponentRulesetEntity.RulesetContext.ResetLocalVariables();
                // Ruleset Support for Generalized Support for AfterPost event for Component Folder, Component, Test, Test Folder, Test Instance, Cycle, Block, Run Step, Defect, Search Entity Defects
                almContext.ComponentSystemEntitySupport.AfterPost("ComponentParam");
                // The collections are refreshed after the ruleset AfterPost has run, so
                // post-processing sees the values the rules changed.
                UpdateComponentFieldsCollections("ComponentParam");
                IntegrationHelper.DoPostProcessing(almContext);
            }
            catch (UIActionResponseException e)
            {
                // Both catch blocks report the error and return without rethrowing, so the caller
                // never sees the exception. Any steps after the failing one are skipped.
                AlmIntegrationHelper.HandleUIActionResponseException(e);
            }
            catch (Exception ex)
            {
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "ComponentParams_AfterPost Failed");
            }
        }
        /// <summary>
        /// <para><b>Summary: </b></para><para>
        /// This method is the default Open, Close, Submit and Cancel Dialog action event handler
        /// </para>
        /// <seealso cref="Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset.IALMSystemEntitySupport.DialogBox"/>
        /// <seealso cref="Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service.IEntBusComp.DialogBox"/>
        /// </summary>
        [FieldsParameter("ComponentFolder_Fields,Component_Fields,ComponentStep_Fields,ComponentParam_Fields")]
        public void DialogBox(dynamic ComponentFolder_Fields, dynamic Component_Fields, dynamic ComponentStep_Fields, dynamic ComponentParam_Fields, String name, Boolean isOpen)
        {
            _logger.Trace($"DialogBox::ComponentFolder_Fields({ObjectExtensions.LogFields(ComponentFolder_Fields)})  Component_Fields({ObjectExtensions.LogFields(Component_Fields)})  ComponentStep_Fields({ObjectExtensions.LogFields(ComponentStep_Fields)})  ComponentParam_Fields({ObjectExtensions.LogFields(ComponentParam_Fields)})  name({name.LogParam()})  isOpen({isOpen.LogParam()})");
            try
            {
                // The flags are set before the folder/component choice below. While the "New
                // Component" dialog is open, the component branch is taken even when isFolder is
                // set. Closing that dialog clears the flag again. The match is exact and
                // case-sensitive. If name is null, Equals throws, and the general catch reports
                // it.
                if (name.Equals("New Component"))
                {
                    isNewComponentDialog = isOpen;
                }
                // Opening either of these dialogs sets isDefectForward. Closing either one clears
                // it, whichever of the two was opened.
                if (name.Equals("Bug Details") || name.Equals("New Bug"))
                {
                    isDefectForward = isOpen;
                }
                // This condition is checked again before refreshing the collections, and the two
                // checks must stay the same. Otherwise the collection that gets refreshed would
                // belong to a different entity than the one set up here.
                if (isFolder && !isNewComponentDialog)
                {
                    SetupComponentFolderFields(ComponentFolder_Fields, out string componentFolderId);
                    almContext.ComponentSystemEntitySupport.AlmOtaComponentFolderSetup(componentFolderId, false);
                }
                else
                {
                    // In this branch ComponentFolder_Fields is not read; only the component, step
                    // and parameter fields are loaded.
                    SetupComponentFields(Component_Fields, ComponentStep_Fields, ComponentParam_Fields, out string componentId, out string componentStepId, out string componentParamId);
                    // Update the AlmOtaComponent entity with the new field values.
                    almContext.ComponentSystemEntitySupport.AlmOtaComponentSetup(componentId, componentStepId, componentParamId, false);
                }
                // Resetting Local Variables
                almContext.RulesetContext.ResetLocalVariables();
                // This Support will fire Observers Setup for "Component Folder/Component/Test/Test Folder/Instance/Cycle/Block/Run Step" dialog boxes
                ((IALMSystemEntitySupport)almContext.ComponentSystemEntitySupport).DialogBox(name, isOpen);
                // Same test as the setup branch above. The folder collection is refreshed only
                // when folder fields were loaded.
                if (isFolder && !isNewComponentDialog)
                {
                    UpdateComponentFieldsCollections("ComponentFolder");
                }
                else
                {
                    UpdateComponentFieldsCollections("Component");
                }
            }
            catch (UIActionResponseException e)
            {
                // The dialog's error is reported and swallowed here; this handler never rethrows.
                AlmIntegrationHelper.HandleUIActionResponseException(e);
            }
            catch (Exception ex)
            {
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "ComponentPlan DialogBox Failed");
            }
        }
        /// <summary>
        /// <para><b>Summary: </b></para>
        /// This method is a generalized support to be called from any dialog box service call using syntax evaluate script file with "On Event" scriptname, "Call" scripttype, "GenericCall" function and two parameters.
        /// 	<para>The first parameter (string) is then passed to this method. A call name such as "ReadyToDeploy" must be given</para>
        /// 	<para>The second parameter (object) is then passed to this method. It can be any object such as a string or a dynamic object.</para>
        /// 	<seealso cref="Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service.IEntBusComp.GenericCall"/>
        /// </summary>
        public bool GenericCall(String callName, object parameters)
        {
            _logger.Trace($"GenericCall::callName({callName.LogParam()})  parameters(parameters-dynamic)");
            // This method always returns true. callName is only logged, and parameters is neither
            // read nor logged.
            return true;
        }
    }
}
