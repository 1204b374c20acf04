/*
 * Declares the contracts a ruleset uses to work with test-lab test sets and test-plan tests, plus
 * an event delegate for logon data updates. Each interface pairs OTA setup methods, which take
 * entity ids and an optional refresh flag, with queries, tree navigation, field lookups and edits.
 * Several members, such as TestSetHasRuns, GetTSTestIds or StashState, take no entity id, so their
 * result depends on state held by the implementing object rather than on arguments. Both
 * interfaces extend the same three base contracts and share much of their shape, including filter
 * verification, module enter and exit, and field-required toggles.
 */
using System.Collections.Generic;
using Telsatra.AgiliProve.ALM.Data;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces.System;

namespace Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset
{
    /// <summary>
    /// Test-set side of the ruleset support; besides its own members, an implementation must also
    /// satisfy the three inherited entity-support contracts, including the lockable one.
    /// </summary>
    public interface ITestSetSystemEntitySupport
        : IALMSystemEntitySupport, ISystemEntitySupport, ISystemEntitySupportLockable
    {
        IAlmTestSetData AlmTestSetData { get; }
        /// <summary>
        /// The default of false for doRefresh applies to calls made through this interface; a
        /// default declared on the implementing class applies only when it is called through the
        /// class type.
        /// </summary>
        void AlmOtaSetup(string testSetId, bool doRefresh = false);
        void AlmOtaTestLabFolderSetup(string testLabFolderId, bool doRefresh = false);
        /// <summary>
        /// Takes the test set and TS test ids as strings, while the attachment, run and field
        /// lookups below take them as ints, so callers convert between the two forms.
        /// </summary>
        void AlmOtaTestSetSetup(string testSetId, string tsTestId, bool doRefresh = false);
        bool CanAddTests();
        bool CanRemoveTests();
        bool FolderHasContents();
        bool IsFolder();
        /// <summary>
        /// The overload with tsTestId resolves an attachment on a test instance within the set; the
        /// two-argument overload has only the test set id.
        /// </summary>
        string GetAttachmentFileLocation(int testSetId, int tsTestId, string attachmentName);
        string GetAttachmentFileLocation(int testSetId, string attachmentName);
        string GetPath();
        List<IRunTestInstanceItem> GetRunsForTestSetTest(int tsTestId);
        List<IALMSchemaField> GetSchema(string entityType);
        /// <summary>
        /// parentAlmId is nullable, so callers may pass null when they have no parent id.
        /// </summary>
        ITestSetTreeItems GetTestLabChildren(long? parentAlmId);
        ITestSetTreeItems GetTestLabChildrenFilter(long? parentAlmId, Dictionary<string, string> filter);
        /// <summary>
        /// Returns nothing, so it can reject a filter only by throwing or through a side effect;
        /// the filter has the same string-to-string shape as the one taken by
        /// GetTestLabChildrenFilter and GetTestSetBreadcrumb.
        /// </summary>
        void VerifyFilter(Dictionary<string, string> filter);
        List<string> GetTestSetBreadcrumb(string entityId, Dictionary<string, string> filter);
        ITestSetEntity GetTestSetEntity(string almId);
        List<List<IALMSchemaField>> GetTestSetSchmas();
        List<ITestSetTestInstanceItem> GetTestSetTestInstanceItems(int testSetId);
        string GetTSTestAttachment(int testSetId, int tsTestId, string attachmentName);
        ITSTestEntity GetTSTestEntity(int tsTestId);
        List<string> GetTSTestIds();
        List<IUIAction> GetUIActions(string entityType, long? almId);
        bool TestSetHasRuns();
        bool TSTestHasRuns();
        /// <summary>
        /// The field queries return a string-to-string map under each string key of the outer
        /// dictionary; lastRunOnly and directOnly are plain flags the caller must always supply.
        /// </summary>
        Dictionary<string, Dictionary<string, string>> GetAllRunFields(List<string> fieldNames, bool lastRunOnly);
        Dictionary<string, Dictionary<string, string>> GetLinkedDefectFields(List<string> fieldNames, bool directOnly);
        Dictionary<string, Dictionary<string, string>> GetParentFolderFields(List<string> fieldNames);
        /// <summary>
        /// depth defaults to 0 when called through this interface.
        /// </summary>
        Dictionary<string, Dictionary<string, string>> GetChildFolderFields(List<string> fieldNames, int depth = 0);
        Dictionary<string, Dictionary<string, string>> GetChildTestSetFields(List<string> fieldNames, int depth = 0);
        Dictionary<string, Dictionary<string, string>> GetTSTestFields(List<string> fieldNames);
        Dictionary<string, Dictionary<string, string>> GetTSTestFields(int testSetId, List<string> fieldNames);
        Dictionary<string, string> GetTestSetFields(int testSetId, List<string> fieldNames);
        /// <summary>
        /// Both members take and return nothing, so anything stashed lives inside the implementing
        /// instance and must be recovered on that same instance.
        /// </summary>
        void StashState();
        void RecoverStash();
        void MoveToFolder(string testSetId, string folderId);

        /// <summary>
        /// EnterModule and ExitModule carry no arguments; any module state they set is held by the
        /// implementation.
        /// </summary>
        void EnterModule();
        void ExitModule();

        /// <summary>
        /// ignoreError defaults to true, so a one-argument call through this interface passes true.
        /// </summary>
        void ClearFieldReqd(string fldName, bool ignoreError = true);
        void SetFieldReqd(string fldName, bool ignoreError = true);
    }
    /// <summary>
    /// Test-plan counterpart of the test-set contract, adding requirement coverage, design steps,
    /// configurations, parameters and called or calling tests.
    /// </summary>
    public interface ITestSystemEntitySupport 
        : IALMSystemEntitySupport, ISystemEntitySupport, ISystemEntitySupportLockable
    {
        void AlmOtaSetup(string testId, bool doRefresh = false);
        void AlmOtaTestFolderSetup(string testFolderId, bool doRefresh = false);
        /// <summary>
        /// All four ids are strings here, while GetFieldValue below takes the same ids as an int
        /// and three nullable ints.
        /// </summary>
        void AlmOtaTestSetup(string testId, string designStepId, string testConfigId, string testParameterId, bool doRefresh = false);
        IAlmTestData AlmTestData { get; }
        bool CanAddComponentsToTest();
        bool CanAddFlowsToTest();
        bool CanRemoveComponentsFromTest();
        bool CanRemoveFlowsFromTest();
        bool ConfigHasRuns();
        void CopyReqCoverage(string sourceTestId, string targetTestId, bool doPost);
        bool FolderHasContents();
        string GetAttachmentFileLocation(int testId, int desStepId, string attachmentName);
        string GetAttachmentFileLocation(int testId, string attachmentName);                
        List<int> GetCalledTests();
        List<int> GetCallingTests();
        /// <summary>
        /// designStepId, configId and paramId are nullable, so a caller can pass null for any of
        /// them.
        /// </summary>
        string GetFieldValue(string fieldName, int testId, int? designStepId, int? configId, int? paramId);
        string GetPath();
        List<string> GetTestBreadcrumb(string entityId, Dictionary<string, string> filter);
        ITestTreeItems GetTestChildrenFilter(long? parentAlmId, Dictionary<string, string> filter);
        void VerifyFilter(Dictionary<string, string> filter);
        ITestEntity GetTestEntity(string almId);
        ITestTreeItems GetTestPlanChildren(long? parentAlmId);
        List<List<IALMSchemaField>> GetTestSchemas();
        List<IUIAction> GetUIActions(string entityType, long? almId);
        bool IsFolder();
        bool TestHasRuns();

        void AddReqCoverage(string id);
        void RemoveReqCoverage(bool addComment, bool prepend);

        Dictionary<string, Dictionary<string, string>> GetCoveredRequirementFields(List<string> fieldNames);
        Dictionary<string, Dictionary<string, string>> GetStepFields(List<string> fieldNames);
        Dictionary<string, string> GetTestFields(int testId, List<string> fieldNames);
        Dictionary<string, string> GetTestFieldsForVersion(int testId, int version, List<string> fieldNames);
        /// <summary>
        /// Each element is a named tuple, so callers read the type and id parts by name.
        /// </summary>
        List<(string type, string id)> GetComponentStepIds();
        Dictionary<string, Dictionary<string, string>> GetConfigFields(List<string> fieldNames);
        Dictionary<string, Dictionary<string, string>> GetChildFolderFields(List<string> fieldNames, int depth = 0);
        Dictionary<string, Dictionary<string, string>> GetChildTestFields(List<string> fieldNames, int depth = 0);
        Dictionary<string, Dictionary<string, string>> GetLinkedDefectFields(List<string> fieldNames, bool directOnly);
        Dictionary<string, Dictionary<string, string>> GetParentFolderFields(List<string> fieldNames);
        Dictionary<string, Dictionary<string, string>> GetContainingTestSetFields(List<string> fieldNames);
        Dictionary<string, Dictionary<string, string>> GetContainingTestSetFields_ByConfig(List<string> fieldNames);
        int GetCalledTestStepCount(int calledTestId);
        void StashState();
        void RecoverStash();
        bool TestIncludedInTestSet();
        bool TestConfigIncludedInTestSet();
        void MoveToFolder(string testId, string folderId);

        void EnterModule();
        void ExitModule();

        void ClearFieldReqd(string fldName, bool ignoreError = true);
        void SetFieldReqd(string fldName, bool ignoreError = true);
        List<string> GetUsingTests();
        List<string> GetUsingResources();
    }
}

namespace Telsatra.AgiliProve.ALM.API.RulesetEditorSupport
{
    /// <summary>
    /// Follows the sender-plus-payload event shape, but the payload is a QCLogonData instance
    /// rather than an EventArgs type.
    /// </summary>
    public delegate void CtlQCLogonDataUpdated(object sender, QCLogonData e);
}
