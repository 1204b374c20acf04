/*
 * Declares the data-layer contracts for an ALM project reached through the OTA client. IAlmHelper
 * is the hub: it covers server, login and project connection, project-wide parameters, users,
 * groups, lists, schema and ruleset storage, and it exposes one settable data object per entity
 * kind. The per-entity interfaces for components, defects and releases share a pattern of settable
 * VirtualFieldSupport and RulesetContext properties, setup by id, field get and set, Post, Refresh
 * and a stash pair. IAddlAlmHelpers, reached through IAlmHelper.AddlAlmHelpers, gathers SQL
 * access, upgrade flags, e-approval signature audits and per-entity cache calls.
 */
using System;
using System.Collections.Generic;
using Telsatra.AgiliProve.ALM.API;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Models;
using Telsatra.AgiliProve.ALM.Data.COM;
using Telsatra.AgiliProve.ALM.Data.Model;
using Telsatra.AgiliProve.ALM.Data.Model.SApiHelper;
using Telsatra.AgiliProve.ALM.Data.Model.Sql;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces.DAL;
using Telsatra.AgiliProve.Core.API.Interfaces.Factories;
using Telsatra.AgiliProve.Core.API.Interfaces.Models;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Models;
using Mercury.TD.Client.Ota.QC9;

namespace Telsatra.AgiliProve.ALM.Data
{
    /// <summary>
    /// Interface for support functions that do not fit under another abstraction
    /// </summary>
    public interface IAddlAlmHelpers
    {
        /// <summary>
        /// Returns the result wrapped in the project's own AlmSqlRecordset type rather than a raw
        /// OTA recordset.
        /// </summary>
        AlmSqlRecordset RunSql(string sql);
        bool AlreadyPreformedAgiliProveUpgrade();
        void SetAlreadyPreformedAgiliProveUpgrade();
        int GetEApproveSigCount();

        /// <summary>
        /// With no arguments the call passes after = 0 and max = 100, so callers wanting more than
        /// that must pass a larger max or page with after.
        /// </summary>
        List<IeApproveSigAuditRecord> GetEApproveAuditSignatures(
                                  int after = 0, int max = 100);

