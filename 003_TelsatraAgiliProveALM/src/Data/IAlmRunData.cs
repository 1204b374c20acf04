/*
 * Declares what callers can do with test runs and their run steps. A run is chosen through
 * AlmSetup, a run together with a step through AlmRunSetup, and a step alone through
 * AlmRunStepSetup. Runs can also be listed and counted with an optional filter. Fields are read
 * and written by name on the held run or step, or gathered across steps, covered requirements and
 * linked defects. Post defaults to keeping the lock, unlike the sibling interfaces.
 * RunReExecutionCreate takes a DesStepInfo from the Data.Model namespace.
 */
using System.Collections.Generic;
using Telsatra.AgiliProve.ALM.Data.Model;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.DAL;
using System.Windows.Forms;

namespace Telsatra.AgiliProve.ALM.Data
{
    public interface IAlmRunData : ISystemEntitySupportLockable
    {
        IVirtualFieldSupport VirtualFieldSupport { get; set; }

        IRulesetContext RulesetContext { get; set; }

        string EntityType { get; }

        bool IsRunSelected();

        bool AlmEntityExists(string id);

        /// <summary>
        /// Takes a step id alongside the run id; doRefresh defaults to false.
        /// </summary>
        void AlmRunSetup(string runId, string stepId, bool doRefresh = false);

        void AlmRunStepSetup(string stepId, bool doRefresh = false);

        void AlmSetup(string runId, bool doRefresh = false);

        void DeleteCurrentEntity(string subEntityType = null);

        IUIActionResponse DoUIAction(string UIActionName);

        void FillDBEntity(ISignatureEntity entity);

        /// <summary>
        /// Slice form: limit, firstKey, lastKey and direction drive the fetch instead of a page
        /// number.
        /// </summary>
        List<IApproverViewEntityItem> GetApproverList(string approvalPendingFieldName, string approvalStatusFieldName, Dictionary<string, string> FieldValues, int limit, string firstKey, string lastKey, int direction, string uiActionName);

        List<IApproverViewEntityItem> GetApproverList(List<string> fields, string approvalPendingFieldName, string approvalStatusFieldName, Dictionary<string, string> FieldValues, int perPage, int pageNumber, string uiActionName);

        int GetApproverListCount(string approvalPendingFieldName, string approvalStatusFieldName, Dictionary<string, string> FieldValues);

        int GetAttachmentCount(string entityType);

        string GetAttachmentFileLocation(int runId, string attachmentName);

        /// <summary>
        /// This overload adds runStepId to reach an attachment on a step rather than on the run.
        /// </summary>
        string GetAttachmentFileLocation(int runId, int runStepId, string attachmentName);

        string GetAttachmentList(string entityType);

        Dictionary<string, Dictionary<string, string>> GetCoveredRequirementFields(List<string> fieldNames);

        int GetDefectCount(string entityType);

        string GetEntityId(string subEntityType);

        string GetFieldValue(string fieldName);

        string GetFieldValue(string fieldName, IALMSchemaField schemaField);

        /// <summary>
        /// includeStepDefects chooses whether defects linked to steps are gathered as well.
        /// </summary>
        Dictionary<string, Dictionary<string, string>> GetLinkedDefectFields(List<string> fieldNames, bool includeStepDefects);

        /// <summary>
        /// filterDefinitions defaults to null, so the count can be asked for with no filter.
        /// </summary>
        int GetRunCount(Dictionary<string, string> filterDefinitions = null);

        IRunEntity GetRunEntity(string almId);

        Dictionary<string, string> GetRunFields(int runId, List<string> fieldNames);

        /// <summary>
        /// Two listing forms: one capped by a long recordLimit, one paged by perPage and pageNumber
        /// with a field list; both take an optional filter.
        /// </summary>
        List<IRunListItem> GetRuns(long recordLimit, Dictionary<string, string> filterDefinitions = null);

        List<IRunListItem> GetRuns(List<string> fields, int perPage, int pageNumber, Dictionary<string, string> filterDefinitions = null);

        List<List<IALMSchemaField>> GetRunSchemas();

        /// <summary>
        /// Returns a list of strings for one field name, unlike GetFieldValue, which returns a
        /// single string.
        /// </summary>
        List<string> GetRunStepsFieldValue(string fieldName);

        List<IALMSchemaField> GetSchema(string entityType);

        string GetStepAttachment(int runId, int stepId, string attachmentName);

        Dictionary<string, Dictionary<string, string>> GetStepFields(List<string> fieldNames);

        string Id { get; }

        bool IsEntitySelected();
        bool IsEntitySelected(string subEntityType);

        string Name { get; }

        /// <summary>
        /// keepLocked defaults to true here, while the requirement, resource, test and test-set
        /// interfaces default it to false, so a call with no arguments behaves differently across
        /// them.
        /// </summary>
        void Post(string subEntityType = null, bool keepLocked = true);

        void Refresh();
        void SendEmail(string subject, string comment, string toUsers, string ccUsers, string groups, string addAttachments, bool queue, int maxCount);

        /// <summary>
        /// Takes the step to start from as a DesStepInfo, plus an approval status field name and
        /// value, and reports the result as a bool.
        /// </summary>
        bool RunReExecutionCreate(DesStepInfo startStep, string appStatusField, string appStatusValue);

        void SetFieldValue(string fieldName, string value);

        void SetFieldValue(string fieldName, string value, IALMSchemaField schemaField);

        void VerifyFilter(Dictionary<string, string> filter);
        void StashState();
        /// <summary>
        /// Declared as a pair with StashState on the held state.
        /// </summary>
        void RecoverStash();
    }
}
