/*
 * Declares the contracts the core API is built on: a core service for login and user locking,
 * pluggable systems, UI action responses, data-access records and services, and the ruleset model.
 * A factory hands out one service per record area, and four of those services share a shape of
 * New, Get, Exists, Insert, Update, Delete, ParseJSON and GetJSON. Signatures hash as a tree: each
 * entity, field, linked item and attachment has an AddHash taking a shared StringBuilder and an
 * optional IExcludeDefinition. Actions, conditions, consequences, executable supports, fields and
 * field mappings all extend IPersist and IDiff, so each loads and saves as XML and can be
 * compared.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using log4net;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Interfaces.DAL;
using Telsatra.AgiliProve.Core.API.Interfaces.DAL.Services;
using Telsatra.AgiliProve.Core.API.Interfaces.Models;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.ServerTask;
using Telsatra.AgiliProve.Core.API.Interfaces.Sessions;
using Telsatra.AgiliProve.Core.API.Models;
using Telsatra.AgiliProve.Core.API.Models.Ruleset;
using Telsatra.AgiliProve.Core.API.Models.SystemWeb;

namespace Telsatra.AgiliProve.Core.API.Interfaces
{
	/// <summary>
	/// SessionData is a settable property, and DisconnectUser takes no arguments, unlike the lock
	/// methods that each name a userId.
	/// </summary>
	public interface ICoreService
	{
		ISessionData SessionData { get; set; }
		/// <summary>
		/// Login returns the user record rather than a Boolean and takes the connection IP address
		/// as a third argument; VerifyAuthentication returns only a Boolean and adds a flag about
		/// an active session.
		/// </summary>
		IUserInfo Login(String userId, String password, String connectionIPAddress);
		Boolean VerifyAuthentication(String username, String password, Boolean verifyActiveSession);
		void LockUser(String userId);
		void UnlockUser(String userId);
		Boolean IsUserLocked(String userId);
		Boolean IsUserAgiliProveAdmin(String userId);
		void DisconnectUser();
	}

	/// <summary>
	/// GetEditorSystemEntityContribs comes with and without a systemName filter, while
	/// GetEditorSystemEntityContrib picks a single entry by system and name.
	/// </summary>
	public interface IRulesetContrib
	{
		List<String> GetEntityNames();
		List<EditorMenuContrib> GetEditorFileMenuContribs();
		List<EditorSystemEntityContrib> GetEditorSystemEntityContribs();
		List<EditorSystemEntityContrib> GetEditorSystemEntityContribs(String systemName);
		EditorSystemEntityContrib GetEditorSystemEntityContrib(String systemName, String name);
	}

	/// <summary>
	/// SetCoreService and GetCoreService form a setter and getter pair instead of a property;
	/// several members take the ISessionData they act on as an argument.
	/// </summary>
	public interface ISystem
	{
		String Name { get; }
		String Label { get; }
		void SetCoreService(ICoreService coreService);
		ICoreService GetCoreService();
		List<SnapInFunctionInfo> GetAdminFunctions();
		List<SnapInFunctionInfo> GetPreferenceFunctions();
		SnapInFunctionInfo GetSystemSelectInfo();
		SnapInFunctionInfo GetMainServiceInfo(ISessionData sessionData);
		void DoConnect(ISessionData sessionData, string connInfo);
		void RemoveSession(ISessionData sessionData);
		/// <summary>
		/// GetRulesetContext takes a reset flag, while SetRulesetContext, ResetRulesetContext by
		/// project name and CleanupRuleset act on the context as separate calls.
		/// </summary>
		IRulesetContext GetRulesetContext(Boolean reset);
		void SetRulesetContext(IRulesetContext rulesetContext);
		IRulesetContrib GetRulesetContrib();
		void ResetRulesetContext(String projectName);
		void CleanupRuleset(IRulesetContext rulesetContext);
		List<String> GetProjects();
		void InitDBClasses();
		void InitServices();
		void AgiliProveUserRemoved(String userName, ISessionData sessionData);
		/// <summary>
		/// IsAuthenticationProvider and Authenticate come as a pair; Authenticate takes the session
		/// data alongside the credentials.
		/// </summary>
		Boolean IsAuthenticationProvider();
		Boolean Authenticate(String username, String password, ISessionData sessionData);
		String GetLockedItemList();
		String GetCacheInfo();
		/// <summary>
		/// Returns void and takes the list to add its name-value items to.
		/// </summary>
		void GetAddlAbout(List<NameValue> items);
	}

    public interface IUIAction : IDataModel
    {
        String DisplayText { get; set; }
        String Name { get; set; }
    }

    /// <summary>
    /// Status takes a UIActionResponseType; Parameters is a string-to-string dictionary that is
    /// settable as a whole.
    /// </summary>
    public interface IUIActionResponse
    {
        String Name { get; set; }
        UIActionResponseType Status { get; set; }
        String AddlInfo { get; set; }
        String CalledByAction { get; set; }
        String Message { get; set; }
        String ErrorMessage { get; set; }
        String ErrorDetails { get; set; }
        Dictionary<String, String> Parameters { get; set; }
    }
}

namespace Telsatra.AgiliProve.Core.API.Interfaces.DAL
{
    #region parameters...
	#region Audit
	/// <summary>
	/// Full audit record; IAuditSimple has the same members minus AuditData, which is typed object,
	/// so its shape isn't fixed here. Id has no setter.
	/// </summary>
	public interface IAudit
	{
		String ObjectUpdated { get; set; }
		AuditAction Action { get; set; }
		DateTime Timestamp { get; set; }
		String Id { get; }
		Object AuditData { get; set; }

		AuditEntityType Type { get; set; }
		String UserId { get; set; }
	}

	public interface IAuditSimple
	{
		String ObjectUpdated { get; set; }
		AuditAction Action { get; set; }
		DateTime Timestamp { get; set; }
		String Id { get; }
		AuditEntityType Type { get; set; }
		String UserId { get; set; }
	}

	/// <summary>
	/// TotalRecords is Int64, matching the count type in the tuple returned by
	/// GetFilteredAuditRecords.
	/// </summary>
	public interface IAuditBatch
	{
		Int64 TotalRecords { get; set; }
		List<IAudit> AuditRecords { get; set; }
	}

	#endregion

	/// <summary>
	/// Same four members as DAL.Models.IParam, but the two interfaces are unrelated, so an
	/// IParameter can't be passed where an IParam is expected.
	/// </summary>
	public interface IParameter {
        String Desc { get; set; }
        Boolean IsSystem { get; set; }
        String Name { get; set; }
        String Value { get; set; }
    }
    #endregion

    #region Proc Definition

    public interface IProcDefinition
    {
        String ID { get; set; }
        String Exe { get; set; }
    }

    /// <summary>
    /// Id is read-only while SD_ID is settable, and Status is a String rather than an enum.
    /// TriggerDate and CompletionDate are non-nullable DateTime, so they have no null state; their
    /// default is DateTime.MinValue.
    /// </summary>
    public interface IProcExecution
    {
        String ID { get; }
        String SD_ID { get; set; }
        String User { get; set; }
        String Parameters { get; set; }
        String AddlInfo { get; set; }
        String Status { get; set; }
        DateTime TriggerDate { get; set; }
        DateTime CompletionDate { get; set; }
    }

    /// <summary>
    /// TotalRecords is Int32 here, unlike the Int64 in IAuditBatch.
    /// </summary>
    public interface IProcExecutionBatch
    {
        Int32 TotalRecords { get; set; }
        List<IProcExecution> Records { get; set; }
    }

	#endregion
	#region Project Params
	/// <summary>
	/// ParamType uses the ParamType enum, which is numbered from 1.
	/// </summary>
	public interface IProjectParam {
        String Label { get; set; }
        String VarName { get; set; }
        ParamType ParamType { get; set; }
        String DefaultValue { get; set; }
        Boolean Required { get; set; }
        String AddlInfo { get; set; }
        String Comment { get; set; }
    }
    #endregion

    #region Signature
    /// <summary>
    /// Hash, SigHash and SigExclude are plain strings set on the record; GetHash and VerifyHash
    /// both take a secret text, and VerifyHash reports only a Boolean.
    /// </summary>
    public interface ISignature
    {
        String Id { get; }
        Boolean Active { get; set; }
        String EntityType { get; set; }
        String EntityId { get; set; }
        String EntityName { get; set; }
        DateTime DateApplied { get; set; }
        String UserId { get; set; }
        String UserFullName { get; set; }
        String Meaning { get; set; }
        String Hash { get; set; }
        String SigHash { get; set; }
        String SigExclude { get; set; }
        ISignatureEntity Entity { get; set; }
        String SigVerCreated { get; set; }
        String LegacySigInfo { get; set; }
        /// <summary>
        /// Returns an ISignatureEntity, the same type the Entity property holds.
        /// </summary>
        ISignatureEntity GetNewEntity();
        String GetHash(String secretText);
        Boolean VerifyHash(String secretText);
    }

	/// <summary>
	/// One node of a signature's hashed tree: fields, linked items and attachments hang off it, and
	/// SubEntities nests further nodes of the same type.
	/// </summary>
	public interface ISignatureEntity
	{
		String EntityType { get; set; }
		List<ISignatureField> Fields { get; set; }
		List<ISignatureEntity> SubEntities { get; set; }
		List<ISignatureLinkedItem> LinkedItems { get; set; }
		List<ISignatureAttachment> Attachments { get; set; }
		/// <summary>
		/// The three Add methods and NewSubEntity each return the matching item interface.
		/// </summary>
		ISignatureField AddField(String systemName, String uiLabel, String value);
		ISignatureLinkedItem AddLinkedItem(String linkType, String entityId, String name);
		ISignatureAttachment AddAttachment(String Name);
		ISignatureEntity NewSubEntity();

		/// <summary>
		/// Takes the StringBuilder shared across the tree and an exclude definition that defaults
		/// to null; ISignatureField, ISignatureLinkedItem and ISignatureAttachment declare the same
		/// AddHash signature.
		/// </summary>
		void AddHash(StringBuilder sb, IExcludeDefinition excludeDefinition = null);
	}

	public interface ISignatureField
	{
		String SystemName { get; set; }
		String UILabel { get; set; }
		String Value { get; set; }

		void AddHash(StringBuilder sb, IExcludeDefinition excludeDefinition = null);
	}

	public interface ISignatureAttachment
	{
		String Name { get; set; }
		/// <summary>
		/// FileSizeEx is Int64, so sizes beyond the Int32 range fit.
		/// </summary>
		Int64 FileSizeEx { get; set; }
		String FileHash { get; set; }
		String Description { get; set; }

		void AddHash(StringBuilder sb, IExcludeDefinition excludeDefinition = null);
	}

    public interface IDoSignatureData
    {
        string EntityType { get; set; }
        string EntityId { get; set; }
        string EntityName { get; set; }
        string UserId { get; set; }
        string UserFullName { get; set; }
        DateTime Timestamp { get; set; }
        String Meaning { get; set; }
        String ExcludeFields { get; set; }
        /// <summary>
        /// Property named entity in lower case, unlike the other members; ExcludeFields is a single
        /// string, as SigExclude is on ISignature.
        /// </summary>
        ISignatureEntity  entity { get; set; }
    }

	public interface ISignatureLinkedItem
	{
		String LinkType { get; set; }
		String EntityId { get; set; }
		String Name { get; set; }
		void AddHash(StringBuilder sb, IExcludeDefinition excludeDefinition = null);
	}

	/// <summary>
	/// One predicate per hashed item kind: fields by field name, linked items by link type and
	/// attachments by name.
	/// </summary>
	public interface IExcludeDefinition
	{
		Boolean ShouldExcludeField(String fieldName);
		Boolean ShouldExcludeLink(String linkType);
		Boolean ShouldExcludeAttachment(String attachmentName);
	}

    #endregion

    #region UserInfo
    /// <summary>
    /// Preferences is a dictionary of string dictionaries keyed by string;
    /// IUserInfoService.SaveSystemPreferences takes a system name with one flat dictionary.
    /// IsLocked and IsAdmin line up with UserFilterField members.
    /// </summary>
    public interface IUserInfo
    {
        String UserId { get; set; }
        String Password { get; set; }
        String PasswordEncoding { get; set; }
        String AuthenticationService { get; set; }
        String FullName { get; set; }
        String Email { get; set; }
        Boolean IsLocked { get; set; }
        Boolean IsAdmin { get; set; }
        DateTime LastModified { get; set; }
        Dictionary<string,Dictionary<string, string>> Preferences { get; set; }
    }

    public interface IUserPreferences
    {
        String UserId { get; set; }
        Dictionary<String, String> ParamValues {get;set;}
    }
    #endregion

    #region UserInfoList
    /// <summary>
    /// Total is Int32 and is set separately from UserInfos.
    /// </summary>
    public interface IUserInfoList
    {
        List<IUserInfo> UserInfos { get; set; }
        Int32 Total { get; set; }
    }

    #endregion
    #region Models..
    namespace Models
    {
        /// <summary>
        /// Declared in the nested namespace Interfaces.DAL.Models, which is distinct from
        /// Interfaces.Models further down, so the two namespaces need separate using directives.
        /// </summary>
        public interface IParam
        {
            String Desc { get; set; }
            Boolean IsSystem { get; set; }
            String Name { get; set; }
            String Value { get; set; }
        }

        public interface IAdmin
        {
            String ALMUserId { get; set; }
        }
    }
    #endregion
}
namespace Telsatra.AgiliProve.Core.API.Interfaces.DAL.Services
{
	#region AgiliProveDALServiceFactory
	/// <summary>
	/// One accessor per service area. AuditUserId is held on the factory itself rather than passed
	/// to each service call.
	/// </summary>
	public interface IAgiliProveDALServiceFactory
	{
		String AuditUserId { get; set; }

		IAuditService GetAuditService();

		IFileService GetFileService();
		IUserInfoService GetUserInfoService();
        IParameterService GetParameterService();
        ITaskService GetTaskService();
        IProcDefinitionService GetProcDefinitionService();
        IProcExecutionService GetProcExecutionService();
	}
	#endregion
	#region IAuditService
	public interface IAuditService
	{
		/// <summary>
		/// NewAuditRecord takes the user and action up front; Upsert has a second overload that
		/// names a database.
		/// </summary>
		IAudit NewAuditRecord(String userId, AuditAction action);
		/// <summary>
		/// Takes an ordering flag and a cap on the number of records returned.
		/// </summary>
		List<IAudit> GetAuditRecords(Boolean descendingByDate, int maxRecords);
		(List<IAudit> auditRecords, Int64 recordCount) GetFilteredAuditRecords(PagedSearchDefinition pagedSearch,
			Dictionary<AuditFilterField, object> filterFields);
		/// <summary>
		/// Returns IAuditSimple records with the total through an int out parameter, whereas the
		/// tuple-returning query above gives full IAudit records with an Int64 count.
		/// </summary>
		List<IAuditSimple> GetFilteredAuditSimpleRecords(PagedSearchDefinition pagedSearch, Dictionary<AuditFilterField, object> filterFields, out int totalRecords);
		bool Upsert(IAudit audit);
		bool Upsert(String dbName, IAudit audit);

	}
	#endregion

	#region IFileService
	/// <summary>
	/// Files are addressed by a string refId: PutFile returns a string and the other three methods
	/// take one. GetFileStream gives both the stream and the file name through out parameters and
	/// returns a Boolean.
	/// </summary>
	public interface IFileService {
        Boolean GetFileStream(String refId, out global::System.IO.Stream outputStream, out string fileName);
        String PutFile(String fileName);
        Boolean GetFile(String refId, String fileName);
        void RemoveFile(String refId);
    }
    #endregion

    #region IParameterService
    /// <summary>
    /// Parameters are addressed by name; Exists lets a caller check before calling Insert or Get.
    /// </summary>
    public interface IParameterService
    {
        IParameter New();
        IParameter Get(String paramName);
        Boolean Exists(String paramName);
        void Insert(IParameter parameter);
        void Delete(String paramName);
        void Update(IParameter parameter);
        List<IParameter> GetParameters();
        IParameter ParseJSON(String json);
        String GetJSON(IParameter parameter);
    }
    #endregion 

    #region IProcDefinitionService

    /// <summary>
    /// Same New, Get, Exists, Insert, Update, Delete and JSON shape as IParameterService, keyed by
    /// id.
    /// </summary>
    public interface IProcDefinitionService
    {
        IProcDefinition New();
        IProcDefinition Get(String id);
        Boolean Exists(String id);
        void Insert(IProcDefinition procDefinition);
        void Delete(String id);
        void Update(IProcDefinition procDefinition);
        List<IProcDefinition> GetDefinitions();
        IProcDefinition ParseJSON(String json);
        String GetJSON(IProcDefinition procDefinition);
    }

    #endregion
    #region IProcExecutionService

    /// <summary>
    /// Unlike the definition service, executions are listed only in pages, with the total returned
    /// through an out Int32.
    /// </summary>
    public interface IProcExecutionService
    {
        IProcExecution New();
        IProcExecution Get(String id);
        Boolean Exists(String id);
        void Insert(IProcExecution procExecution);
        void Delete(String id);
        void Update(IProcExecution procExecution);
        List<IProcExecution> GetExecutions(PagedSearchDefinition pagedSearch, out Int32 totalRecords);
        IProcExecution ParseJSON(String json);
        String GetJSON(IProcExecution procExecution);
    }

    #endregion
    #region ITaskService

    public interface ITaskService
    {
        /// <summary>
        /// Takes a System.Type, not an instance.
        /// </summary>
        void RegisterTaskParser(Type t);

        ITaskEntity New();

        /// <summary>
        /// Three reads by id: the full entity, the simple form, and a raw string from GetRaw.
        /// </summary>
        ITaskEntity Get(String id);
        ITaskEntitySimple GetSimple(String id);
        String GetRaw(string id);
        void Insert(ITaskEntity taskEntity);
        void Delete(String id);
        void Update(ITaskEntity taskEntity);

        /// <summary>
        /// The status filter is a plain String, not a TaskEntityStatus, and paging is by page
        /// number and page size.
        /// </summary>
        List<ITaskEntitySimple> GetTasks(Int32 page, Int32 perPage, String Status);

        (List<ITaskEntitySimple> serverTasks, Int64 recordCount) GetFilteredTasks(PagedSearchDefinition psd,
            Dictionary<TaskFilterField, object> filterFields);

        /// <summary>
        /// Returns Int64, the same type as the count in the GetFilteredTasks tuple.
        /// </summary>
        Int64 GetCount();
        /// <summary>
        /// UpdateStatus and CompleteTask each take the whole entity and are separate from the
        /// general Update.
        /// </summary>
        void UpdateStatus(ITaskEntity taskEntity);
        void CompleteTask(ITaskEntity taskEntity);
        /// <summary>
        /// Takes the JSON string; this service has no matching GetJSON or ParseJSON.
        /// </summary>
        ITaskEntity Deserialize(String jsonRepresentation);
        
    }

    #endregion

    #region IUserInfoService
    /// <summary>
    /// Unlike the other record services this one has no Exists; the filtered query returns an
    /// IUserInfoList carrying both the page and Total.
    /// </summary>
    public interface IUserInfoService
    {
        IUserInfo New();
        IUserInfo Get(String userId);
        void Insert(IUserInfo userInfo);
        void Delete(String userId);
        void Update(IUserInfo userInfo);
        void SaveSystemPreferences(String userId, String system, Dictionary<String, String> preferences);
        List<IUserInfo> GetUserInfos();
        IUserInfoList GetFilteredUserInfos(PagedSearchDefinition psd, Dictionary<UserFilterField, Object> filterFields);
        IUserInfo ParseJSON(String json);
        String GetJSON(IUserInfo userInfo);
    }
    #endregion
}
namespace Telsatra.AgiliProve.Core.API.Interfaces.Factories
{
	/// <summary>
	/// T is covariant (out): an IModelFactory&lt;IGenericMessage&gt; can be used where an
	/// IModelFactory&lt;IDataModel&gt; is expected, because IGenericMessage extends IDataModel.
	/// </summary>
	public interface IModelFactory<out T> where T : IDataModel
	{
		T GetNew();
	}
}
namespace Telsatra.AgiliProve.Core.API.Interfaces.Models
{
	#region GenericMessage

	public interface IGenericMessage : IDataModel
    {
        string Message { get; set; }
        string Message2 { get; set; }
    }
	#endregion

	public interface IEntityLifecycleItem
	{
		DateTime Date { get; set; }
		String User { get; set; }
		String Type { get; set; }
		String Description { get; set; }
	}

    /// <summary>
    /// Same fields as ISignature minus Entity, SigVerCreated, LegacySigInfo and the methods, and
    /// here Id has a setter; the two interfaces are unrelated.
    /// </summary>
    public interface ISignatureSimple
	{
		String Id { get; set; }
		Boolean Active { get; set; }
		String EntityType { get; set; }
		String EntityId { get; set; }
		String EntityName { get; set; }
		DateTime DateApplied { get; set; }
		String UserId { get; set; }
		String UserFullName { get; set; }
		String Meaning { get; set; }
		String Hash { get; set; }
		String SigHash { get; set; }
		String SigExclude { get; set; }
	}
}
namespace Telsatra.AgiliProve.Core.API.Interfaces.Ruleset
{
	#region Action
	/// <summary>
	/// Name is settable here, unlike ICondition.Name, and CheckRules takes no default value,
	/// whereas IExecutableSupport.CheckRules does.
	/// </summary>
	public interface IAction : IPersist, IDiff
	{
		IRulesetEntity RulesetEntity { get; }
		String Name { get; set; }
		String Comments { get; set; }

		String DisplayText { get; set; }

		Boolean EntityExclusive { get; set; }
		IExecutableSupport ExecutableSupport { get; }
		bool CheckRules();
		void ExecuteVerifications();
		void ExecuteConsequences();
	}
	#endregion

	#region Condition
	/// <summary>
	/// Parameters are read by index for count, label, name and editor type, but by name for value.
	/// </summary>
	public interface ICondition : IPersist, IDiff
	{
		IRulesetEntity RulesetEntity { get; set; }
		string Name { get; }
		Boolean DoCheckCondition();
		int GetParamCount();
		String GetParamLabel(int paramIndex);
		String GetParamValue(String paramName);
		String GetParamName(int paramIndex);
		ParamEditorType GetParameterType(int param);
		/// <summary>
		/// The Control arguments are Windows Forms controls; only this populate method takes a
		/// diffEnabled flag, IConsequence's does not.
		/// </summary>
		void PopulateControlValue(int paramIndex, Control ctrl, Boolean diffEnabled);
		void SaveControlValue(int paramIndex, Control ctrl);
	}
	#endregion

	#region ConditionTypeInfo
	/// <summary>
	/// Same members as IConsequenceTypeInfo, but the two are separate, unrelated types.
	/// </summary>
	public interface IConditionTypeInfo
	{
		Type t { get; set; }
		String SHORT_DESC { get; set; }
		String LONG_DESC { get; set; }
		MethodInfo mi { get; set; }
		String VERSION { get; set; }
		Boolean OBSOLETE { get; set; }
		String plugIn { get; set; }
	}
	#endregion

	#region ConditionUtil
	public interface IConditionUtil
	{
		/// <summary>
		/// Returns void and takes the target list, the XML element and the owning ruleset entity.
		/// </summary>
		void LoadList(List<ICondition> conditions, XElement xElement, IRulesetEntity rulesetEntity);
		/// <summary>
		/// Takes a makeAvailable flag; availability is otherwise tracked per fileName through
		/// IsAvailable, MakeAvailable and RemoveAvailable.
		/// </summary>
		Boolean registerAssembly(Assembly assembly, Boolean makeAvailable);
		List<CShortDescLongDescObject> GetListOfConditions(String system, String rulesetEntityType);
		List<CShortDescLongDescObject> GetListOfConditions(IPlugIn plugIn);
		List<CShortDescLongDescObject> AllConditions();
		Boolean IsValidForEntityType(String system, String rulesetEntityType, object o);
		Type GetConditionType(CShortDescLongDescObject obj);
		String GetConditionDescription(string conditionTypeString);
		ICondition GetConditionByName(CShortDescLongDescObject o);
		ICondition GetConditionByName(string conditionName);
		/// <summary>
		/// Takes additional assemblies and a plug-in manager.
		/// </summary>
		void ResetLists(List<Assembly> addlAssemblies, IPlugInManager plugInManager);
		int GetCount(string fileName);
		Boolean IsAvailable(String fileName);
		void RemoveAvailable(String fileName);
		void MakeAvailable(String fileName);
	}
	#endregion

	#region Consequence
	/// <summary>
	/// The four commit-phase methods return void, unlike ICondition.DoCheckCondition, so they give
	/// no result to the caller. GetParamExtData returns an untyped object per parameter name.
	/// </summary>
	public interface IConsequence : IPersist, IDiff
	{
		IRulesetEntity RulesetEntity { get; set; }
		void DoPreCommit();
		void DoCommit();
		void DoPostCommit();
		void DoRollback();

		int GetParamCount();
		String GetParamName(int paramIndex);
		String GetParamLabel(int paramIndex);
		String GetParamValue(String paramName);
		Object GetParamExtData(String paramName);
		ParamEditorType GetParameterType(int paramIndex);
		void PopulateControlValue(int paramIndex, Control ctrl);
		void SaveControlValue(int paramIndex, Control ctrl);
	}
	#endregion

	#region ConsequenceTypeInfo
	public interface IConsequenceTypeInfo
	{
		Type t { get; set; }
		String SHORT_DESC { get; set; }
		String LONG_DESC { get; set; }
		MethodInfo mi { get; set; }
		String VERSION { get; set; }
		Boolean OBSOLETE { get; set; }
		String plugIn { get; set; }
	}
	#endregion

	#region ConsequenceUtil
	/// <summary>
	/// Same members as IConditionUtil, with consequence types in place of condition types.
	/// </summary>
	public interface IConsequenceUtil
	{

		void LoadList(List<IConsequence> consequences, XElement xmlElement, IRulesetEntity rulesetEntity);
		Boolean registerAssembly(Assembly assembly, Boolean makeAvailable);
		List<CShortDescLongDescObject> GetListOfConsequences(String systemName, String entityType);
		List<CShortDescLongDescObject> GetListOfConsequences(IPlugIn plugIn);
		List<CShortDescLongDescObject> AllConsequences();
		Boolean IsValidForEntityType(String systemName, String entityType, object o);
		Type GetConsequenceType(CShortDescLongDescObject obj);
		String GetConsequenceDescription(string consequenceTypeString);
		IConsequence GetConsequenceByName(CShortDescLongDescObject o);
		IConsequence GetConsequenceByName(string consequenceName);
		void ResetLists(List<Assembly> addlAssemblies, IPlugInManager plugInManager);
		int GetCount(string fileName);
		Boolean IsAvailable(String fileName);
		void RemoveAvailable(String fileName);
		void MakeAvailable(String fileName);
	}
	#endregion

	#region Diff
	/// <summary>
	/// UID and DiffHash are read-only; GenerateDiffHash and DoCompare both take a recursive flag.
	/// DoCompare takes a plain Object, so the compiler doesn't check the compared type, and
	/// CompareObject is read-only, with HasCompareObject and ClearCompareObject to test and clear
	/// it.
	/// </summary>
	public interface IDiff
	{
		String UID { get; }
		String DiffHash { get; }
		void GenerateDiffHash(Boolean recursive);
		Boolean IsDiff { get; }
		DiffType GetDiffType();
		IDiff CompareObject { get; }
		Boolean HasCompareObject();
		void ClearCompareObject();
		void DoCompare(Object compare, Boolean recursive);
	}
	#endregion

	#region ExecutableSupport
	/// <summary>
	/// The three Do flags sit beside the three lists of rules, verifications and consequences, each
	/// list settable as a whole. CheckRules takes the value to use as its default.
	/// </summary>
	public interface IExecutableSupport : IPersist, IDiff
	{
		IRulesetEntity RulesetEntity { get; set; }
		String Name { get; set; }
		String UserLabel { get; set; }
		Boolean DoRules { get; set; }
		Boolean DoVerifications { get; set; }
		Boolean DoConsequences { get; set; }
		List<IRule> Rules { get; set; }
		List<IVerification> Verifications { get; set; }
		List<IConsequence> Consequences { get; set; }
		Boolean CheckRules(Boolean defaultValue);
		void ExecuteVerifications();
		void ExecuteConsequences();
		void Execute();
		void Clear();
	}
	#endregion

	#region Field
	/// <summary>
	/// Visibility and editability each have a Boolean default plus an IExecutableSupport, and
	/// FieldCanChange and FieldChange are two more executable slots.
	/// </summary>
	public interface IField : IPersist, IDiff
	{
		String MapName { get; set; }
		String FieldName { get; set; }
		String Comments { get; set; }
		Boolean VisibleDefault { get; set; }
		IExecutableSupport Visible { get; set; }
		Boolean UseDefaultRules { get; set; }
		Boolean EditableDefault { get; set; }
		IExecutableSupport Editable { get; set; }
		IExecutableSupport FieldCanChange { get; set; }
		IExecutableSupport FieldChange { get; set; }
		Boolean isEditable();
		/// <summary>
		/// This overload takes a nullable Boolean, so null is a valid argument separate from true
		/// and false.
		/// </summary>
		Boolean isEditable(Boolean? defaultEditable);
		Boolean isVisible();
	}
	#endregion

	#region FieldMapping
	/// <summary>
	/// Mappings and Fields are get-only, so the collections themselves can't be swapped out;
	/// AddField, RemoveField, ChangeFieldName and ChangeMapName are the named ways to edit them.
	/// </summary>
	public interface IFieldMapping : IPersist, IDiff
	{
		IRulesetEntity RulesetEntity { get; set; }
		Boolean CanAddFields { get; set; }
		IExecutableSupport DefaultEditable { get; }
		/// <summary>
		/// SortedDictionary keeps Mappings ordered by key, using the default string comparer.
		/// </summary>
		SortedDictionary<String, String> Mappings { get; }
		Dictionary<String, IField> Fields { get; }
		void ChangeFieldName(String origName, String newName);
		void ChangeMapName(String origName, String newName);
		void AddField(IField fld);
		void RemoveField(IField fld);
		String GetFieldName(String mapName);
		Boolean isEditable();
		void AddFieldMappingsListener(Listeners.IFieldMappingsListener obj);
		void RemoveFieldMappingsListener(Listeners.IFieldMappingsListener obj);
	}
	#endregion

	#region Persist
	/// <summary>
	/// Extends IDiff, so every IPersist has a UID, which is what DoSaveXML's excludeUID flag refers
	/// to. FileLine is read-only.
	/// </summary>
	public interface IPersist : IDiff
	{
		void DoLoadXML(XElement xElement);
		void DoSaveXML(XmlWriter writer, Boolean excludeUID);
		String FileLine { get; }
	}
	#endregion
}