        /// <summary>
        /// Each cache call takes a single string id and returns nothing, so a caller cannot tell
        /// from the return whether anything was cached.
        /// </summary>
        void CacheReq(string entityId);
        void CacheComponentFolder(string entityId);
        void CacheComponent(string entityId);
        void CacheTest(string entityId);
        void CacheTestSet(string entityId);
        void CacheRun(string entityId);
        void CacheDefect(string entityId);
    }
    /// <summary>
    /// Component data contract; it extends only the lockable entity-support base and carries its
    /// own id, name and entity type.
    /// </summary>
    public interface IAlmComponentData: ISystemEntitySupportLockable
    {
        /// <summary>
        /// Both properties have setters, so the owner can assign the virtual-field and ruleset
        /// context objects after construction.
        /// </summary>
        IVirtualFieldSupport VirtualFieldSupport { get; set; }
        IRulesetContext RulesetContext { get; set; }
        string EntityType { get; }
        bool IsComponentSelected();
        bool AlmEntityExists(string id);
        void AlmSetup(string componentId, bool doRefresh = false);
        void AlmComponentSetup(string componentId, string componentStepId, string componentParamId, bool doRefresh = false);
        void AlmComponentStepSetup(string componentStepId, bool doRefresh = false);
        void AlmComponentFolderSetup(string componentFolderId, bool doRefresh = false);
        string Clone(string entType);
        bool ComponentUsedByTest();
        void DeleteCurrentEntity(string subEntityType = null);
        IUIActionResponse DoUIAction(string UIActionName);
        void FillDBEntity(ISignatureEntity entity);
        bool FolderHasContents();
        /// <summary>
        /// Two paging styles: this overload takes a limit, first and last keys and a direction,
        /// while the next one takes a field list, page size and page number.
        /// </summary>
        List<IApproverViewEntityItem> GetApproverList(string approvalPendingFieldName, string approvalStatusFieldName, Dictionary<string, string> FieldValues, int limit, string firstKey, string lastKey, int direction, string uiActionName);
        List<IApproverViewEntityItem> GetApproverList(List<string> fields, string approvalPendingFieldName, string approvalStatusFieldName, Dictionary<string, string> FieldValues, int perPage, int pageNumber, string uiActionName);
        /// <summary>
        /// Takes the same approval field names and value filter as GetApproverList but none of the
        /// paging inputs.
        /// </summary>
        int GetApproverListCount(string approvalPendingFieldName, string approvalStatusFieldName, Dictionary<string, string> FieldValues);
        int GetAttachmentCount(string entityType);
        string GetAttachmentList(string entityType);
        Dictionary<string, Dictionary<string, string>> GetChildComponentFields(List<string> fieldNames, int depth = 0);
        Dictionary<string, Dictionary<string, string>> GetChildFolderFields(List<string> fieldNames, int depth = 0);
        List<string> GetComponentBreadcrumb(string componentId, Dictionary<string, string> filter);
        IComponentTreeItem GetComponentChildren(long? parentAlmId);
        IComponentTreeItem GetComponentChildrenFilter(long? parentAlmId, Dictionary<string, string> filter);
        IComponentEntity GetComponentEntity(string almId);
        Dictionary<string, string> GetComponentFields(int componentId, List<string> fieldNames);
        Dictionary<string, string> GetComponentFieldsForVersion(int componentId, int version, List<string> fieldNames);
        int GetDefectCount(string entityType);
        string GetEntityId(string subEntityType);
        string GetFieldValue(string fieldName);
        string GetFieldValue(string fieldName, IALMSchemaField schemaField);
        /// <summary>
        /// The step and parameter ids are nullable, so a caller can ask for a component field with
        /// null passed for either.
        /// </summary>
        string GetFieldValue(string fieldName, int componentId, int? componentStepId, int? componentParamId);
        Dictionary<string, Dictionary<string, string>> GetParentFolderFields(List<string> fieldNames);
        List<IUIAction> GetUIActions(string entityType, long? almId);
        List<List<IALMSchemaField>> GetSchemas();
        string Id { get; }
        bool IsEntitySelected();
        bool IsEntitySelected(string subEntityType);
        bool IsFolder();
        void MoveToFolder(string componentId, string folderId);
        string Name { get; }
        /// <summary>
        /// With no arguments the call passes a null subEntityType and keepLocked false through this
        /// interface.
        /// </summary>
        void Post(string subEntityType = null, bool keepLocked = false);
        void Refresh();
        void SendEmail(string subject, string comment, string toUsers, string ccUsers, string groups, string addAttachments, bool queue, int maxCount);
        void SetFieldValue(string fieldName, string value);
        /// <summary>
        /// The overload taking an IALMSchemaField lets a caller supply the field definition
        /// directly; the shorter overload has only the name and value.
        /// </summary>
        void SetFieldValue(string fieldName, string value, IALMSchemaField schemaField);
        void VerifyFilter(Dictionary<string, string> filter);
        void StashState();
        void RecoverStash();
    }
    /// <summary>
	/// This is the Interface for the Defect Sub Factory
	/// </summary>
	public interface IAlmDefectData : ISystemEntitySupportLockable
	{
        /// <summary>
        /// Defect data contract, mirroring the component one and adding defect links, defect lists
        /// and OTA field definitions.
        /// </summary>
        IVirtualFieldSupport VirtualFieldSupport { get; set; }
        IRulesetContext RulesetContext { get; set; }
        string EntityType { get; }
        bool IsDefectSelected();
        void AddDefectLink(string linkDefectId);
		bool AlmEntityExists(string id);
		void AlmSetup(string defectId, bool doRefresh = false);
		string Clone(string entType);
		void CopyLinkedEntities(string sourceDefectId, string targetDefectId, bool doPost);
		void DeleteCurrentEntity(string subEntityType = null);
		IUIActionResponse DoUIAction(string UIActionName);
		void FillDBEntity(ISignatureEntity entity);
		List<IApproverViewEntityItem> GetApproverList(string approvalPendingFieldName, string approvalStatusFieldName, Dictionary<string, string> FieldValues, int limit, string firstKey, string lastKey, int direction, string uiActionName);
		List<IApproverViewEntityItem> GetApproverList(List<string> fields, string approvalPendingFieldName, string approvalStatusFieldName, Dictionary<string, string> FieldValues, int perPage, int pageNumber, string uiActionName);
		int GetApproverListCount(string approvalPendingFieldName, string approvalStatusFieldName, Dictionary<string, string> FieldValues);
		int GetAttachmentCount(string entityType);
		string GetAttachmentFileLocation(int defectId, string attachmentName);
		string GetAttachmentList(string entityType);
		int GetDefectCount(string entityType);
		/// <summary>
		/// A call with no arguments binds to this overload, since filterDefinitions defaults to
		/// null; the string overload requires an entity type.
		/// </summary>
		int GetDefectCount(Dictionary<string, string> filterDefinitions = null);
		IDefectEntity GetDefectEntity(string almId);
		Dictionary<string, string> GetDefectFields(int defectId, List<string> fieldNames);
		/// <summary>
		/// recordLimit is a long, while the paged overload below takes an int page size and page
		/// number along with a field list.
		/// </summary>
		List<IDefectListItem> GetDefects(long recordLimit, Dictionary<string, string> filterDefinitions = null);
		List<IDefectListItem> GetDefects(List<string> fields, int perPage, int pageNumber, Dictionary<string, string> filterDefinitions = null);
		List<List<IALMSchemaField>> GetDefectSchemas();
		string GetEntityId(string subEntityType);
		string GetFieldValue(string fieldName);
		string GetFieldValue(string fieldName, IALMSchemaField schemaField);
		/// <summary>
		/// Returns the OTA field definition as the project's IOtaField wrapper.
		/// </summary>
		IOtaField GetOtaFieldDefinition(string fieldName);
		List<IALMSchemaField> GetSchema(string entityType);
		string Id { get; }
		bool IsEntitySelected(string subEntityType);
		void Post(string subEntityType = null, bool keepLocked = false);
		void Refresh();
		void SendEmail(string subject, string comment, string toUsers, string ccUsers, string groups, string addAttachments, bool queue, int maxCount);
		void SetFieldValue(string fieldName, string value);
		void SetFieldValue(string fieldName, string value, IALMSchemaField schemaField);
		string Summary { get; }
		void VerifyFilter(Dictionary<string, string> filter);
		void StashState();
		void RecoverStash();
	}
	/// <summary>
	/// Disposable, so owners can release it with a using block or an explicit Dispose call.
	/// </summary>
	public interface IAlmHelper : IDisposable
	{
		/// <summary>
		/// Exposes the OTA client TDConnection itself, and it is settable, so the connection can be
		/// supplied from outside.
		/// </summary>
		TDConnection otaTDConn { get; set; }
		/// <summary>
		/// Takes domain, project, user and password in one call, alongside the separate
		/// ConnectServer, Login and SetProject members.
		/// </summary>
		void Connect(string domain, string project, string user, string pass);
		bool IsServerConnected();
		void ConnectServer();
		void DisconnectServer();
		void Login(string user, string pass);
		bool IsLoggedIn();
		void Logout();
		void SetProject(string domain, string project);
		bool IsProjectConnected();
		void DisconnectProject();

