/*
 * Adapts a requirement record in the ALM system to the ruleset engine's entity-support contract.
 * Field, lock, check-in/out, tree, trace, document and approval calls go straight to the
 * requirement data object from the ALM helper, each after a trace log line. Lifecycle and
 * validation hooks work differently: field edits, new, move, post, delete, trace checks and module
 * enter/exit run named executables from the cached "Req" ruleset entity. These hooks catch
 * UIActionResponseException and let the ALM system support decide whether to return true, return
 * false, or run the executable again. The constructor fetches the ruleset entity and
 * ResetRulesetEntity fetches it again. Rule inputs such as NewValue and the Trace_ variables are
 * written to the ruleset context as local variables before the rules run.
 */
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
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.Analyzer.Log;
using System;
using System.Windows.Forms;

namespace Telsatra.AgiliProve.ALM.API.Ruleset
{
    // ----------------------------
    // ---- RequirementSystemEntitySupport ---------
    // ----------------------------
    [AnalyzeLogging]
    public class RequirementSystemEntitySupport : AbstractALMSystemEntitySupport, IRequirementSystemEntitySupport
    {
        // Setup default logger
        private static ILog _logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
        // ----------------------
        // Private instance variables
        // ----------------------
        private IRulesetEntity reqRulesetEntity = null;

        // ----------------------
        // Public properties
        // ----------------------
        public IAlmReqData AlmReqData => ALMSystemSupport.AlmHelper.AlmReqData;

        /// <summary>
        /// Builds the adapter around one ALM system support object. The requirement data is not
        /// captured here. It is read through the expression-bodied AlmReqData property on every
        /// use, so it always reflects whatever the ALM helper holds at that moment.
        /// </summary>
        public RequirementSystemEntitySupport(IALMSystemSupport almSystemSupport)
        {
            _logger.Trace($"<constructor>RequirementSystemEntitySupport::almSystemSupport({almSystemSupport.LogParam()})");
            // Stored on the base-class field because the ruleset hooks below read RulesetContext
            // and HandleUIActionResponse from it.
            this.almSystemSupport = almSystemSupport;
            // The "Req" ruleset entity is looked up once here and cached. Every ruleset hook below
            // uses this cached reference until ResetRulesetEntity replaces it.
            reqRulesetEntity = almSystemSupport.RulesetContext.GetRulesetEntity("Req");
        }

        // ----------------------
        // Public methods
        // ----------------------
        public override void ResetRulesetEntity()
        {
            _logger.Trace($"ResetRulesetEntity::");
            // Re-reads the "Req" entity from the current ruleset context, so field mappings and
            // executables loaded after construction take effect. Without this call the hooks keep
            // using the instance cached by the constructor.
            reqRulesetEntity = almSystemSupport.RulesetContext.GetRulesetEntity("Req");
        }

        public override string EntityType
        {
            get
            {
                // The same "Req" key is used for the ruleset lookups, for GetEntityId and for
                // every HandleUIActionResponse call in this class.
                return "Req";
            }
        }

        public override string Id
        {
            get
            {
                // Id and Name come straight from the requirement data object. Nothing is cached
                // here, so they change as soon as the helper's current requirement data changes.
                return AlmReqData.Id;
            }
        }

        public override string Name
        {
            get
            {
                return AlmReqData.Name;
            }
        }

        public override bool IsFieldVisible(string fieldName)
        {
            _logger.Trace($"IsFieldVisible::fieldName({fieldName.LogParam()})");

            // Every field is reported visible whatever its name. Visibility is not driven by the
            // ruleset for requirements.
            return true;
        }

        public override void SetFieldValue(string fieldName, string value)
        {
            _logger.Trace($"SetFieldValue::fieldName({fieldName.LogParam()})  value({value.LogParam()})");
            // Both SetFieldValue overloads write through to the requirement data. No ruleset hook
            // runs here: neither FieldCanChange nor FieldChange is called by these methods.
            AlmReqData.SetFieldValue(fieldName, value);
        }

        public override void SetFieldValue(string fieldName, string value, IALMSchemaField schemaField)
        {
            _logger.Trace($"SetFieldValue::fieldName({fieldName.LogParam()})  value({value.LogParam()})  schemaField({schemaField.LogParam()})");
            // The schema field is passed along unchanged with the name and value.
            AlmReqData.SetFieldValue(fieldName, value, schemaField);
        }

        public override string GetFieldValue(string fieldName)
        {
            _logger.Trace($"GetFieldValue::fieldName({fieldName.LogParam()})");

            // Returns whatever string the data object holds. No ruleset logic is applied on reads,
            // in either overload.
            return AlmReqData.GetFieldValue(fieldName);
        }

        public override string GetFieldValue(string fieldName, IALMSchemaField schemaField)
        {
            _logger.Trace($"GetFieldValue::fieldName({fieldName.LogParam()})  schemaField({schemaField.LogParam()})");

            return AlmReqData.GetFieldValue(fieldName, schemaField);
        }

        public override string GetEntityId(string subEntityType)
        {
            _logger.Trace($"GetEntityId::subEntityType({subEntityType.LogParam()})");

            // Only "Req" is accepted. Any other value, including null, falls to the default branch
            // and throws ArgumentException.
            switch(subEntityType)
            {
                case "Req":
                    return this.Id;
                default:
                    var e = new System.ArgumentException($"Invalid Entity Type : entType<{subEntityType}>", "entType");
                    throw e;
            }

        }

