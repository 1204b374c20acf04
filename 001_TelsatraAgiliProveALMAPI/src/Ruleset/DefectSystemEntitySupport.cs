/*
 * Connects the ALM defect entity to the ruleset engine. Data work is handed straight to the
 * IAlmDefectData object held by the ALM helper: field values, locking, check-in and check-out,
 * queries, attachments, approvals and email. Lifecycle events run named executable supports from
 * the "Defect" ruleset entity: field edits, new, move, can-post, after-post, can-delete, module
 * enter and exit, and dialogs. That entity is looked up once at construction and cached until
 * ResetRulesetEntity reloads it. Each ruleset-driven method wraps its execution in a retry loop,
 * where a UIActionResponseException is passed to HandleUIActionResponse: TRUE or FALSE ends the
 * call and CONTINUE reruns the whole step. Each method writes a trace line with its arguments
 * before doing anything else.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.Data;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces.DAL;
using Telsatra.AgiliProve.Core.API.Models;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Models;
using Telsatra.Analyzer.Log;

namespace Telsatra.AgiliProve.ALM.API.Ruleset
{
    /// <summary>
    /// Fulfils both the defect support contract and the lockable contract. The lock, hard-lock and
    /// check-in/out members only forward to AlmDefectData and keep no state here.
    /// </summary>
    [AnalyzeLoggingAttribute]
    public class DefectSystemEntitySupport : AbstractALMSystemEntitySupport, IDefectSystemEntitySupport, ISystemEntitySupportLockable
    {
        /// <summary>
        /// Resolved through ALMSystemSupport.AlmHelper on each access rather than stored in a
        /// field, so it always returns whatever defect data object the helper holds at that moment.
        /// </summary>
        public IAlmDefectData AlmDefectData { get { return ALMSystemSupport.AlmHelper.AlmDefectData; } }

        /// <summary>
        /// Ruleset definition for "Defect". Its FieldMapping drives FieldCanChange and FieldChange,
        /// its named executable supports drive the lifecycle methods, and its ActionList feeds
        /// GetUIActions. Only the constructor and ResetRulesetEntity assign it.
        /// </summary>
        IRulesetEntity defectRulesetEntity = null;

        /// <summary>
        /// Stores the support object in the inherited field that every later method reads, then
        /// caches the "Defect" ruleset entity from its context.
        /// </summary>
        public DefectSystemEntitySupport(IALMSystemSupport almSystemSupport)
        {
            _logger.Trace("<constructor>DefectSystemEntitySupport::almSystemSupport(" + Log4NetExtensions.LogParam(almSystemSupport) + ")");
            this.almSystemSupport = almSystemSupport;
            defectRulesetEntity = almSystemSupport.RulesetContext.GetRulesetEntity("Defect");
        }

        /// <summary>
        /// Re-reads the "Defect" entity from the ruleset context. All ruleset-driven methods use
        /// the cached reference, so they only see a changed ruleset after this runs.
        /// </summary>
        public override void ResetRulesetEntity()
        {
            _logger.Trace("ResetRulesetEntity::");
            defectRulesetEntity = almSystemSupport.RulesetContext.GetRulesetEntity("Defect");
        }

        /// <summary>
        /// Passed to HandleUIActionResponse by each retry loop below, so the handler knows which
        /// entity type raised the UI response.
        /// </summary>
        public override string EntityType { get { return "Defect"; } }

        /// <summary>
        /// Id and Name describe whichever defect AlmDefectData currently holds; Name is taken from
        /// its Summary.
        /// </summary>
        public override string Id { get { return AlmDefectData.Id; } }
        public override string Name { get { return AlmDefectData.Summary; } }

        /// <summary>
        /// Visibility is not ruleset-controlled for defects: every field name reports visible.
        /// </summary>
        public override bool IsFieldVisible(string fieldName)
        {
            _logger.Trace("IsFieldVisible::fieldName(" + Log4NetExtensions.LogParam(fieldName) + ")");
            return true;
        }

        // Set the value of the "fieldName" in the current defect
        public override void SetFieldValue(string fieldName, string value)
        {
            // Writes straight to the data layer without running FieldCanChange or FieldChange, so
            // rule checks and change consequences happen only if the caller invokes them
            // separately.
            _logger.Trace("SetFieldValue::fieldName(" + Log4NetExtensions.LogParam(fieldName) + ")  value(" + Log4NetExtensions.LogParam(value) + ")");
            AlmDefectData.SetFieldValue(fieldName, value);
        }

        /// <summary>
        /// Schema-aware form of the setter above; the schema field description is forwarded to
        /// AlmDefectData along with the value.
        /// </summary>
        public override void SetFieldValue(string fieldName, string value, IALMSchemaField schemaField)
        {
            _logger.Trace("SetFieldValue::fieldName(" + Log4NetExtensions.LogParam(fieldName) + ")  value(" + Log4NetExtensions.LogParam(value) + ")  schemaField(" + Log4NetExtensions.LogParam(schemaField) + ")");
            AlmDefectData.SetFieldValue(fieldName, value, schemaField);
        }

        /// <summary>
        /// Reads from the currently loaded defect as a string. The schema-aware overload below
        /// forwards the field description as well.
        /// </summary>
        public override string GetFieldValue(string fieldName)
        {
            _logger.Trace("GetFieldValue::fieldName(" + Log4NetExtensions.LogParam(fieldName) + ")");
            return AlmDefectData.GetFieldValue(fieldName);
        }

        public override string GetFieldValue(string fieldName, IALMSchemaField schemaField)
        {
            _logger.Trace("GetFieldValue::fieldName(" + Log4NetExtensions.LogParam(fieldName) + ")  schemaField(" + Log4NetExtensions.LogParam(schemaField) + ")");
            return AlmDefectData.GetFieldValue(fieldName, schemaField);
        }

        /// <summary>
        /// The sub-type string is forwarded as given; this class does not check it against known
        /// types.
        /// </summary>
        public override string GetEntityId(string subEntityType)
        {
            _logger.Trace("GetEntityId::subEntityType(" + Log4NetExtensions.LogParam(subEntityType) + ")");
            return AlmDefectData.GetEntityId(subEntityType);
        }

        /// <summary>
        /// Lock state is read from AlmDefectData each time; this class caches none.
        /// </summary>
        public override bool IsLocked()
        {
            _logger.Trace("IsLocked::");
            return AlmDefectData.IsLocked();
        }

        /// <summary>
        /// Only traces. Defects run no ruleset step before an edit; rule checks for a change live
        /// in FieldCanChange.
        /// </summary>
        public override void PreFieldModifyHook(string fieldName)
        {
            _logger.Trace("PreFieldModifyHook::fieldName(" + Log4NetExtensions.LogParam(fieldName) + ")");
        }

        // Refresh the data on the currently selected defect from the server
        public override void Refresh()
        {
            _logger.Trace("Refresh::");
            AlmDefectData.Refresh();
        }

        // Check if there is any defect selected
        public override bool IsEntitySelected()
        {
            _logger.Trace("IsEntitySelected::");
            // Same query as the sub-type overload below, with the type fixed to "Defect".
            return AlmDefectData.IsEntitySelected("Defect");
        }

        // Check if there is any entities of the specified type selected
        public override bool IsEntitySelected(string subEntityType)
        {
            _logger.Trace("IsEntitySelected::subEntityType(" + Log4NetExtensions.LogParam(subEntityType) + ")");
            return AlmDefectData.IsEntitySelected(subEntityType);
        }

        
        // Used by AgiliProve to see if a field value can be changed or not
        public override bool FieldCanChange(string fieldName, string newValue)
        {
            // Publishes the proposed value as the local ruleset variable NewValue before any rule
            // runs, so verifications can inspect it; a null newValue is stored as an empty string.
            _logger.Trace("FieldCanChange::fieldName(" + Log4NetExtensions.LogParam(fieldName) + ")  newValue(" + Log4NetExtensions.LogParam(newValue) + ")");
            almSystemSupport.RulesetContext.SetVariable("NewValue", newValue == null ? "" : newValue, RulesetVarType.Local);
            IField fld = null;
            // TryGetValue leaves fld null for a field the ruleset does not map. Such fields take
            // the mapping-wide editable flag without running any rule.
            defectRulesetEntity.FieldMapping.Fields.TryGetValue(fieldName, out fld);
            if (fld == null)
            {
                return defectRulesetEntity.FieldMapping.isEditable();
            }
            else
            {
                // A mapped field that is not editable is refused at once, and its verifications
                // never run.
                if (fld.isEditable())
                {
                    // Retry loop. A CONTINUE from the handler reruns both verifications and
                    // consequences from the start, while TRUE or FALSE becomes the method's answer
                    // directly.
                    while (true)
                    {
                        try
                        {
                            // Execute Ruleset field verifications to see if value change is allowed or not
                            fld.FieldCanChange.ExecuteVerifications();
                            // Consequences run only if every verification returned without
                            // throwing, so a refused value never triggers them.
                            fld.FieldCanChange.ExecuteConsequences();
                            return true;
                        }
                        catch (UIActionResponseException e)
                        {
                            // The handler turns a ruleset UI response into an outcome. Any result
                            // other than the three known values is rethrown as
                            // InvalidOperationException carrying the response status and the
                            // original exception.
                            switch (almSystemSupport.HandleUIActionResponse(e, EntityType))
                            {
                                case HandleUIActionResult.TRUE:
                                    return true;
                                case HandleUIActionResult.FALSE:
                                    return false;
                                case HandleUIActionResult.CONTINUE:
                                    continue;
                                default:
                                    throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + e.UIActionResponse.Status.ToString() + ")", e);
                            }
                        }
                    }
                }
                else
                {
                    // Field is read only by default
                    return false;
                }
            }
        }

        /// <summary>
        /// Runs the field's change consequences after a value has changed; an unmapped field has
        /// nothing to run. There is no verification step, and because TRUE and FALSE both simply
        /// return, the caller never learns the handler's outcome.
        /// </summary>
        public override void FieldChange(string fieldName)
        {
            _logger.Trace("FieldChange::fieldName(" + Log4NetExtensions.LogParam(fieldName) + ")");
            IField fld = null;
            defectRulesetEntity.FieldMapping.Fields.TryGetValue(fieldName, out fld);
            if (fld == null)
            {
                return;
            }
            // A CONTINUE reruns the consequences, so they can execute more than once for a single
            // change.
            while (true)
            {
                try
                {
                    // Execute Ruleset field change handling
                    fld.FieldChange.ExecuteConsequences();
                    return;
                }
                catch (UIActionResponseException e)
                {
                    switch (almSystemSupport.HandleUIActionResponse(e, EntityType))
                    {
                        case HandleUIActionResult.TRUE:
                            return;
                        case HandleUIActionResult.FALSE:
                            return;
                        case HandleUIActionResult.CONTINUE:
                            continue;
                        default:
                            throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + e.UIActionResponse.Status.ToString() + ")", e);
                    }
                }
            }
        }

        // Start editing a new defect
        public override void New(string subEntityType = null)
        {
            // Only a null or "Defect" sub-type selects an executable, the "DefectNew" support. Its
            // consequences then run under the same TRUE/FALSE/CONTINUE handling as FieldChange.
            _logger.Trace("New::subEntityType(" + Log4NetExtensions.LogParam(subEntityType) + ")");
            IExecutableSupport exec = null;
            switch (subEntityType)
            {
                case null:
                case "Defect":
                    exec = defectRulesetEntity.GetExecutableSupport("DefectNew");
                    break;
            }
            while (true)
            {
                try
                {
                    // Execute Ruleset defect new handling
                    exec.ExecuteConsequences();
                    return;
                }
                catch (UIActionResponseException e)
                {
                    switch (almSystemSupport.HandleUIActionResponse(e, EntityType))
                    {
                        case HandleUIActionResult.TRUE:
                            return;
                        case HandleUIActionResult.FALSE:
                            return;
                        case HandleUIActionResult.CONTINUE:
                            continue;
                        default:
                            throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + e.UIActionResponse.Status.ToString() + ")", e);
                    }
                }
            }
        }

        // Move to the specified defect
        public override void MoveTo(string subEntityType = null)
        {
            // Runs the "DefectMoveTo" consequences for a null or "Defect" sub-type. This method
            // makes no AlmDefectData call itself, so everything that happens on a move is defined
            // by those consequences.
            _logger.Trace("MoveTo::subEntityType(" + Log4NetExtensions.LogParam(subEntityType) + ")");
            IExecutableSupport exec = null;
            switch (subEntityType)
            {
                case null:
                case "Defect":
                    exec = defectRulesetEntity.GetExecutableSupport("DefectMoveTo");
                    break;
            }
            while (true)
            {
                try
                {
                    // Execute Ruleset defect moveto handling
                    exec.ExecuteConsequences();
                    return;
                }
                catch (UIActionResponseException e)
                {
                    switch (almSystemSupport.HandleUIActionResponse(e, EntityType))
                    {
                        case HandleUIActionResult.TRUE:
                            return;
                        case HandleUIActionResult.FALSE:
                            return;
                        case HandleUIActionResult.CONTINUE:
                            continue;
                        default:
                            throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + e.UIActionResponse.Status.ToString() + ")", e);
                    }
                }
            }
        }

        // Used by AgiliProve to check if you can save the current defect, e.g if no required fields are blank etc.
        public override bool CanPost(string subEntityType = null)
        {
            // Unlike New and MoveTo, this runs verifications before consequences and returns a
            // result. It gives true when both complete, and otherwise the handler's TRUE or FALSE.
            _logger.Trace("CanPost::subEntityType(" + Log4NetExtensions.LogParam(subEntityType) + ")");
            IExecutableSupport exec = null;
            switch (subEntityType)
            {
                case null:
                case "Defect":
                    exec = defectRulesetEntity.GetExecutableSupport("DefectCanPost");
                    break;
            }
            while (true)
            {
                try
                {
                    // Execute Ruleset defect post verification handling
                    exec.ExecuteVerifications();
                    // The "DefectCanPost" consequences run only after all its verifications pass,
                    // so they execute just before a save is allowed.
                    exec.ExecuteConsequences();
                    return true;
                }
                catch (UIActionResponseException e)
                {
                    switch (almSystemSupport.HandleUIActionResponse(e, EntityType))
                    {
                        case HandleUIActionResult.TRUE:
                            return true;
                        case HandleUIActionResult.FALSE:
                            return false;
                        case HandleUIActionResult.CONTINUE:
                            continue;
                        default:
                            throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + e.UIActionResponse.Status.ToString() + ")", e);
                    }
                }
            }
        }

        // Save the current defect
        public override void Post(string subEntityType = null, bool keepLocked = false)
        {
            // Saves through the data layer with keepLocked forwarded. Ruleset checks sit in
            // CanPost and follow-up rules in AfterPost, so enforcing rules around a save takes
            // CanPost before this call and AfterPost after it.
            _logger.Trace("Post::subEntityType(" + Log4NetExtensions.LogParam(subEntityType) + ")  keepLocked(" + Log4NetExtensions.LogParam(keepLocked) + ")");
            AlmDefectData.Post(subEntityType, keepLocked);
            // No exec Ruleset handling for post. This is a "Pre-post" only.
        }

        /// <summary>
        /// Runs the "DefectAfterPost" consequences for a null or "Defect" sub-type. It returns
        /// nothing, so a FALSE from the handler cannot undo the save Post already made.
        /// </summary>
        public override void AfterPost(string subEntityType = null)
        {
            _logger.Trace("AfterPost::subEntityType(" + Log4NetExtensions.LogParam(subEntityType) + ")");
            IExecutableSupport exec = null;
            switch (subEntityType)
            {
                case null:
                case "Defect":
                    exec = defectRulesetEntity.GetExecutableSupport("DefectAfterPost");
                    break;
            }
            while (true)
            {
                try
                {
                    exec.ExecuteConsequences();
                    return;
                }
                catch (UIActionResponseException e)
                {
                    switch (almSystemSupport.HandleUIActionResponse(e, EntityType))
                    {
                        case HandleUIActionResult.TRUE:
                            return;
                        case HandleUIActionResult.FALSE:
                            return;
                        case HandleUIActionResult.CONTINUE:
                            continue;
                        default:
                            throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + e.UIActionResponse.Status.ToString() + ")", e);
                    }
                }
            }
        }

        // Check if the current defect can be deleted?
        public override bool CanDelete(string subEntityType = null)
        {
            // Mirrors CanPost using "DefectCanDelete": verifications, then consequences. It
            // returns true when both complete and the handler's answer otherwise.
            _logger.Trace("CanDelete::subEntityType(" + Log4NetExtensions.LogParam(subEntityType) + ")");
            IExecutableSupport exec = null;
            switch (subEntityType)
            {
                case null:
                case "Defect":
                    exec = defectRulesetEntity.GetExecutableSupport("DefectCanDelete");
                    break;
            }
            while (true)
            {
                try
                {
                    // Execute Ruleset defect delete verification handling
                    exec.ExecuteVerifications();
                    exec.ExecuteConsequences();
                    return true;
                }
                catch (UIActionResponseException e)
                {
                    switch (almSystemSupport.HandleUIActionResponse(e, EntityType))
                    {
                        case HandleUIActionResult.TRUE:
                            return true;
                        case HandleUIActionResult.FALSE:
                            return false;
                        case HandleUIActionResult.CONTINUE:
                            continue;
                        default:
                            throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + e.UIActionResponse.Status.ToString() + ")", e);
                    }
                }
            }
        }

        // Delete the current defect
        public override void DeleteCurrentEntity(string subEntityType = null)
        {
            // Deletes through AlmDefectData with no rule evaluation; whether deleting is allowed
            // is decided by the rules in CanDelete.
            _logger.Trace("DeleteCurrentEntity::subEntityType(" + Log4NetExtensions.LogParam(subEntityType) + ")");
            AlmDefectData.DeleteCurrentEntity(subEntityType);
            // No exec Ruleset handling for delete. This is a "Pre-delete" only.
        }

        public override bool CanAddComment(string subEntityType = null)
        {
            _logger.Trace("CanAddComment::subEntityType(" + Log4NetExtensions.LogParam(subEntityType) + ")");
            throw new NotImplementedException("ALM Add Comment not yet implemented.");
        }

       

        // Execute a custom UI action on the current Defect
        public override IUIActionResponse DoUIAction(string UIActionName)
        {
            // Runs a named custom action through the data layer and returns its response
            // unchanged. Unlike the lifecycle methods, no UIActionResponseException retry loop
            // wraps this call.
            _logger.Trace("DoUIAction::UIActionName(" + Log4NetExtensions.LogParam(UIActionName) + ")");
            return AlmDefectData.DoUIAction(UIActionName);
        }


        // Run this when the defect module is entered.
        public void EnterModule()
        {
            // Looks up the "DefectEnterModule" support again on every pass of the retry loop
            // instead of holding it in a local as the other lifecycle methods do.
            _logger.Trace("EnterModule::");
            while (true)
            {
                try
                {
                    defectRulesetEntity.GetExecutableSupport("DefectEnterModule").ExecuteConsequences();
                    return;
                }
                catch (UIActionResponseException e)
                {
                    switch (almSystemSupport.HandleUIActionResponse(e, EntityType))
                    {
                        case HandleUIActionResult.TRUE:
                            return;
                        case HandleUIActionResult.FALSE:
                            return;
                        case HandleUIActionResult.CONTINUE:
                            continue;
                        default:
                            throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + e.UIActionResponse.Status.ToString() + ")", e);
                    }
                }
            }
        }

        // Run this when the defect module is exited.
        public void ExitModule()
        {
            // Counterpart of EnterModule using "DefectExitModule". The handler's TRUE or FALSE is
            // discarded, since the method returns nothing.
            _logger.Trace("ExitModule::");
            while (true)
            {
                try
                {
                    defectRulesetEntity.GetExecutableSupport("DefectExitModule").ExecuteConsequences();
                    return;
                }
                catch (UIActionResponseException e)
                {
                    switch (almSystemSupport.HandleUIActionResponse(e, EntityType))
                    {
                        case HandleUIActionResult.TRUE:
                            return;
                        case HandleUIActionResult.FALSE:
                            return;
                        case HandleUIActionResult.CONTINUE:
                            continue;
                        default:
                            throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + e.UIActionResponse.Status.ToString() + ")", e);
                    }
                }
            }
        }

        // open or close dialog
        public override void DialogBox(string name, bool isOpen)
        {
            // All dialogs share the single "DefectDialog" executable. The dialog name and
            // open/close flag go with it to the inherited HandleDialogBox.
            _logger.Trace("DialogBox::name(" + Log4NetExtensions.LogParam(name) + ")  isOpen(" + Log4NetExtensions.LogParam(isOpen) + ")");
            IExecutableSupport exec = defectRulesetEntity.GetExecutableSupport("DefectDialog");
            HandleDialogBox(name, isOpen, exec);
        }

        /// <summary>
        /// Version-control state is read from AlmDefectData on each call; nothing is cached here.
        /// </summary>
        public bool IsVersionControl()
        {
            _logger.Trace("IsVersionControl::");
            return AlmDefectData.IsVersionControl();
        }

        public bool IsCheckedOut()
        {
            _logger.Trace("IsCheckedOut::");
            return AlmDefectData.IsCheckedOut();
        }

        public string GetCheckedOutByUser()
        {
            _logger.Trace("GetCheckedOutByUser::");
            return AlmDefectData.GetCheckedOutByUser();
        }

        /// <summary>
        /// The allow flag is forwarded unchanged, so how an already checked-in defect is treated is
        /// decided by AlmDefectData.
        /// </summary>
        public void CheckIn(string comment, bool allowAlreadyCheckedIn)
        {
            _logger.Trace("CheckIn::comment(" + Log4NetExtensions.LogParam(comment) + ")  allowAlreadyCheckedIn(" + Log4NetExtensions.LogParam(allowAlreadyCheckedIn) + ")");
            AlmDefectData.CheckIn(comment, allowAlreadyCheckedIn);
        }

        /// <summary>
        /// checkOutPerformed is assigned by AlmDefectData and passed back to the caller through the
        /// out parameter.
        /// </summary>
        public void CheckOut(string comment, bool allowAlreadyCheckedOut, out bool checkOutPerformed)
        {
            _logger.Trace("CheckOut::comment(" + Log4NetExtensions.LogParam(comment) + ")  allowAlreadyCheckedOut(" + Log4NetExtensions.LogParam(allowAlreadyCheckedOut) + ")");
            AlmDefectData.CheckOut(comment, allowAlreadyCheckedOut, out checkOutPerformed);
        }

        public void UndoCheckOut(bool allowAlreadyCheckedIn)
        {
            _logger.Trace("UndoCheckOut::allowAlreadyCheckedIn(" + Log4NetExtensions.LogParam(allowAlreadyCheckedIn) + ")");
            AlmDefectData.UndoCheckOut(allowAlreadyCheckedIn);
        }

        /// <summary>
        /// No pairing of lock and unlock is tracked here; each call goes straight to AlmDefectData.
        /// </summary>
        public void LockObject()
        {
            _logger.Trace("LockObject::");
            AlmDefectData.LockObject();
        }

        public void UnlockObject()
        {
            _logger.Trace("UnlockObject::");
            AlmDefectData.UnlockObject();
        }

        // OTA Specific
        public void AddHardLock()
        {
            _logger.Trace("AddHardLock::");
            AlmDefectData.AddHardLock();
        }

        // OTA Specific
        public void RemoveHardLock()
        {
            _logger.Trace("RemoveHardLock::");
            AlmDefectData.RemoveHardLock();
        }

        // OTA Specific
        public bool IsHardLocked()
        {
            _logger.Trace("IsHardLocked::");
            return AlmDefectData.IsHardLocked();
        }

        /// <summary>
        /// Both setup methods make the identical AlmSetup call with the id and refresh flag.
        /// GetUIActions uses this one with a refresh before evaluating action rules.
        /// </summary>
        public void AlmOtaDefectSetup(string defectId, bool doRefresh = false)
        {
            _logger.Trace("AlmOtaDefectSetup::defectId(" + Log4NetExtensions.LogParam(defectId) + ")  doRefresh(" + Log4NetExtensions.LogParam(doRefresh) + ")");
            AlmDefectData.AlmSetup(defectId, doRefresh);
        }

        public void AlmOtaSetup(string defectId, bool doRefresh = false)
        {
            _logger.Trace("AlmOtaSetup::defectId(" + Log4NetExtensions.LogParam(defectId) + ")  doRefresh(" + Log4NetExtensions.LogParam(doRefresh) + ")");
            AlmDefectData.AlmSetup(defectId, doRefresh);
        }

        /// <summary>
        /// Returns the schema lists exactly as AlmDefectData builds them; GetSchema below returns
        /// one list for a named entity type.
        /// </summary>
        public List<List<IALMSchemaField>> GetDefectSchemas()
        {
            _logger.Trace("GetDefectSchemas::");
            return AlmDefectData.GetDefectSchemas();
        }

        public List<IALMSchemaField> GetSchema(string entityType)
        {
            _logger.Trace("GetSchema::entityType(" + Log4NetExtensions.LogParam(entityType) + ")");
            return AlmDefectData.GetSchema(entityType);
        }

        public IDefectEntity GetDefectEntity(string almId)
        {
            _logger.Trace("GetDefectEntity::almId(" + Log4NetExtensions.LogParam(almId) + ")");
            return AlmDefectData.GetDefectEntity(almId);
        }

        /// <summary>
        /// Takes a numeric defect id, unlike the string ids used by the setup and link methods.
        /// </summary>
        public string GetAttachmentFileLocation(int defectId, string attachmentName)
        {
            _logger.Trace("GetAttachmentFileLocation::defectId(" + Log4NetExtensions.LogParam(defectId) + ")  attachmentName(" + Log4NetExtensions.LogParam(attachmentName) + ")");
            return AlmDefectData.GetAttachmentFileLocation(defectId, attachmentName);
        }

        /// <summary>
        /// Lists the custom actions offered for one defect, and only "Defect" is accepted; any
        /// other type throws ArgumentException. The defect is set up with a refresh first, so each
        /// ruleset action's CheckRules(false) is evaluated against current data for that id.
        /// </summary>
        public List<IUIAction> GetUIActions(string entityType, long? almId)
        {
            _logger.Trace("GetUIActions::entityType(" + Log4NetExtensions.LogParam(entityType) + ")  almId(" + Log4NetExtensions.LogParam(almId) + ")");
            switch (entityType)
            {
                case "Defect":
                    AlmOtaDefectSetup(almId.ToString(), true);
                    break;
                default:
                    var ex = new ArgumentException("Invalid Entity Type : entType<" + entityType + ">", "entType");
                    throw ex;
            }

            var uiActions = new List<IUIAction>();
            // Actions are tested in ActionList order, and each one whose rules pass is returned as
            // a name and display-text pair in that same order.
            foreach (var ra in defectRulesetEntity.ActionList)
            {
                if (ra.ExecutableSupport.CheckRules(false))
                {
                    uiActions.Add(new UIAction { Name = ra.Name, DisplayText = ra.DisplayText });
                }
            }

            return uiActions;
        }

        /// <summary>
        /// Capped query: at most recordLimit items. The overload below pages instead, using perPage
        /// and pageNumber and fetching only the named fields. Both take the same optional filter
        /// dictionary that VerifyFilter and GetDefectCount accept.
        /// </summary>
        public List<IDefectListItem> GetDefects(long recordLimit, Dictionary<String,String> filterDefinitions = null)
        {
            _logger.Trace("GetDefects::recordLimit(" + Log4NetExtensions.LogParam(recordLimit) + ")  filterDefinitions(" + Log4NetExtensions.LogParam(filterDefinitions) + ")");
            return AlmDefectData.GetDefects(recordLimit, filterDefinitions);
        }

        public List<IDefectListItem> GetDefects(List<String> fields, int perPage, int pageNumber, Dictionary<String,String> filterDefinitions = null)
        {
            _logger.Trace("GetDefects::fields(" + Log4NetExtensions.LogParam(fields) + ")  perPage(" + Log4NetExtensions.LogParam(perPage) + ")  pageNumber(" + Log4NetExtensions.LogParam(pageNumber) + ")  filterDefinitions(" + Log4NetExtensions.LogParam(filterDefinitions) + ")");
            return AlmDefectData.GetDefects(fields, perPage, pageNumber, filterDefinitions);
        }

        /// <summary>
        /// Validation is done entirely by AlmDefectData; nothing is returned here.
        /// </summary>
        public void VerifyFilter(Dictionary<String,String> filter)
        {
            _logger.Trace("VerifyFilter::filter(" + Log4NetExtensions.LogParam(filter) + ")");
            AlmDefectData.VerifyFilter(filter);
        }

        /// <summary>
        /// Builds grid column definitions from the global ruleset variable DEFECT_UI_COLUMNS, a
        /// comma-separated list of name~label~width entries. For example,
        /// "ID~Id~5,SUMMARY~Summary~40" yields two rows: ID labelled Id with width 5, and SUMMARY
        /// labelled Summary with width 40.
        /// </summary>
        public List<IConfigurableRowDefinition> GetDefectRowDefinitions()
        {
            _logger.Trace("GetDefectRowDefinitions::");
            List<IConfigurableRowDefinition> rowDefinitions = new List<IConfigurableRowDefinition>();
            // Existence is checked in the Global scope first, so an absent variable gives an empty
            // list.
            if (almSystemSupport.RulesetContext.VariableExists("DEFECT_UI_COLUMNS", RulesetVarType.Global))
            {
                // Only 10 column definitions allowed. 
                string[] uiColumns = almSystemSupport.RulesetContext.GetVariable("DEFECT_UI_COLUMNS").Split(',');
                // Entries past the tenth are ignored: a value with 12 entries gives 10 rows, in
                // their original order.
                for (int x = 0; x < uiColumns.Length && x < 10; x++)
                {
                    ConfigurableRowDefinition rowDef = new ConfigurableRowDefinition();
                    // Each entry needs at least three '~'-separated parts, since label and width
                    // are read by index. Parts are not trimmed, so a space after a comma stays in
                    // the column name.
                    string[] separatedColDef = uiColumns[x].Split('~');
                    rowDef.ColumnName = separatedColDef[0];
                    rowDef.Label = separatedColDef[1];
                    int width = 5;
                    int.TryParse(separatedColDef[2], out width);
                    rowDef.Width = width;
                    rowDefinitions.Add(rowDef);
                }
            }
            return rowDefinitions;
        }

        /// <summary>
        /// Filter-based count, matching the filters GetDefects accepts; the entity-type overload
        /// further down is a separate query.
        /// </summary>
        public int GetDefectCount(Dictionary<String,String> filterDefinitions = null)
        {
            _logger.Trace("GetDefectCount::filterDefinitions(" + Log4NetExtensions.LogParam(filterDefinitions) + ")");
            return AlmDefectData.GetDefectCount(filterDefinitions);
        }

        public void ClearFieldReqd(string fldName, bool ignoreError = true)
        {
            _logger.Trace("ClearFieldReqd::fldName(" + Log4NetExtensions.LogParam(fldName) + ")  ignoreError(" + Log4NetExtensions.LogParam(ignoreError) + ")");
            // With no VirtualFieldSupport attached, clearing or setting the required flag does
            // nothing. ignoreError defaults to true and is forwarded as given.
            if (VirtualFieldSupport != null)
            {
                VirtualFieldSupport.ClearFieldReqd(fldName, ignoreError);
            }
        }

        public void SetFieldReqd(string fldName, bool ignoreError = true)
        {
            _logger.Trace("SetFieldReqd::fldName(" + Log4NetExtensions.LogParam(fldName) + ")  ignoreError(" + Log4NetExtensions.LogParam(ignoreError) + ")");
            if (VirtualFieldSupport != null)
            {
                VirtualFieldSupport.SetFieldReqd(fldName, ignoreError);
            }
        }

        // This is used for creating the database representation of defect fields & VFS data.
        public override void FillDBEntity(ISignatureEntity entity)
        {
            _logger.Trace("FillDBEntity::entity(" + Log4NetExtensions.LogParam(entity) + ")");
            AlmDefectData.FillDBEntity(entity);
        }

        public override String Clone(String entType)
        {
            _logger.Trace("Clone::entType(" + Log4NetExtensions.LogParam(entType) + ")");
            return AlmDefectData.Clone(entType);
        }

        public void AddDefectLink(string linkDefectId)
        {
            _logger.Trace("AddDefectLink::linkDefectId(" + Log4NetExtensions.LogParam(linkDefectId) + ")");
            AlmDefectData.AddDefectLink(linkDefectId);
        }

        public void CopyLinkedEntities(string sourceDefectId, string targetDefectId, bool doPost)
        {
            _logger.Trace("CopyLinkedEntities::sourceDefectId(" + Log4NetExtensions.LogParam(sourceDefectId) + ")  targetDefectId(" + Log4NetExtensions.LogParam(targetDefectId) + ")  doPost(" + Log4NetExtensions.LogParam(doPost) + ")");
            AlmDefectData.CopyLinkedEntities(sourceDefectId, targetDefectId, doPost);
        }

        /// <summary>
        /// Always throws NotImplementedException; folder structures are not supported for the
        /// defect entity.
        /// </summary>
        public override void CreateFolderStructure(IFolderStructure folderStructure)
        {
            _logger.Trace("CreateFolderStructure::folderStructure(" + Log4NetExtensions.LogParam(folderStructure) + ")");
            throw new NotImplementedException("Cannot create folder structures in Defects module.");
        }

        // Send email notification 
        public override void SendEmail(string subject, string comment, string toUsers, string ccUsers, string groups, string addAttachments, bool queue, int maxCount)
        {
            // All recipient, group and attachment arguments are strings passed through unchanged,
            // as are the queue flag and maxCount.
            _logger.Trace("SendEmail::subject(" + Log4NetExtensions.LogParam(subject) + ")  comment(" + Log4NetExtensions.LogParam(comment) + ")  toUsers(" + Log4NetExtensions.LogParam(toUsers) + ")  ccUsers(" + Log4NetExtensions.LogParam(ccUsers) + ")  groups(" + Log4NetExtensions.LogParam(groups) + ")  addAttachments(" + Log4NetExtensions.LogParam(addAttachments) + ")  queue(" + Log4NetExtensions.LogParam(queue) + ")  maxCount(" + Log4NetExtensions.LogParam(maxCount) + ")");
            AlmDefectData.SendEmail(subject, comment, toUsers, ccUsers, groups, addAttachments, queue, maxCount);
        }

        /// <summary>
        /// Takes a numeric defect id and the field names to read, and returns the dictionary
        /// AlmDefectData builds for them.
        /// </summary>
        public Dictionary<string,string> GetDefectFields(int defectId,List<String> fieldNames)
        {
            _logger.Trace("GetDefectFields::defectId(" + Log4NetExtensions.LogParam(defectId) + ")  fieldNames(" + Log4NetExtensions.LogParam(fieldNames) + ")");
            return AlmDefectData.GetDefectFields(defectId,fieldNames);
        }

        /// <summary>
        /// Paired with RecoverStash below. Both forward to AlmDefectData, and neither keeps any
        /// stashed state in this class.
        /// </summary>
        public void StashState()
        {
            _logger.Trace("StashState::");
            AlmDefectData.StashState();
        }

        public void RecoverStash()
        {
            _logger.Trace("RecoverStash::");
            AlmDefectData.RecoverStash();
        }

        /// <summary>
        /// Keyset paging: limit, the firstKey and lastKey bounds and direction go to the data
        /// layer. The overload below uses numbered pages with perPage and pageNumber instead.
        /// </summary>
        public override List<IApproverViewEntityItem> GetApproverList(string approvalPendingFieldName, string approvalStatusFieldName, Dictionary<string, string> FieldValues, int limit, string firstKey, string lastKey, int direction, string uiActionName)
        {
            _logger.Trace("GetApproverList::approvalPendingFieldName(" + Log4NetExtensions.LogParam(approvalPendingFieldName) + ")  approvalStatusFieldName(" + Log4NetExtensions.LogParam(approvalStatusFieldName) + ")  FieldValues(" + Log4NetExtensions.LogParam(FieldValues) + ")  limit(" + Log4NetExtensions.LogParam(limit) + ")  firstKey(" + Log4NetExtensions.LogParam(firstKey) + ")  lastKey(" + Log4NetExtensions.LogParam(lastKey) + ")  direction(" + Log4NetExtensions.LogParam(direction) + ")  uiActionName(" + Log4NetExtensions.LogParam(uiActionName) + ")");
            return AlmDefectData.GetApproverList(approvalPendingFieldName, approvalStatusFieldName, FieldValues, limit, firstKey, lastKey, direction, uiActionName);
        }

        /// <summary>
        /// Numbered-page form of the approver query; it also restricts the result to the listed
        /// fields.
        /// </summary>
        public override List<IApproverViewEntityItem> GetApproverList(List<String> fields, string approvalPendingFieldName, string approvalStatusFieldName, Dictionary<String, String> FieldValues, int perPage, int pageNumber, string uiActionName)
        {
            _logger.Trace("GetApproverList::fields(" + Log4NetExtensions.LogParam(fields) + ")  approvalPendingFieldName(" + Log4NetExtensions.LogParam(approvalPendingFieldName) + ")  approvalStatusFieldName(" + Log4NetExtensions.LogParam(approvalStatusFieldName) + ")  FieldValues(" + Log4NetExtensions.LogParam(FieldValues) + ")  perPage(" + Log4NetExtensions.LogParam(perPage) + ")  pageNumber(" + Log4NetExtensions.LogParam(pageNumber) + ")  uiActionName(" + Log4NetExtensions.LogParam(uiActionName) + ")");
            return AlmDefectData.GetApproverList(fields, approvalPendingFieldName, approvalStatusFieldName, FieldValues, perPage, pageNumber, uiActionName);
        }

        /// <summary>
        /// Count for the same pending and status field filters as the approver lists, without
        /// paging.
        /// </summary>
        public override int GetApproverListCount(string approvalPendingFieldName, string approvalStatusFieldName, Dictionary<string, string> FieldValues)
        {
            _logger.Trace("GetApproverListCount::approvalPendingFieldName(" + Log4NetExtensions.LogParam(approvalPendingFieldName) + ")  approvalStatusFieldName(" + Log4NetExtensions.LogParam(approvalStatusFieldName) + ")  FieldValues(" + Log4NetExtensions.LogParam(FieldValues) + ")");
            return AlmDefectData.GetApproverListCount(approvalPendingFieldName, approvalStatusFieldName, FieldValues);
        }

        /// <summary>
        /// Field definitions come from AlmDefectData, which the "OTA Specific" members above also
        /// rely on.
        /// </summary>
        public override IOtaField GetOtaFieldDefinition(string fieldName)
        {
            _logger.Trace("GetOtaFieldDefinition::fieldName(" + Log4NetExtensions.LogParam(fieldName) + ")");
            return AlmDefectData.GetOtaFieldDefinition(fieldName);
        }

        /// <summary>
        /// Attachment queries take an entity type; GetAttachmentList returns a single string rather
        /// than a collection.
        /// </summary>
        public override int GetAttachmentCount(string entityType)
        {
            _logger.Trace("GetAttachmentCount::entityType(" + Log4NetExtensions.LogParam(entityType) + ")");
            return AlmDefectData.GetAttachmentCount(entityType);
        }

        public override string GetAttachmentList(string entityType)
        {
            _logger.Trace("GetAttachmentList::entityType(" + Log4NetExtensions.LogParam(entityType) + ")");
            return AlmDefectData.GetAttachmentList(entityType);
        }

        /// <summary>
        /// Distinct from the filter-based GetDefectCount above: this overload counts by entity type
        /// and overrides the base class member.
        /// </summary>
        public override int GetDefectCount(string entityType)
        {
            _logger.Trace("GetDefectCount::entityType(" + Log4NetExtensions.LogParam(entityType) + ")");
            return AlmDefectData.GetDefectCount(entityType);
        }

        public override bool AlmEntityExists(string id)
        {
            _logger.Trace("AlmEntityExists::id(" + Log4NetExtensions.LogParam(id) + ")");
            return AlmDefectData.AlmEntityExists(id);
        }

        /// <summary>
        /// One static logger shared by all instances, named after the declaring type's full name
        /// through reflection.
        /// </summary>
        private static ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);
    }
}