        string UserId { get; }
		string AlmUrl { get; }
		string DomainName { get; }
		string ProjectName { get; }
        /// <summary>
        /// ServerTime is read-only here.
        /// </summary>
        DateTime ServerTime { get; }
        string ProjectSessionId { get; }

		IAddlAlmHelpers AddlAlmHelpers { get;}
		/// <summary>
		/// Takes the action, entity id, entity type and description as four separate strings.
		/// </summary>
		void AddAlmAudit(string action, string entityId,
				 string entityType, string description);
		void ApplyParams(Dictionary<string, string> paramTable);
		bool CheckFieldHistoryFlags(List<string> tableNames);
		void CopyEngineFilesTo(IAlmHelper targetConn);
		void CopyProjectParamsTo(IAlmHelper targetHelper);
		/// <summary>
		/// A call passing only the target binds to the one-parameter overload above, since C#
		/// prefers the candidate that needs no default argument; this overload is reached only when
		/// forceProjectParams is passed explicitly.
		/// </summary>
		void CopyProjectParamsTo(IAlmHelper targetConnectionHelper,
								 bool forceProjectParams = true);
		void CopyRulesetTo(IAlmHelper targetConnection);
        bool DoRootRequirementCheckout(string comment);
        bool DoRootRequirementCheckin(string comment);
		/// <summary>
		/// Each FillDBEntity_ variant fills the given ISignatureEntity for one entity kind, taking
		/// that entity's id as a string.
		/// </summary>
		void FillDBEntity_Component(ISignatureEntity entity, string compId);
		void FillDBEntity_Defect(ISignatureEntity entity, string defectId);
		void FillDBEntity_Req(ISignatureEntity entity, string reqId);
		void FillDBEntity_Resource(ISignatureEntity entity, string resId);
		void FillDBEntity_Run(ISignatureEntity entity, string runId);
		void FillDBEntity_Test(ISignatureEntity entity, string testId);
		void FillDBEntity_TestSet(ISignatureEntity entity, string testSetId);
		string GetAlmEntityTypeTableName(string entType);
		List<DomainProject> GetDomainProjectList();
		List<IEntityLifecycleItem> GetAlmLifecycleItems(string entType, string entityId, string approvalStatusColumnName, string rejReasonColumnName);
		/// <summary>
		/// Two ways to describe the field: by its IALMSchemaField or by a bare int data type;
		/// SetFieldStringRepresentation below takes a string value and a schema field.
		/// </summary>
		string GetFieldStringRepresentation(object fld, IALMSchemaField almSchemaField);
		string GetFieldStringRepresentation(object fld, int dataType);
		string GetFieldTableName(string fieldName);
		string[] GetListNames();
		string[] GetListValues(string listName);
		IOtaField GetOtaField(string fieldName);
		List<string> GetProjectGroups();
		string GetProjectPUID();
		string GetProjectPUID(string domain, string project);
		List<AlmUserInfo> GetProjectUsers();
		List<string> GetReqTypes();
		List<IALMSchemaField> GetSortedSchema(string type, IModelFactory<IALMSchemaField> almSchemaFieldFactory, List<string> sortedFieldNames);
		List<IALMSchemaField> GetSortedSchemaReqType(string reqType, IModelFactory<IALMSchemaField> almSchemaFieldFactory, List<string> sortedFieldNames);
		string GetTDParam(string paramName);
		UserGroupMembership GetUserGroupMembership();
		string GetUserGroups(string userId);
		/// <summary>
		/// C# requires an implementation to assign all three out values before returning normally.
		/// </summary>
		void GetUserInfo(out string userId, out string userFullName, out string userEmail);
		List<string> GetUserListForEmail(string users, string groups, bool queue);
		/// <summary>
		/// hideModules defaults to null, so a call with no arguments passes no list of modules to
		/// hide.
		/// </summary>
		List<string> GetVisisbleModules(List<string> hideModules = null);
		bool IsInGroup(string groupName);
		bool IsInGroup(string userId, string groupName);
		bool IsListHierarchical(string listName);
		bool IsVersionControlEnabled();        
		bool IsVersionControlEnabled(string domain, string project);
		/// <summary>
		/// Takes a Type argument in addition to the ruleset context and reports its outcome as a
		/// bool.
		/// </summary>
		bool LoadProjectParameters(IRulesetContext rulesetContext, Type apGlobalType);
		string LoadRulesetFromProject(IRulesetContext rulesetContext);
		// ----Ruleset Release
		int PerformCrossProjectCustomization(string targetDomain,
											 string targetProject);
		void ReadProjectParamsAndValues(ProjectParamsAndValues ppv);
		bool SaveRulesetToProject(IRulesetContext rulesetContext);
		void SaveScript(string varName, string script);
		void SendFramedMail(string sendTo, string sendFrom, string subject, string message);
		void SendSimpleEmail(string subject, string comment, string users, string ccUsers, string groups, int maxCount);
		void SetFieldStringRepresentation(object otaObj, string value, IALMSchemaField almSchemaField);
		void SetProjectParameters(IProjectParamList projParamList, Dictionary<string, string> parameters);
	
