/*
 * Adds resource operations to IALMSystemEntitySupport and, through ISystemEntitySupportLockable,
 * to checkout and locking. They cover OTA setup for resources and resource folders, folder checks,
 * attachment locations, single field reads by int id, and breadcrumbs and tree children with
 * optional filters. They also cover schemas, UI actions, child and parent field maps, field reads
 * for the current and past versions, stashing and recovering state, and folder moves. Its shape
 * closely follows IComponentSystemEntitySupport.
 */
using Telsatra.AgiliProve.ALM.Data;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using System.Collections.Generic;
using Telsatra.AgiliProve.Core.API.Models;

namespace Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset
{
    public interface IResourceSystemEntitySupport : IALMSystemEntitySupport, ISystemEntitySupportLockable
    {
        IAlmResourceData AlmResourceData { get; }
        void AlmOtaResourceFolderSetup(string resourceFolderId, bool doRefresh = false);
        void AlmOtaSetup(string resourceId, bool doRefresh = false);
        bool FolderHasContents();
        string GetAttachmentFileLocation(int resourceId, string attachmentName);
        /// <summary>
        /// Takes an int resourceId, while GetResourceEntity and AlmOtaSetup take string ids.
        /// </summary>
        string GetFieldValue(string fieldName, int resourceId);
        List<string> GetResourceBreadcrumb(string entityId, Dictionary<string, string> filter);
        /// <summary>
        /// parentAlmId is a nullable long; the Filter variant adds a string dictionary that
        /// VerifyFilter also accepts.
        /// </summary>
        IResourceTreeItems GetResourceChildren(long? parentAlmId);
        IResourceTreeItems GetResourceChildrenFilter(long? parentAlmId, Dictionary<string, string> filter);
        void VerifyFilter(Dictionary<string, string> filter);
        IResourceEntity GetResourceEntity(string almId);
        List<List<IALMSchemaField>> GetResourceSchemas();
        List<IUIAction> GetUIActions(string entityType, long? almId);
        bool IsFolder();
        /// <summary>
        /// depth defaults to 0; each outer string key maps to an inner dictionary of strings.
        /// </summary>
        Dictionary<string, Dictionary<string, string>> GetChildFolderFields(List<string> fieldNames, int depth = 0);
        Dictionary<string, Dictionary<string, string>> GetChildResourceFields(List<string> fieldNames, int depth = 0);
        Dictionary<string, Dictionary<string, string>> GetParentFolderFields(List<string> fieldNames);
        Dictionary<string, string> GetResourceFields(int resourceId, List<string> fieldNames);

        /// <summary>
        /// Same shape as GetResourceFields, plus an int version.
        /// </summary>
        Dictionary<string, string> GetResourceFieldsForVersion(int resourceId, int version, List<string> fieldNames);


        void StashState();
        void RecoverStash();
        void MoveToFolder(string resourceId, string folderId);
        void EnterModule();
        void ExitModule();
        /// <summary>
        /// Same signatures as the IVirtualFieldSupport required-status methods; ignoreError
        /// defaults to true.
        /// </summary>
        void ClearFieldReqd(string fldName, bool ignoreError = true);
        void SetFieldReqd(string fldName, bool ignoreError = true);
    }
}
