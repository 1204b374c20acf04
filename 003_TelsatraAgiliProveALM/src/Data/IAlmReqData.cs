/*
 * Declares what callers can do with a requirement record and the records around it. A requirement
 * is chosen by id through AlmSetup, and its fields are read and written by name. Changes are sent
 * with Post. The interface also reaches the requirement tree, trace links, test coverage, linked
 * defects, approvals and attachments. Members that take no id, such as GetFieldValue,
 * SetFieldValue, Post, ChildCount and GetReqTraceTo, have nothing to name a record but the state
 * of the implementing object. Locking comes from ISystemEntitySupportLockable and shows here in
 * Post's keepLocked flag and UnLockObject.
 */
using System.Collections.Generic;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.DAL;
using Telsatra.AgiliProve.Core.API.Interfaces;
using System.Windows.Forms;

namespace Telsatra.AgiliProve.ALM.Data
{
    public interface IAlmReqData : ISystemEntitySupportLockable
    {
        /// <summary>
        /// This and RulesetContext have public setters, so an implementation's collaborators can be
        /// replaced after it is built; the other four ALM data interfaces declare the same pair.
        /// </summary>
        IVirtualFieldSupport VirtualFieldSupport { get; set; }

        IRulesetContext RulesetContext { get; set; }

        string EntityType { get; }

        bool IsReqSelected();

        void AddReqTraceFrom(string targetReqId);

        void AddReqTraceTo(string targetReqId);

        /// <summary>
        /// doRefresh defaults to false, so a call with only an id asks for no refresh.
        /// </summary>
        void AlmSetup(string reqId, bool doRefresh = false);

        int ChildCount();

        string Clone(string entType);

        void DeleteCurrentEntity(string subEntityType = null);

        /// <summary>
        /// A false result comes with errMsg; because it is an out parameter, C# requires every
        /// implementation to assign it, even on success. Here docIdField comes before docTypeField,
        /// the reverse of the Repair and Verify methods below.
        /// </summary>
        bool DocumentCanMove(string documentConfig, string docIdField, string docTypeField, string targetId, out string errMsg);

        bool DocumentValidChildType(string documentConfig, string docTypeField, string newType, out string errMsg);

        IUIActionResponse DoUIAction(string UIActionName);

        bool EntityExists(string id);

        /// <summary>
        /// Same existence question as the overload above, but it also reports through the out flag
        /// whether the requirement supports test coverage.
        /// </summary>
        bool EntityExists(string id, out bool supportsCoverage);


        void FillDBEntity(ISignatureEntity entity);

        /// <summary>
        /// The page is chosen by perPage and pageNumber; GetApproverListCount takes the same
        /// pending field, status field and FieldValues filter without paging, so both can be built
        /// from one set of arguments.
        /// </summary>
        List<IApproverViewEntityItem> GetApproverList(List<string> fields, string approvalPendingFieldName, string approvalStatusFieldName, Dictionary<string, string> FieldValues, int perPage, int pageNumber, string uiActionName);

        int GetApproverListCount(string approvalPendingFieldName, string approvalStatusFieldName, Dictionary<string, string> FieldValues);

        string GetAttachmentFileLocation(int reqId, string attachmentName);

        int GetAttachmentCount(string entityType);

        string GetAttachmentList(string entityType);


        /// <summary>
        /// depth defaults to 0 when a caller omits it.
        /// </summary>
        Dictionary<string, Dictionary<string, string>> GetChildRequirementFields(List<string> fieldNames, int depth = 0);

        int GetDefectCount(string entityType);

        string GetExtReqField(string almId, string fieldName);

        Dictionary<string, Dictionary<string, string>> GetLinkedDefectFields(List<string> fieldNames, bool directOnly);

        Dictionary<string, Dictionary<string, string>> GetParentRequirementFields(List<string> fieldNames);

        List<string> GetReqBreadcrumb(string reqId, Dictionary<string, string> filter);

        Dictionary<string, string> GetReqFields(int reqId, List<string> fieldNames);

        /// <summary>
        /// The same lookup as GetReqFields with a version number added, so a past version's values
        /// can be read by id.
        /// </summary>
        Dictionary<string, string> GetReqFieldsForVersion(int reqId, int version, List<string> fieldNames);

        List<string> GetReqTraceFrom();

        List<string> GetReqTraceTo();

        Dictionary<string, Dictionary<string, string>> GetTestCoverageFields(List<string> fieldNames);

        string GetFieldValue(string fieldName);

        /// <summary>
        /// This overload also takes the schema field description, so the caller supplies the
        /// field's schema along with its name.
        /// </summary>
        string GetFieldValue(string fieldName, IALMSchemaField schemaField);

        /// <summary>
        /// parentAlmId is nullable, so null is a value a caller may pass as the parent.
        /// </summary>
        List<IReqTreeItem> GetReqTreeChildren(long? parentAlmId);

        List<IReqTreeItem> GetReqTreeChildrenFilter(long? parentAlmId, Dictionary<string, string> filter);

        IReqEntity GetRequirementEntity(string almId);

        List<IALMSchemaField> GetSchema(string reqType);

        List<IUIAction> GetUIActions(long? almId);

        bool HasReqTraceability();

        bool HasTestCoverage();

        string Id { get; }


        bool IsEntitySelected(string subEntityType);

        /// <summary>
        /// Besides the bool answer, setVarId is handed back through an out parameter that every
        /// implementation must assign.
        /// </summary>
        bool IsParentReqType(string reqType, string fromReqId, out string setVarId);

        void MoveToParent(string reqId, string parentReqId);

        string Name { get; }

        /// <summary>
        /// subEntityType defaults to null and keepLocked to false; the run interface differs by
        /// defaulting keepLocked to true.
        /// </summary>
        void Post(string subEntityType = null, bool keepLocked = false);

        void Refresh();

        void RemoveTestCoverage(bool addComment, bool prepend);

        /// <summary>
        /// Takes approvalStatusValidValues, while RepairTopLevel takes approvalStatusInvalidValues
        /// in the same position; the other arguments line up, so swapping the two calls changes
        /// what that string means.
        /// </summary>
        bool RepairDocument(string documentConfig, string docTypeField, string docIdField, string docAlmIdField, string approvalStatusField, string approvalStatusValidValues, string approvalStatusDefaultValue);

        bool RepairTopLevel(string documentConfig, string docTypeField, string docIdField, string docAlmIdField, string approvalStatusField, string approvalStatusInvalidValues, string approvalStatusDefaultValue);

        void SendEmail(string subject, string comment, string toUsers, string ccUsers, string groups, string addAttachments, bool queue, int maxCount);

        void SetFieldValue(string fieldName, string value);

        void SetFieldValue(string fieldName, string value, IALMSchemaField schemaField);

        /// <summary>
        /// checkedOut, approvalStatuses and docFields are extra inputs beyond the repair methods; a
        /// false result comes with errMsg, which C# requires to be assigned.
        /// </summary>
        bool VerifyDocument(string documentConfig, string docTypeField, string docIdField, string docAlmIdField, string approvalStatusField, bool checkedOut, string approvalStatuses, bool docFields, out string errMsg);

        void VerifyFilter(Dictionary<string, string> filter);

        /// <summary>
        /// StashState and RecoverStash are declared as a pair on the state of the implementing
        /// object.
        /// </summary>
        void StashState();

        void RecoverStash();

        /// <summary>
        /// The requirement interface spells this member UnLockObject; the resource interface
        /// declares UnlockObject, so code shared across both must use each exact name.
        /// </summary>
        void UnLockObject();

    }
}
