/*
 * Relays record events from a resource tree and its folders into a ruleset engine and writes the
 * results back to the UI. Each record hook stores the incoming field collection and reads the
 * record ID from it (RSC_ID for resources, RFO_ID for folders). It then prepares the entity
 * support for that ID, calls ResetLocalVariables, runs the matching ruleset call, rewrites the UI
 * field collection and runs post-processing. The instance keeps the last collections and a few
 * mode flags, so the field accessors and the routing in DialogBox and Resource_ActionCanExecute
 * depend on which hooks ran before. Hook failures are handled and logged rather than rethrown, and
 * boolean hooks then answer false.
 */
using Telsatra.AgiliProve.ALM.API.Ruleset;
using Telsatra.AgiliProve.ALM.Integration.Helpers;
using Telsatra.AgiliProve.Core.API.Exceptions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.Analyzer.Log;
using Mercury.TD.Client.Ota.QC9;

namespace Telsatra.AgiliProve.ALM.Integration.Service
{
    /// <summary>
    /// One instance holds a single AlmContext and a single resource ruleset entity for its
    /// lifetime. Its mutable fields carry state from one UI hook to the next, so the order in which
    /// the UI calls the hooks matters.
    /// </summary>
    [AnalyzeLogging]
    public class EntResource : API.Interfaces.UI.Service.IEntResource, API.Interfaces.IVirtualFieldSupport
    {
        /// <summary>
        /// GetCurrentMethod().DeclaringType resolves to this class inside the static initializer,
        /// so the logger is named after the class's full name without hard-coding it.
        /// </summary>
        private static log4net.ILog _logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

        /// <summary>
        /// Supplies the entity support, ruleset context, defect engine, OTA connection and
        /// transaction locks that the hooks use.
        /// </summary>
        private AlmContext almContext = null;
        /// <summary>
        /// Its RulesetContext is reset before most hooks and receives the selection variables
        /// during actions. It is also passed along whenever a field collection is written back to
        /// the UI.
        /// </summary>
        internal AgiliProve.ALM.API.Ruleset.ResourceRulesetEntity ResourceRulesetEntity = null;
        /// <summary>
        /// Set true by ResourceFolder_MoveTo and false by Resource_MoveTo, and kept until the next
        /// MoveTo. DialogBox and Resource_ActionCanExecute use it to choose between folder and
        /// resource fields. It starts false, so resource routing applies before any MoveTo.
        /// </summary>
        private bool isFolder = false;
        /// <summary>
        /// Follows the open state of the "New Resource" dialog. While it is true, routing uses the
        /// resource fields even if a folder was selected last. Example: a folder is selected
        /// (isFolder true), then the dialog opens; DialogBox sets this to true, so actions are set
        /// up with RSC_ID instead of RFO_ID.
        /// </summary>
        private bool isNewResourceDialog = false;
        /// <summary>
        /// True while a "Bug Details" or "New Bug" dialog is open. During that time
        /// Resource_ActionCanExecute hands action checks to the defect engine. Closing either
        /// dialog (isOpen false) sets it back to false.
        /// </summary>
        private bool isDefectForward = false;
        /// <summary>
        /// Extra field names to hide, split from the comma list given to UpdateFieldUiInformation.
        /// They are applied only when the resource collection is rewritten; null means no extra
        /// fields are hidden.
        /// </summary>
        private String[] addlHideFields = null;
        /// <summary>
        /// The resource collection from the last hook that set up resource fields. GetFieldValue,
        /// SetFieldValue and the required/list/view-order setters act on it, and it is null until
        /// such a hook runs.
        /// </summary>
        private dynamic Resource_Fields = null;
        /// <summary>
        /// The folder collection from the last hook that set up folder fields. It is null until
        /// such a hook runs, and RFO_ field reads and writes go to it.
        /// </summary>
        private dynamic ResourceFolder_Fields = null;

        /// <summary>
        /// Set by Resource_ActionCanExecute before the action runs. The setter is public, but only
        /// this class and subclasses can read the value.
        /// </summary>
        public object ActiveTreeSelection { protected get; set; }

        /// <summary>
        /// Only stores the context and the ruleset entity. No entity support is prepared until the
        /// first hook runs.
        /// </summary>
        public EntResource(AlmContext almContext, AgiliProve.ALM.API.Ruleset.ResourceRulesetEntity rulesetEntityResource)
        {
            _logger.Trace("<constructor>EntResource::almContext(" + almContext.LogParam() + ")  rulesetEntityResource(" + rulesetEntityResource.LogParam() + ")");
            this.almContext = almContext;
            ResourceRulesetEntity = rulesetEntityResource;
        }