        public override bool IsLocked()
        {
            _logger.Trace($"IsLocked::");

            // Reports the requirement data's own lock state, which is separate from the hard lock
            // members below.
            return AlmReqData.IsLocked();
        }

        public void AddHardLock()
        {
            _logger.Trace($"AddHardLock::");
            // All three hard-lock members throw NotSupportedException unconditionally, so a caller
            // that reaches them on a requirement gets an exception, not a no-op.
            throw new NotSupportedException("Hard Lock is not supported for Requirement");
        }

        public void RemoveHardLock()
        {
            _logger.Trace($"RemoveHardLock::");
            throw new NotSupportedException("Hard Lock is not supported for Requirement");
        }

        public bool IsHardLocked()
        {
            _logger.Trace($"IsHardLocked::");
            throw new NotSupportedException("Hard Lock is not supported for Requirement");
        }

        public override void PreFieldModifyHook(string fieldName)
        {
            // The hook only logs. No ruleset executable runs before a requirement field is
            // modified.
            _logger.Trace($"PreFieldModifyHook::fieldName({fieldName.LogParam()})");
        }


        public override void Refresh()
        {
            _logger.Trace($"Refresh::");
            // Reloads the requirement data. The cached ruleset entity is not touched, so rule
            // changes still need ResetRulesetEntity.
            this.AlmReqData.Refresh();
        }

        public override bool IsEntitySelected()
        {
            _logger.Trace($"IsEntitySelected::");
            // The parameterless form asks the data object about the "Req" entity type through the
            // overload below.
            return (IsEntitySelected("Req"));
        }

        public override bool IsEntitySelected(string subEntityType)
        {
            _logger.Trace($"IsEntitySelected::subEntityType({subEntityType.LogParam()})");
            // The sub-entity type is forwarded without the "Req" check that GetEntityId applies.
            return AlmReqData.IsEntitySelected(subEntityType);
        }

        public override bool FieldCanChange(string fieldName, string newValue)
        {
            _logger.Trace($"FieldCanChange::fieldName({fieldName.LogParam()})  newValue({newValue.LogParam()})");

            // NewValue is written before the rule lookup so the FieldCanChange verifications and
            // consequences can read the proposed value. A null newValue is stored as an empty
            // string. It is set even when the field has no mapping entry or is not editable.
            almSystemSupport.RulesetContext.SetVariable("NewValue", newValue ?? "", RulesetVarType.Local);

            IField field = null;
            // Only execute if FieldCanChange not NULL
            reqRulesetEntity.FieldMapping.Fields.TryGetValue(fieldName, out field);
            if (field == null)   // If field does not have ruleset defined, use default logic to determine if field is changeable
                return (reqRulesetEntity.FieldMapping.isEditable());
            // A field whose mapping says it is not editable is refused before any rule runs, so
            // its verifications and consequences never execute.
            if (!field.isEditable())
            {
                // If field is not editable, send back with cannot change
                return false;
            }
            // Verifications run first, and consequences run only after all verifications pass
            // without a UI response; returning true means both completed. When a rule raises
            // UIActionResponseException, the ALM support resolves it to TRUE or FALSE, which ends
            // the call, or to CONTINUE. For CONTINUE the break leaves only the switch, so the loop
            // runs both steps again from the start.
            while (true)
            {
                try
                {
                    field.FieldCanChange.ExecuteVerifications();
                    field.FieldCanChange.ExecuteConsequences();
                    return true;
                }
                catch (UIActionResponseException ex)
                {
                    // The handler receives the exception and the "Req" entity type. Its return
                    // value alone decides whether the method returns or retries.
                    switch (almSystemSupport.HandleUIActionResponse(ex, "Req"))
                    {
                        case HandleUIActionResult.TRUE:
                            return true;
                        case HandleUIActionResult.FALSE:
                            return false;
                        case HandleUIActionResult.CONTINUE:
                            break;
                        default:
                            // Any result outside the three handled values ends the call with
                            // InvalidOperationException. The message carries the response status,
                            // and the caught exception is kept as the inner exception.
                            throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + ex.UIActionResponse.Status.ToString() + ")", ex);
                    }
                }
            }
        }

