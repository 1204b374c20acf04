/*
 * Connects the component module of an ALM system to the ruleset engine. Data calls such as field
 * values, ids, locking, check-in/out, tree and folder queries, approvals and attachments go
 * straight to the AlmComponentData object reached through the system support's helper. Lifecycle
 * events such as field edits, new, move, post, delete, entering and leaving the module, and
 * dialogs run named executables from the "Component" ruleset entity instead. That ruleset entity
 * is cached when the object is built and reloaded only by ResetRulesetEntity. Each hook runs its
 * executable in a retry loop: a UIActionResponseException goes to HandleUIActionResponse, where
 * TRUE or FALSE ends the call and CONTINUE runs the same executable again from the start.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces.DAL;
using Telsatra.AgiliProve.Core.API.Interfaces.Factories;
using Telsatra.AgiliProve.Core.API.Factories;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Models;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.Data;

namespace Telsatra.AgiliProve.ALM.API.Ruleset
{
    [AnalyzeLogging]
    public class ComponentSystemEntitySupport : AbstractALMSystemEntitySupport, IComponentSystemEntitySupport
    {
        /// <summary>
        /// Ruleset entity named "Component", cached here and read by every hook method below; it
        /// changes only in the constructor and in ResetRulesetEntity, so hooks keep using the old
        /// entity until that reset is called.
        /// </summary>
        private IRulesetEntity componentRulesetEntity;

        private IModelFactory<IComponentFolderItem> componentFolderItemFactory;
        private IModelFactory<IALMSchemaField> schemaFieldFactory;
        private IModelFactory<Telsatra.AgiliProve.ALM.API.Interfaces.IComponentEntity> componentEntityFactory;
        private IModelFactory<IEntityField> entityFieldFactory;

        /// <summary>
        /// Read through ALMSystemSupport.AlmHelper on every access rather than stored in a field,
        /// so each delegating call below uses whatever component data object the helper holds at
        /// that moment.
        /// </summary>
        public IAlmComponentData AlmComponentData => ALMSystemSupport.AlmHelper.AlmComponentData;

        /// <summary>
        /// The support object is stored first, and its RulesetContext is then used to look up the
        /// "Component" ruleset entity; a support object without a ruleset context makes
        /// construction fail at that lookup.
        /// </summary>
        public ComponentSystemEntitySupport(IALMSystemSupport almSystemSupport)
        {
            _logger.Trace($"<constructor>ComponentSystemEntitySupport::almSystemSupport({almSystemSupport.LogParam()})");
            this.almSystemSupport = almSystemSupport;
            this.componentRulesetEntity = almSystemSupport.RulesetContext.GetRulesetEntity("Component");
            componentFolderItemFactory = new ModelFactory<ComponentFolderItem>();
            schemaFieldFactory = new ModelFactory<ALMSchemaField>();
            componentEntityFactory = new ModelFactory<ComponentEntity>();
            entityFieldFactory = new ModelFactory<EntityField>();
        }

        /// <summary>
        /// Call this after the ruleset context has loaded a different ruleset; without it every
        /// hook method keeps running executables from the entity fetched at construction.
        /// </summary>
        public override void ResetRulesetEntity()
        {
            _logger.Trace("ResetRulesetEntity::");

            this.componentRulesetEntity = this.almSystemSupport.RulesetContext.GetRulesetEntity("Component");
        }

        /// <summary>
        /// The fixed name "Component" is also the fallback in New, MoveTo, CanPost, AfterPost and
        /// CanDelete when no sub-entity type is given.
        /// </summary>
        public override string EntityType
        {
            get { return "Component"; }
        }

        /// <summary>
        /// Id and Name have no state of their own; both are read from the component data object
        /// each time.
        /// </summary>
        public override string Id
        {
            get { 
                return this.AlmComponentData.Id; 
            }
        }

        public override string Name
        {
            get { return this.AlmComponentData.Name; }
        }

        /// <summary>
        /// Every field name, known to the ruleset or not, is reported visible; the name is only
        /// written to the trace log.
        /// </summary>
        public override bool IsFieldVisible(string fieldName)
        {
            _logger.Trace($"IsFieldVisible::fieldName({fieldName.LogParam()})");

            return true;
        }

        /// <summary>
        /// The value goes to the data layer unchanged; no ruleset verification runs here, so
        /// callers that need rule checks call FieldCanChange first and FieldChange afterwards.
        /// </summary>
        public override void SetFieldValue(string fieldName, string value)
        {
            _logger.Trace($"SetFieldValue::fieldName({fieldName.LogParam()})  value({value.LogParam()})");
             
            this.AlmComponentData.SetFieldValue(fieldName, value);
        }

        /// <summary>
        /// Same as the two-argument overload, but passes the schema field through so the data layer
        /// can use its definition.
        /// </summary>
        public override void SetFieldValue(string fieldName, string value, IALMSchemaField schemaField)
        {
            _logger.Trace($"SetFieldValue::fieldName({fieldName.LogParam()})  value({value.LogParam()})  schemaField({schemaField.LogParam()})");

            this.AlmComponentData.SetFieldValue(fieldName, value, schemaField);
        }

        public override string GetFieldValue(string fieldName)
        {
            _logger.Trace($"GetFieldValue::fieldName({fieldName.LogParam()})");

            return (this.AlmComponentData.GetFieldValue(fieldName));
        }

        public override string GetFieldValue(string fieldName, IALMSchemaField schemaField)
        {
            _logger.Trace($"GetFieldValue::fieldName({fieldName.LogParam()})  schemaField({schemaField.LogParam()})");

            return (this.AlmComponentData.GetFieldValue(fieldName, schemaField));
        }

        /// <summary>
        /// Returns the data layer's id for the given sub-entity type; CreateFolderStructure relies
        /// on this with "ComponentFolder" and parses the result as an integer.
        /// </summary>
        public override string GetEntityId(string subEntityType)
        {
            _logger.Trace($"GetEntityId::subEntityType({subEntityType.LogParam()})");

            return this.AlmComponentData.GetEntityId(subEntityType);
        }

        public override bool IsLocked()
        {
            _logger.Trace("IsLocked::");

            return this.AlmComponentData.IsLocked();
        }


        /// <summary>
        /// Only logs; no ruleset executable runs before a field of a component is modified.
        /// </summary>
        public override void PreFieldModifyHook(string fieldName)
        {
            _logger.Trace($"PreFieldModifyHook::fieldName({fieldName.LogParam()})");
        }

        public override void Refresh()
        {
            _logger.Trace("Refresh::");

            this.AlmComponentData.Refresh();
        }

        public override bool IsEntitySelected()
        {
            _logger.Trace("IsEntitySelected::");

            return this.AlmComponentData.IsEntitySelected();
        }

        public override bool IsEntitySelected(string subEntityType)
        {
            _logger.Trace($"IsEntitySelected::subEntityType({subEntityType.LogParam()})");

            return this.AlmComponentData.IsEntitySelected(subEntityType);
        }

        /// <summary>
        /// Decides whether a field may take newValue by running that field's FieldCanChange rules,
        /// which can read the proposed value through the local ruleset variable "NewValue".
        /// </summary>
        public override bool FieldCanChange(string fieldName, string newValue)
        {
            _logger.Trace($"FieldCanChange::fieldName({fieldName.LogParam()})  newValue({newValue.LogParam()})");

            // A null newValue is stored as an empty string, so rules see "" rather than a missing
            // variable.
            almSystemSupport.RulesetContext.SetVariable("NewValue", newValue ?? "", RulesetVarType.Local);
            IField field = null;
            this.componentRulesetEntity.FieldMapping.Fields.TryGetValue(fieldName, out field);

            // A field absent from the mapping gets no per-field rules, and the answer falls back
            // to whether the mapping as a whole is editable.
            if (field == null)
                return this.componentRulesetEntity.FieldMapping.isEditable();

            // A field marked non-editable is refused before any verification runs, so its rules
            // are never executed.
            if (!field.isEditable())
                return false;

            // Verifications then consequences; any pass without an exception means the change is
            // allowed. If a rule raises a UI action response, the handler's answer decides: TRUE
            // allows, FALSE refuses, CONTINUE reruns both steps from the start, and any other
            // result becomes an InvalidOperationException carrying the response status.
            while (true)
            {
                try
                {
                    field.FieldCanChange.ExecuteVerifications();
                    field.FieldCanChange.ExecuteConsequences();
                    return true;
                }
                catch (UIActionResponseException uie)
                {
                    switch (this.almSystemSupport.HandleUIActionResponse(uie, "Component"))
                    {
                        case HandleUIActionResult.TRUE:
                            return true;
                        case HandleUIActionResult.FALSE:
                            return false;
                        case HandleUIActionResult.CONTINUE:
                            break;
                        default:
                            throw new InvalidOperationException($"Bad UIActionResponseExceptionType ({uie.UIActionResponse.Status})", uie);
                    }
                }
            }
        }

        /// <summary>
        /// Runs the field's FieldChange consequences after a value has changed; fields without a
        /// mapping entry are silently skipped.
        /// </summary>
        public override void FieldChange(string fieldName)
        {
            _logger.Trace($"FieldChange::fieldName({fieldName.LogParam()})");

            IField field = null;
            this.componentRulesetEntity.FieldMapping.Fields.TryGetValue(fieldName, out field);
            if (field == null)
                return;

            while (true)
            {
                try
                {
                    field.FieldChange.ExecuteConsequences();
                    return;
                }
                catch (UIActionResponseException uie)
                {
                    // Unlike FieldCanChange, TRUE and FALSE have the same effect here: the method
                    // just returns, because there is no result to report.
                    switch (this.almSystemSupport.HandleUIActionResponse(uie, "Component"))
                    {
                        case HandleUIActionResult.TRUE:
                        case HandleUIActionResult.FALSE:
                            return;
                        case HandleUIActionResult.CONTINUE:
                            break;
                        default:
                            throw new InvalidOperationException($"Bad UIActionResponseExceptionType ({uie.UIActionResponse.Status})", uie);
                    }
                }
            }
        }

        /// <summary>
        /// Picks the "...New" executable for the sub-entity type, defaulting to the component
        /// itself. For example, null selects "ComponentNew" and "ComponentStep" selects
        /// "ComponentStepNew".
        /// </summary>
        public override void New(String subEntityType = null)
        {
            _logger.Trace($"New::subEntityType({subEntityType.LogParam()})");

            IExecutableSupport consequences = null;

            switch (subEntityType ?? EntityType)
            {
                case "ComponentFolder":
                    consequences = this.componentRulesetEntity.GetExecutableSupport("ComponentFolderNew");
                    break;
                case "Component":
                    consequences = this.componentRulesetEntity.GetExecutableSupport("ComponentNew");
                    break;
                case "ComponentStep":
                    consequences = this.componentRulesetEntity.GetExecutableSupport("ComponentStepNew");
                    break;
                case "ComponentParam":
                    consequences = this.componentRulesetEntity.GetExecutableSupport("ComponentParamNew");
                    break;
                // An unrecognised sub-entity type returns without running anything and without an
                // error, unlike CanPost and CanDelete, which throw.
                default:
                    return;
            }

            // Consequences only, with no verification step; CONTINUE from the handler runs the
            // same executable again.
            while (true)
            {
                try
                {
                    consequences.ExecuteConsequences();
                    return;
                }
                catch (UIActionResponseException uie)
                {
                    switch (this.almSystemSupport.HandleUIActionResponse(uie, "Component"))
                    {
                        case HandleUIActionResult.TRUE:
                        case HandleUIActionResult.FALSE:
                            return;
                        case HandleUIActionResult.CONTINUE:
                            break;
                        default:
                            throw new InvalidOperationException($"Bad UIActionResponseExceptionType ({uie.UIActionResponse.Status})", uie);
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same pattern as New but uses the "...MoveTo" executables, so both the
        /// mapping and the silent return on unknown types match New.
        /// </summary>
        public override void MoveTo(String subEntityType = null)
        {
            _logger.Trace($"MoveTo::subEntityType({subEntityType.LogParam()})");

            IExecutableSupport consequences = null;

            switch (subEntityType ?? EntityType)
            {
                case "ComponentFolder":
                    consequences = this.componentRulesetEntity.GetExecutableSupport("ComponentFolderMoveTo");
                    break;
                case "Component":
                    consequences = this.componentRulesetEntity.GetExecutableSupport("ComponentMoveTo");
                    break;
                case "ComponentStep":
                    consequences = this.componentRulesetEntity.GetExecutableSupport("ComponentStepMoveTo");
                    break;
                case "ComponentParam":
                    consequences = this.componentRulesetEntity.GetExecutableSupport("ComponentParamMoveTo");
                    break;
                default:
                    return;
            }

            while (true)
            {
                try
                {
                    consequences.ExecuteConsequences();
                    return;
                }
                catch (UIActionResponseException uie)
                {
                    switch (this.almSystemSupport.HandleUIActionResponse(uie, "Component"))
                    {
                        case HandleUIActionResult.TRUE:
                        case HandleUIActionResult.FALSE:
                            return;
                        case HandleUIActionResult.CONTINUE:
                            break;
                        default:
                            throw new InvalidOperationException($"Bad UIActionResponseExceptionType ({uie.UIActionResponse.Status})", uie);
                    }
                }
            }
        }

        /// <summary>
        /// Returns whether the sub-entity may be posted. It runs the matching "...CanPost"
        /// executable's verifications and then its consequences, and reports true when both finish
        /// without a UI action response.
        /// </summary>
        public override bool CanPost(String subEntityType = null)
        {
            _logger.Trace($"CanPost::subEntityType({subEntityType.LogParam()})");

            IExecutableSupport consequences = null;

            switch (subEntityType ?? EntityType)
            {
                case "ComponentFolder":
                    consequences = this.componentRulesetEntity.GetExecutableSupport("ComponentFolderCanPost");
                    break;
                case "Component":
                    consequences = this.componentRulesetEntity.GetExecutableSupport("ComponentCanPost");
                    break;
                case "ComponentStep":
                    consequences = this.componentRulesetEntity.GetExecutableSupport("ComponentStepCanPost");
                    break;
                case "ComponentParam":
                    consequences = this.componentRulesetEntity.GetExecutableSupport("ComponentParamCanPost");
                    break;
                default:
                    // Only a non-null, unrecognised subEntityType reaches this point, because null
                    // falls back to "Component", which is handled above; the message therefore
                    // always names the rejected value.
                    throw new ArgumentException("Unknown sub-entity type " + subEntityType, "subEntityType");
            }

            while (true)
            {
                try
                {
                    consequences.ExecuteVerifications();
                    consequences.ExecuteConsequences();
                    return true;
                }
                catch (UIActionResponseException uie)
                {
                    // TRUE and FALSE become the method's result. CONTINUE repeats the
                    // verifications, so rules that show a prompt are evaluated again after the
                    // user's response.
                    switch (this.almSystemSupport.HandleUIActionResponse(uie, "Component"))
                    {
                        case HandleUIActionResult.TRUE:
                            return true;
                        case HandleUIActionResult.FALSE:
                            return false;
                        case HandleUIActionResult.CONTINUE:
                            break;
                        default:
                            throw new InvalidOperationException($"Bad UIActionResponseExceptionType ({uie.UIActionResponse.Status})", uie);
                    }
                }
            }
        }

        /// <summary>
        /// Posting itself runs no ruleset executables; the CanPost checks and the AfterPost
        /// consequences are separate calls made around this one.
        /// </summary>
        public override void Post(String subEntityType = null, bool keepLocked = false)
        {
            _logger.Trace($"Post::subEntityType({subEntityType.LogParam()})  keepLocked({keepLocked.LogParam()})");

            this.AlmComponentData.Post(subEntityType, keepLocked);
        }

        /// <summary>
        /// Runs the "...AfterPost" consequences for the sub-entity type. For the component itself
        /// the executable looked up is "ComponentReqAfterPost", so the ruleset must define that
        /// exact name.
        /// </summary>
        public override void AfterPost(string subEntityType = null)
        {
            _logger.Trace($"AfterPost::subEntityType({subEntityType.LogParam()})");

            IExecutableSupport consequences = null;

            switch (subEntityType ?? EntityType)
            {
                case "ComponentFolder":
                    consequences = this.componentRulesetEntity.GetExecutableSupport("ComponentFolderAfterPost");
                    break;
                case "Component":
                    consequences = this.componentRulesetEntity.GetExecutableSupport("ComponentReqAfterPost");
                    break;
                case "ComponentStep":
                    consequences = this.componentRulesetEntity.GetExecutableSupport("ComponentStepAfterPost");
                    break;
                case "ComponentParam":
                    consequences = this.componentRulesetEntity.GetExecutableSupport("ComponentParamAfterPost");
                    break;
                default:
                    return;
            }

            while (true)
            {
                try
                {
                    consequences.ExecuteConsequences();
                    return;
                }
                catch (UIActionResponseException uie)
                {
                    switch (this.almSystemSupport.HandleUIActionResponse(uie, "Component"))
                    {
                        case HandleUIActionResult.TRUE:
                        case HandleUIActionResult.FALSE:
                            return;
                        case HandleUIActionResult.CONTINUE:
                            break;
                        default:
                            throw new InvalidOperationException($"Bad UIActionResponseExceptionType ({uie.UIActionResponse.Status})", uie);
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors CanPost, using the "...CanDelete" executables: unknown types throw
        /// ArgumentException, and the result is true unless a handled UI response yields FALSE.
        /// </summary>
        public override bool CanDelete(String subEntityType = null)
        {
            _logger.Trace($"CanDelete::subEntityType({subEntityType.LogParam()})");

            IExecutableSupport consequences = null;

            switch (subEntityType ?? EntityType)
            {
                case "ComponentFolder":
                    consequences = this.componentRulesetEntity.GetExecutableSupport("ComponentFolderCanDelete");
                    break;
                case "Component":
                    consequences = this.componentRulesetEntity.GetExecutableSupport("ComponentCanDelete");
                    break;
                case "ComponentStep":
                    consequences = this.componentRulesetEntity.GetExecutableSupport("ComponentStepCanDelete");
                    break;
                case "ComponentParam":
                    consequences = this.componentRulesetEntity.GetExecutableSupport("ComponentParamCanDelete");
                    break;
                default:
                    throw new ArgumentException("Unknown sub-entity type " + subEntityType, "subEntityType");
            }

            while (true)
            {
                try
                {
                    consequences.ExecuteVerifications();
                    consequences.ExecuteConsequences();
                    return true;
                }
                catch (UIActionResponseException uie)
                {
                    switch (this.almSystemSupport.HandleUIActionResponse(uie, "Component"))
                    {
                        case HandleUIActionResult.TRUE:
                            return true;
                        case HandleUIActionResult.FALSE:
                            return false;
                        case HandleUIActionResult.CONTINUE:
                            break;
                        default:
                            throw new InvalidOperationException($"Bad UIActionResponseExceptionType ({uie.UIActionResponse.Status})", uie);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes through the data layer without running CanDelete; callers that need the rule
        /// check call CanDelete first.
        /// </summary>
        public override void DeleteCurrentEntity(String subEntityType = null)
        {
            _logger.Trace($"DeleteCurrentEntity::subEntityType({subEntityType.LogParam()})");

            this.AlmComponentData.DeleteCurrentEntity(subEntityType);
        }

        public override bool CanAddComment(String subEntityType = null)
        {
            _logger.Trace($"CanAddComment::subEntityType({subEntityType.LogParam()})");

            throw new NotImplementedException("ALM Add Comment not yet implemented.");
        }

        /// <summary>
        /// The named action goes to the data layer, and its response object is returned to the
        /// caller unchanged.
        /// </summary>
        public override IUIActionResponse DoUIAction(string UIActionName)
        {
            _logger.Trace($"DoUIAction::UIActionName({UIActionName.LogParam()})");

            return this.AlmComponentData.DoUIAction(UIActionName);
        }

        /// <summary>
        /// Every dialog name uses the single "ComponentDialog" executable; the base class's
        /// HandleDialogBox gets the name and the open flag to tell dialogs and events apart.
        /// </summary>
        public override void DialogBox(string name, bool isOpen)
        {
            _logger.Trace($"DialogBox::name({name.LogParam()})  isOpen({isOpen.LogParam()})");

            var dialog = componentRulesetEntity.GetExecutableSupport("ComponentDialog");
            HandleDialogBox(name, isOpen, dialog);
        }

        #region IComponentSystemEntitySupport Members
        /// <summary>
        /// Runs the "ComponentEnterModule" consequences. The executable is looked up inside the
        /// loop, so each CONTINUE retry fetches it again from the cached ruleset entity.
        /// </summary>
        public void EnterModule()
        {
            _logger.Trace("EnterModule::");

            while (true)
            {
                try
                {
                    this.componentRulesetEntity.GetExecutableSupport("ComponentEnterModule").ExecuteConsequences();
                    return;
                }
                catch (UIActionResponseException uie)
                {
                    // Both TRUE and FALSE end the call, since entering the module returns nothing;
                    // only CONTINUE retries.
                    switch (this.almSystemSupport.HandleUIActionResponse(uie, "Component"))
                    {
                        case HandleUIActionResult.TRUE:
                            return;
                        case HandleUIActionResult.FALSE:
                            return;
                        case HandleUIActionResult.CONTINUE:
                            break;
                        default:
                            throw new InvalidOperationException($"Bad UIActionResponseExceptionType ({uie.UIActionResponse.Status})", uie);
                    }
                }
            }
        }

        /// <summary>
        /// Same retry pattern as EnterModule, using the "ComponentExitModule" executable.
        /// </summary>
        public void ExitModule()
        {
            _logger.Trace("ExitModule::");

            while (true)
            {
                try
                {
                    this.componentRulesetEntity.GetExecutableSupport("ComponentExitModule").ExecuteConsequences();
                    return;
                }
                catch (UIActionResponseException uie)
                {
                    switch (this.almSystemSupport.HandleUIActionResponse(uie, "Component"))
                    {
                        case HandleUIActionResult.TRUE:
                            return;
                        case HandleUIActionResult.FALSE:
                            return;
                        case HandleUIActionResult.CONTINUE:
                            break;
                        default:
                            throw new InvalidOperationException($"Bad UIActionResponseExceptionType ({uie.UIActionResponse.Status})", uie);
                    }
                }
            }
        }

        /// <summary>
        /// Delegates to VirtualFieldSupport when one is present; without it, the call does nothing
        /// and raises no error, whatever ignoreError says.
        /// </summary>
        public void ClearFieldReqd(string fldName, bool ignoreError = true)
        {
            _logger.Trace($"ClearFieldReqd::fldName({fldName.LogParam()})  ignoreError({ignoreError.LogParam()})");

            if (this.VirtualFieldSupport != null)
            {
                this.VirtualFieldSupport.ClearFieldReqd(fldName, ignoreError);
            }
        }

        /// <summary>
        /// Counterpart of ClearFieldReqd with the same null behaviour: no VirtualFieldSupport means
        /// the required flag is silently left unchanged.
        /// </summary>
        public void SetFieldReqd(string fldName, bool ignoreError = true)
        {
            _logger.Trace($"SetFieldReqd::fldName({fldName.LogParam()})  ignoreError({ignoreError.LogParam()})");

            if (this.VirtualFieldSupport != null)
            {
                this.VirtualFieldSupport.SetFieldReqd(fldName, ignoreError);
            }
        }
        #endregion

        #region ISystemEntitySupportLockable Members

        /// <summary>
        /// The version-control and locking members below hold no state; each forwards to the
        /// component data object.
        /// </summary>
        public bool IsVersionControl()
        {
            _logger.Trace("IsVersionControl::");

            return this.AlmComponentData.IsVersionControl();
        }

        public bool IsCheckedOut()
        {
            _logger.Trace("IsCheckedOut::");

            return this.AlmComponentData.IsCheckedOut();
        }

        public string GetCheckedOutByUser()
        {
            _logger.Trace("GetCheckedOutByUser::");

            return this.AlmComponentData.GetCheckedOutByUser();
        }

        public void CheckIn(string comment, bool allowAlreadyCheckedIn)
        {
            _logger.Trace($"CheckIn::comment({comment.LogParam()})  allowAlreadyCheckedIn({allowAlreadyCheckedIn.LogParam()})");

            this.AlmComponentData.CheckIn(comment, allowAlreadyCheckedIn);
        }

        /// <summary>
        /// checkOutPerformed is set by the data layer, which lets a caller tell an actual check-out
        /// apart from one skipped because allowAlreadyCheckedOut accepted an existing check-out.
        /// </summary>
        public void CheckOut(string comment, bool allowAlreadyCheckedOut, out bool checkOutPerformed)
        {
            _logger.Trace($"CheckOut::comment({comment.LogParam()})  allowAlreadyCheckedOut({allowAlreadyCheckedOut.LogParam()})");

            this.AlmComponentData.CheckOut(comment, allowAlreadyCheckedOut, out checkOutPerformed);
        }

        public void UndoCheckOut(bool allowAlreadyCheckedIn)
        {
            _logger.Trace($"UndoCheckOut::allowAlreadyCheckedIn({allowAlreadyCheckedIn.LogParam()})");

            this.AlmComponentData.UndoCheckOut(allowAlreadyCheckedIn);
        }

        public void LockObject()
        {
            _logger.Trace("LockObject::");

            this.AlmComponentData.LockObject();
        }

        public void UnlockObject()
        {
            _logger.Trace("UnlockObject::");

            this.AlmComponentData.UnlockObject();
        }

        /// <summary>
        /// Hard locks are a separate operation from LockObject and UnlockObject; each pair forwards
        /// to its own data-layer methods, and IsHardLocked reports only the hard lock.
        /// </summary>
        public void AddHardLock()
        {
            _logger.Trace("AddHardLock::");

            this.AlmComponentData.AddHardLock();
        }

        public void RemoveHardLock()
        {
            _logger.Trace("RemoveHardLock::");

            this.AlmComponentData.RemoveHardLock();
        }

        public bool IsHardLocked()
        {
            _logger.Trace("IsHardLocked::");

            return this.AlmComponentData.IsHardLocked();
        }
        #endregion

        #region IALMSystemEntitySupport Members

        /// <summary>
        /// Passes component, step and parameter ids to the data layer's AlmComponentSetup;
        /// doRefresh defaults to false and is forwarded unchanged.
        /// </summary>
        public void AlmOtaComponentSetup(string componentId, string componentStepId, string componentParamId, bool doRefresh = false)
        {
            _logger.Trace($"AlmOtaComponentSetup::componentId({componentId.LogParam()})  componentStepId({componentStepId.LogParam()})  componentParamId({componentParamId.LogParam()})  doRefresh({doRefresh.LogParam()})");

            this.AlmComponentData.AlmComponentSetup(componentId, componentStepId, componentParamId, doRefresh);
        }

        /// <summary>
        /// Component-only form of the setup above, forwarded to AlmSetup.
        /// </summary>
        public void AlmOtaSetup(string componentId, bool doRefresh = false)
        {
            _logger.Trace($"AlmOtaSetup::componentId({componentId.LogParam()})  doRefresh({doRefresh.LogParam()})");

            this.AlmComponentData.AlmSetup(componentId, doRefresh);
        }

        /// <summary>
        /// Folder form of the setup, forwarded to AlmComponentFolderSetup with the same doRefresh
        /// default.
        /// </summary>
        public void AlmOtaComponentFolderSetup(string componentFolderId, bool doRefresh = false)
        {
            _logger.Trace($"AlmOtaComponentFolderSetup::componentFolderId({componentFolderId.LogParam()})  doRefresh({doRefresh.LogParam()})");

            this.AlmComponentData.AlmComponentFolderSetup(componentFolderId, doRefresh);
        }

        /// <summary>
        /// parentAlmId is nullable and is passed as-is; how a null parent is read is up to the data
        /// layer.
        /// </summary>
        public Telsatra.AgiliProve.ALM.API.Interfaces.IComponentTreeItem GetComponentChildren(long? parentAlmId)
        {
            _logger.Trace($"GetComponentChildren::parentAlmId({parentAlmId.LogParam()})");

            return (this.AlmComponentData.GetComponentChildren(parentAlmId));
        }

        /// <summary>
        /// Same tree query as GetComponentChildren, with a field-name-to-value filter dictionary
        /// passed through to the data layer.
        /// </summary>
        public Telsatra.AgiliProve.ALM.API.Interfaces.IComponentTreeItem GetComponentChildrenFilter(long? parentAlmId, Dictionary<string, string> filter)
        {
            _logger.Trace($"GetComponentChildrenFilter::parentAlmId({parentAlmId.LogParam()})  filter({filter.LogParam()})");

            return (this.AlmComponentData.GetComponentChildrenFilter(parentAlmId, filter));
        }

        /// <summary>
        /// Hands the filter to the data layer for checking; any rejection surfaces from there,
        /// since this method returns nothing.
        /// </summary>
        public void VerifyFilter(Dictionary<string, string> filter)
        {
            _logger.Trace($"VerifyFilter::filter({filter.LogParam()})");

            this.AlmComponentData.VerifyFilter(filter);
        }

        /// <summary>
        /// Returns the data layer's nested schema lists unchanged, with no reshaping here.
        /// </summary>
        public List<List<IALMSchemaField>> GetSchemas()
        {
            _logger.Trace("GetSchemas::");

            return (this.AlmComponentData.GetSchemas());
        }

        public Telsatra.AgiliProve.ALM.API.Interfaces.IComponentEntity GetComponentEntity(string almId)
        {
            _logger.Trace($"GetComponentEntity::almId({almId.LogParam()})");

            return (this.AlmComponentData.GetComponentEntity(almId));
        }

        /// <summary>
        /// Unlike most members, takes an explicit entity type and id instead of relying on the
        /// current selection.
        /// </summary>
        public List<IUIAction> GetUIActions(String entityType, long? almId)
        {
            _logger.Trace($"GetUIActions::entityType({entityType.LogParam()})  almId({almId.LogParam()})");

            return (this.AlmComponentData.GetUIActions(entityType, almId));
        }

        /// <summary>
        /// The filter is forwarded together with the entity id, so the breadcrumb comes from the
        /// same filtered tree view the filter describes.
        /// </summary>
        public List<string> GetComponentBreadcrumb(string entityId, Dictionary<string, string> filter)
        {
            _logger.Trace($"GetComponentBreadcrumb::entityId({entityId.LogParam()})  filter({filter.LogParam()})");

            return (this.AlmComponentData.GetComponentBreadcrumb(entityId, filter));
        }

        /// <summary>
        /// Check that the current entity is a folder.
        /// </summary>
        /// <returns>True if current entity is folder</returns>
        public bool IsFolder()
        {
            // Answered entirely by the data layer; no ruleset executable is consulted.
            _logger.Trace("IsFolder::");

            return (this.AlmComponentData.IsFolder());
        }

        ///<summary>Check that there are components under the folder</summary>
        public bool FolderHasContents()
        {
            _logger.Trace("FolderHasContents::");

            return (this.AlmComponentData.FolderHasContents());
        }

        /// <summary>
        /// Get the values of all indicated fields from all folders to the root
        /// </summary>
        /// <param name="fieldNames">list of fields to get</param>
        public Dictionary<string, Dictionary<string, string>> GetParentFolderFields(List<string> fieldNames)
        {
            // Returns a nested dictionary built by the data layer; this method only forwards
            // fieldNames.
            _logger.Trace($"GetParentFolderFields::fieldNames({fieldNames.LogParam()})");

            return (this.AlmComponentData.GetParentFolderFields(fieldNames));
        }

        /// <summary>
        /// depth defaults to 0 and is passed through; its meaning is defined by the data layer.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> GetChildFolderFields(List<string> fieldNames, int depth = 0)
        {
            _logger.Trace($"GetChildFolderFields::fieldNames({fieldNames.LogParam()})  depth({depth.LogParam()})");

            return (this.AlmComponentData.GetChildFolderFields(fieldNames, depth));
        }

        /// <summary>
        /// Component counterpart of GetChildFolderFields, with the same depth default and the same
        /// nested dictionary result.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> GetChildComponentFields(List<string> fieldNames, int depth = 0)
        {
            _logger.Trace($"GetChildComponentFields::fieldNames({fieldNames.LogParam()})  depth({depth.LogParam()})");

            return (this.AlmComponentData.GetChildComponentFields(fieldNames, depth));
        }

        /// <summary>
        /// Takes an integer component id, while MoveToFolder and GetComponentEntity take string
        /// ids; callers convert as needed.
        /// </summary>
        public Dictionary<string, string> GetComponentFields(int componentId, List<string> fieldNames)
        {
            _logger.Trace($"GetComponentFields::componentId({componentId.LogParam()})  fieldNames({fieldNames.LogParam()})");

            return (this.AlmComponentData.GetComponentFields(componentId, fieldNames));
        }

        /// <summary>
        /// Like GetComponentFields, with a version number added so the data layer can return that
        /// version's values.
        /// </summary>
        public Dictionary<string, string> GetComponentFieldsForVersion(int componentId, int version, List<string> fieldNames)
        {
            _logger.Trace($"GetComponentFieldsForVersion::componentId({componentId.LogParam()})  version({version.LogParam()})  fieldNames({fieldNames.LogParam()})");

            return (this.AlmComponentData.GetComponentFieldsForVersion(componentId, version, fieldNames));
        }

        /// <summary>
        /// Get a field value from a component or component step.
        /// </summary>
        /// <param name="fieldName">Field name.</param>
        /// <param name="componentId">ID of the component.</param>
        /// <param name="componentStepId">ID of the step or null for the component itself.</param>
        /// <param name="componentParamId">ID of the parameter.</param>
        /// <returns>Filed value</returns>
        public string GetFieldValue(string fieldName, int componentId, int? componentStepId, int? componentParamId)
        {
            // Works on explicit ids rather than the current selection, so it does not depend on an
            // earlier setup call.
            _logger.Trace($"GetFieldValue::fieldName({fieldName.LogParam()})  componentId({componentId.LogParam()})  componentStepId({componentStepId.LogParam()})  componentParamId({componentParamId.LogParam()})");

            return (this.AlmComponentData.GetFieldValue(fieldName, componentId, componentStepId, componentParamId));
        }

        /// <summary>
        /// The stashed state lives in the data layer; this class keeps no copy, so StashState and
        /// RecoverStash act on whatever data object AlmComponentData returns at call time.
        /// </summary>
        public void StashState()
        {
            _logger.Trace("StashState::");

            this.AlmComponentData.StashState();
        }

        public void RecoverStash()
        {
            _logger.Trace("RecoverStash::");

            this.AlmComponentData.RecoverStash();
        }

        /// <summary>
        /// Forwards to the data layer; no ruleset verification runs.
        /// </summary>
        public bool ComponentUsedByTest()
        {
            _logger.Trace("ComponentUsedByTest::");

            return this.AlmComponentData.ComponentUsedByTest();
        }

        /// <summary>
        /// Moves by explicit string ids through the data layer, without running the MoveTo ruleset
        /// executables.
        /// </summary>
        public void MoveToFolder(String componentId, String folderId)
        {
            _logger.Trace($"MoveToFolder::componentId({componentId.LogParam()})  folderId({folderId.LogParam()})");

            this.AlmComponentData.MoveToFolder(componentId, folderId);
        }

        /// <summary>
        /// The data layer fills the given signature entity in place; nothing is returned.
        /// </summary>
        public override void FillDBEntity(ISignatureEntity entity)
        {
            _logger.Trace($"FillDBEntity::entity({entity.LogParam()})");

            this.AlmComponentData.FillDBEntity(entity);
        }

        #endregion


        /// <summary>
        /// A static initializer, so it runs before any instance exists and the logger is ready for
        /// the constructor's trace call. Inside the initializer, GetCurrentMethod's declaring type
        /// is this class, so the logger is named after its full name.
        /// </summary>
        private static ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);

        /// <summary>
        /// Cloning is done entirely by the data layer, and its returned string is passed back
        /// unchanged.
        /// </summary>
        public override string Clone(string entType)
        {
            _logger.Trace($"Clone::entType({entType.LogParam()})");

            return AlmComponentData.Clone(entType);
        }

        /// <summary>
        /// Builds a folder tree under the currently selected component folder.
        /// </summary>
        public override void CreateFolderStructure(IFolderStructure folderStructure)
        {
            _logger.Trace($"CreateFolderStructure::folderStructure({folderStructure.LogParam()})");

            // Throws ArgumentException("No ComponentFolder Selected") when no folder is selected,
            // before the id is read or parsed.
            verifyEntitySelected("ComponentFolder");
            // The folder id comes back as a string and is parsed as an integer. For example, "42"
            // becomes 42; a non-numeric or out-of-range id makes int.Parse throw before anything
            // is created.
            int folderId = int.Parse(AlmComponentData.GetEntityId("ComponentFolder"));
            // The parsed id is the root for the new structure, and "ComponentFolder" tells the
            // folder support which folder type to create.
            FolderStructureSupport.CreateFolderStructure(folderStructure, folderId, "ComponentFolder");
        }

        /// <summary>
        /// All arguments are forwarded unchanged; queue and maxCount are interpreted by the data
        /// layer.
        /// </summary>
        public override void SendEmail(string subject, string comment, string toUsers, string ccUsers, string groups, string addAttachments, bool queue, int maxCount)
        {
            _logger.Trace($"SendEmail::subject({subject.LogParam()})  comment({comment.LogParam()})  toUsers({toUsers.LogParam()})  ccUsers({ccUsers.LogParam()})  groups({groups.LogParam()})  addAttachments({addAttachments.LogParam()})  queue({queue.LogParam()})  maxCount({maxCount.LogParam()})");

            this.AlmComponentData.SendEmail(subject, comment, toUsers, ccUsers, groups, addAttachments, queue, maxCount);
        }

        /// <summary>
        /// Guard shared by methods that need a selection of a given sub-entity type; it goes
        /// through the IsEntitySelected override, and so through the data layer.
        /// </summary>
        private void verifyEntitySelected(string entType)
        {
            _logger.Trace($"verifyEntitySelected::entType({entType.LogParam()})");

            if (!this.IsEntitySelected(entType))
            {
                throw new System.ArgumentException("No " + entType + " Selected", "entType");
            }
        }

        /// <summary>
        /// Key-based paging form: limit, firstKey, lastKey and direction are forwarded as given,
        /// and the data layer decides how they page.
        /// </summary>
        public override List<IApproverViewEntityItem> GetApproverList(string approvalPendingFieldName, string approvalStatusFieldName, Dictionary<string, string> FieldValues, int limit, string firstKey, string lastKey, int direction, string uiActionName)
        {
            _logger.Trace($"GetApproverList::approvalPendingFieldName({approvalPendingFieldName.LogParam()})  approvalStatusFieldName({approvalStatusFieldName.LogParam()})  FieldValues({FieldValues.LogParam()})  limit({limit.LogParam()})  firstKey({firstKey.LogParam()})  lastKey({lastKey.LogParam()})  direction({direction.LogParam()})  uiActionName({uiActionName.LogParam()})");

            return this.AlmComponentData.GetApproverList(approvalPendingFieldName, approvalStatusFieldName, FieldValues, limit, firstKey, lastKey, direction, uiActionName);
        }

        /// <summary>
        /// Page-number form of the approver list, with an explicit field list; perPage and
        /// pageNumber are forwarded unchanged.
        /// </summary>
        public override List<IApproverViewEntityItem> GetApproverList(List<string> fields, string approvalPendingFieldName, string approvalStatusFieldName, Dictionary<string, string> FieldValues, int perPage, int pageNumber, string uiActionName)
        {
            _logger.Trace($"GetApproverList::fields({fields.LogParam()})  approvalPendingFieldName({approvalPendingFieldName.LogParam()})  approvalStatusFieldName({approvalStatusFieldName.LogParam()})  FieldValues({FieldValues.LogParam()})  perPage({perPage.LogParam()})  pageNumber({pageNumber.LogParam()})  uiActionName({uiActionName.LogParam()})");

            return AlmComponentData.GetApproverList(fields, approvalPendingFieldName, approvalStatusFieldName, FieldValues, perPage, pageNumber, uiActionName);
        }

        /// <summary>
        /// Count that goes with the approver list queries, using the same pending-field,
        /// status-field and field-value filters.
        /// </summary>
        public override int GetApproverListCount(string approvalPendingFieldName, string approvalStatusFieldName, Dictionary<string, string> FieldValues)
        {
            _logger.Trace($"GetApproverListCount::approvalPendingFieldName({approvalPendingFieldName.LogParam()})  approvalStatusFieldName({approvalStatusFieldName.LogParam()})  FieldValues({FieldValues.LogParam()})");

            return AlmComponentData.GetApproverListCount(approvalPendingFieldName, approvalStatusFieldName, FieldValues);
        }

        /// <summary>
        /// Unlike the other lookups, this goes to the shared AlmHelper rather than the component
        /// data object, so the definition does not depend on the component selection.
        /// </summary>
        public override IOtaField GetOtaFieldDefinition(string fieldName)
        {
            _logger.Trace($"GetOtaFieldDefinition::fieldName({fieldName.LogParam()})");

            return ALMSystemSupport.AlmHelper.GetOtaField(fieldName);
        }

        /// <summary>
        /// The attachment and defect members take an entity type and pass it to the data layer,
        /// which resolves it.
        /// </summary>
        public override int GetAttachmentCount(string entityType)
        {
            _logger.Trace($"GetAttachmentCount::entityType({entityType.LogParam()})");

            return AlmComponentData.GetAttachmentCount(entityType);
        }

        public override string GetAttachmentList(string entityType)
        {
            _logger.Trace($"GetAttachmentList::entityType({entityType.LogParam()})");

            return AlmComponentData.GetAttachmentList(entityType);
        }

        public override int GetDefectCount(string entityType)
        {
            _logger.Trace($"GetDefectCount::entityType({entityType.LogParam()})");

            return AlmComponentData.GetDefectCount(entityType);
        }

        /// <summary>
        /// The id string is checked by the data layer; this method does no parsing or validation of
        /// its own.
        /// </summary>
        public override bool AlmEntityExists(string id)
        {
            _logger.Trace($"AlmEntityExists::id({id.LogParam()})");

            return AlmComponentData.AlmEntityExists(id);
        }
    }
}