		void UpdateHistoryFlags();
		string UpdateUserGroupMembership(UserGroupMembership userGroupMembership);
		/// <summary>
		/// Takes the same target domain and project as PerformCrossProjectCustomization but returns
		/// a bool instead of an int.
		/// </summary>
		bool VerifyCrossProjectCustomization(string targetDomain,
											 string targetProject);
		// --- Project Update Support

		bool ProjectUpdateSupport_DoUpdate(string projectUpdateDefFile,
													  System.Text.StringBuilder errors);
		/// <summary>
		/// Takes the same definition file path as ProjectUpdateSupport_DoUpdate but no error
		/// builder and returns nothing, so it can report a problem only by throwing.
		/// </summary>
		void ProjectUpdateSupportHelper_VerifyDataFile(string projectUpdateDefFile);

		/// <summary>
		/// All eight entity data properties have setters, so the helper's per-entity objects can be
		/// swapped or injected after construction.
		/// </summary>
		IAlmReqData AlmReqData { get; set; }
		IAlmResourceData AlmResourceData { get; set; }
		IAlmComponentData AlmComponentData { get; set; }
		IAlmTestData AlmTestData { get; set; }
		IAlmTestSetData AlmTestSetData { get; set; }
		IAlmRunData AlmRunData { get; set; }
		IAlmDefectData AlmDefectData { get; set; }
		IAlmReleaseData AlmReleaseData { get; set; }
    }
    
    /// <summary>
    /// Release data contract, limited to existence checks, release tree and cycle lookups, and the
    /// stash pair.
    /// </summary>
    public interface IAlmReleaseData : ISystemEntitySupportLockable
	{
        IVirtualFieldSupport VirtualFieldSupport { get; set; }
        IRulesetContext RulesetContext { get; set; }
        string EntityType { get; }
        bool AlmEntityExists(string id);
        /// <summary>
        /// Unlike the nullable parent ids in the test and component trees, releaseFolderId is a
        /// non-nullable long, so a caller must always supply a folder id.
        /// </summary>
        IReleaseTreeItems GetReleaseChildren(long releaseFolderId);
        List<ICycleItem> GetReleaseCycles(long releaseId);
        string Id { get; }
        void StashState();
        void RecoverStash();
    }
}
