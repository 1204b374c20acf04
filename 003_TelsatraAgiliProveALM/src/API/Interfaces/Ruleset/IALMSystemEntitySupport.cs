/*
 * Extends ISystemEntitySupport with operations a ruleset can call against an ALM entity. These
 * cover session and project ids, field reads and writes, email, cloning, folder creation, approver
 * lists, lifecycle items, attachment and defect counts, and named data extensions.
 * VirtualFieldSupport and FolderStructureSupport are settable properties, so a caller can replace
 * them; ALMSystemSupport has only a getter. The component, defect, release, requirement, resource
 * and run support interfaces all extend this one.
 */
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces.System;
using System.Collections.Generic;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.DAL;
using Telsatra.AgiliProve.Core.API.Interfaces.Models;

namespace Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset
{
    public interface IALMSystemEntitySupport : ISystemEntitySupport
    {
        string AlmSessionId { get; }
        string ProjectPUID { get; }
        bool DontRunALMDefaultBehavior { get; set; }
        void FillDBEntity(ISignatureEntity entity);
        void SendEmail(string subject, string comment, string toUsers, string ccUsers, string groups, string addAttachments, bool queue, int maxCount);
        string Clone(string entType);
        void CreateFolderStructure(IFolderStructure folderStructure);
        IVirtualFieldSupport VirtualFieldSupport { get; set; }
        IFolderStructureSupport FolderStructureSupport { get; set; }
        IOtaField GetOtaFieldDefinition(string fieldName);
        void DialogBox(string name, bool isOpen);
        IALMSystemSupport ALMSystemSupport { get; }
        string GetEntityId(string subEntityType);
        /// <summary>
        /// This overload pages by firstKey, lastKey, a direction and a limit; the next one pages by
        /// page number and page size and also takes a field list.
        /// </summary>
        List<IApproverViewEntityItem> GetApproverList(string approvalPendingFieldName, string approvalStatusFieldName, Dictionary<string, string> FieldValues, int limit, string firstKey, string lastKey, int direction, string uiActionName);
        List<IApproverViewEntityItem> GetApproverList(List<string> fields, string approvalPendingFieldName, string approvalStatusFieldName, Dictionary<string, string> FieldValues, int perPage, int pageNumber, string uiActionName);
        /// <summary>
        /// Takes the filter arguments of GetApproverList without any of its paging arguments.
        /// </summary>
        int GetApproverListCount(string approvalPendingFieldName, string approvalStatusFieldName, Dictionary<string, string> FieldValues);
        List<IEntityLifecycleItem> GetAlmLifecycleItems(string entType, string entityId, string approvalStatusColumnName, string rejReasonColumnName);
        /// <summary>
        /// Parameters arrive as an untyped object array and the result is typed object, so callers
        /// must cast it and pass what the named extension expects.
        /// </summary>
        object RunDataExtension(string name, object[] parameters);

        void UpdateFieldUiInformation(string orderingFields, string hideFields, string listFields, string reqdFields);

        int GetAttachmentCount(string entityType);
        string GetAttachmentList(string entityType);
        int GetDefectCount(string entityType);

        bool AlmEntityExists(string id);

        /// <summary>
        /// These read and write overloads also take an IALMSchemaField next to the field name.
        /// </summary>
        string GetFieldValue(string fieldName, IALMSchemaField schemaField);
        void SetFieldValue(string fieldName, string value, IALMSchemaField schemaField);
    }
}
