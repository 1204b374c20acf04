/*
 * Adds requirement operations to IALMSystemEntitySupport and, through
 * ISystemEntitySupportLockable, to checkout and locking. They cover OTA setup, child counts,
 * attachment locations, breadcrumbs and tree children with optional filters, schemas by
 * requirement type, and field reads for the current and past versions. Document checks take a
 * documentConfig string and field names and report problems through out errMsg. Test coverage and
 * traceability are handled here, with trace links in both directions, along with moves, stashing
 * and recovering state, and required-field control.
 */
using System.Collections.Generic;
using Telsatra.AgiliProve.ALM.Data;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Models;

namespace Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset
{
    public interface IRequirementSystemEntitySupport : IALMSystemEntitySupport, ISystemEntitySupportLockable
    {
        IAlmReqData AlmReqData { get; }
        void AlmOtaSetup(string reqId, bool doRefresh = false);
        int ChildCount();
        string GetAttachmentFileLocation(int reqId, string attachmentName);
        List<string> GetReqBreadcrumb(string entityId, Dictionary<string, string> filter);
        /// <summary>
        /// Returns a list of IReqTreeItem, where the component and resource interfaces return a
        /// single tree item.
        /// </summary>
        List<IReqTreeItem> GetReqTreeChildren(long? parentAlmId);
        List<IReqTreeItem> GetReqTreeChildrenFilter(long? parentAlmId, Dictionary<string, string> filter);
        void VerifyFilter(Dictionary<string, string> filter);
        IReqEntity GetRequirementEntity(string almId);
        List<IALMSchemaField> GetSchema(string reqType);
        /// <summary>
        /// Unlike its sibling interfaces, this takes only almId and no entity type.
        /// </summary>
        List<IUIAction> GetUIActions(long? almId);
        
        Dictionary<string, Dictionary<string, string>> GetChildRequirementFields(List<string> fieldNames, int depth = 0);
        /// <summary>
        /// directOnly has no default, so every caller must choose it.
        /// </summary>
        Dictionary<string, Dictionary<string, string>> GetLinkedDefectFields(List<string> fieldNames, bool directOnly);
        Dictionary<string, Dictionary<string, string>> GetParentRequirementFields(List<string> fieldNames);
        Dictionary<string, Dictionary<string, string>> GetTestCoverageFields(List<string> fieldNames);
        
        Dictionary<string, string> GetReqFields(int reqId, List<string> fieldNames);
        Dictionary<string, string> GetReqFieldsForVersion(int reqId, int version, List<string> fieldNames);
        /// <summary>
        /// This overload adds an out supportsCoverage flag to the one-argument AlmEntityExists
        /// inherited from IALMSystemEntitySupport; implementations must assign it on every normal
        /// return.
        /// </summary>
        bool AlmEntityExists(string id, out bool supportsCoverage);

        /// <summary>
        /// setVarId is an out parameter, so it must be assigned even when the result is false.
        /// </summary>
        bool IsParentReqType(string reqType, string fromReqId, out string setVarId);
        /// <summary>
        /// Each document check returns a bool and must assign errMsg before returning normally,
        /// including on success.
        /// </summary>
        bool DocumentCanMove(string documentConfig, string docIdField, string docTypeField, string targetId, out string errMsg);
        bool DocumentValidChildType(string documentConfig, string docTypeField, string newType, out string errMsg);
        bool VerifyDocument(string documentConfig, string docTypeField, string docIdField, string docAlmIdField, string approvalStatusField, bool checkedOut, string approvalStatuses, bool docFields, out string errMsg);
        /// <summary>
        /// RepairDocument takes a list of valid approval status values and RepairTopLevel a list of
        /// invalid ones, each with a default value.
        /// </summary>
        bool RepairDocument(string documentConfig, string docTypeField, string docIdField, string docAlmIdField, string approvalStatusField, string approvalStatusValidValues, string approvalStatusDefaultValue);
        bool RepairTopLevel(string documentConfig, string docTypeField, string docIdField, string docAlmIdField, string approvalStatusField, string approvalStatusInvalidValues, string approvalStatusDefaultValue);

        string GetExtReqField(string almId, string fieldName);


        void StashState();
        void RecoverStash();
        bool HasTestCoverage();
        /// <summary>
        /// Both flags have no defaults, so every caller must pass them.
        /// </summary>
        void RemoveTestCoverage(bool addComment, bool prepend);
        bool HasReqTraceability();
        void MoveToParent(string reqId, string parentReqId);
        /// <summary>
        /// traceReqIds and direction are plain strings, so their format is whatever the
        /// implementation parses.
        /// </summary>
        bool CanAddReqTraces(string reqId, string traceReqIds, string direction);
        bool CanDeleteReqTraces(string reqId, string traceReqIds, string direction);
        void EnterModule();
        void ExitModule();
        void ClearFieldReqd(string fldName, bool ignoreError = true);
        void SetFieldReqd(string fldName, bool ignoreError = true);


        /// <summary>
        /// The trace adders take one target id each, while the matching getters return lists of
        /// ids.
        /// </summary>
        void AddReqTraceFrom(string targetReqId);
        List<string> GetReqTraceFrom();
        void AddReqTraceTo(string targetReqId);
        List<string> GetReqTraceTo();
    }
}