        public override void FieldChange(string fieldName)
        {
            _logger.Trace($"FieldChange::fieldName({fieldName.LogParam()})");
            IField field = null;
            // Only execute if FieldChange not NULL
            reqRulesetEntity.FieldMapping.Fields.TryGetValue(fieldName, out field);
            // A field with no mapping entry has no change rules, so the method returns silently.
            if (field == null) return;

            // On success the try block falls through to the break below and the loop ends after
            // one run. CONTINUE re-runs the consequences, while TRUE and FALSE both just return
            // because this hook has no result to report.
            while (true)
            {
                try
                {
                    // Only consequences run after a change. There is no verification step here,
                    // unlike FieldCanChange.
                    field.FieldChange.ExecuteConsequences();
                }
                catch (UIActionResponseException ex)
                {
                    switch (almSystemSupport.HandleUIActionResponse(ex, "Req"))
                    {
                        case HandleUIActionResult.TRUE:
                        case HandleUIActionResult.FALSE:
                            return;
                        case HandleUIActionResult.CONTINUE:
                            continue;
                        default:
                            throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + ex.UIActionResponse.Status.ToString() + ")", ex);
                    }
                }
                // Reached only when the consequences finished without a UI response. It is the
                // loop's only exit on success, so without it the consequences would run again and
                // again.
                break;
            }
        }


        public override void New(string subEntityType = null)
        {
            _logger.Trace($"New::subEntityType({subEntityType.LogParam()})");
            // Same retry shape as FieldChange: the "ReqNew" consequences run once, and a UI
            // response resolved to CONTINUE runs them again from the beginning.
            while (true)
            {
                try
                {
                    reqRulesetEntity.GetExecutableSupport("ReqNew").ExecuteConsequences();
                }
                catch (UIActionResponseException ex)
                {
                    switch (almSystemSupport.HandleUIActionResponse(ex, "Req"))
                    {
                        case HandleUIActionResult.TRUE:
                        case HandleUIActionResult.FALSE:
                            return;
                        case HandleUIActionResult.CONTINUE:
                            continue;
                        default:
                            throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + ex.UIActionResponse.Status.ToString() + ")", ex);
                    }
                }
                break;
            }
        }

        public override void MoveTo(string subEntityType = null)
        {
            _logger.Trace($"MoveTo::subEntityType({subEntityType.LogParam()})");
            // Follows the New pattern with the "ReqMoveTo" executable.
            while (true)
            {
                try
                {
                    reqRulesetEntity.GetExecutableSupport("ReqMoveTo").ExecuteConsequences();
                }
                catch (UIActionResponseException ex)
                {
                    switch (almSystemSupport.HandleUIActionResponse(ex, "Req"))
                    {
                        case HandleUIActionResult.TRUE:
                        case HandleUIActionResult.FALSE:
                            return;
                        case HandleUIActionResult.CONTINUE:
                            continue;
                        default:
                            throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + ex.UIActionResponse.Status.ToString() + ")", ex);
                    }
                }
                break;
            }
        }

        public override bool CanPost(string subEntityType = null)
        {
            _logger.Trace($"CanPost::subEntityType({subEntityType.LogParam()})");
            // Mirrors FieldCanChange for posting. "ReqCanPost" verifications run, then its
            // consequences; the result is true when both finish, and CONTINUE re-runs both.
            while (true)
            {
                try
                {
                    // The executable is fetched separately for each step. If a verification raises
                    // a UI response, the consequences are skipped on that pass.
                    reqRulesetEntity.GetExecutableSupport("ReqCanPost").ExecuteVerifications();
                    reqRulesetEntity.GetExecutableSupport("ReqCanPost").ExecuteConsequences();
                    return true;
                }
                catch (UIActionResponseException ex)
                {
                    switch (almSystemSupport.HandleUIActionResponse(ex, "Req"))
                    {
                        case HandleUIActionResult.TRUE:
                            return true;
                        case HandleUIActionResult.FALSE:
                            return false;
                        case HandleUIActionResult.CONTINUE:
                            break;
                        default:
                            throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + ex.UIActionResponse.Status.ToString() + ")", ex);
                    }
                }
            }
        }

        public override void Post(string subEntityType = null, bool keepLocked = false)
        {
            _logger.Trace($"Post::subEntityType({subEntityType.LogParam()})  keepLocked({keepLocked.LogParam()})");
            // Saving goes straight to the data object with the caller's sub-entity type and lock
            // flag. No ruleset executable runs inside Post itself; CanPost and AfterPost are the
            // separate rule hooks.
            AlmReqData.Post(subEntityType, keepLocked);
        }

        public override void AfterPost(string subEntityType = null)
        {
            _logger.Trace($"AfterPost::subEntityType({subEntityType.LogParam()})");
            // "ReqAfterPost" consequences run with the same retry handling as New.
            while (true)
            {
                try
                {
                    reqRulesetEntity.GetExecutableSupport("ReqAfterPost").ExecuteConsequences();
                }
                catch (UIActionResponseException ex)
                {
                    switch (almSystemSupport.HandleUIActionResponse(ex, "Req"))
                    {
                        case HandleUIActionResult.TRUE:
                        case HandleUIActionResult.FALSE:
                            return;
                        case HandleUIActionResult.CONTINUE:
                            continue;
                        default:
                            throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + ex.UIActionResponse.Status.ToString() + ")", ex);
                    }
                }
                break;
            }
        }



        public override bool CanDelete(string subEntityType = null)
        {
            _logger.Trace($"CanDelete::subEntityType({subEntityType.LogParam()})");
            // Same check pattern as CanPost, but the executable is looked up under the bare name
            // "CanDelete", not a "Req"-prefixed one. The ruleset must define it under that exact
            // key.
            while (true)
            {
                try
                {
                    reqRulesetEntity.GetExecutableSupport("CanDelete").ExecuteVerifications();
                    reqRulesetEntity.GetExecutableSupport("CanDelete").ExecuteConsequences();
                    return true;
                }
                catch (UIActionResponseException ex)
                {
                    switch (almSystemSupport.HandleUIActionResponse(ex, "Req"))
                    {
                        case HandleUIActionResult.TRUE:
                            return true;
                        case HandleUIActionResult.FALSE:
                            return false;
                        case HandleUIActionResult.CONTINUE:
                            break;
                        default:
                            throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + ex.UIActionResponse.Status.ToString() + ")", ex);
                    }
                }
            }
        }

        public override void DeleteCurrentEntity(string subEntityType = null)
        {
            _logger.Trace($"DeleteCurrentEntity::subEntityType({subEntityType.LogParam()})");
            // Deletion goes straight to the data object and does not call CanDelete first.
            AlmReqData.DeleteCurrentEntity(subEntityType);
        }

        public override bool CanAddComment(string subEntityType = null)
        {
            _logger.Trace($"CanAddComment::subEntityType({subEntityType.LogParam()})");
            throw new NotImplementedException("ALM Add Comment not yet implemented.");
        }

        public override IUIActionResponse DoUIAction(string UIActionName)
        {
            _logger.Trace($"DoUIAction::UIActionName({UIActionName.LogParam()})");

            // Runs the named UI action on the data object and returns its response unchanged.
            // GetUIActions below lists what is available.
            return AlmReqData.DoUIAction(UIActionName);
        }

        public override void DialogBox(string name, bool isOpen)
        {
            _logger.Trace($"DialogBox::name({name.LogParam()})  isOpen({isOpen.LogParam()})");

            // The "ReqDialog" executable is fetched here and passed to the shared base handler,
            // together with the dialog name and whether it is opening or closing.
            IExecutableSupport exe = reqRulesetEntity.GetExecutableSupport("ReqDialog");

            HandleDialogBox(name, isOpen, exe);
        }

        public bool IsVersionControl()
        {
            _logger.Trace($"IsVersionControl::");
            // The version-control queries and actions below are pass-throughs to the requirement
            // data. No ruleset hook surrounds them.
            return AlmReqData.IsVersionControl();
        }

        public bool IsCheckedOut()
        {
            _logger.Trace($"IsCheckedOut::");
            return AlmReqData.IsCheckedOut();
        }

        public string GetCheckedOutByUser()
        {
            _logger.Trace($"GetCheckedOutByUser::");
            // The user name string comes from the data layer as is.
            return AlmReqData.GetCheckedOutByUser();
        }

        public void CheckIn(string comment, bool allowAlreadyCheckedIn)
        {
            _logger.Trace($"CheckIn::comment({comment.LogParam()})  allowAlreadyCheckedIn({allowAlreadyCheckedIn.LogParam()})");
            // The comment and allowAlreadyCheckedIn are forwarded unchanged. How an already
            // checked-in requirement is treated is decided by the data layer.
            AlmReqData.CheckIn(comment, allowAlreadyCheckedIn);
        }

        public void CheckOut(string comment, bool allowAlreadyCheckedOut, out bool checkOutPerformed)
        {
            _logger.Trace($"CheckOut::comment({comment.LogParam()})  allowAlreadyCheckedOut({allowAlreadyCheckedOut.LogParam()})");
            // checkOutPerformed is set by the data layer and reaches the caller untouched.
            AlmReqData.CheckOut(comment, allowAlreadyCheckedOut, out checkOutPerformed);
        }

        public void UndoCheckOut(bool allowAlreadyCheckedIn)
        {
            _logger.Trace($"UndoCheckOut::allowAlreadyCheckedIn({allowAlreadyCheckedIn.LogParam()})");
            // Forwards allowAlreadyCheckedIn unchanged, as CheckIn does.
            AlmReqData.UndoCheckOut(allowAlreadyCheckedIn);
        }

        public void LockObject()
        {
            _logger.Trace($"LockObject::");
            // Lock and unlock are forwarded without any ruleset check.
            AlmReqData.LockObject();
        }

        public void UnlockObject()
        {
            _logger.Trace($"UnlockObject::");
            AlmReqData.UnlockObject();
        }

        public int ChildCount()
        {
            _logger.Trace($"ChildCount::");
            // The count comes from the data object; this wrapper does no counting.
            return (AlmReqData.ChildCount());
        }

        public void AlmOtaSetup(string reqId, bool doRefresh = false)
        {
            _logger.Trace($"AlmOtaSetup::reqId({reqId.LogParam()})  doRefresh({doRefresh.LogParam()})");
            // Forwards the requirement id and the refresh flag to the data object's AlmSetup. This
            // wrapper adds only the trace line.
            AlmReqData.AlmSetup(reqId, doRefresh);
        }

        public List<IReqTreeItem> GetReqTreeChildren(long? parentAlmId)
        {
            _logger.Trace($"GetReqTreeChildren::parentAlmId({parentAlmId.LogParam()})");
            // A null parentAlmId is passed through as is, and its meaning is up to the data layer.
            return AlmReqData.GetReqTreeChildren(parentAlmId);
        }

        public List<IReqTreeItem> GetReqTreeChildrenFilter(long? parentAlmId, Dictionary<string, string> filter)
        {
            _logger.Trace($"GetReqTreeChildrenFilter::parentAlmId({parentAlmId.LogParam()})  filter({filter.LogParam()})");
            // The filter dictionary is handed over without copying or checking here. VerifyFilter
            // below is the separate check on the same dictionary form.
            return AlmReqData.GetReqTreeChildrenFilter(parentAlmId, filter);
        }

        public void VerifyFilter(Dictionary<string, string> filter)
        {
            _logger.Trace($"VerifyFilter::filter({filter.LogParam()})");
            // Any failure is whatever the data layer raises; nothing is caught here.
            AlmReqData.VerifyFilter(filter);
        }

        public List<IALMSchemaField> GetSchema(string reqType)
        {
            _logger.Trace($"GetSchema::reqType({reqType.LogParam()})");
            // Schema fields for the given requirement type, as the data layer reports them.
            return AlmReqData.GetSchema(reqType);
        }

        public IReqEntity GetRequirementEntity(string almId)
        {
            _logger.Trace($"GetRequirementEntity::almId({almId.LogParam()})");
            return AlmReqData.GetRequirementEntity(almId);
        }

        public string GetAttachmentFileLocation(int reqId, string attachmentName)
        {
            _logger.Trace($"GetAttachmentFileLocation::reqId({reqId.LogParam()})  attachmentName({attachmentName.LogParam()})");

            // reqId is an int here, while most other lookups in this class take a string id.
            return this.AlmReqData.GetAttachmentFileLocation(reqId, attachmentName);
        }

        public List<IUIAction> GetUIActions(long? almId)
        {
            _logger.Trace($"GetUIActions::almId({almId.LogParam()})");
            // The available UI actions for the given id come straight from the data layer.
            // DoUIAction is the call that runs one.
            return AlmReqData.GetUIActions(almId);
        }

        public List<string> GetReqBreadcrumb(string entityId, Dictionary<string, string> filter)
        {
            _logger.Trace($"GetReqBreadcrumb::entityId({entityId.LogParam()})  filter({filter.LogParam()})");
            // Builds the breadcrumb list for the entity id using the same filter dictionary form
            // as the tree queries.
            return AlmReqData.GetReqBreadcrumb(entityId, filter);
        }

        public override void FillDBEntity(ISignatureEntity entity)
        {
            _logger.Trace($"FillDBEntity::entity({entity.LogParam()})");
            // Fills the signature entity from the current requirement data.
            AlmReqData.FillDBEntity(entity);
        }

        public override string Clone(string entType)
        {
            _logger.Trace($"Clone::entType({entType.LogParam()})");
            // Returns the data layer's result string. entType is passed through without the "Req"
            // check that GetEntityId applies.
            return AlmReqData.Clone(entType);
        }

        public override void CreateFolderStructure(IFolderStructure folderStructure)
        {
            _logger.Trace($"CreateFolderStructure::folderStructure({folderStructure.LogParam()})");
            // RQ_FATHER_ID must hold an integer; int.Parse throws on an empty or non-numeric
            // value, and no folder is created in that case.
            int parentId = int.Parse(AlmReqData.GetFieldValue("RQ_FATHER_ID"));
            // The parsed parent id and the "Req" type go to the shared folder helper. For example,
            // an RQ_FATHER_ID of "12" builds the structure under parent 12.
            FolderStructureSupport.CreateFolderStructure(folderStructure, parentId, "Req");
        }

        public override void SendEmail(string subject, string comment, string toUsers, string ccUsers, string groups,
                                       string addAttachments, bool queue, int maxCount)
        {
            _logger.Trace($"SendEmail::subject({subject.LogParam()})  comment({comment.LogParam()})  toUsers({toUsers.LogParam()})  ccUsers({ccUsers.LogParam()})  groups({groups.LogParam()})  addAttachments({addAttachments.LogParam()})  queue({queue.LogParam()})  maxCount({maxCount.LogParam()})");
            // Every argument, including queue and maxCount, is forwarded unchanged; this class
            // neither builds nor checks the mail.
            AlmReqData.SendEmail(subject, comment, toUsers, ccUsers, groups, addAttachments, queue, maxCount);
        }

        public override List<IApproverViewEntityItem> GetApproverList(string approvalPendingFieldName, string approvalStatusFieldName, Dictionary<string, string> FieldValues,
                                                                      int limit, string firstKey, string lastKey, int direction, string uiActionName)
        {
            _logger.Trace($"GetApproverList::approvalPendingFieldName({approvalPendingFieldName.LogParam()})  approvalStatusFieldName({approvalStatusFieldName.LogParam()})  FieldValues({FieldValues.LogParam()})  limit({limit.LogParam()})  firstKey({firstKey.LogParam()})  lastKey({lastKey.LogParam()})  direction({direction.LogParam()})  uiActionName({uiActionName.LogParam()})");

            throw new NotImplementedException("First GetApproverList is not implemented");
        }

        public override List<IApproverViewEntityItem> GetApproverList(List<string> fields, string approvalPendingFieldName, string approvalStatusFieldName, Dictionary<string, string> FieldValues,
                                                                      int perPage, int pageNumber, string uiActionName)
        {
            _logger.Trace($"GetApproverList::fields({fields.LogParam()})  approvalPendingFieldName({approvalPendingFieldName.LogParam()})  approvalStatusFieldName({approvalStatusFieldName.LogParam()})  FieldValues({FieldValues.LogParam()})  perPage({perPage.LogParam()})  pageNumber({pageNumber.LogParam()})  uiActionName({uiActionName.LogParam()})");

            // This paged overload forwards the field list, approval field names, filter values,
            // page size and page number to the data layer.
            return this.AlmReqData.GetApproverList(fields, approvalPendingFieldName, approvalStatusFieldName, FieldValues,
                                                    perPage, pageNumber, uiActionName);
        }

        public override int GetApproverListCount(string approvalPendingFieldName, string approvalStatusFieldName, Dictionary<string, string> FieldValues)
        {
            _logger.Trace($"GetApproverListCount::approvalPendingFieldName({approvalPendingFieldName.LogParam()})  approvalStatusFieldName({approvalStatusFieldName.LogParam()})  FieldValues({FieldValues.LogParam()})");

            // Count counterpart of the paged list, using the same approval field names and filter
            // values.
            return this.AlmReqData.GetApproverListCount(approvalPendingFieldName, approvalStatusFieldName, FieldValues);
        }

        public override IOtaField GetOtaFieldDefinition(string fieldName)
        {
            _logger.Trace($"GetOtaFieldDefinition::fieldName({fieldName.LogParam()})");

            // Field definitions come from the ALM helper itself, not from the requirement data
            // object.
            return this.ALMSystemSupport.AlmHelper.GetOtaField(fieldName);
        }

        public override int GetAttachmentCount(string entityType)
        {
            _logger.Trace($"GetAttachmentCount::entityType({entityType.LogParam()})");

            // The entity type argument is forwarded as given, so a type other than "Req" may be
            // asked for. The same holds for the attachment list and defect count below.
            return this.AlmReqData.GetAttachmentCount(entityType);
        }

        public override string GetAttachmentList(string entityType)
        {
            _logger.Trace($"GetAttachmentList::entityType({entityType.LogParam()})");

            return this.AlmReqData.GetAttachmentList(entityType);
        }

        public override int GetDefectCount(string entityType)
        {
            _logger.Trace($"GetDefectCount::entityType({entityType.LogParam()})");

            return this.AlmReqData.GetDefectCount(entityType);
        }

        public Dictionary<string, Dictionary<string, string>> GetChildRequirementFields(List<string> fieldNames, int depth = 0)
        {
            _logger.Trace($"GetChildRequirementFields::fieldNames({fieldNames.LogParam()})  depth({depth.LogParam()})");

            // The result maps a string key to a field-name/value dictionary. The depth argument, 0
            // by default, is forwarded unchanged.
            return this.AlmReqData.GetChildRequirementFields(fieldNames, depth);
        }

        public Dictionary<string, Dictionary<string, string>> GetLinkedDefectFields(List<string> fieldNames, bool directOnly)
        {
            _logger.Trace($"GetLinkedDefectFields::fieldNames({fieldNames.LogParam()})  directOnly({directOnly.LogParam()})");

            // directOnly is forwarded unchanged, in the same result shape as the child fields.
            return this.AlmReqData.GetLinkedDefectFields(fieldNames, directOnly);
        }

        public Dictionary<string, Dictionary<string, string>> GetParentRequirementFields(List<string> fieldNames)
        {
            _logger.Trace($"GetParentRequirementFields::fieldNames({fieldNames.LogParam()})");

            return this.AlmReqData.GetParentRequirementFields(fieldNames);
        }

        public Dictionary<string, Dictionary<string, string>> GetTestCoverageFields(List<string> fieldNames)
        {
            _logger.Trace($"GetTestCoverageFields::fieldNames({fieldNames.LogParam()})");

            return this.AlmReqData.GetTestCoverageFields(fieldNames);
        }

        public Dictionary<string, string> GetReqFields(int reqId, List<string> fieldNames)
        {
            _logger.Trace($"GetReqFields::reqId({reqId.LogParam()})  fieldNames({fieldNames.LogParam()})");

            return this.AlmReqData.GetReqFields(reqId, fieldNames);
        }

        public Dictionary<string, string> GetReqFieldsForVersion(int reqId, int version, List<string> fieldNames)
        {
            _logger.Trace($"GetReqFieldsForVersion::reqId({reqId.LogParam()})  version({version.LogParam()})  fieldNames({fieldNames.LogParam()})");

            // Like GetReqFields, but for the given version number of the requirement.
            return this.AlmReqData.GetReqFieldsForVersion(reqId, version, fieldNames);
        }

        public override bool AlmEntityExists(string id)
        {
            _logger.Trace($"AlmEntityExists::id({id.LogParam()})");

            // This overload serves the base contract. The one below also reports supportsCoverage
            // through its out parameter.
            return this.AlmReqData.EntityExists(id);
        }

        public bool AlmEntityExists(string id, out bool supportsCoverage)
        {
            _logger.Trace($"AlmEntityExists::id({id.LogParam()})");

            return this.AlmReqData.EntityExists(id, out supportsCoverage);
        }

        public bool IsParentReqType(string reqType, string fromReqId, out string setVarId)
        {
            _logger.Trace($"IsParentReqType::reqType({reqType.LogParam()})  fromReqId({fromReqId.LogParam()})");

            // setVarId is set by the data layer and returned through the out parameter.
            return this.AlmReqData.IsParentReqType(reqType, fromReqId, out setVarId);
        }

        public bool DocumentCanMove(string documentConfig, string docIdField, string docTypeField, string targetId, out string errMsg)
        {
            _logger.Trace($"DocumentCanMove::documentConfig({documentConfig.LogParam()})  docIdField({docIdField.LogParam()})  docTypeField({docTypeField.LogParam()})  targetId({targetId.LogParam()})");

            // The document checks and repairs below forward every argument and the errMsg out
            // parameter to the data layer. This class adds no validation of its own.
            return this.AlmReqData.DocumentCanMove(documentConfig, docIdField, docTypeField, targetId, out errMsg);
        }

        public bool DocumentValidChildType(string documentConfig, string docTypeField, string newType, out string errMsg)
        {
            _logger.Trace($"DocumentValidChildType::documentConfig({documentConfig.LogParam()})  docTypeField({docTypeField.LogParam()})  newType({newType.LogParam()})");

            return this.AlmReqData.DocumentValidChildType(documentConfig, docTypeField, newType, out errMsg);
        }

        public bool VerifyDocument(string documentConfig, string docTypeField, string docIdField, string docAlmIdField,
                                    string approvalStatusField, bool checkedOut, string approvalStatuses,
                                    bool docFields, out string errMsg)
        {
            _logger.Trace($"VerifyDocument::documentConfig({documentConfig.LogParam()})  docTypeField({docTypeField.LogParam()})  docIdField({docIdField.LogParam()})  docAlmIdField({docAlmIdField.LogParam()})  approvalStatusField({approvalStatusField.LogParam()})  checkedOut({checkedOut.LogParam()})  approvalStatuses({approvalStatuses.LogParam()})  docFields({docFields.LogParam()})");

            return this.AlmReqData.VerifyDocument(documentConfig, docTypeField, docIdField, docAlmIdField,
                                                      approvalStatusField, checkedOut, approvalStatuses,
                                                    docFields, out errMsg);
        }

        public bool RepairDocument(string documentConfig, string docTypeField, string docIdField, string docAlmIdField, string approvalStatusField,
                                   string approvalStatusValidValues, string approvalStatusDefaultValue)
        {
            _logger.Trace($"RepairDocument::documentConfig({documentConfig.LogParam()})  docTypeField({docTypeField.LogParam()})  docIdField({docIdField.LogParam()})  docAlmIdField({docAlmIdField.LogParam()})  approvalStatusField({approvalStatusField.LogParam()})  approvalStatusValidValues({approvalStatusValidValues.LogParam()})  approvalStatusDefaultValue({approvalStatusDefaultValue.LogParam()})");

            // RepairDocument takes the valid status values, while RepairTopLevel below takes the
            // invalid ones. Both lists arrive as single strings.
            return this.AlmReqData.RepairDocument(documentConfig, docTypeField, docIdField, docAlmIdField, approvalStatusField,
                                                  approvalStatusValidValues, approvalStatusDefaultValue);
        }

        public bool RepairTopLevel(string documentConfig, string docTypeField, string docIdField, string docAlmIdField, string approvalStatusField,
                                   string approvalStatusInvalidValues, string approvalStatusDefaultValue)
        {
            _logger.Trace($"RepairTopLevel::documentConfig({documentConfig.LogParam()})  docTypeField({docTypeField.LogParam()})  docIdField({docIdField.LogParam()})  docAlmIdField({docAlmIdField.LogParam()})  approvalStatusField({approvalStatusField.LogParam()})  approvalStatusInvalidValues({approvalStatusInvalidValues.LogParam()})  approvalStatusDefaultValue({approvalStatusDefaultValue.LogParam()})");

            return this.AlmReqData.RepairTopLevel(documentConfig, docTypeField, docIdField, docAlmIdField, approvalStatusField, approvalStatusInvalidValues,
                                                  approvalStatusDefaultValue);
        }

        public string GetExtReqField(string almId, string fieldName)
        {
            _logger.Trace($"GetExtReqField::almId({almId.LogParam()})  fieldName({fieldName.LogParam()})");
            // Reads one field of the requirement with the given ALM id.
            return this.AlmReqData.GetExtReqField(almId, fieldName);
        }
        public void StashState()
        {
            _logger.Trace($"StashState::");
            // StashState and RecoverStash keep no state in this class. Whatever is saved lives in
            // the data object, which AlmReqData resolves on each call, so if the helper's data
            // object changes between the two calls, RecoverStash runs on the new one.
            this.AlmReqData.StashState();
        }

        public void RecoverStash()
        {
            _logger.Trace($"RecoverStash::");
            this.AlmReqData.RecoverStash();
        }

        public bool HasTestCoverage()
        {
            _logger.Trace($"HasTestCoverage::");
            // Coverage and traceability presence are answered by the data layer.
            return this.AlmReqData.HasTestCoverage();
        }

        public void RemoveTestCoverage(bool addComment, bool prepend)
        {
            _logger.Trace($"RemoveTestCoverage::addComment({addComment.LogParam()})  prepend({prepend.LogParam()})");
            // Both flags are forwarded; this wrapper does not decide whether a comment is written
            // or where.
            this.AlmReqData.RemoveTestCoverage(addComment, prepend);
        }

        public bool HasReqTraceability()
        {
            _logger.Trace($"HasReqTraceability::");
            return this.AlmReqData.HasReqTraceability();
        }

        public void MoveToParent(string reqId, string parentReqId)
        {
            _logger.Trace($"MoveToParent::reqId({reqId.LogParam()})  parentReqId({parentReqId.LogParam()})");
            // Moves by explicit ids without running the "ReqMoveTo" rules that MoveTo uses.
            this.AlmReqData.MoveToParent(reqId, parentReqId);
        }

        public bool CanAddReqTraces(string reqId, string traceReqIds, string direction)
        {
            _logger.Trace($"CanAddReqTraces::reqId({reqId.LogParam()})  traceReqIds({traceReqIds.LogParam()})  direction({direction.LogParam()})");

            // The three inputs are stored as local ruleset variables before the rules run, so the
            // CanAddReqTraces verifications and consequences can read them. Unlike NewValue, null
            // values are passed on without conversion to an empty string.
            almSystemSupport.RulesetContext.SetVariable("Trace_ReqId", reqId, RulesetVarType.Local);
            almSystemSupport.RulesetContext.SetVariable("Trace_TraceReqIds", traceReqIds, RulesetVarType.Local);
            almSystemSupport.RulesetContext.SetVariable("Trace_Direction", direction, RulesetVarType.Local);

            // Same check-and-retry shape as CanPost: true after both steps pass, and CONTINUE
            // re-runs both from the start.
            while (true)
            {
                try
                {
                    reqRulesetEntity.GetExecutableSupport("CanAddReqTraces").ExecuteVerifications();
                    reqRulesetEntity.GetExecutableSupport("CanAddReqTraces").ExecuteConsequences();
                    return true;
                }
                catch (UIActionResponseException ex)
                {
                    switch (almSystemSupport.HandleUIActionResponse(ex, "Req"))
                    {
                        case HandleUIActionResult.TRUE:
                            return true;
                        case HandleUIActionResult.FALSE:
                            return false;
                        case HandleUIActionResult.CONTINUE:
                            break;
                        default:
                            throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + ex.UIActionResponse.Status.ToString() + ")", ex);
                    }
                }
            }
        }

        public bool CanDeleteReqTraces(string reqId, string traceReqIds, string direction)
        {
            _logger.Trace($"CanDeleteReqTraces::reqId({reqId.LogParam()})  traceReqIds({traceReqIds.LogParam()})  direction({direction.LogParam()})");

            // The same three variable names as CanAddReqTraces are set, here for the
            // CanDeleteReqTraces executable.
            almSystemSupport.RulesetContext.SetVariable("Trace_ReqId", reqId, RulesetVarType.Local);
            almSystemSupport.RulesetContext.SetVariable("Trace_TraceReqIds", traceReqIds, RulesetVarType.Local);
            almSystemSupport.RulesetContext.SetVariable("Trace_Direction", direction, RulesetVarType.Local);

            // Retry handling matches CanAddReqTraces.
            while (true)
            {
                try
                {
                    reqRulesetEntity.GetExecutableSupport("CanDeleteReqTraces").ExecuteVerifications();
                    reqRulesetEntity.GetExecutableSupport("CanDeleteReqTraces").ExecuteConsequences();
                    return true;
                }
                catch (UIActionResponseException ex)
                {
                    switch (almSystemSupport.HandleUIActionResponse(ex, "Req"))
                    {
                        case HandleUIActionResult.TRUE:
                            return true;
                        case HandleUIActionResult.FALSE:
                            return false;
                        case HandleUIActionResult.CONTINUE:
                            break;
                        default:
                            throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + ex.UIActionResponse.Status.ToString() + ")", ex);
                    }
                }
            }
        }

        public void EnterModule()
        {
            _logger.Trace($"EnterModule::");

            // Unlike New, success returns from inside the try. CONTINUE breaks out of the switch
            // only, so the loop runs "ReqEnterModule" again.
            while (true)
            {
                try
                {
                    reqRulesetEntity.GetExecutableSupport("ReqEnterModule").ExecuteConsequences();
                    return;
                }
                catch (UIActionResponseException ex)
                {
                    switch (almSystemSupport.HandleUIActionResponse(ex, "Req"))
                    {
                        case HandleUIActionResult.TRUE:
                        case HandleUIActionResult.FALSE:
                            return;
                        case HandleUIActionResult.CONTINUE:
                            break;
                        default:
                            throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + ex.UIActionResponse.Status.ToString() + ")", ex);
                    }
                }
            }
        }

        public void ExitModule()
        {
            _logger.Trace($"ExitModule::");

            // Same shape as EnterModule, using the "ReqExitModule" executable.
            while (true)
            {
                try
                {
                    reqRulesetEntity.GetExecutableSupport("ReqExitModule").ExecuteConsequences();
                    return;
                }
                catch (UIActionResponseException ex)
                {
                    switch (almSystemSupport.HandleUIActionResponse(ex, "Req"))
                    {
                        case HandleUIActionResult.TRUE:
                        case HandleUIActionResult.FALSE:
                            return;
                        case HandleUIActionResult.CONTINUE:
                            break;
                        default:
                            throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + ex.UIActionResponse.Status.ToString() + ")", ex);
                    }
                }
            }
        }

        public void ClearFieldReqd(string fldName, bool ignoreError = true)
        {
            _logger.Trace($"ClearFieldReqd::fldName({fldName.LogParam()})  ignoreError({ignoreError.LogParam()})");
            // With no virtual field support attached the call is a silent no-op, even when
            // ignoreError is false.
            if (VirtualFieldSupport != null)
            {
                VirtualFieldSupport.ClearFieldReqd(fldName, ignoreError);
            }
        }

        public void SetFieldReqd(string fldName, bool ignoreError = true)
        {
            _logger.Trace($"SetFieldReqd::fldName({fldName.LogParam()})  ignoreError({ignoreError.LogParam()})");
            if (VirtualFieldSupport != null)
            {
                // Same null guard as ClearFieldReqd.
                VirtualFieldSupport.SetFieldReqd(fldName, ignoreError);
            }
        }

        public void AddReqTraceFrom(string targetReqId)
        {
            _logger.Trace($"AddReqTraceFrom::targetReqId({targetReqId.LogParam()})");
            // Trace links are added and read directly on the data object. The CanAddReqTraces and
            // CanDeleteReqTraces rules are not run by these methods.
            AlmReqData.AddReqTraceFrom(targetReqId);
        }

        public List<string> GetReqTraceFrom()
        {
            _logger.Trace($"GetReqTraceFrom::");
            return AlmReqData.GetReqTraceFrom();
        }

        public void AddReqTraceTo(string targetReqId)
        {
            _logger.Trace($"AddReqTraceTo::targetReqId({targetReqId.LogParam()})");
            AlmReqData.AddReqTraceTo(targetReqId);
        }

        public List<string> GetReqTraceTo()
        {
            _logger.Trace($"GetReqTraceTo::");
            return AlmReqData.GetReqTraceTo();
        }

        /// <summary>
        /// Hides the base property instead of overriding it, so this setter runs only when the
        /// object is used through this class's type. Assigning through a base-class reference
        /// updates the base value but not AlmReqData.
        /// </summary>
        public new IVirtualFieldSupport VirtualFieldSupport
        {
            get
            {
                return base.VirtualFieldSupport;
            }
            set
            {
                // The value is stored on the base first and then copied to whichever data object
                // AlmReqData returns at this moment, keeping the two in step.
                base.VirtualFieldSupport = value;
                AlmReqData.VirtualFieldSupport = value;
            }
        }
    }


}
