/*
 * Exposes release data to the ruleset layer for the "Release" entity type. Release tree children,
 * release cycles and entity-existence checks are all forwarded to the AlmReleaseData object. That
 * object is looked up through the system support's ALM helper on every access, not cached here.
 * The constructor stores the system support object and builds two model factories before any of
 * these calls are made. Each public member first writes a Trace entry that lists its arguments,
 * and each argument is formatted with Log4NetExtensions.LogParam.
 */
using log4net;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Models;
using Telsatra.AgiliProve.ALM.Data;
using Telsatra.AgiliProve.Core.API;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Factories;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces.DAL;
using Telsatra.AgiliProve.Core.API.Interfaces.Factories;
using Telsatra.Analyzer.Log;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Telsatra.AgiliProve.ALM.API.Ruleset
{
    /// <summary>
    /// Works with release entities. Its only state is the system support stored at construction and
    /// two model factories built with concrete model types.
    /// </summary>
    [AnalyzeLogging]
    public class ReleaseSystemEntitySupport : AbstractALMSystemEntitySupport, IReleaseSystemEntitySupport
    {
        /// <summary>
        /// Built once per instance in the constructor with the concrete ReleaseFolderItem model
        /// type and held behind the interface type.
        /// </summary>
        private IModelFactory<IReleaseFolderItem> releaseFolderItemFactory = null;
        /// <summary>
        /// Built once per instance in the constructor with the concrete CycleItem model type.
        /// </summary>
        private IModelFactory<ICycleItem> cycleItemFactory = null;
        /// <summary>
        /// One logger is shared by all instances. It is named after the full name of the declaring
        /// type, found by reflection when the class is first initialized.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);

        /// <summary>
        /// Resolves the release data on every get through the ALM helper of ALMSystemSupport. If
        /// the helper swaps its data object, the next call picks up the new one.
        /// </summary>
        public IAlmReleaseData AlmReleaseData
        {
            // A null ALMSystemSupport or AlmHelper makes this getter throw a
            // NullReferenceException, so the release lookups below fail in the same way.
            get
            {
                return ALMSystemSupport.AlmHelper.AlmReleaseData;
            }
        }

        /// <summary>
        /// The support object must be supplied here because it is kept in the inherited
        /// almSystemSupport field for the lifetime of the instance.
        /// </summary>
        public ReleaseSystemEntitySupport(IALMSystemSupport almSystemSupport)
        {
            // The argument is traced before it is stored, so a null support still shows up in the
            // log.
            _logger.Trace("<constructor>ReleaseSystemEntitySupport::almSystemSupport(" + Log4NetExtensions.LogParam(almSystemSupport) + ")") ;
            this.almSystemSupport = almSystemSupport;

            // The concrete model types are fixed here, and callers cannot substitute other
            // factories after construction.
            releaseFolderItemFactory = new ModelFactory<ReleaseFolderItem>();
            cycleItemFactory = new ModelFactory<CycleItem>();
        }

        /// <summary>
        /// Writes a trace entry and nothing more. No field of this class is cleared or rebuilt, so
        /// the factories and the stored support survive a reset.
        /// </summary>
        public override void ResetRulesetEntity()
        {
            _logger.Trace("ResetRulesetEntity::");
        }

        /// <summary>
        /// Fixed identifier "Release", and every instance reports the same value.
        /// </summary>
        public override string EntityType
        {
            get
            {
                return "Release";
            }
        }

        public override string Id
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public override string Name
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public override bool IsFieldVisible(string fieldName)
        {
            _logger.Trace("IsFieldVisible::fieldName(" + Log4NetExtensions.LogParam(fieldName) + ")") ;
            throw new NotImplementedException();
        }

        public override void SetFieldValue(string fieldName, string value)
        {
            _logger.Trace("SetFieldValue::fieldName(" + Log4NetExtensions.LogParam(fieldName) + ")  value(" + Log4NetExtensions.LogParam(value) + ")") ;
            throw new NotImplementedException();
        }

        public override void SetFieldValue(string fieldName, string value, IALMSchemaField schemaField)
        {
            _logger.Trace("SetFieldValue::fieldName(" + Log4NetExtensions.LogParam(fieldName) + ")  value(" + Log4NetExtensions.LogParam(value) + ")  schemaField(" + Log4NetExtensions.LogParam(schemaField) + ")") ;
            throw new NotImplementedException();
        }

        public override string GetFieldValue(string fieldName)
        {
            _logger.Trace("GetFieldValue::fieldName(" + Log4NetExtensions.LogParam(fieldName) + ")") ;
            throw new NotImplementedException();
        }

        public override string GetFieldValue(string fieldName, IALMSchemaField almSchemaField)
        {
            _logger.Trace("GetFieldValue::fieldName(" + Log4NetExtensions.LogParam(fieldName) + ")  almSchemaField(" + Log4NetExtensions.LogParam(almSchemaField) + ")") ;
            throw new NotImplementedException();
        }

        public override string GetEntityId(string subEntityType)
        {
            _logger.Trace("GetEntityId::subEntityType(" + Log4NetExtensions.LogParam(subEntityType) + ")") ;
            throw new NotImplementedException();
        }
        
        public void AddHardLock()
        {
            _logger.Trace("AddHardLock::");
            throw new NotImplementedException();
        }
        public override bool IsLocked()
        {
            _logger.Trace("IsLocked::");
            throw new NotImplementedException();
        }
        public void RemoveHardLock()
        {
            _logger.Trace("RemoveHardLock::");
            throw new NotImplementedException();
        }
        public bool IsHardLocked()
        {
            _logger.Trace("IsHardLocked::");
            throw new NotImplementedException();
        }

        public override bool FieldCanChange(string fieldName, string newValue)
        {
            _logger.Trace("FieldCanChange::fieldName(" + Log4NetExtensions.LogParam(fieldName) + ")  newValue(" + Log4NetExtensions.LogParam(newValue) + ")") ;
            throw new NotImplementedException();
        }

        public override void FieldChange(string fieldName)
        {
            _logger.Trace("FieldChange::fieldName(" + Log4NetExtensions.LogParam(fieldName) + ")") ;
            throw new NotImplementedException();
        }

        public override void New(string subEntityType = null)
        {
            _logger.Trace("New::subEntityType(" + Log4NetExtensions.LogParam(subEntityType) + ")") ;
            throw new NotImplementedException();
        }

        public override void MoveTo(string subEntityType = null)
        {
            _logger.Trace("MoveTo::subEntityType(" + Log4NetExtensions.LogParam(subEntityType) + ")") ;
            throw new NotImplementedException();
        }

        public override bool CanPost(string subEntityType = null)
        {
            _logger.Trace("CanPost::subEntityType(" + Log4NetExtensions.LogParam(subEntityType) + ")") ;
            throw new NotImplementedException();
        }

        public override void AfterPost(string subEntityType = null)
        {
            _logger.Trace("AfterPost::subEntityType(" + Log4NetExtensions.LogParam(subEntityType) + ")") ;
            throw new NotImplementedException();
        }

        public override bool CanDelete(string subEntityType = null)
        {
            _logger.Trace("CanDelete::subEntityType(" + Log4NetExtensions.LogParam(subEntityType) + ")") ;
            throw new NotImplementedException();
        }

        public override void DeleteCurrentEntity(string subEntityType = null)
        {
            _logger.Trace("DeleteCurrentEntity::subEntityType(" + Log4NetExtensions.LogParam(subEntityType) + ")") ;
            throw new NotImplementedException();
        }

        public override bool CanAddComment(string subEntityType = null)
        {
            _logger.Trace("CanAddComment::subEntityType(" + Log4NetExtensions.LogParam(subEntityType) + ")") ;
            throw new NotImplementedException();
        }

        public override IUIActionResponse DoUIAction(string UIActionName)
        {
            _logger.Trace("DoUIAction::UIActionName(" + Log4NetExtensions.LogParam(UIActionName) + ")") ;
            throw new NotImplementedException();
        }

        public override void DialogBox(string name, bool isOpen)
        {
            _logger.Trace("DialogBox::name(" + Log4NetExtensions.LogParam(name) + ")  isOpen(" + Log4NetExtensions.LogParam(isOpen) + ")") ;
            throw new NotImplementedException();
        }

        public void EnterModule()
        {
            _logger.Trace("EnterModule::");
            throw new NotImplementedException();
        }
        public void ExitModule()
        {
            _logger.Trace("ExitModule::");
            throw new NotImplementedException();
        }

        /// <summary>
        /// Hands the folder id to AlmReleaseData unchanged and returns its tree items as they come
        /// back. For example, GetReleaseChildren(12) traces the id 12 and then asks the release
        /// data for the children of folder 12.
        /// </summary>
        public IReleaseTreeItems GetReleaseChildren(long releaseFolderId)
        {
            _logger.Trace("GetReleaseChildren::releaseFolderId("+Log4NetExtensions.LogParam(releaseFolderId)+")");
            // No filtering, copying or null check is done here. Any exception from the release
            // data reaches the caller directly.
            return this.AlmReleaseData.GetReleaseChildren(releaseFolderId);
        }

        /// <summary>
        /// Forwards the release id to AlmReleaseData and returns the same list instance that it
        /// returns. A caller that modifies the list modifies whatever the release data handed back.
        /// </summary>
        public List<ICycleItem> GetReleaseCycles(long releaseId)
        {
            _logger.Trace("GetReleaseCycles::releaseId(" + Log4NetExtensions.LogParam(releaseId) + ")");
            // Whether an empty list or null comes back for an unknown release depends on
            // AlmReleaseData and is passed through as is.
            return this.AlmReleaseData.GetReleaseCycles(releaseId);
        }

        public override void PreFieldModifyHook(string fieldName)
        {
            _logger.Trace("PreFieldModifyHook::fieldName(" + Log4NetExtensions.LogParam(fieldName) + ")") ;
            throw new NotImplementedException();
        }

        public override void Refresh()
        {
            _logger.Trace("Refresh::");
            throw new NotImplementedException();
        }

        public override bool IsEntitySelected()
        {
            _logger.Trace("IsEntitySelected::");
            throw new NotImplementedException();
        }

        public override bool IsEntitySelected(string subEntityType)
        {
            _logger.Trace("IsEntitySelected::subEntityType(" + Log4NetExtensions.LogParam(subEntityType) + ")") ;
            throw new NotImplementedException();
        }

        public override void Post(string subEntityType = null, bool keepLocked = false)
        {
            _logger.Trace("Post::subEntityType(" + Log4NetExtensions.LogParam(subEntityType) + ")  keepLocked(" + Log4NetExtensions.LogParam(keepLocked) + ")") ;
            throw new NotImplementedException();
        }

        public override void FillDBEntity(ISignatureEntity entity)
        {
            _logger.Trace("FillDBEntity::entity(" + Log4NetExtensions.LogParam(entity) + ")") ;
            throw new NotImplementedException();
        }

        public override string Clone(string entType)
        {
            _logger.Trace("Clone::entType(" + Log4NetExtensions.LogParam(entType) + ")") ;
            throw new NotImplementedException();
        }

        public override void CreateFolderStructure(IFolderStructure folderStructure)
        {
            _logger.Trace("CreateFolderStructure::folderStructure(" + Log4NetExtensions.LogParam(folderStructure) + ")") ;
            throw new NotImplementedException();
        }

        public override void SendEmail(string subject, string comment, string toUsers, string ccUsers, string groups, string addAttachments, bool queue, int maxCount)
        {
            _logger.Trace("SendEmail::subject(" + Log4NetExtensions.LogParam(subject) + ")  comment(" + Log4NetExtensions.LogParam(comment) + ")  toUsers(" + Log4NetExtensions.LogParam(toUsers) + ")  ccUsers(" + Log4NetExtensions.LogParam(ccUsers) + ")  groups(" + Log4NetExtensions.LogParam(groups) + ")  addAttachments(" + Log4NetExtensions.LogParam(addAttachments) + ")  queue(" + Log4NetExtensions.LogParam(queue) + ")  maxCount(" + Log4NetExtensions.LogParam(maxCount) + ")") ;
            throw new NotImplementedException();
        }

        public override List<IApproverViewEntityItem> GetApproverList(string approvalPendingFieldName, string approvalStatusFieldName, Dictionary<string, string> FieldValues, int limit, string firstKey, string lastKey, int direction, string uiActionName)
        {
            _logger.Trace("GetApproverList::approvalPendingFieldName(" + Log4NetExtensions.LogParam(approvalPendingFieldName) + ")  approvalStatusFieldName(" + Log4NetExtensions.LogParam(approvalStatusFieldName) + ")  FieldValues(" + Log4NetExtensions.LogParam(FieldValues) + ")  limit(" + Log4NetExtensions.LogParam(limit) + ")  firstKey(" + Log4NetExtensions.LogParam(firstKey) + ")  lastKey(" + Log4NetExtensions.LogParam(lastKey) + ")  direction(" + Log4NetExtensions.LogParam(direction) + ")  uiActionName(" + Log4NetExtensions.LogParam(uiActionName) + ")") ;
            throw new NotImplementedException();
        }

        public override List<IApproverViewEntityItem> GetApproverList(List<string> fields, string approvalPendingFieldName, string approvalStatusFieldName, Dictionary<string, string> FieldValues, int perPage, int pageNumber, string uiActionName)
        {
            _logger.Trace("GetApproverList::fields(" + Log4NetExtensions.LogParam(fields) + ")  approvalPendingFieldName(" + Log4NetExtensions.LogParam(approvalPendingFieldName) + ")  approvalStatusFieldName(" + Log4NetExtensions.LogParam(approvalStatusFieldName) + ")  FieldValues(" + Log4NetExtensions.LogParam(FieldValues) + ")  perPage(" + Log4NetExtensions.LogParam(perPage) + ")  pageNumber(" + Log4NetExtensions.LogParam(pageNumber) + ")  uiActionName(" + Log4NetExtensions.LogParam(uiActionName) + ")") ;
            throw new NotImplementedException();
        }

        public override int GetApproverListCount(string approvalPendingFieldName, string approvalStatusFieldName, Dictionary<string, string> FieldValues)
        {
            _logger.Trace("GetApproverListCount::approvalPendingFieldName(" + Log4NetExtensions.LogParam(approvalPendingFieldName) + ")  approvalStatusFieldName(" + Log4NetExtensions.LogParam(approvalStatusFieldName) + ")  FieldValues(" + Log4NetExtensions.LogParam(FieldValues) + ")") ;
            throw new NotImplementedException();
        }

        public override IOtaField GetOtaFieldDefinition(string fieldName)
        {
            _logger.Trace("GetOtaFieldDefinition::fieldName(" + Log4NetExtensions.LogParam(fieldName) + ")") ;
            throw new NotImplementedException();
        }

        public override int GetAttachmentCount(string entityType)
        {
            _logger.Trace("GetAttachmentCount::entityType(" + Log4NetExtensions.LogParam(entityType) + ")") ;
            throw new NotImplementedException();
        }

        public override string GetAttachmentList(string entityType)
        {
            _logger.Trace("GetAttachmentList::entityType(" + Log4NetExtensions.LogParam(entityType) + ")") ;
            throw new NotImplementedException();
        }

        public override int GetDefectCount(string entityType)
        {
            _logger.Trace("GetDefectCount::entityType(" + Log4NetExtensions.LogParam(entityType) + ")") ;
            throw new NotImplementedException();
        }

        /// <summary>
        /// Existence is decided entirely by AlmReleaseData. The id string is passed unchanged, so
        /// any parsing or format rules for it apply there.
        /// </summary>
        public override bool AlmEntityExists(string id)
        {
            _logger.Trace("AlmEntityExists::id(" + Log4NetExtensions.LogParam(id) + ")") ;
            // The result is returned without adjustment. Like the other data calls it goes through
            // the AlmReleaseData property, so the helper is resolved afresh for this check.
            return AlmReleaseData.AlmEntityExists(id);
        }
    }
}