        /// <summary>
        /// Switches to resource mode by clearing isFolder, then runs the ruleset MoveTo for the
        /// selected resource. Unlike the other hooks, it prepares the ID through the ruleset
        /// entity's SystemEntitySupport cast to IResourceSystemEntitySupport, and it resets
        /// variables through almContext.RulesetContext.
        /// </summary>
        [FieldsParameter("ResourceFolder_Fields,Resource_Fields")]
        public void Resource_MoveTo(dynamic ResourceFolder_Fields, dynamic Resource_Fields)
        {
            _logger.Trace($"Resource_MoveTo::ResourceFolder_Fields({ObjectExtensions.LogFields(ResourceFolder_Fields)})  Resource_Fields({ObjectExtensions.LogFields(Resource_Fields)})");
            try
            {
                isFolder = false;
                // Setup must come first: it stores the collection that
                // UpdateResourceFieldsCollections writes back below, and it yields the RSC_ID used
                // to prepare the support.
                SetupResourceFields(Resource_Fields, out string resourceId);
                ((IResourceSystemEntitySupport)ResourceRulesetEntity.SystemEntitySupport).AlmOtaSetup(resourceId);
                almContext.RulesetContext.ResetLocalVariables();
                almContext.ResourceSystemEntitySupport.MoveTo("Resource");
                // Writing the collection back after the ruleset call lets values and properties
                // changed by the rules reach the UI.
                UpdateResourceFieldsCollections("Resource");
                IntegrationHelper.DoPostProcessing(almContext);
            }
            catch (UIActionResponseException e)
            {
                // UI action responses go to their own handler; every other exception goes to the
                // generic handler below. Nothing leaves this hook.
                AlmIntegrationHelper.HandleUIActionResponseException(e);
            }
            catch (Exception e)
            {
                AlmIntegrationHelper.HandleException(e, "Unexpected Error", "Resource_MoveTo Failed");
            }
        }

        /// <summary>
        /// Returns the ruleset's verdict on whether fieldName may take the new value. Any failure,
        /// including a value that cannot be turned into text, yields false.
        /// </summary>
        [FieldsParameter("ResourceFolder_Fields,Resource_Fields")]
        public bool Resource_FieldCanChange(dynamic ResourceFolder_Fields, dynamic Resource_Fields, string fieldName, dynamic newDynamicValue)
        {
            _logger.Trace($"Resource_FieldCanChange::ResourceFolder_Fields({ObjectExtensions.LogFields(ResourceFolder_Fields)})  Resource_Fields({ObjectExtensions.LogFields(Resource_Fields)})  fieldName({fieldName.LogParam()})  newDynamicValue(newDynamicValue-dynamic)");
            // Declared outside the try so the error message in the catch can include it. It stays
            // "" if the conversion below fails.
            string newValue = "";
            try
            {
                // A null new value is passed to the ruleset as an empty string, the same as a
                // cleared field.
                if (newDynamicValue == null)
                {
                    newValue = "";
                }
                else
                {
                    try
                    {
                        newValue = newDynamicValue.ToString();
                    }
                    catch
                    {
                        // Any ToString failure is replaced with a generic exception. The outer
                        // catch then logs it and the method returns false.
                        throw new Exception("UnHandledType");
                    }
                }
                SetupResourceFields(Resource_Fields, out string resourceId);
                almContext.ResourceSystemEntitySupport.AlmOtaSetup(resourceId);
                //IsCheckOut
                if (((ISystemEntitySupportLockable)almContext.ResourceSystemEntitySupport).IsVersionControl() && !fieldName.Equals("RSC_PARENT_ID"))
                {
                    // Under version control the record is checked out before the rules judge the
                    // change. The exception is RSC_PARENT_ID, whose change runs without a
                    // check-out.
                    bool isChkOut = false;
                    ((ISystemEntitySupportLockable)almContext.ResourceSystemEntitySupport).CheckOut("",true, out isChkOut);
                }
                (ResourceRulesetEntity).RulesetContext.ResetLocalVariables();
                // The verdict is captured first, so the UI rewrite and post-processing run whether
                // the change is allowed or refused.
                bool res = almContext.ResourceSystemEntitySupport.FieldCanChange(fieldName, newValue);
                UpdateResourceFieldsCollections("Resource");
                IntegrationHelper.DoPostProcessing(almContext);
                return res;
            }
            catch (UIActionResponseException e)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(e);
                return false;
            }
            catch (Exception e)
            {
                AlmIntegrationHelper.HandleException(e, "Unexpected Error", "Resource_FieldCanChange failed to change <" + fieldName + "> to <" + newValue + ">");
                return false;
            }
        }

