/*
 * Adds component operations to IALMSystemEntitySupport and, through ISystemEntitySupportLockable,
 * to checkout and locking. They cover OTA setup for folders, for components with steps and params,
 * and for the entity itself. They also cover tree and breadcrumb navigation with optional filters,
 * field reads for the current and past versions, schemas and UI actions, folder moves, and
 * stashing and recovering state. Ids appear in several forms (strings, ints and nullable longs),
 * so callers convert between them.
 */
using Telsatra.AgiliProve.ALM.Data;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Models;
using System.Collections.Generic;

namespace Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset
{
    public interface IComponentSystemEntitySupport : IALMSystemEntitySupport, ISystemEntitySupportLockable
    {
        IAlmComponentData AlmComponentData { get; }
        void AlmOtaComponentFolderSetup(string componentFolderId, bool doRefresh = false);
        /// <summary>
        /// The step id and param id are separate strings; doRefresh defaults to false, so it may be
        /// left out.
        /// </summary>
        void AlmOtaComponentSetup(string componentId, string componentStepId, string componentParamId, bool doRefresh = false);
        void AlmOtaSetup(string componentId, bool doRefresh = false);
        bool FolderHasContents();
        List<string> GetComponentBreadcrumb(string entityId, Dictionary<string, string> filter);
        /// <summary>
        /// parentAlmId is a nullable long, while GetComponentEntity takes a string id.
        /// </summary>
        IComponentTreeItem GetComponentChildren(long? parentAlmId);
        IComponentTreeItem GetComponentChildrenFilter(long? parentAlmId, Dictionary<string, string> filter);
        void VerifyFilter(Dictionary<string, string> filter);
        IComponentEntity GetComponentEntity(string almId);
        /// <summary>
        /// componentStepId and componentParamId are nullable ints, unlike the required componentId.
        /// </summary>
        string GetFieldValue(string fieldName, int componentId, int? componentStepId, int? componentParamId);
        List<List<IALMSchemaField>> GetSchemas();
        List<IUIAction> GetUIActions(string entityType, long? almId);
        bool IsFolder();
        /// <summary>
        /// depth defaults to 0; each outer string key maps to an inner dictionary of strings.
        /// </summary>
        Dictionary<string, Dictionary<string, string>> GetChildFolderFields(List<string> fieldNames, int depth = 0);
        Dictionary<string, Dictionary<string, string>> GetChildComponentFields(List<string> fieldNames, int depth = 0);
        Dictionary<string, Dictionary<string, string>> GetParentFolderFields(List<string> fieldNames);
        Dictionary<string, string> GetComponentFields(int componentId, List<string> fieldNames);

        /// <summary>
        /// Same shape as GetComponentFields, plus an int version for reading an earlier version's
        /// values.
        /// </summary>
        Dictionary<string, string> GetComponentFieldsForVersion(int componentId, int version, List<string> fieldNames);


        void StashState();
        void RecoverStash();
        bool ComponentUsedByTest();
        void MoveToFolder(string componentId, string folderId);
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
