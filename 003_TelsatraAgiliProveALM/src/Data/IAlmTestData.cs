/*
 * Declares what callers can do with tests and the records attached to them: design steps,
 * configurations, parameters and test folders. AlmTestSetup can take a test, design step,
 * configuration and parameter in one call; narrower setup members take a single step or folder id.
 * Beyond reading and writing fields, it covers requirement coverage, called and calling tests,
 * component steps, the test sets that contain a test, and checks on runs and test-set membership.
 * Members without ids act on the state of the implementing object.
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
    public interface IAlmTestData : ISystemEntitySupportLockable
    {
        IVirtualFieldSupport VirtualFieldSupport { get; set; }

        IRulesetContext RulesetContext { get; set; }

        string EntityType { get; }

        bool IsTestSelected();

        void AddReqCoverage(string id);

        /// <summary>
        /// Takes four ids at once: test, design step, configuration and parameter; doRefresh
        /// defaults to false.
        /// </summary>
        void AlmTestSetup(string testId, string designStepId, string testConfigId, string testParameterId, bool doRefresh = false);

        void AlmTestStepSetup(string designStepId, bool doRefresh = false);

        void AlmSetup(string testId, bool doRefresh = false);

        void AlmTestFolderSetup(string testFolderId, bool doRefresh = false);

        string Clone(string entType);

        bool ConfigHasRuns();

        /// <summary>
        /// Names both source and target tests, so it does not depend on the held test; doPost
        /// chooses whether a post follows.
        /// </summary>
        void CopyReqCoverage(string sourceTestId, string targetTestId, bool doPost);

        void DeleteCurrentEntity(string subEntityType = null);

        IUIActionResponse DoUIAction(string UIActionName);

        bool EntityExists(string id);

        void FillDBEntity(ISignatureEntity entity);

        bool FolderHasContents();

        List<IApproverViewEntityItem> GetApproverList(List<string> fields, string approvalPendingFieldName, string approvalStatusFieldName, Dictionary<string, string> FieldValues, int perPage, int pageNumber, string uiActionName);

        int GetApproverListCount(string approvalPendingFieldName, string approvalStatusFieldName, Dictionary<string, string> FieldValues);

        string GetAttachmentFileLocation(int testId, string attachmentName);

        /// <summary>
        /// This overload adds desStepId to reach an attachment on a design step.
        /// </summary>
        string GetAttachmentFileLocation(int testId, int desStepId, string attachmentName);

        string GetAttachmentList(string entityType);

        int GetAttachmentCount(string entityType);

        /// <summary>
        /// Called and calling tests come back as int ids, while GetUsingTests returns strings.
        /// </summary>
        List<int> GetCalledTests();

        int GetCalledTestStepCount(int calledTestId);

        List<int> GetCallingTests();

        Dictionary<string, Dictionary<string, string>> GetChildFolderFields(List<string> fieldNames, int depth = 0);

        Dictionary<string, Dictionary<string, string>> GetChildTestFields(List<string> fieldNames, int depth = 0);

        Dictionary<string, Dictionary<string, string>> GetLinkedDefectFields(List<string> fieldNames, bool directOnly);

        Dictionary<string, Dictionary<string, string>> GetParentFolderFields(List<string> fieldNames);

        /// <summary>
        /// Each entry is a named tuple of type and id, both strings.
        /// </summary>
        List<(string type, string id)> GetComponentStepIds();

        Dictionary<string, Dictionary<string, string>> GetConfigFields(List<string> fieldNames);

        Dictionary<string, Dictionary<string, string>> GetContainingTestSetFields(List<string> fieldNames);

        /// <summary>
        /// A second form of the containing-test-set lookup, grouped by configuration.
        /// </summary>
        Dictionary<string, Dictionary<string, string>> GetContainingTestSetFields_ByConfig(List<string> fieldNames);

        Dictionary<string, Dictionary<string, string>> GetCoveredRequirementFields(List<string> fieldNames);

        int GetDefectCount(string entityType);

        string GetEntityId(string subEntityType);

        string GetFieldValue(string fieldName);

        string GetFieldValue(string fieldName, IALMSchemaField schemaField);

        /// <summary>
        /// Names the test by id, with nullable design step, configuration and parameter ids; null
        /// may be passed for any of those three.
        /// </summary>
        string GetFieldValue(string fieldName, int testId, int? designStepId, int? configId, int? paramId);

        string GetPath();

        Dictionary<string, Dictionary<string, string>> GetStepFields(List<string> fieldNames);

        List<string> GetTestBreadcrumb(string entityId, Dictionary<string, string> filter);

        /// <summary>
        /// parentAlmId is nullable, so null may be passed; results come back as ITestTreeItems.
        /// </summary>
        ITestTreeItems GetTestChildrenFilter(long? parentAlmId, Dictionary<string, string> filter);

        ITestEntity GetTestEntity(string almId);

        Dictionary<string, string> GetTestFields(int testId, List<string> fieldNames);

        Dictionary<string, string> GetTestFieldsForVersion(int testId, int version, List<string> fieldNames);

        ITestTreeItems GetTestPlanChildren(long? parentAlmId);

        /// <summary>
        /// Returns a list of schema lists.
        /// </summary>
        List<List<IALMSchemaField>> GetTestSchemas();

        List<IUIAction> GetUIActions(string entityType, long? almId);

        List<string> GetUsingTests();

        List<string> GetUsingResources();

        string Id { get; }

        bool IsEntitySelected();

        bool IsEntitySelected(string subEntityType);

        bool IsFolder();

        void MoveToFolder(string testId, string folderId);

        string Name { get; }

        void Post(string subEntityType = null, bool keepLocked = false);

        void Refresh();

        void SendEmail(string subject, string comment, string toUsers, string ccUsers, string groups, string addAttachments, bool queue, int maxCount);

        /// <summary>
        /// addComment and prepend match the flags on RemoveTestCoverage in the requirement
        /// interface.
        /// </summary>
        void RemoveReqCoverage(bool addComment, bool prepend);

        void SetFieldValue(string fieldName, string value);

        void SetFieldValue(string fieldName, string value, IALMSchemaField schemaField);

        /// <summary>
        /// These three checks return bool without taking an id, so they read the held test or
        /// configuration.
        /// </summary>
        bool TestConfigIncludedInTestSet();

        bool TestHasRuns();

        bool TestIncludedInTestSet();

        void VerifyFilter(Dictionary<string, string> filter);

        void StashState();

        /// <summary>
        /// Declared as a pair with StashState on the held state.
        /// </summary>
        void RecoverStash();
    }
}
