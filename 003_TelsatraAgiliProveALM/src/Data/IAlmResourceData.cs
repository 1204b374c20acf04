/*
 * Declares what callers can do with resources and resource folders. A resource is chosen through
 * AlmSetup and a folder through AlmResourceFolderSetup; IsFolder and FolderHasContents tell the
 * two kinds apart and report on a folder. Fields are read and written by name, and changes are
 * sent with Post. Tree members return IResourceTreeItems rather than a list, and approvals can be
 * fetched through two paging styles. Members that take no id act on the state of the implementing
 * object.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces.DAL;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;

namespace Telsatra.AgiliProve.ALM.Data
{
    public interface IAlmResourceData : ISystemEntitySupportLockable
    {

        IVirtualFieldSupport VirtualFieldSupport { get; set; }

        IRulesetContext RulesetContext { get; set; }

        string EntityType { get; }

        bool IsResourceSelected();

        bool AlmEntityExists(string id);

        void AlmSetup(string resourceId, bool doRefresh = false);

        /// <summary>
        /// Same shape as AlmSetup, but the id is a resource folder id; doRefresh again defaults to
        /// false.
        /// </summary>
        void AlmResourceFolderSetup(string resourceFolderId, bool doRefresh = false);

        string Clone(string entType);

        void DeleteCurrentEntity(string subEntityType = null);

        void FillDBEntity(ISignatureEntity entity);

        bool FolderHasContents();

        /// <summary>
        /// Fetches approvers a limited slice at a time, driven by limit, the firstKey and lastKey
        /// bounds and an integer direction, rather than by page number as in the next overload.
        /// </summary>
        List<IApproverViewEntityItem> GetApproverList(string approvalPendingFieldName, string approvalStatusFieldName, Dictionary<string, string> FieldValues, int limit, string firstKey, string lastKey, int direction, string uiActionName);

        /// <summary>
        /// Page-number form: perPage and pageNumber choose the page, and fields names the columns
        /// to return.
        /// </summary>
        List<IApproverViewEntityItem> GetApproverList(List<string> fields, string approvalPendingFieldName, string approvalStatusFieldName, Dictionary<string, string> FieldValues, int perPage, int pageNumber, string uiActionName);

        int GetApproverListCount(string approvalPendingFieldName, string approvalStatusFieldName, Dictionary<string, string> FieldValues);

        int GetAttachmentCount(string entityType);

        string GetAttachmentList(string entityType);

        string GetAttachmentFileLocation(int resourceId, string attachmentName);


        /// <summary>
        /// Folder and resource children are fetched by separate members, each with depth defaulting
        /// to 0.
        /// </summary>
        Dictionary<string, Dictionary<string, string>> GetChildFolderFields(List<string> fieldNames, int depth = 0);

        Dictionary<string, Dictionary<string, string>> GetChildResourceFields(List<string> fieldNames, int depth = 0);

        int GetDefectCount(string entityType);

        string GetEntityId(string subEntityType);

        string GetFieldValue(string fieldName);

        /// <summary>
        /// Unlike the other overloads, this one names the resource by id instead of using the held
        /// state.
        /// </summary>
        string GetFieldValue(string fieldName, int resourceId);

        string GetFieldValue(string fieldName, IALMSchemaField schemaField);

        Dictionary<string, Dictionary<string, string>> GetParentFolderFields(List<string> fieldNames);

        List<string> GetResourceBreadcrumb(string entityId, Dictionary<string, string> filter);

        /// <summary>
        /// parentAlmId is nullable, so null may be passed as the parent; the Filter variant adds a
        /// string-to-string filter.
        /// </summary>
        IResourceTreeItems GetResourceChildren(long? parentAlmId);

        IResourceTreeItems GetResourceChildrenFilter(long? parentAlmId, Dictionary<string, string> filter);

        IResourceEntity GetResourceEntity(string almId);

        Dictionary<string, string> GetResourceFields(int resourceId, List<string> fieldNames);

        Dictionary<string, string> GetResourceFieldsForVersion(int resourceId, int version, List<string> fieldNames);

        /// <summary>
        /// Returns a list of schema lists, one level deeper than GetSchema in the requirement
        /// interface.
        /// </summary>
        List<List<IALMSchemaField>> GetResourceSchemas();

        List<IUIAction> GetUIActions(string entityType, long? almId);

        string Id { get; }

        /// <summary>
        /// The parameterless form sits beside the subEntityType form; both return bool.
        /// </summary>
        bool IsEntitySelected();

        bool IsEntitySelected(string subEntityType);

        bool IsFolder();

        void MoveToFolder(string resourceId, string folderId);

        string Name { get; }

        /// <summary>
        /// keepLocked defaults to false here.
        /// </summary>
        void Post(string subEntityType = null, bool keepLocked = false);

        void Refresh();

        void SendEmail(string subject, string comment, string toUsers, string ccUsers, string groups, string addAttachments, bool queue, int maxCount);

        void SetFieldValue(string fieldName, string value);

        void SetFieldValue(string fieldName, string value, IALMSchemaField schemaField);

        void UnlockObject();

        void VerifyFilter(Dictionary<string, string> filter);
        /// <summary>
        /// StashState and RecoverStash are declared as a pair on the implementing object's state.
        /// </summary>
        void StashState();
        void RecoverStash();
    }
}
