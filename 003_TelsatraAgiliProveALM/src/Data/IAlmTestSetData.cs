/*
 * Declares what callers can do with test sets, test lab folders and the test instances inside a
 * set. A set is chosen through AlmSetup, a set with one instance through AlmTestSetSetup, and a
 * single instance or folder through their own setup members. Fields are read and written by name.
 * CreateRunForTSTest starts a run for an instance and returns a string. Run data for instances
 * comes back through GetAllRunFields and GetRunsForTestSetTest. Members without ids act on the
 * state of the implementing object.
 */
using System.Collections.Generic;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces.DAL;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;

namespace Telsatra.AgiliProve.ALM.Data
{
    public interface IAlmTestSetData : ISystemEntitySupportLockable
    {
        IVirtualFieldSupport VirtualFieldSupport { get; set; }

        IRulesetContext RulesetContext { get; set; }

        string EntityType { get; }

        bool IsTestSetSelected();

        bool AlmEntityExists(string id);

        void AlmSetup(string testSetId, bool doRefresh = false);

        void AlmTestLabFolderSetup(string testLabFolderId, bool doRefresh = false);

        /// <summary>
        /// Takes a test set id and a test instance id together; doRefresh defaults to false.
        /// </summary>
        void AlmTestSetSetup(string testSetId, string tsTestId, bool doRefresh = false);

        void AlmTSTestSetup(string tsTestId, bool doRefresh = false);

        /// <summary>
        /// Takes the instance id as a string and returns a string.
        /// </summary>
        string CreateRunForTSTest(string tsTestId);

        string Clone(string entType);

        void DeleteCurrentEntity(string subEntityType = null);

        IUIActionResponse DoUIAction(string UIActionName);

        void FillDBEntity(ISignatureEntity entity);

        /// <summary>
        /// lastRunOnly chooses between only the latest run and every run.
        /// </summary>
        Dictionary<string, Dictionary<string, string>> GetAllRunFields(List<string> fieldNames, bool lastRunOnly);

        /// <summary>
        /// Slice form driven by limit, firstKey, lastKey and direction, beside the page-number form
        /// below.
        /// </summary>
        List<IApproverViewEntityItem> GetApproverList(string approvalPendingFieldName, string approvalStatusFieldName, Dictionary<string, string> FieldValues, int limit, string firstKey, string lastKey, int direction, string uiActionName);

        List<IApproverViewEntityItem> GetApproverList(List<string> fields, string approvalPendingFieldName, string approvalStatusFieldName, Dictionary<string, string> FieldValues, int perPage, int pageNumber, string uiActionName);

        int GetApproverListCount(string approvalPendingFieldName, string approvalStatusFieldName, Dictionary<string, string> FieldValues);

        int GetAttachmentCount(string entityType);

        string GetAttachmentList(string entityType);

        string GetAttachmentFileLocation(int testSetId, string attachmentName);

        /// <summary>
        /// This overload adds tsTestId to reach an attachment on a test instance.
        /// </summary>
        string GetAttachmentFileLocation(int testSetId, int tsTestId, string attachmentName);

        Dictionary<string, Dictionary<string, string>> GetChildFolderFields(List<string> fieldNames, int depth = 0);

        Dictionary<string, Dictionary<string, string>> GetChildTestSetFields(List<string> fieldNames, int depth = 0);

        int GetDefectCount(string entityType);

        string GetEntityId(string subEntityType);

        string GetFieldValue(string fieldName);

        string GetFieldValue(string fieldName, IALMSchemaField schemaField);

        Dictionary<string, Dictionary<string, string>> GetLinkedDefectFields(List<string> fieldNames, bool directOnly);

        Dictionary<string, Dictionary<string, string>> GetParentFolderFields(List<string> fieldNames);

        string GetPath();

        /// <summary>
        /// Takes the instance id as an int, while CreateRunForTSTest and AlmTSTestSetup take it as
        /// a string.
        /// </summary>
        List<IRunTestInstanceItem> GetRunsForTestSetTest(int tsTestId);

        List<IALMSchemaField> GetSchema(string entityType);

        ITestSetTreeItems GetTestLabChildren(long? parentAlmId);

        /// <summary>
        /// parentAlmId is nullable, so null may be passed; the filter is a string-to-string map.
        /// </summary>
        ITestSetTreeItems GetTestLabChildrenFilter(long? parentAlmId, Dictionary<string, string> filter);

        List<string> GetTestSetBreadcrumb(string testSetId, Dictionary<string, string> filter);

        Dictionary<string, string> GetTestSetFields(int testSetId, List<string> fieldNames);

        /// <summary>
        /// Returns a list of schema lists.
        /// </summary>
        List<List<IALMSchemaField>> GetTestSetSchmas();

        List<ITestSetTestInstanceItem> GetTestSetTestInstanceItems(int testSetId);

        ITestSetEntity GetTestSetEntity(string almId);

        string GetTSTestAttachment(int testSetId, int tsTestId, string attachmentName);

        /// <summary>
        /// Names the instance by int id rather than the string almId used by GetTestSetEntity.
        /// </summary>
        ITSTestEntity GetTSTestEntity(int tsTestId);

        Dictionary<string, Dictionary<string, string>> GetTSTestFields(List<string> fieldNames);

        /// <summary>
        /// Unlike the overload above, this one names the test set by id instead of using the held
        /// set.
        /// </summary>
        Dictionary<string, Dictionary<string, string>> GetTSTestFields(int testSetId, List<string> fieldNames);

        List<string> GetTSTestIds();

        List<IUIAction> GetUIActions(string entityType, long? almId);

        string Id { get; }

        bool IsEntitySelected();

        bool IsEntitySelected(string subEntityType);

        bool IsFolder();

        bool FolderHasContents();

        void MoveToFolder(string testSetId, string folderId);

        string Name { get; }

        void Post(string subEntityType = null, bool keepLocked = false);

        void Refresh();

        void SendEmail(string subject, string comment, string toUsers, string ccUsers, string groups, string addAttachments, bool queue, int maxCount);

        void SetFieldValue(string fieldName, string value);

        void SetFieldValue(string fieldName, string value, IALMSchemaField schemaField);

        /// <summary>
        /// TestSetHasRuns and TSTestHasRuns take no id, so they read the held set or instance.
        /// </summary>
        bool TestSetHasRuns();

        bool TSTestHasRuns();

        void VerifyFilter(Dictionary<string, string> filter);

        void StashState();

        /// <summary>
        /// Declared as a pair with StashState on the held state.
        /// </summary>
        void RecoverStash();
    }
}
