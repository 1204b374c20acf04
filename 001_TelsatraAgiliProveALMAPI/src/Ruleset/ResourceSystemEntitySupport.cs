/*
 * Connects the rule engine to a single "Resource" entity (resource or resource folder), sitting
 * between callers and the resource data object that AlmResourceData reads from the shared helper.
 * Most members log a trace line and pass straight through to that data object. The members that
 * run rules (New, MoveTo, CanPost, AfterPost, CanDelete, FieldCanChange, FieldChange, EnterModule
 * and ExitModule) pick an executable support from the "Resource" ruleset entity and run it in a
 * retry loop. In that loop a UIActionResponseException is handed to HandleUIActionResponse, whose
 * answer ends the call or runs the rules again. DoUIAction wraps a named action with locking,
 * builds the response and merges in transaction variables. The cached ruleset entity comes from
 * the ruleset context, and ResetRulesetEntity must be called to pick up a replaced one.
 */
using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.Core.API.Factories;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Models;
using Telsatra.AgiliProve.ALM.Data;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces.Factories;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Models;
using Telsatra.AgiliProve.Core.API.Models.Ruleset;

using log4net;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Telsatra.AgiliProve.ALM.API.Ruleset
{
    [AnalyzeLogging]
    public class ResourceSystemEntitySupport : AbstractALMSystemEntitySupport, IResourceSystemEntitySupport
    {
        /// <summary>
        /// One logger for the class, named after the declaring type's full name, which it finds
        /// through reflection.
        /// </summary>
        private static ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);

        /// <summary>
        /// Ruleset entity for "Resource". The constructor caches it and ResetRulesetEntity replaces
        /// it. Every rule lookup in this class (field mapping, executable supports, actions) goes
        /// through it.
        /// </summary>
        private IRulesetEntity resourceRulesetEntity;

        private IModelFactory<IResourceTreeItems> resourceTreeItemFactory;
        private IModelFactory<IALMSchemaField> schemaFieldFactory;
        private IModelFactory<IResourceEntity> resourceEntityFactory;
        private IModelFactory<IEntityField> entityFieldFactory;
        private IModelFactory<IResourceFolderItem> resourceFolderItemFactory;

        /// <summary>
        /// Read through the helper on each access, so every call below acts on the data object the
        /// helper holds at that moment. Nothing is cached here.
        /// </summary>
        public IAlmResourceData AlmResourceData
        {
            get
            {
                return ALMSystemSupport.AlmHelper.AlmResourceData;
            }
        }

        /// <summary>
        /// Must be given a support object whose RulesetContext can resolve "Resource", because
        /// every rule-running method depends on that entity.
        /// </summary>
        public ResourceSystemEntitySupport(IALMSystemSupport almSystemSupport)
        {
            _logger.Trace("<constructor>ResourceSystemEntitySupport::almSystemSupport(" + Log4NetExtensions.LogParam(almSystemSupport) + ")");
            this.almSystemSupport = almSystemSupport;
            // Resolved once here. If the context later swaps its ruleset, this reference is stale
            // until ResetRulesetEntity runs.
            resourceRulesetEntity = almSystemSupport.RulesetContext.GetRulesetEntity("Resource");
            resourceTreeItemFactory = new ModelFactory<ResourceTreeItems>();
            schemaFieldFactory = new ModelFactory<ALMSchemaField>();
            resourceEntityFactory = new ModelFactory<ResourceEntity>();
            entityFieldFactory = new ModelFactory<EntityField>();
            resourceFolderItemFactory = new ModelFactory<ResourceFolderItem>();
        }

        /// <summary>
        /// Fetches the "Resource" entity from the ruleset context again. Call it after the
        /// context's ruleset changes so that field rules and actions use the current definitions.
        /// </summary>
        public override void ResetRulesetEntity()
        {
            _logger.Trace("ResetRulesetEntity::");

            resourceRulesetEntity = this.almSystemSupport.RulesetContext.GetRulesetEntity("Resource");
        }

        /// <summary>
        /// The fixed type name. New, CanPost, AfterPost and CanDelete use it when their
        /// subEntityType is null, which routes them to the "Resource" rules.
        /// </summary>
        public override string EntityType
        {
            get
            {
                return "Resource";
            }
        }

        public override string Id
        {
            get
            {
                return AlmResourceData.Id;
            }
        }
        public override string Name
        {
            get
            {
                return AlmResourceData.Name;
            }
        }

        /// <summary>
        /// Returns true for every field name, so rules never hide a field of this entity.
        /// </summary>
        public override bool IsFieldVisible(string fieldName)
        {
            _logger.Trace("IsFieldVisible::fieldName(" + Log4NetExtensions.LogParam(fieldName) + ")");

            return true;
        }

        /// <summary>
        /// Writes straight to the data object. No field rules run here; rules run through
        /// FieldCanChange and FieldChange.
        /// </summary>
        public override void SetFieldValue(string fieldName, string value)
        {
            _logger.Trace("SetFieldValue::fieldName(" + Log4NetExtensions.LogParam(fieldName) + ")  value(" + Log4NetExtensions.LogParam(value) + ")");

            AlmResourceData.SetFieldValue(fieldName, value);
        }

        /// <summary>
        /// Passes only fieldName and value to the data object; schemaField is logged and goes no
        /// further.
        /// </summary>
        public override void SetFieldValue(string fieldName, string value, IALMSchemaField schemaField)
        {
            _logger.Trace("SetFieldValue::fieldName(" + Log4NetExtensions.LogParam(fieldName) + ")  value(" + Log4NetExtensions.LogParam(value) + ")  schemaField(" + Log4NetExtensions.LogParam(schemaField) + ")");

            AlmResourceData.SetFieldValue(fieldName, value);
        }

        public override string GetFieldValue(string fieldName)
        {
            _logger.Trace("GetFieldValue::fieldName(" + Log4NetExtensions.LogParam(fieldName) + ")");

            return AlmResourceData.GetFieldValue(fieldName);
        }

        /// <summary>
        /// Unlike the setter overload, this one forwards schemaField to the data object.
        /// </summary>
        public override string GetFieldValue(string fieldName, IALMSchemaField schemaField)
        {
            _logger.Trace("GetFieldValue::fieldName(" + Log4NetExtensions.LogParam(fieldName) + ")  schemaField(" + Log4NetExtensions.LogParam(schemaField) + ")");

            return AlmResourceData.GetFieldValue(fieldName, schemaField);
        }

        /// <summary>
        /// Only "Resource" is accepted, and it returns this entity's Id. Any other value, including
        /// null (a null string matches no case label), throws ArgumentException.
        /// </summary>
        public override string GetEntityId(string subEntityType)
        {
            _logger.Trace("GetEntityId::subEntityType(" + Log4NetExtensions.LogParam(subEntityType) + ")");

            switch (subEntityType)
            {
                case "Resource":
                    return this.Id;
                default:
                    ArgumentException e = new ArgumentException("Invalid Entity Type : entType<" + subEntityType + ">", "entType");
                    throw e;
            }
        }

        /// <summary>
        /// Passes through to the data object's lock check. DoUIAction uses IsHardLocked instead;
        /// the comment there gives the reason.
        /// </summary>
        public override bool IsLocked()
        {
            _logger.Trace("IsLocked::");

            return AlmResourceData.IsLocked();
        }

        /// <summary>
        /// Hard-lock calls pass through. A hard lock is what makes DoUIAction skip taking an
        /// exclusive lock.
        /// </summary>
        public void AddHardLock()
        {
            _logger.Trace("AddHardLock::");

            AlmResourceData.AddHardLock();
        }

        public void RemoveHardLock()
        {
            _logger.Trace("RemoveHardLock::");

            AlmResourceData.RemoveHardLock();
        }

        public bool IsHardLocked()
        {
            _logger.Trace("IsHardLocked::");

            return AlmResourceData.IsHardLocked();
        }

        /// <summary>
        /// Only writes a trace line; no rule runs before a field is modified.
        /// </summary>
        public override void PreFieldModifyHook(string fieldName)
        {
            _logger.Trace("PreFieldModifyHook::fieldName(" + Log4NetExtensions.LogParam(fieldName) + ")");
        }

        /// <summary>
        /// Reloads the entity's state through the data object.
        /// </summary>
        public override void Refresh()
        {
            _logger.Trace("Refresh::");

            AlmResourceData.Refresh();
        }

        public override bool IsEntitySelected()
        {
            _logger.Trace("IsEntitySelected::");

            return AlmResourceData.IsEntitySelected();
        }

        /// <summary>
        /// Asks about one sub-type such as "ResourceFolder". verifyEntitySelected relies on this
        /// before folder operations.
        /// </summary>
        public override bool IsEntitySelected(string subEntityType)
        {
            _logger.Trace("IsEntitySelected::subEntityType(" + Log4NetExtensions.LogParam(subEntityType) + ")");

            return AlmResourceData.IsEntitySelected(subEntityType);
        }


        /// <summary>
        /// Runs the field's FieldCanChange rules and returns whether the change may go ahead. The
        /// answer is true when the field has no rule entry but the mapping as a whole is editable.
        /// It is false when the field has no entry and the mapping is not editable, or when the
        /// field has an entry but is not editable.
        /// </summary>
        public override bool FieldCanChange(string fieldName, string newValue)
        {
            _logger.Trace("FieldCanChange::fieldName(" + Log4NetExtensions.LogParam(fieldName) + ")  newValue(" + Log4NetExtensions.LogParam(newValue) + ")");

            // Publishes the proposed value as a local ruleset variable before any rule runs, so
            // verifications can read "NewValue". A null value is sent as the "*NULLVALUE*" marker
            // string.
            this.almSystemSupport.RulesetContext.SetVariable("NewValue", newValue ?? "*NULLVALUE*", RulesetVarType.Local);
            IField field = null;
            // Fields with no entry in the mapping leave field null. The two checks below turn that
            // into the mapping-wide default.
            resourceRulesetEntity.FieldMapping.Fields.TryGetValue(fieldName, out field);
            if (field == null && resourceRulesetEntity.FieldMapping.isEditable())
                return true;
            if (field != null && field.isEditable())
            {
                // Retry loop. A CONTINUE answer from HandleUIActionResponse re-runs both
                // verifications and consequences from the start. TRUE or FALSE ends the call with
                // that value.
                while (true)
                {
                    try
                    {
                        // Verifications run before consequences. A verification that throws stops
                        // the consequences for this pass.
                        field.FieldCanChange.ExecuteVerifications();
                        field.FieldCanChange.ExecuteConsequences();
                        return true;
                    }
                    catch (UIActionResponseException ex)
                    {
                        switch (this.almSystemSupport.HandleUIActionResponse(ex, "Resource"))
                        {
                            case HandleUIActionResult.TRUE:
                                return true;
                            case HandleUIActionResult.FALSE:
                                return false;
                            case HandleUIActionResult.CONTINUE:
                                continue;
                            default:
                                // Any answer other than TRUE, FALSE or CONTINUE becomes an
                                // InvalidOperationException that carries the response status, with
                                // the original exception inside it.
                                throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + ex.UIActionResponse.Status + ")", ex);
                        }
                    }
                }
            }
            // Reached only when the field has an entry that is not editable, or has no entry while
            // the mapping is not editable.
            return false;
        }



        /// <summary>
        /// Runs the consequences attached to a field after its value has changed. It returns
        /// nothing, so the caller cannot tell a TRUE answer from a FALSE one.
        /// </summary>
        public override void FieldChange(string fieldName)
        {
            _logger.Trace("FieldChange::fieldName(" + Log4NetExtensions.LogParam(fieldName) + ")");

            // A field with no entry in the mapping has no change rules, so the method returns
            // without doing anything.
            if (!(resourceRulesetEntity.FieldMapping.Fields.TryGetValue(fieldName, out IField field)))
                return;

            while (true)
            {
                try
                {
                    field.FieldChange.ExecuteConsequences();
                    break;
                }
                catch (UIActionResponseException ex)
                {
                    switch (this.almSystemSupport.HandleUIActionResponse(ex, "Resource"))
                    {
                        // Both answers just stop the consequence run; neither is reported back.
                        case HandleUIActionResult.TRUE:
                        case HandleUIActionResult.FALSE:
                            return;
                        case HandleUIActionResult.CONTINUE:
                            continue;
                        default:
                            throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + ex.UIActionResponse.Status + ")", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Only ResourceFolder and Resource select a rule set; null stands for Resource, and any
        /// other value leaves executableSupport null, so no rule runs.
        /// </summary>
        public override void New(string subEntityType = null)
        {
            _logger.Trace("New::subEntityType(" + Log4NetExtensions.LogParam(subEntityType) + ")");
            IExecutableSupport executableSupport = null;
            // Null becomes EntityType, so New() with no argument runs "ResourceNew".
            switch (subEntityType ?? EntityType)
            {
                case "ResourceFolder":
                    executableSupport = this.resourceRulesetEntity.GetExecutableSupport("ResourceFolderNew");
                    break;
                case "Resource":
                    executableSupport = this.resourceRulesetEntity.GetExecutableSupport("ResourceNew");
                    break;
            }
            // When no sub-type matched, or the lookup returned null, no rule runs and the call
            // returns quietly.
            if (executableSupport == null)
                return;
            // Same retry loop as FieldChange: CONTINUE re-runs the consequences, and TRUE or FALSE
            // ends the call.
            while (true)
            {
                try
                {
                    executableSupport.ExecuteConsequences();
                    break;
                }
                catch (UIActionResponseException ex)
                {
                    switch (this.almSystemSupport.HandleUIActionResponse(ex, "Resource"))
                    {
                        case HandleUIActionResult.TRUE:
                        case HandleUIActionResult.FALSE:
                            return;
                        case HandleUIActionResult.CONTINUE:
                            continue;
                        default:
                            throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + ex.UIActionResponse.Status + ")", ex);
                    }
                }
            }
        }



        /// <summary>
        /// Unlike New, this method gives null no default. The caller must name "Resource" or
        /// "ResourceFolder".
        /// </summary>
        public override void MoveTo(string subEntityType = null)
        {
            _logger.Trace("MoveTo::subEntityType(" + Log4NetExtensions.LogParam(subEntityType) + ")");

            IExecutableSupport executableSupport = null;
            switch (subEntityType)
            {
                case "ResourceFolder":
                    executableSupport = this.resourceRulesetEntity.GetExecutableSupport("ResourceFolderMoveTo");
                    break;
                case "Resource":
                    executableSupport = this.resourceRulesetEntity.GetExecutableSupport("ResourceMoveTo");
                    break;
                default:
                    // Thrown for null and for any other sub-type before any rule runs; a null
                    // value appears in the message as "<null>".
                    throw new ArgumentException("TestSystemEntitySupport.MoveTo: subEntityType wasn't valid <" + (subEntityType ?? "<null>"));
            }
            while (true)
            {
                try
                {
                    executableSupport.ExecuteConsequences();
                    break;
                }
                catch (UIActionResponseException ex)
                {
                    switch (this.almSystemSupport.HandleUIActionResponse(ex, "Resource"))
                    {
                        case HandleUIActionResult.TRUE:
                        case HandleUIActionResult.FALSE:
                            return;
                        case HandleUIActionResult.CONTINUE:
                            continue;
                        default:
                            throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + ex.UIActionResponse.Status + ")", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Returns whether a post may go ahead. Null means "Resource". When there is no rule set to
        /// run, the answer is true, so a post is allowed unless a rule says otherwise.
        /// </summary>
        public override bool CanPost(string subEntityType = null)
        {
            _logger.Trace("CanPost::subEntityType(" + Log4NetExtensions.LogParam(subEntityType) + ")");

            IExecutableSupport executableSupport = null;
            switch (subEntityType ?? EntityType)
            {
                case "ResourceFolder":
                    executableSupport = this.resourceRulesetEntity.GetExecutableSupport("ResourceFolderCanPost");
                    break;
                case "Resource":
                    executableSupport = this.resourceRulesetEntity.GetExecutableSupport("ResourceCanPost");
                    break;
            }
            if (executableSupport == null)
                return true;
            // TRUE, FALSE and CONTINUE act as in FieldCanChange. A CONTINUE repeats both the
            // verification and the consequence steps.
            while (true)
            {
                try
                {
                    executableSupport.ExecuteVerifications();
                    executableSupport.ExecuteConsequences();
                    return true;
                }
                catch (UIActionResponseException ex)
                {
                    switch (this.almSystemSupport.HandleUIActionResponse(ex, "Resource"))
                    {
                        case HandleUIActionResult.TRUE:
                            return true;
                        case HandleUIActionResult.FALSE:
                            return false;
                        case HandleUIActionResult.CONTINUE:
                            continue;
                        default:
                            throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + ex.UIActionResponse.Status + ")", ex);
                    }
                }
            }
        }
        /// <summary>
        /// Posting is done entirely by the data object; no rule runs here. Callers pair it with
        /// CanPost before and AfterPost after.
        /// </summary>
        public override void Post(string subEntityType = null, bool keepLocked = false)
        {
            _logger.Trace("Post::subEntityType(" + Log4NetExtensions.LogParam(subEntityType) + ")  keepLocked(" + Log4NetExtensions.LogParam(keepLocked) + ")");

            AlmResourceData.Post(subEntityType, keepLocked);
        }

        /// <summary>
        /// Runs the post-save consequences for the sub-type, with null meaning "Resource". The
        /// result of HandleUIActionResponse only stops the run and is not returned.
        /// </summary>
        public override void AfterPost(string subEntityType = null)
        {
            _logger.Trace("AfterPost::subEntityType(" + Log4NetExtensions.LogParam(subEntityType) + ")");

            IExecutableSupport executableSupport = null;
            // Unlike New and CanPost, no null check follows this switch before the support is used
            // in the loop.
            switch (subEntityType ?? EntityType)
            {
                case "ResourceFolder":
                    executableSupport = this.resourceRulesetEntity.GetExecutableSupport("ResourceFolderAfterPost");
                    break;
                case "Resource":
                    executableSupport = this.resourceRulesetEntity.GetExecutableSupport("ResourceAfterPost");
                    break;
            }
            while (true)
            {
                try
                {
                    executableSupport.ExecuteConsequences();
                    break;
                }
                catch (UIActionResponseException ex)
                {
                    switch (this.almSystemSupport.HandleUIActionResponse(ex, "Resource"))
                    {
                        case HandleUIActionResult.TRUE:
                        case HandleUIActionResult.FALSE:
                            return;
                        case HandleUIActionResult.CONTINUE:
                            continue;
                        default:
                            throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + ex.UIActionResponse.Status + ")", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Returns whether a delete may go ahead, by running verifications and then consequences.
        /// TRUE or FALSE from HandleUIActionResponse becomes the result.
        /// </summary>
        public override bool CanDelete(string subEntityType = null)
        {
            _logger.Trace("CanDelete::subEntityType(" + Log4NetExtensions.LogParam(subEntityType) + ")");

            IExecutableSupport executableSupport = null;
            switch (subEntityType ?? EntityType)
            {
                case "ResourceFolder":
                    executableSupport = this.resourceRulesetEntity.GetExecutableSupport("ResourceFolderCanDelete");
                    break;
                case "Resource":
                    executableSupport = this.resourceRulesetEntity.GetExecutableSupport("ResourceCanDelete");
                    break;
            }
            while (true)
            {
                try
                {
                    executableSupport.ExecuteVerifications();
                    executableSupport.ExecuteConsequences();
                    return true;
                }
                catch (UIActionResponseException ex)
                {
                    switch (this.almSystemSupport.HandleUIActionResponse(ex, "Resource"))
                    {
                        case HandleUIActionResult.TRUE:
                            return true;
                        case HandleUIActionResult.FALSE:
                            return false;
                        case HandleUIActionResult.CONTINUE:
                            continue;
                        default:
                            throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + ex.UIActionResponse.Status + ")", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Deletion is done by the data object; no rule runs here. Callers pair it with CanDelete.
        /// </summary>
        public override void DeleteCurrentEntity(string subEntityType = null)
        {
            _logger.Trace("DeleteCurrentEntity::subEntityType(" + Log4NetExtensions.LogParam(subEntityType) + ")");

            AlmResourceData.DeleteCurrentEntity(subEntityType);
        }

        /// <summary>
        /// Throws on every call, so no caller gets an answer about comments for this entity.
        /// </summary>
        public override bool CanAddComment(string subEntityType = null)
        {
            _logger.Trace("CanAddComment::subEntityType(" + Log4NetExtensions.LogParam(subEntityType) + ")");

            throw new NotImplementedException("ALM Add Comment not yet implemented.");
        }



        /// <summary>
        /// Runs a named UI action and always hands back a response object rather than throwing for
        /// rule failures. The response's Status tells the caller whether the action completed,
        /// completed with post-processing messages, failed silently, or hit an unhandled exception.
        /// </summary>
        public override IUIActionResponse DoUIAction(string UIActionName)
        {
            _logger.Trace("DoUIAction::UIActionName(" + Log4NetExtensions.LogParam(UIActionName) + ")");

            // CalledByAction is set here and set again in the UIActionResponseException catch,
            // because that catch swaps in the exception's own response object.
            IUIActionResponse uiActionResponse = new UIActionResponse();
            uiActionResponse.CalledByAction = UIActionName;
            try
            {
                // we don't check for isLocked here, because OTA isLocked tests for the HARD_LOCKED records as well and that
                //   breaks our split locking strategy.  We also do not check for isLocked in our LockObject method because
                //   we still want the lock record to be either created or incremented even if the entity is already locked.
                //   The only way to turn it off is to check isHardLocked here.
                if (!IsHardLocked())
                {
                    // An exclusive lock is taken only when the entity is not hard locked and the
                    // action is marked EntityExclusive.
                    if (resourceRulesetEntity.GetActionByName(UIActionName).EntityExclusive)
                    {
                        AlmResourceData.LockObject();
                    }
                }



                // OK, pass the UIAction off to our RulesetContext for execution
                bool actionSuccessful = resourceRulesetEntity.ExecuteAction(UIActionName);

                // Example: a successful action that left two post-processing messages gets Status
                // CompletePostProcessing with both messages as JSON in AddlInfo. With zero
                // messages, Status is just Complete.
                if (actionSuccessful)
                {
                    if (RulesetContext.GetPostProcessingMessageCount() > 0)
                    {
                        uiActionResponse.Status = UIActionResponseType.CompletePostProcessing;
                        uiActionResponse.AddlInfo = Newtonsoft.Json.JsonConvert.SerializeObject(RulesetContext.GetPostProcessingMessages());
                    }
                    else
                    {
                        uiActionResponse.Status = UIActionResponseType.Complete;
                    }
                    uiActionResponse.Name = UIActionName;
                }
                else
                {
                    // ExecuteAction returned false without throwing. The response is marked
                    // FailedSilent with a fixed message naming the caller's action.
                    uiActionResponse.Status = UIActionResponseType.FailedSilent;
                    uiActionResponse.Name = UIActionName;
                    uiActionResponse.Message = "ExecuteAgiliProveAction failed without proper exception";
                }
            }
            catch (UIActionResponseException ex1)
            {
                // A rule raised a ready-made response. That object replaces the one built above,
                // and Status and Name are left as the rule set them.
                uiActionResponse = ex1.UIActionResponse;
                uiActionResponse.CalledByAction = UIActionName;
            }
            catch (Exception ex)
            {
                // Any other exception is turned into an UnhandledException response. ErrorDetails
                // holds the type name and message, and AddlInfo holds the full ToString text,
                // stack trace included.
                uiActionResponse.Status = UIActionResponseType.UnhandledException;
                uiActionResponse.Name = UIActionName;
                uiActionResponse.ErrorMessage = "Problem running action <" + UIActionName + ">";
                uiActionResponse.ErrorDetails = ex.GetType().Name + " :: " + ex.Message;
                uiActionResponse.AddlInfo = ex.ToString();
            }
            // Copies the ruleset's transaction variables into the response on every path. When the
            // response already has parameters, existing keys win and only new keys are added. Any
            // error in this step is swallowed, so the response is still returned.
            try
            {
                if (uiActionResponse.Parameters != null)
                {
                    Dictionary<string, string> parameters = RulesetContext.PullTransactionVariables();
                    foreach (KeyValuePair<string, string> parameter in parameters)
                    {
                        // Example: the response has {"A":"1"} and the pulled variables are
                        // {"A":"9","B":"2"}. The result is {"A":"1","B":"2"}.
                        if (!uiActionResponse.Parameters.ContainsKey(parameter.Key))
                        {
                            uiActionResponse.Parameters.Add(parameter.Key, parameter.Value);
                        }
                    }
                }
                else
                {
                    uiActionResponse.Parameters = RulesetContext.PullTransactionVariables();
                }
            }
            catch
            {
                // OK, don't worry about this error
            }

            // Runs on every path that reaches the return, including when no lock was taken above.
            AlmResourceData.UnlockObject();

            return uiActionResponse;

        }

        /// <summary>
        /// Looks up the "ResourceDialog" executable support and leaves the open and close handling
        /// to the base HandleDialogBox.
        /// </summary>
        public override void DialogBox(string name, bool isOpen)
        {
            _logger.Trace("DialogBox::name(" + Log4NetExtensions.LogParam(name) + ")  isOpen(" + Log4NetExtensions.LogParam(isOpen) + ")");

            IExecutableSupport diag = this.resourceRulesetEntity.GetExecutableSupport("ResourceDialog");
            this.HandleDialogBox(name, isOpen, diag);
        }

        /// <summary>
        /// Runs the "ResourceEnterModule" consequences. The lookup is inside the try, so a CONTINUE
        /// retry fetches the support again before running it.
        /// </summary>
        public void EnterModule()
        {
            _logger.Trace("EnterModule::");

            while (true)
            {
                try
                {
                    IExecutableSupport executableSupport = this.resourceRulesetEntity.GetExecutableSupport("ResourceEnterModule");
                    executableSupport.ExecuteConsequences();
                    break;
                }
                catch (UIActionResponseException ex)
                {
                    switch (this.almSystemSupport.HandleUIActionResponse(ex, "Resource"))
                    {
                        case HandleUIActionResult.TRUE:
                        case HandleUIActionResult.FALSE:
                            return;
                        case HandleUIActionResult.CONTINUE:
                            continue;
                        default:
                            throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + ex.UIActionResponse.Status + ")", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors EnterModule with "ResourceExitModule". TRUE and FALSE both just end the call.
        /// </summary>
        public void ExitModule()
        {
            _logger.Trace("ExitModule::");

            while (true)
            {
                try
                {
                    IExecutableSupport executableSupport = this.resourceRulesetEntity.GetExecutableSupport("ResourceExitModule");
                    executableSupport.ExecuteConsequences();
                    break;
                }
                catch (UIActionResponseException ex)
                {
                    switch (this.almSystemSupport.HandleUIActionResponse(ex, "Resource"))
                    {
                        case HandleUIActionResult.TRUE:
                        case HandleUIActionResult.FALSE:
                            return;
                        case HandleUIActionResult.CONTINUE:
                            continue;
                        default:
                            throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + ex.UIActionResponse.Status + ")", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing when VirtualFieldSupport is null. Otherwise the required flag and the
        /// ignoreError choice pass to it unchanged.
        /// </summary>
        public void ClearFieldReqd(string fldName, bool ignoreError = true)
        {
            _logger.Trace("ClearFieldReqd::fldName(" + Log4NetExtensions.LogParam(fldName) + ")  ignoreError(" + Log4NetExtensions.LogParam(ignoreError) + ")");

            if (this.VirtualFieldSupport != null)
                this.VirtualFieldSupport.ClearFieldReqd(fldName, ignoreError);
        }

        /// <summary>
        /// Same null guard as ClearFieldReqd. Both default ignoreError to true.
        /// </summary>
        public void SetFieldReqd(string fldName, bool ignoreError = true)
        {
            _logger.Trace("SetFieldReqd::fldName(" + Log4NetExtensions.LogParam(fldName) + ")  ignoreError(" + Log4NetExtensions.LogParam(ignoreError) + ")");

            if (this.VirtualFieldSupport != null)
                this.VirtualFieldSupport.SetFieldReqd(fldName, ignoreError);
        }

        public bool IsVersionControl()
        {
            _logger.Trace("IsVersionControl::");

            return AlmResourceData.IsVersionControl();
        }

        public bool IsCheckedOut()
        {
            _logger.Trace("IsCheckedOut::");

            return AlmResourceData.IsCheckedOut();
        }

        public string GetCheckedOutByUser()
        {
            _logger.Trace("GetCheckedOutByUser::");

            return AlmResourceData.GetCheckedOutByUser();
        }

        public void CheckIn(string comment, bool allowAlreadyCheckedIn)
        {
            _logger.Trace("CheckIn::comment(" + Log4NetExtensions.LogParam(comment) + ")  allowAlreadyCheckedIn(" + Log4NetExtensions.LogParam(allowAlreadyCheckedIn) + ")");

            AlmResourceData.CheckIn(comment, allowAlreadyCheckedIn);
        }

        /// <summary>
        /// checkOutPerformed is assigned by the data object and passed back out unchanged.
        /// </summary>
        public void CheckOut(string comment, bool allowAlreadyCheckedOut, out bool checkOutPerformed)
        {
            _logger.Trace("CheckOut::comment(" + Log4NetExtensions.LogParam(comment) + ")  allowAlreadyCheckedOut(" + Log4NetExtensions.LogParam(allowAlreadyCheckedOut) + ")");

            AlmResourceData.CheckOut(comment, allowAlreadyCheckedOut, out checkOutPerformed);
        }

        public void UndoCheckOut(bool allowAlreadyCheckedIn)
        {
            _logger.Trace("UndoCheckOut::allowAlreadyCheckedIn(" + Log4NetExtensions.LogParam(allowAlreadyCheckedIn) + ")");

            AlmResourceData.UndoCheckOut(allowAlreadyCheckedIn);
        }
        /// <summary>
        /// Public lock pair that passes through to the data object. DoUIAction calls the data
        /// object's lock methods directly rather than these wrappers.
        /// </summary>
        public void LockObject()
        {
            _logger.Trace("LockObject::");

            AlmResourceData.LockObject();
        }

        public void UnlockObject()
        {
            _logger.Trace("UnlockObject::");

            AlmResourceData.UnlockObject();
        }

        /// <summary>
        /// Points the data object at the resource with this id, and optionally refreshes it. The
        /// folder variant below does the same for a resource folder.
        /// </summary>
        public void AlmOtaSetup(string resourceId, bool doRefresh = false)
        {
            _logger.Trace("AlmOtaSetup::resourceId(" + Log4NetExtensions.LogParam(resourceId) + ")  doRefresh(" + Log4NetExtensions.LogParam(doRefresh) + ")");

            AlmResourceData.AlmSetup(resourceId, doRefresh);
        }

        public void AlmOtaResourceFolderSetup(string resourceFolderId, bool doRefresh = false)
        {
            _logger.Trace("AlmOtaResourceFolderSetup::resourceFolderId(" + Log4NetExtensions.LogParam(resourceFolderId) + ")  doRefresh(" + Log4NetExtensions.LogParam(doRefresh) + ")");

            AlmResourceData.AlmResourceFolderSetup(resourceFolderId, doRefresh);
        }



        /// <summary>
        /// A null parentAlmId is passed on as is, and the data object decides what it means.
        /// </summary>
        public IResourceTreeItems GetResourceChildren(long? parentAlmId)
        {
            _logger.Trace("GetResourceChildren::parentAlmId(" + Log4NetExtensions.LogParam(parentAlmId) + ")");

            return AlmResourceData.GetResourceChildren(parentAlmId);
        }


        /// <summary>
        /// Same as GetResourceChildren but with name/value filter pairs. VerifyFilter can check
        /// such a filter first.
        /// </summary>
        public IResourceTreeItems GetResourceChildrenFilter(long? parentAlmId, Dictionary<string, string> filter)
        {
            _logger.Trace("GetResourceChildrenFilter::parentAlmId(" + Log4NetExtensions.LogParam(parentAlmId) + ")  filter(" + Log4NetExtensions.LogParam(filter) + ")");

            return AlmResourceData.GetResourceChildrenFilter(parentAlmId, filter);
        }



        public void VerifyFilter(Dictionary<string, string> filter)
        {
            _logger.Trace("VerifyFilter::filter(" + Log4NetExtensions.LogParam(filter) + ")");

            AlmResourceData.VerifyFilter(filter);
        }


        /// <summary>
        /// Returns the schema as a list of lists of fields, built entirely by the data object.
        /// </summary>
        public List<List<IALMSchemaField>> GetResourceSchemas()
        {
            _logger.Trace("GetResourceSchemas::");

            return AlmResourceData.GetResourceSchemas();
        }

        public IResourceEntity GetResourceEntity(string almId)
        {
            _logger.Trace("GetResourceEntity::almId(" + Log4NetExtensions.LogParam(almId) + ")");

            return AlmResourceData.GetResourceEntity(almId);
        }
        public string GetAttachmentFileLocation(int resourceId, string attachmentName)
        {
            _logger.Trace("GetAttachmentFileLocation::resourceId(" + Log4NetExtensions.LogParam(resourceId) + ")  attachmentName(" + Log4NetExtensions.LogParam(attachmentName) + ")");

            return AlmResourceData.GetAttachmentFileLocation(resourceId, attachmentName);
        }

        /// <summary>
        /// Lists the UI actions for the given entity type and id. These are the names DoUIAction
        /// can later run.
        /// </summary>
        public List<IUIAction> GetUIActions(string entityType, long? almId)
        {
            _logger.Trace("GetUIActions::entityType(" + Log4NetExtensions.LogParam(entityType) + ")  almId(" + Log4NetExtensions.LogParam(almId) + ")");

            return AlmResourceData.GetUIActions(entityType, almId);
        }

        public List<String> GetResourceBreadcrumb(string entityId, Dictionary<string, string> filter)
        {
            _logger.Trace("GetResourceBreadcrumb::entityId(" + Log4NetExtensions.LogParam(entityId) + ")  filter(" + Log4NetExtensions.LogParam(filter) + ")");

            return AlmResourceData.GetResourceBreadcrumb(entityId, filter);
        }

        public bool IsFolder()
        {
            _logger.Trace("IsFolder::");

            return AlmResourceData.IsFolder();
        }

        public bool FolderHasContents()
        {
            _logger.Trace("FolderHasContents::");

            return AlmResourceData.FolderHasContents();
        }

        public Dictionary<String, Dictionary<String, String>> GetChildFolderFields(List<String> fieldNames, int depth = 0)  // depth 0 for immediate children
        {
            _logger.Trace("GetChildFolderFields::fieldNames(" + Log4NetExtensions.LogParam(fieldNames) + ")  depth(" + Log4NetExtensions.LogParam(depth) + ")");

            return AlmResourceData.GetChildFolderFields(fieldNames, depth);
        }

        public Dictionary<String, Dictionary<String, String>> GetChildResourceFields(List<String> fieldNames, int depth = 0)  // depth 0 for immediate children
        {
            _logger.Trace("GetChildResourceFields::fieldNames(" + Log4NetExtensions.LogParam(fieldNames) + ")  depth(" + Log4NetExtensions.LogParam(depth) + ")");

            return AlmResourceData.GetChildResourceFields(fieldNames, depth);
        }

        public Dictionary<String, Dictionary<String, String>> GetParentFolderFields(List<String> fieldNames)
        {
            _logger.Trace("GetParentFolderFields::fieldNames(" + Log4NetExtensions.LogParam(fieldNames) + ")");

            return AlmResourceData.GetParentFolderFields(fieldNames);
        }

        public Dictionary<String, String> GetResourceFields(int resourceId, List<string> fieldNames)
        {
            _logger.Trace("GetResourceFields::resourceId(" + Log4NetExtensions.LogParam(resourceId) + ")  fieldNames(" + Log4NetExtensions.LogParam(fieldNames) + ")");

            return AlmResourceData.GetResourceFields(resourceId, fieldNames);
        }

        public Dictionary<String, String> GetResourceFieldsForVersion(int resourceId, int version, List<string> fieldNames)
        {
            _logger.Trace("GetResourceFieldsForVersion::resourceId(" + Log4NetExtensions.LogParam(resourceId) + ")  version(" + Log4NetExtensions.LogParam(version) + ")  fieldNames(" + Log4NetExtensions.LogParam(fieldNames) + ")");

            return AlmResourceData.GetResourceFieldsForVersion(resourceId, version, fieldNames);
        }

        /// <summary>
        /// StashState and RecoverStash pass through as a pair. A recovery is expected to follow a
        /// stash on the same data object.
        /// </summary>
        public void StashState()
        {
            _logger.Trace("StashState::");

            AlmResourceData.StashState();
        }
        public void RecoverStash()
        {
            _logger.Trace("RecoverStash::");

            AlmResourceData.RecoverStash();
        }

        public void MoveToFolder(string resourceId, string folderId)
        {
            _logger.Trace("MoveToFolder::resourceId(" + Log4NetExtensions.LogParam(resourceId) + ")  folderId(" + Log4NetExtensions.LogParam(folderId) + ")");

            AlmResourceData.MoveToFolder(resourceId, folderId);
        }

        /// <summary>
        /// Fills a signature database entity from the current resource.
        /// </summary>
        public override void FillDBEntity(Core.API.Interfaces.DAL.ISignatureEntity entity)
        {
            _logger.Trace("FillDBEntity::entity(" + Log4NetExtensions.LogParam(entity) + ")");

            AlmResourceData.FillDBEntity(entity);
        }

        /// <summary>
        /// The copy is made by the data object, which returns it as a string.
        /// </summary>
        public override string Clone(string entType)
        {
            _logger.Trace("Clone::entType(" + Log4NetExtensions.LogParam(entType) + ")");

            return AlmResourceData.Clone(entType);
        }


        /// <summary>
        /// Reads a field of the resource with the given id rather than the selected one.
        /// </summary>
        public string GetFieldValue(string fieldName, int resourceId)
        {
            _logger.Trace("GetFieldValue::fieldName(" + Log4NetExtensions.LogParam(fieldName) + ")  resourceId(" + Log4NetExtensions.LogParam(resourceId) + ")");

            return AlmResourceData.GetFieldValue(fieldName, resourceId);
        }

        /// <summary>
        /// Builds a folder tree under the selected resource folder. It throws ArgumentException
        /// when no folder is selected.
        /// </summary>
        public override void CreateFolderStructure(IFolderStructure folderStructure)
        {
            _logger.Trace("CreateFolderStructure::folderStructure(" + Log4NetExtensions.LogParam(folderStructure) + ")");

            verifyEntitySelected("ResourceFolder");

            // The folder id must parse as a 32-bit integer; Int32.Parse throws FormatException for
            // a non-numeric id.
            int pId = Int32.Parse(AlmResourceData.GetEntityId("ResourceFolder"));

            // The parsed id becomes the parent under which the base FolderStructureSupport creates
            // the structure, tagged as "ResourceFolder".
            FolderStructureSupport.CreateFolderStructure(folderStructure, pId, "ResourceFolder");
        }

        /// <summary>
        /// Every argument, including queue and maxCount, is passed to the data object unchanged.
        /// </summary>
        public override void SendEmail(string subject, string comment, string toUsers, string ccUsers, string groups, string addAttachments, bool queue, int maxCount)
        {
            _logger.Trace("SendEmail::subject(" + Log4NetExtensions.LogParam(subject) + ")  comment(" + Log4NetExtensions.LogParam(comment) + ")  toUsers(" + Log4NetExtensions.LogParam(toUsers) + ")  ccUsers(" + Log4NetExtensions.LogParam(ccUsers) + ")  groups(" + Log4NetExtensions.LogParam(groups) + ")  addAttachments(" + Log4NetExtensions.LogParam(addAttachments) + ")  queue(" + Log4NetExtensions.LogParam(queue) + ")  maxCount(" + Log4NetExtensions.LogParam(maxCount) + ")");

            AlmResourceData.SendEmail(subject, comment, toUsers, ccUsers, groups, addAttachments, queue, maxCount);
        }



        /// <summary>
        /// Guard used by CreateFolderStructure. It asks IsEntitySelected for the given sub-type and
        /// throws ArgumentException when none is selected.
        /// </summary>
        private void verifyEntitySelected(string entType)
        {
            _logger.Trace("verifyEntitySelected::entType(" + Log4NetExtensions.LogParam(entType) + ")");

            if (!this.IsEntitySelected(entType))
                throw new ArgumentException("No " + entType.ToString() + " Selected", "entType");
        }

        /// <summary>
        /// The key-based paging overload throws on every call. Callers must use the page-number
        /// overload below.
        /// </summary>
        public override List<IApproverViewEntityItem> GetApproverList(string approvalPendingFieldName, string approvalStatusFieldName, Dictionary<string, string> FieldValues, int limit, string firstKey, string lastKey, int direction, string uiActionName)
        {
            _logger.Trace("GetApproverList::approvalPendingFieldName(" + Log4NetExtensions.LogParam(approvalPendingFieldName) + ")  approvalStatusFieldName(" + Log4NetExtensions.LogParam(approvalStatusFieldName) + ")  FieldValues(" + Log4NetExtensions.LogParam(FieldValues) + ")  limit(" + Log4NetExtensions.LogParam(limit) + ")  firstKey(" + Log4NetExtensions.LogParam(firstKey) + ")  lastKey(" + Log4NetExtensions.LogParam(lastKey) + ")  direction(" + Log4NetExtensions.LogParam(direction) + ")  uiActionName(" + Log4NetExtensions.LogParam(uiActionName) + ")");

            throw new NotImplementedException("First GetApproverList is not implemented");
        }

        /// <summary>
        /// Page-number overload, served by the data object.
        /// </summary>
        public override List<IApproverViewEntityItem> GetApproverList(List<string> fields, string approvalPendingFieldName, string approvalStatusFieldName, Dictionary<string, string> FieldValues, int perPage, int pageNumber, string uiActionName)
        {
            _logger.Trace("GetApproverList::fields(" + Log4NetExtensions.LogParam(fields) + ")  approvalPendingFieldName(" + Log4NetExtensions.LogParam(approvalPendingFieldName) + ")  approvalStatusFieldName(" + Log4NetExtensions.LogParam(approvalStatusFieldName) + ")  FieldValues(" + Log4NetExtensions.LogParam(FieldValues) + ")  perPage(" + Log4NetExtensions.LogParam(perPage) + ")  pageNumber(" + Log4NetExtensions.LogParam(pageNumber) + ")  uiActionName(" + Log4NetExtensions.LogParam(uiActionName) + ")");

            return AlmResourceData.GetApproverList(fields, approvalPendingFieldName, approvalStatusFieldName, FieldValues, perPage, pageNumber, uiActionName);
        }

        /// <summary>
        /// Count that matches the approver list filter.
        /// </summary>
        public override int GetApproverListCount(string approvalPendingFieldName, string approvalStatusFieldName, Dictionary<string, string> FieldValues)
        {
            _logger.Trace("GetApproverListCount::approvalPendingFieldName(" + Log4NetExtensions.LogParam(approvalPendingFieldName) + ")  approvalStatusFieldName(" + Log4NetExtensions.LogParam(approvalStatusFieldName) + ")  FieldValues(" + Log4NetExtensions.LogParam(FieldValues) + ")");

            return AlmResourceData.GetApproverListCount(approvalPendingFieldName, approvalStatusFieldName, FieldValues);
        }


        /// <summary>
        /// The only lookup here that goes to the helper directly rather than through
        /// AlmResourceData.
        /// </summary>
        public override IOtaField GetOtaFieldDefinition(string fieldName)
        {
            _logger.Trace("GetOtaFieldDefinition::fieldName(" + Log4NetExtensions.LogParam(fieldName) + ")");

            return ALMSystemSupport.AlmHelper.GetOtaField(fieldName);
        }


        public override int GetAttachmentCount(string entityType)
        {
            _logger.Trace("GetAttachmentCount::entityType(" + Log4NetExtensions.LogParam(entityType) + ")");

            return AlmResourceData.GetAttachmentCount(entityType);
        }

        public override string GetAttachmentList(string entityType)
        {
            _logger.Trace("GetAttachmentList::entityType(" + Log4NetExtensions.LogParam(entityType) + ")");

            return AlmResourceData.GetAttachmentList(entityType);
        }

        public override int GetDefectCount(string entityType)
        {
            _logger.Trace("GetDefectCount::entityType(" + Log4NetExtensions.LogParam(entityType) + ")");

            return AlmResourceData.GetDefectCount(entityType);
        }

        /// <summary>
        /// Checks by id whether such an entity exists, without selecting it.
        /// </summary>
        public override bool AlmEntityExists(string id)
        {
            _logger.Trace("AlmEntityExists::id(" + Log4NetExtensions.LogParam(id) + ")");

            return AlmResourceData.AlmEntityExists(id);
        }
    }
}