        /// <summary>
        /// Notifies the ruleset after a resource field changed. Only the field name is passed, with
        /// the same setup, reset, write-back and post-processing order as the other resource hooks.
        /// </summary>
        [FieldsParameter("ResourceFolder_Fields,Resource_Fields")]
        public void Resource_FieldChange(dynamic ResourceFolder_Fields, dynamic Resource_Fields, string fieldName)
        {
            _logger.Trace($"Resource_FieldChange::ResourceFolder_Fields({ObjectExtensions.LogFields(ResourceFolder_Fields)})  Resource_Fields({ObjectExtensions.LogFields(Resource_Fields)})  fieldName({fieldName.LogParam()})");
            try
            {
                // Refreshes the stored collection and ID before the ruleset reacts, so the rules
                // see the record that triggered the change.
                SetupResourceFields(Resource_Fields, out string resourceId);
                almContext.ResourceSystemEntitySupport.AlmOtaSetup(resourceId);
                (ResourceRulesetEntity).RulesetContext.ResetLocalVariables();
                almContext.ResourceSystemEntitySupport.FieldChange(fieldName);
                UpdateResourceFieldsCollections("Resource");
                IntegrationHelper.DoPostProcessing(almContext);
            }
            catch (UIActionResponseException e)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(e);
            }
            catch (Exception e)
            {
                AlmIntegrationHelper.HandleException(e, "Unexpected Error", "Resource_FieldChange failed to change <" + fieldName + ">");
            }
        }

        /// <summary>
        /// Runs the ruleset's New handling for a resource record, prepared from the RSC_ID in the
        /// collection received.
        /// </summary>
        [FieldsParameter("ResourceFolder_Fields,Resource_Fields")]
        public void Resource_New(dynamic ResourceFolder_Fields, dynamic Resource_Fields)
        {
            _logger.Trace($"Resource_New::ResourceFolder_Fields({ObjectExtensions.LogFields(ResourceFolder_Fields)})  Resource_Fields({ObjectExtensions.LogFields(Resource_Fields)})");
            try
            {
                SetupResourceFields(Resource_Fields, out string resourceId);
                almContext.ResourceSystemEntitySupport.AlmOtaSetup(resourceId);
                (ResourceRulesetEntity).RulesetContext.ResetLocalVariables();
                almContext.ResourceSystemEntitySupport.New("Resource");
                UpdateResourceFieldsCollections("Resource");
                IntegrationHelper.DoPostProcessing(almContext);
            }
            catch (UIActionResponseException e)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(e);
            }
            catch (Exception e)
            {
                AlmIntegrationHelper.HandleException(e, "Unexpected Error", "Resource_New Failed");
            }
        }

        /// <summary>
        /// Asks the ruleset whether the resource may be posted. An exception yields false, the same
        /// answer as a refusal.
        /// </summary>
        [FieldsParameter("ResourceFolder_Fields,Resource_Fields")]
        public bool Resource_CanPost(dynamic ResourceFolder_Fields, dynamic Resource_Fields)
        {
            _logger.Trace($"Resource_CanPost::ResourceFolder_Fields({ObjectExtensions.LogFields(ResourceFolder_Fields)})  Resource_Fields({ObjectExtensions.LogFields(Resource_Fields)})");
            try
            {
                SetupResourceFields(Resource_Fields, out string resourceId);
                almContext.ResourceSystemEntitySupport.AlmOtaSetup(resourceId);
                (ResourceRulesetEntity).RulesetContext.ResetLocalVariables();
                // The verdict is kept aside until the collection has been written back and
                // post-processing has run.
                bool res = almContext.ResourceSystemEntitySupport.CanPost("Resource");
                UpdateResourceFieldsCollections("Resource");
                IntegrationHelper.DoPostProcessing(almContext);
                return res;
            }
            catch (UIActionResponseException e)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(e);
                return false;
            }
            catch (Exception e)
            {
                AlmIntegrationHelper.HandleException(e, "Unexpected Error", "Resource_CanPost Failed");
                return false;
            }
        }

        /// <summary>
        /// Asks the ruleset whether the resource may be deleted. An exception yields false, the
        /// same answer as a refusal.
        /// </summary>
        [FieldsParameter("ResourceFolder_Fields,Resource_Fields")]
        public bool Resource_CanDelete(dynamic ResourceFolder_Fields, dynamic Resource_Fields)
        {
            _logger.Trace($"Resource_CanDelete::ResourceFolder_Fields({ObjectExtensions.LogFields(ResourceFolder_Fields)})  Resource_Fields({ObjectExtensions.LogFields(Resource_Fields)})");
            try
            {
                SetupResourceFields(Resource_Fields, out string resourceId);
                almContext.ResourceSystemEntitySupport.AlmOtaSetup(resourceId);
                (ResourceRulesetEntity).RulesetContext.ResetLocalVariables();
                bool res = almContext.ResourceSystemEntitySupport.CanDelete("Resource");
                UpdateResourceFieldsCollections("Resource");
                IntegrationHelper.DoPostProcessing(almContext);
                return res;
            }
            catch (UIActionResponseException e)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(e);
                return false;
            }
            catch (Exception e)
            {
                AlmIntegrationHelper.HandleException(e, "Unexpected Error", "Resource_CanDelete Failed");
                return false;
            }
        }

        /// <summary>
        /// Runs the ruleset's after-post handling for a resource, then writes any rule changes back
        /// to the UI collection.
        /// </summary>
        [FieldsParameter("ResourceFolder_Fields,Resource_Fields")]
        public void Resource_AfterPost(dynamic ResourceFolder_Fields, dynamic Resource_Fields)
        {
            _logger.Trace($"Resource_AfterPost::ResourceFolder_Fields({ObjectExtensions.LogFields(ResourceFolder_Fields)})  Resource_Fields({ObjectExtensions.LogFields(Resource_Fields)})");
            try
            {
                SetupResourceFields(Resource_Fields, out string resourceId);
                almContext.ResourceSystemEntitySupport.AlmOtaSetup(resourceId);
                (ResourceRulesetEntity).RulesetContext.ResetLocalVariables();
                almContext.ResourceSystemEntitySupport.AfterPost("Resource");
                UpdateResourceFieldsCollections("Resource");
                IntegrationHelper.DoPostProcessing(almContext);
            }
            catch (UIActionResponseException e)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(e);
            }
            catch (Exception e)
            {
                AlmIntegrationHelper.HandleException(e, "Unexpected Error", "Resource_AfterPost Failed");
            }
        }

        /// <summary>
        /// No field collection takes part here, so there is no setup and no UI rewrite. Only the
        /// reset, the module entry call and post-processing run.
        /// </summary>
        public void EnterModule()
        {
            _logger.Trace("EnterModule::");
            try
            {
                (ResourceRulesetEntity).RulesetContext.ResetLocalVariables();
                almContext.ResourceSystemEntitySupport.EnterModule();
                IntegrationHelper.DoPostProcessing(almContext);
            }
            catch (UIActionResponseException e)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(e);
            }
            catch (Exception e)
            {
                AlmIntegrationHelper.HandleException(e, "Unexpected Error", "EnterModule failed");
            }
        }
        /// <summary>
        /// Mirrors EnterModule for leaving the module. No collections are stored or rewritten.
        /// </summary>
        public void ExitModule()
        {
            _logger.Trace("ExitModule::");
            try
            {
                (ResourceRulesetEntity).RulesetContext.ResetLocalVariables();
                almContext.ResourceSystemEntitySupport.ExitModule();
                IntegrationHelper.DoPostProcessing(almContext);
            }
            catch (UIActionResponseException e)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(e);
            }
            catch (Exception e)
            {
                AlmIntegrationHelper.HandleException(e, "Unexpected Error", "ExitModule failed");
            }
        }

        /// <summary>
        /// Switches to folder mode by setting isFolder, then runs MoveTo for the folder identified
        /// by RFO_ID. Later DialogBox and action calls follow this mode.
        /// </summary>
        [FieldsParameter("ResourceFolder_Fields,Resource_Fields")]
        public void ResourceFolder_MoveTo(dynamic ResourceFolder_Fields, dynamic Resource_Fields)
        {
            _logger.Trace($"ResourceFolder_MoveTo::ResourceFolder_Fields({ObjectExtensions.LogFields(ResourceFolder_Fields)})  Resource_Fields({ObjectExtensions.LogFields(Resource_Fields)})");
            try
            {
                isFolder = true;
                SetupResourceFolderFields(ResourceFolder_Fields, out string resourceFolderId);
                // Folders are prepared by ID through AlmOtaResourceFolderSetup, not through
                // AlmOtaSetup.
                almContext.ResourceSystemEntitySupport.AlmOtaResourceFolderSetup(resourceFolderId);
                (ResourceRulesetEntity).RulesetContext.ResetLocalVariables();
                almContext.ResourceSystemEntitySupport.MoveTo("ResourceFolder");
                UpdateResourceFieldsCollections("ResourceFolder");
                IntegrationHelper.DoPostProcessing(almContext);
            }
            catch (UIActionResponseException e)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(e);
            }
            catch (Exception e)
            {
                AlmIntegrationHelper.HandleException(e, "Unexpected Error", "ResourceFolder_MoveTo Failed");
            }
        }

        /// <summary>
        /// The folder version of the field check: null becomes "", and a failed conversion or any
        /// error yields false. There is no version-control check-out step here.
        /// </summary>
        [FieldsParameter("ResourceFolder_Fields,Resource_Fields")]
        public bool ResourceFolder_FieldCanChange(dynamic ResourceFolder_Fields, dynamic Resource_Fields, string fieldName, dynamic newDynamicValue)
        {
            _logger.Trace($"ResourceFolder_FieldCanChange::ResourceFolder_Fields({ObjectExtensions.LogFields(ResourceFolder_Fields)})  Resource_Fields({ObjectExtensions.LogFields(Resource_Fields)})  fieldName({fieldName.LogParam()})  newDynamicValue(newDynamicValue-dynamic)");
            string newValue = "";
            try
            {
                if (newDynamicValue == null)
                {
                    newValue = "";
                }
                else
                {
                    try
                    {
                        newValue = newDynamicValue.ToString();
                    }
                    catch
                    {
                        throw new Exception("UnHandledType");
                    }
                }
                SetupResourceFolderFields(ResourceFolder_Fields, out string resourceFolderId);
                almContext.ResourceSystemEntitySupport.AlmOtaResourceFolderSetup(resourceFolderId);
                (ResourceRulesetEntity).RulesetContext.ResetLocalVariables();
                // The same FieldCanChange call as for resources; which record it applies to comes
                // from the folder setup just above.
                bool res = almContext.ResourceSystemEntitySupport.FieldCanChange(fieldName, newValue);
                UpdateResourceFieldsCollections("ResourceFolder");
                IntegrationHelper.DoPostProcessing(almContext);
                return res;
            }
            catch (UIActionResponseException e)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(e);
                return false;
            }
            catch (Exception e)
            {
                AlmIntegrationHelper.HandleException(e, "Unexpected Error", "ResourceFolder_FieldCanChange failed to change <" + fieldName + "> to <" + newValue + ">");
                return false;
            }
        }

        /// <summary>
        /// Notifies the ruleset after a folder field changed, then rewrites the folder collection
        /// without the extra hidden fields.
        /// </summary>
        [FieldsParameter("ResourceFolder_Fields,Resource_Fields")]
        public void ResourceFolder_FieldChange(dynamic ResourceFolder_Fields, dynamic Resource_Fields, string fieldName)
        {
            _logger.Trace($"ResourceFolder_FieldChange::ResourceFolder_Fields({ObjectExtensions.LogFields(ResourceFolder_Fields)})  Resource_Fields({ObjectExtensions.LogFields(Resource_Fields)})  fieldName({fieldName.LogParam()})");
            try
            {
                SetupResourceFolderFields(ResourceFolder_Fields, out string resourceFolderId);
                almContext.ResourceSystemEntitySupport.AlmOtaResourceFolderSetup(resourceFolderId);
                (ResourceRulesetEntity).RulesetContext.ResetLocalVariables();
                almContext.ResourceSystemEntitySupport.FieldChange(fieldName);
                UpdateResourceFieldsCollections("ResourceFolder");
                IntegrationHelper.DoPostProcessing(almContext);
            }
            catch (UIActionResponseException e)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(e);
            }
            catch (Exception e)
            {
                AlmIntegrationHelper.HandleException(e, "Unexpected Error", "ResourceFolder_FieldChange failed to change <" + fieldName + ">");
            }
        }

        /// <summary>
        /// Runs the ruleset's New handling for a folder record prepared from RFO_ID.
        /// </summary>
        [FieldsParameter("ResourceFolder_Fields,Resource_Fields")]
        public void ResourceFolder_New(dynamic ResourceFolder_Fields, dynamic Resource_Fields)
        {
            _logger.Trace($"ResourceFolder_New::ResourceFolder_Fields({ObjectExtensions.LogFields(ResourceFolder_Fields)})  Resource_Fields({ObjectExtensions.LogFields(Resource_Fields)})");
            try
            {
                SetupResourceFolderFields(ResourceFolder_Fields, out string resourceFolderId);
                almContext.ResourceSystemEntitySupport.AlmOtaResourceFolderSetup(resourceFolderId);
                (ResourceRulesetEntity).RulesetContext.ResetLocalVariables();
                almContext.ResourceSystemEntitySupport.New("ResourceFolder");
                UpdateResourceFieldsCollections("ResourceFolder");
                IntegrationHelper.DoPostProcessing(almContext);
            }
            catch (UIActionResponseException e)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(e);
            }
            catch (Exception e)
            {
                AlmIntegrationHelper.HandleException(e, "Unexpected Error", "ResourceFolder_New Failed");
            }
        }

        /// <summary>
        /// Asks the ruleset whether the folder may be posted. Errors yield false.
        /// </summary>
        [FieldsParameter("ResourceFolder_Fields,Resource_Fields")]
        public bool ResourceFolder_CanPost(dynamic ResourceFolder_Fields, dynamic Resource_Fields)
        {
            _logger.Trace($"ResourceFolder_CanPost::ResourceFolder_Fields({ObjectExtensions.LogFields(ResourceFolder_Fields)})  Resource_Fields({ObjectExtensions.LogFields(Resource_Fields)})");
            try
            {
                SetupResourceFolderFields(ResourceFolder_Fields, out string resourceFolderId);
                almContext.ResourceSystemEntitySupport.AlmOtaResourceFolderSetup(resourceFolderId);
                (ResourceRulesetEntity).RulesetContext.ResetLocalVariables();
                bool res = almContext.ResourceSystemEntitySupport.CanPost("ResourceFolder");
                UpdateResourceFieldsCollections("ResourceFolder");
                IntegrationHelper.DoPostProcessing(almContext);
                return res;
            }
            catch (UIActionResponseException e)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(e);
                return false;
            }
            catch (Exception e)
            {
                AlmIntegrationHelper.HandleException(e, "Unexpected Error", "ResourceFolder_CanPost Failed");
                return false;
            }
        }

        /// <summary>
        /// Asks the ruleset whether the folder may be deleted. Errors yield false.
        /// </summary>
        [FieldsParameter("ResourceFolder_Fields,Resource_Fields")]
        public bool ResourceFolder_CanDelete(dynamic ResourceFolder_Fields, dynamic Resource_Fields)
        {
            _logger.Trace($"ResourceFolder_CanDelete::ResourceFolder_Fields({ObjectExtensions.LogFields(ResourceFolder_Fields)})  Resource_Fields({ObjectExtensions.LogFields(Resource_Fields)})");
            try
            {
                SetupResourceFolderFields(ResourceFolder_Fields, out string resourceFolderId);
                almContext.ResourceSystemEntitySupport.AlmOtaResourceFolderSetup(resourceFolderId);
                (ResourceRulesetEntity).RulesetContext.ResetLocalVariables();
                bool res = almContext.ResourceSystemEntitySupport.CanDelete("ResourceFolder");
                UpdateResourceFieldsCollections("ResourceFolder");
                IntegrationHelper.DoPostProcessing(almContext);
                return res;
            }
            catch (UIActionResponseException e)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(e);
                return false;
            }
            catch (Exception e)
            {
                AlmIntegrationHelper.HandleException(e, "Unexpected Error", "ResourceFolder_CanDelete Failed");
                return false;
            }
        }

        /// <summary>
        /// Runs the ruleset's after-post handling for a folder and writes the result back to the
        /// folder collection.
        /// </summary>
        [FieldsParameter("ResourceFolder_Fields,Resource_Fields")]
        public void ResourceFolder_AfterPost(dynamic ResourceFolder_Fields, dynamic Resource_Fields)
        {
            _logger.Trace($"ResourceFolder_AfterPost::ResourceFolder_Fields({ObjectExtensions.LogFields(ResourceFolder_Fields)})  Resource_Fields({ObjectExtensions.LogFields(Resource_Fields)})");
            try
            {
                SetupResourceFolderFields(ResourceFolder_Fields, out string resourceFolderId);
                almContext.ResourceSystemEntitySupport.AlmOtaResourceFolderSetup(resourceFolderId);
                (ResourceRulesetEntity).RulesetContext.ResetLocalVariables();
                almContext.ResourceSystemEntitySupport.AfterPost("ResourceFolder");
                UpdateResourceFieldsCollections("ResourceFolder");
                IntegrationHelper.DoPostProcessing(almContext);
            }
            catch (UIActionResponseException e)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(e);
            }
            catch (Exception e)
            {
                AlmIntegrationHelper.HandleException(e, "Unexpected Error", "ResourceFolder_AfterPost Failed");
            }
        }

        /// <summary>
        /// Tracks dialog open/close events and forwards them to the ruleset. The flags are updated
        /// first, so the routing choice below already reflects this event.
        /// </summary>
        [FieldsParameter("ResourceFolder_Fields,Resource_Fields")]
        public void DialogBox(dynamic ResourceFolder_Fields, dynamic Resource_Fields, string name, bool isOpen)
        {
            _logger.Trace($"DialogBox::ResourceFolder_Fields({ObjectExtensions.LogFields(ResourceFolder_Fields)})  Resource_Fields({ObjectExtensions.LogFields(Resource_Fields)})  name({name.LogParam()})  isOpen({isOpen.LogParam()})");
            try
            {
                // Names are matched exactly. Any other dialog name changes no flag but still goes
                // through setup and the ruleset DialogBox call.
                if (name.Equals("New Resource"))
                {
                    isNewResourceDialog = isOpen;
                }

                if (name.Equals("Bug Details") || name.Equals("New Bug"))
                {
                    isDefectForward = isOpen;
                }

                // Folder fields are used only in folder mode with no New Resource dialog open.
                // Example: isFolder true and "New Resource" opening gives isNewResourceDialog
                // true, so the resource branch runs with RSC_ID.
                if (isFolder && !isNewResourceDialog)
                {
                    SetupResourceFolderFields(ResourceFolder_Fields, out string resourceFolderId);
                    almContext.ResourceSystemEntitySupport.AlmOtaResourceFolderSetup(resourceFolderId);
                }
                else
                {
                    SetupResourceFields(Resource_Fields, out string resourceId);
                    almContext.ResourceSystemEntitySupport.AlmOtaSetup(resourceId);
                }
                // Variables are reset through almContext.RulesetContext here, after the support
                // has been prepared for the chosen record.
                almContext.RulesetContext.ResetLocalVariables();
                ((IALMSystemEntitySupport)almContext.ResourceSystemEntitySupport).DialogBox(name, isOpen);
                // Writes back the same collection type that was chosen for setup above.
                if (isFolder && !isNewResourceDialog)
                {
                    UpdateResourceFieldsCollections("ResourceFolder");
                }
                else
                {
                    UpdateResourceFieldsCollections("Resource");
                }

            }
            catch (UIActionResponseException e)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(e);
            }
            catch (Exception e)
            {
                AlmIntegrationHelper.HandleException(e, "Unexpected Error", "Resource DialogBox Failed");
            }
        }

        /// <summary>
        /// Answers true for any call name. The parameters are only noted in the trace and are not
        /// otherwise used.
        /// </summary>
        public bool GenericCall(string callName, dynamic parameters)
        {
            _logger.Trace("GenericCall::callName(" + callName.LogParam() + ")  parameters(parameters-dynamic)");
            return true;
        }

        /// <summary>
        /// Runs a named ruleset action and returns its result, with the current tree selection
        /// exposed as ruleset variables. Transaction locks are released on every exit.
        /// </summary>
        [FieldsParameter("ResourceFolder_Fields,Resource_Fields")]
        public bool Resource_ActionCanExecute(dynamic ResourceFolder_Fields, dynamic Resource_Fields, dynamic ActiveTreeSelection, string actionName)
        {
            _logger.Trace($"Resource_ActionCanExecute::ResourceFolder_Fields({ObjectExtensions.LogFields(ResourceFolder_Fields)})  Resource_Fields({ObjectExtensions.LogFields(Resource_Fields)})  ActiveTreeSelection(ActiveTreeSelection-dynamic)  actionName({actionName.LogParam()})");
            try
            {
                // While a defect dialog is open, the action check goes to the defect engine. None
                // of the resource setup below runs, but the finally block still releases the
                // locks.
                if (isDefectForward)
                {
                    return ((EntDefect)almContext.GetDefectEngine()).Defect_ActionCanExecute(actionName);
                }
                // Stored before any setup, so anything reading ActiveTreeSelection during the
                // action sees this call's selection.
                this.ActiveTreeSelection = ActiveTreeSelection;
                // Routing follows the same rule as DialogBox: folder fields only in folder mode
                // without an open New Resource dialog.
                if (isFolder && !isNewResourceDialog)
                {
                    SetupResourceFolderFields(ResourceFolder_Fields, out string resourceFolderId);
                    almContext.ResourceSystemEntitySupport.AlmOtaResourceFolderSetup(resourceFolderId);
                }
                else
                {
                    SetupResourceFields(Resource_Fields, out string resourceId);
                    almContext.ResourceSystemEntitySupport.AlmOtaSetup(resourceId);
                }
                (ResourceRulesetEntity).RulesetContext.ResetLocalVariables();
                // With no selection, neither selection variable is set, and the action runs
                // without them.
                if (ActiveTreeSelection != null)
                {
                    ((ResourceRulesetEntity).RulesetContext).SetVariable("ActiveSelectionCount", ActiveTreeSelection.Count.ToString(), RulesetVarType.Local);
                    // The IDs are joined with commas and no trailing separator. Example: resources
                    // with IDs 4, 7 and 9 give ActiveSelectionCount "3" and ActiveSelectionIds
                    // "4,7,9".
                    StringBuilder activeSelectionIds = new StringBuilder();
                    string commaPrefix = "";

                    // The node type follows isFolder alone. In folder mode each node is cast to
                    // QCResourceFolder, otherwise to QCResource; a node of another type makes the
                    // cast throw, and the generic handler then returns false.
                    if (isFolder)
                    {
                        foreach (dynamic selNode in (IEnumerable)ActiveTreeSelection)
                        {
                            QCResourceFolder resourceFolder = (QCResourceFolder)selNode;
                            activeSelectionIds.Append(commaPrefix + resourceFolder.ID.ToString());
                            // The separator is switched on only after the first ID, which gives
                            // the comma-joined form without a leading comma.
                            commaPrefix = ",";
                        }
                    }
                    else
                    {
                        foreach (dynamic selNode in (IEnumerable)ActiveTreeSelection)
                        {
                            QCResource resource = (QCResource)selNode;
                            activeSelectionIds.Append(commaPrefix + resource.ID.ToString());
                            commaPrefix = ",";
                        }
                    }
                    (ResourceRulesetEntity).RulesetContext.SetVariable("ActiveSelectionIds", activeSelectionIds.ToString(), RulesetVarType.Local);
                }
                // The action runs through the ruleset entity registered as "Resource" in the
                // context. Its boolean result becomes this method's answer.
                bool res = ((AbstractALMRulesetEntity)((ResourceRulesetEntity)almContext.RulesetContext.GetRulesetEntity("Resource"))).ExecuteALMAction("Resource", actionName);
                (ResourceRulesetEntity).RulesetContext.RemoveVariable("ActiveSelectionCount", RulesetVarType.Local);
                // The write-back target mirrors the setup choice made before the action ran.
                if (isFolder && !isNewResourceDialog)
                {
                    UpdateResourceFieldsCollections("ResourceFolder");
                }
                else
                {
                    UpdateResourceFieldsCollections("Resource");
                }
                IntegrationHelper.DoPostProcessing(almContext);
                return res;
            }
            catch (UIActionResponseException e)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(e);
                return false;
            }
            catch (Exception e)
            {
                AlmIntegrationHelper.HandleException(e, "Unexpected Error", "Resource_ActionCanExecute : problem running action <" + actionName + ">");
                return false;
            }
            finally
            {
                // Runs after a normal return, the early defect return and both handled exception
                // paths.
                almContext.TransactionLocks.ReleaseTransactionLocks();
            }
        }

        /// <summary>
        /// Remembers the collection for later write-backs and field access. It reads RSC_ID with
        /// null as the fallback when no value is found.
        /// </summary>
        private void SetupResourceFields(dynamic Resource_Fields, out string resourceId)
        {
            _logger.Trace("SetupResourceFields::Resource_Fields(Resource_Fields-dynamic)");
            this.Resource_Fields = Resource_Fields;
            resourceId = AlmIntegrationHelper.GetCollectionFieldValue(Resource_Fields, "RSC_ID", null);
        }

        /// <summary>
        /// Remembers the folder collection and reads RFO_ID with null as the fallback.
        /// </summary>
        private void SetupResourceFolderFields(dynamic ResourceFolder_Fields, out string resourceFolderId)
        {
            _logger.Trace("SetupResourceFolderFields::ResourceFolder_Fields(ResourceFolder_Fields-dynamic)");
            this.ResourceFolder_Fields = ResourceFolder_Fields;
            resourceFolderId = AlmIntegrationHelper.GetCollectionFieldValue(ResourceFolder_Fields, "RFO_ID", null);
        }

        /// <summary>
        /// Pushes the stored collection of the given type back to the UI through the ruleset
        /// entity. Only the exact strings "ResourceFolder" and "Resource" have an effect.
        /// </summary>
        private void UpdateResourceFieldsCollections(string entityType)
        {
            _logger.Trace("UpdateResourceFieldsCollections::entityType(" + entityType.LogParam() + ")");
            switch (entityType)
            {
                case "ResourceFolder":
                    // Folder collections are written back without the extra hidden fields.
                    AlmIntegrationHelper.UpdateUI_FieldsCollection(ResourceRulesetEntity, ResourceFolder_Fields);
                    break;
                case "Resource":
                    // Resource collections also receive the hidden-field list from
                    // UpdateFieldUiInformation, or null when none is set.
                    AlmIntegrationHelper.UpdateUI_FieldsCollection(ResourceRulesetEntity, Resource_Fields, addlHideFields);
                    break;
                default:
                    // An unknown type only logs a warning, and no collection is updated.
                    _logger.Warn("Invalid entity type for UpdateResourceFieldsCollections:" + entityType.LogParam());
                    break;
            }
        }

        /// <summary>
        /// Chooses the collection by field-name prefix. Example: "RSC_NAME" reads from the stored
        /// resource collection and "RFO_NAME" from the folder collection, each with "" as the
        /// fallback.
        /// </summary>
        public string GetFieldValue(string fieldName)
        {
            _logger.Trace("GetFieldValue::fieldName(" + fieldName.LogParam() + ")");
            if (fieldName.StartsWith("RSC_"))
            {
                return AlmIntegrationHelper.GetCollectionFieldValue(Resource_Fields, fieldName, "");
            }
            else if (fieldName.StartsWith("RFO_"))
            {
                return AlmIntegrationHelper.GetCollectionFieldValue(ResourceFolder_Fields, fieldName, "");
            }
            // A name with neither prefix, such as "NAME", is logged and rejected with
            // ArgumentException, which reaches the caller.
            ArgumentException e = new ArgumentException("Fieldname(" + fieldName + ") is invalid.", nameof(fieldName));
            _logger.Error(e.Message, e);
            throw e;
        }

        /// <summary>
        /// Writes to the collection chosen by prefix, in the same way as GetFieldValue. Other
        /// prefixes are logged and rethrown as ArgumentException.
        /// </summary>
        public void SetFieldValue(string fieldName, string fieldValue)
        {
            _logger.Trace("SetFieldValue::fieldName(" + fieldName.LogParam() + ")  fieldValue(" + fieldValue.LogParam() + ")");
            if (fieldName.StartsWith("RSC_"))
            {
                AlmIntegrationHelper.SetCollectionFieldValue(Resource_Fields, fieldName, fieldValue);
            }
            else if (fieldName.StartsWith("RFO_"))
            {
                AlmIntegrationHelper.SetCollectionFieldValue(ResourceFolder_Fields, fieldName, fieldValue);
            }
            else
            {
                ArgumentException e = new ArgumentException("Fieldname(" + fieldName + ") is invalid.", nameof(fieldName));
                _logger.Error(e.Message, e);
                throw e;
            }
        }

        /// <summary>
        /// Applies UI hints from comma-separated lists to the stored resource collection only. Each
        /// field is handled on its own, so one bad name is logged and skipped while the rest still
        /// apply.
        /// </summary>
        public void UpdateFieldUiInformation(string fields, string hideFields, string listFields, string reqdFields)
        {
            _logger.Trace("UpdateFieldUiInformation::fields(" + fields.LogParam() + ")  hideFields(" + hideFields.LogParam() + ")  listFields(" + listFields.LogParam() + ")  reqdFields(" + reqdFields.LogParam() + ")");
            if (!string.IsNullOrEmpty(fields))
            {
                // View orders start at -999 and rise by one per successful field. Example: "A,B,C"
                // gives -999, -998, -997; if B fails, C gets -998 because the increment is
                // skipped.
                int ix = -999;
                foreach (string fieldName in fields.Split(','))
                {
                    try
                    {
                        AlmIntegrationHelper.SetCollectionFieldPropertyValue(Resource_Fields, fieldName, "ViewOrder", ix);
                        ix++;
                    }
                    catch (Exception e)
                    {
                        _logger.Error("Error Updating View Order: fieldName=" + fieldName, e);
                    }
                }
            }

            if (!string.IsNullOrEmpty(reqdFields))
            {
                foreach (string fieldName in reqdFields.Split(','))
                {
                    try
                    {
                        AlmIntegrationHelper.SetCollectionFieldPropertyValue(Resource_Fields, fieldName, "IsRequired", true);
                    }
                    catch (Exception e)
                    {
                        _logger.Error("Error Updating View Order: fieldName=" + fieldName, e);
                    }
                }
            }

            if (!string.IsNullOrEmpty(listFields))
            {
                foreach (string fieldName in listFields.Split(','))
                {
                    try
                    {
                        // Each entry has the form "field~list". The text after "~" names the
                        // customization list fetched over the OTA connection, and its root node is
                        // set as the List property of the field named before "~".
                        CustomizationList cl = OtaHelper.GetCustomizationList(almContext.otaTDConn, fieldName.GetTextAfter("~"));
                        AlmIntegrationHelper.SetCollectionFieldPropertyValue(Resource_Fields, fieldName.GetTextBefore("~"), "List", cl.RootNode);
                    }
                    catch (Exception e)
                    {
                        _logger.Error("Error Updating List fields: fieldName=" + fieldName, e);
                    }
                }
            }

            // Hidden fields are only stored here. They take effect the next time the resource
            // collection is written back, and an empty or null value clears the previous list.
            if (!string.IsNullOrEmpty(hideFields))
            {
                addlHideFields = hideFields.Split(',');
            }
            else
            {
                addlHideFields = null;
            }
        }

        /// <summary>
        /// Clears the IsRequired flag on a field of the stored resource collection. Errors are
        /// logged and not rethrown.
        /// </summary>
        public void ClearFieldReqd(string fldName, bool ignoreError = true)
        {
            _logger.Trace("ClearFieldReqd::fldName(" + fldName.LogParam() + ")  ignoreError(" + ignoreError.LogParam() + ")");
            try
            {
                AlmIntegrationHelper.SetCollectionFieldPropertyValue(Resource_Fields, fldName, "IsRequired", false);
            }
            catch (Exception e)
            {
                _logger.Error("Error Clearing Required Flag: fldName=" + fldName, e);
            }
        }

        /// <summary>
        /// Sets the IsRequired flag on a field of the stored resource collection. Errors are logged
        /// and not rethrown.
        /// </summary>
        public void SetFieldReqd(string fldName, bool ignoreError = true)
        {
            _logger.Trace("SetFieldReqd::fldName(" + fldName.LogParam() + ")  ignoreError(" + ignoreError.LogParam() + ")");
            try
            {
                AlmIntegrationHelper.SetCollectionFieldPropertyValue(Resource_Fields, fldName, "IsRequired", true);
            }
            catch (Exception e)
            {
                _logger.Error("Error Setting Required Flag: fldName=" + fldName, e);
            }
        }
    }
}
