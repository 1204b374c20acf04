/*
 * Declares Newtonsoft.Json data shapes for JSON bodies of an ALM REST service: domains, users,
 * tablespaces, projects, site parameters, project links and site connections. Each JsonProperty
 * attribute binds a hyphenated JSON key to a C# property, so renaming a property leaves the wire
 * format unchanged, while editing an attribute string changes which key is read or written. List
 * bodies follow one nesting: a response object holds a wrapper object whose list sits under a
 * singular key, as with "users" holding "user". Keys absent from the JSON leave C# defaults (null,
 * 0, false), and JSON keys with no matching property are ignored.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Telsatra.AgiliProve.ALM.Data.Rest.Model
{
    /// <summary>
    /// One domain record. UsersQuota, DefaultDbServerType and Id are ints, so their JSON values
    /// must convert to integers; a missing key leaves 0.
    /// </summary>
    public class GetAllDomains_Domain
    {
        [JsonProperty("company-name")]
        public string CompanyName { get; set; }

        [JsonProperty("contact-email")]
        public string ContactEmail { get; set; }

        [JsonProperty("users-quota")]
        public int UsersQuota { get; set; }

        [JsonProperty("default-db-server-type")]
        public int DefaultDbServerType { get; set; }

        [JsonProperty("contact-name")]
        public string ContactName { get; set; }

        [JsonProperty("default-db-server-name")]
        public string DefaultDbServerName { get; set; }

        [JsonProperty("physical-directory")]
        public string PhysicalDirectory { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("id")]
        public int Id { get; set; }
    }

    /// <summary>
    /// Root of the user list body, shaped {"users": {"total-results": ..., "user": [...]}}; a
    /// missing "users" key leaves UserList null, so check it before reading Users.
    /// </summary>
    public class GetAllUsers_Response
    {
        [JsonProperty("users")]
        public GetAllUsers_UserList UserList { get; set; }
    }

    public class GetAllUsers_UserList
    {
        /// <summary>
        /// Typed string, so a count sent as a JSON number is stored as its text, for example 3
        /// becomes "3"; parse it before doing arithmetic.
        /// </summary>
        [JsonProperty("total-results")]
        public string TotalResults { get; set; }

        /// <summary>
        /// Null rather than empty when the "user" key is missing; an empty JSON array gives an
        /// empty list.
        /// </summary>
        [JsonProperty("user")]
        public List<GetAllUsers_User> Users { get; set; }
    }

    /// <summary>
    /// Nested policy object of a user; absent in the JSON means Policy stays null on the user.
    /// </summary>
    public class GetAllUsers_Policy
    {
        [JsonProperty("policy-id")]
        public int PolicyId { get; set; }

        [JsonProperty("policy-name")]
        public string PolicyName { get; set; }
    }

    public class GetAllUsers_User
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("full-name")]
        public string FullName { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("phone")]
        public string Phone { get; set; }

        [JsonProperty("is-active")]
        public bool IsActive { get; set; }

        /// <summary>
        /// Kept as raw text; no date parsing happens here, so callers must parse it and handle
        /// null.
        /// </summary>
        [JsonProperty("expire-date")]
        public string ExpireDate { get; set; }

        [JsonProperty("identity-key")]
        public string IdentityKey { get; set; }

        [JsonProperty("idp-name")]
        public string IdpName { get; set; }

        [JsonProperty("policy")]
        public GetAllUsers_Policy Policy { get; set; }

        /// <summary>
        /// Typed object, so it receives whatever JSON value is present, as a JObject, JArray or
        /// plain value; callers must check its runtime type.
        /// </summary>
        [JsonProperty("role")]
        public object Role { get; set; }

        /// <summary>
        /// Null when the user has no "user-auth-data" key.
        /// </summary>
        [JsonProperty("user-auth-data")]
        public GetAllUsers_UserAuthData UserAuthData { get; set; }

        [JsonProperty("is-locked")]
        public bool IsLocked { get; set; }
    }

    public class GetAllUsers_UserAuthData
    {
        [JsonProperty("user-id")]
        public int UserId { get; set; }

        [JsonProperty("server-id")]
        public int ServerId { get; set; }
    }

    /// <summary>
    /// Root of the tablespace body, nested as "tablespaces" holding a "tablespace" list; either
    /// level may be null if its key is missing.
    /// </summary>
    public class GetOracleTablespaceInfo_Response
    {
        [JsonProperty("tablespaces")]
        public GetOracleTablespaceInfo_TablespaceList TablespaceList { get; set; }
    }

    public class GetOracleTablespaceInfo_TablespaceList
    {
        [JsonProperty("tablespace")]
        public List<GetOracleTablespaceInfo_Tablespace> Tablespaces { get; set; }
    }

    public class GetOracleTablespaceInfo_Tablespace
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("is-temp")]
        public bool IsTemp { get; set; }

        /// <summary>
        /// Raw text; no units or number format are interpreted here.
        /// </summary>
        [JsonProperty("free-space")]
        public string FreeSpace { get; set; }
    }

    /// <summary>
    /// The whole "project" object lands in IsProjectActive_Project, whose type carries every
    /// project field, IsActive among them.
    /// </summary>
    public class GetProjectInfo_Response
    {
        [JsonProperty("project")]
        public GetProjectInfo_Project IsProjectActive_Project { get; set; }
    }

    /// <summary>
    /// Wide project record overlapping GetProject_Project; several flag-like keys such as
    /// "is-db-native-auth" and "smart-repository-enabled" are typed string, keeping the server's
    /// text instead of a bool.
    /// </summary>
    public class GetProjectInfo_Project
    {
        [JsonProperty("project-type")]
        public string ProjectType { get; set; }

        [JsonProperty("is-auto-mail-enabled")]
        public bool IsAutoMailEnabled { get; set; }

        [JsonProperty("db-server-name")]
        public string DbServerName { get; set; }

        [JsonProperty("create-from-project")]
        public string CreateFromProject { get; set; }

        [JsonProperty("db-admin-user")]
        public string DbAdminUser { get; set; }

        [JsonProperty("is-active")]
        public bool IsActive { get; set; }

        [JsonProperty("db-name")]
        public string DbName { get; set; }

        [JsonProperty("create-from-domain")]
        public string CreateFromDomain { get; set; }

        [JsonProperty("db-connstr-format")]
        public string DbConnstrFormat { get; set; }

        [JsonProperty("is-qpm-auto-calc-enabled")]
        public bool IsQpmAutoCalcEnabled { get; set; }

        [JsonProperty("physical-directory")]
        public string PhysicalDirectory { get; set; }

        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("qis-is-enabled")]
        public bool QisIsEnabled { get; set; }

        [JsonProperty("db-type")]
        public int DbType { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("maintenance-state")]
        public string MaintenanceState { get; set; }

        [JsonProperty("domain-id")]
        public int DomainId { get; set; }

        [JsonProperty("db-admin-pass")]
        public string DbAdminPass { get; set; }

        [JsonProperty("is-template")]
        public bool IsTemplate { get; set; }

        [JsonProperty("users-quota")]
        public int UsersQuota { get; set; }

        [JsonProperty("qis-can-be-enabled")]
        public bool QisCanBeEnabled { get; set; }

        [JsonProperty("smart-repository-enabled")]
        public string SmartRepositoryEnabled { get; set; }

        /// <summary>
        /// String here but long in GetProject_Project, so the same key reads as text here and as a
        /// number there; a missing key gives null here and 0 there.
        /// </summary>
        [JsonProperty("smart-repository-gc-last-run-time")]
        public string SmartRepositoryGcLastRunTime { get; set; }

        [JsonProperty("uid")]
        public string Uid { get; set; }

        [JsonProperty("search-language")]
        public string SearchLanguage { get; set; }

        [JsonProperty("has-vcs-db")]
        public bool HasVcsDb { get; set; }

        [JsonProperty("db-user-pass")]
        public string DbUserPass { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("is-db-native-auth")]
        public string IsDbNativeAuth { get; set; }

        [JsonProperty("domain-name")]
        public string DomainName { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("is-unicode")]
        public bool IsUnicode { get; set; }

        /// <summary>
        /// An int, so a missing key reads as 0, which cannot be told apart from a real id of 0.
        /// </summary>
        [JsonProperty("source-project-id")]
        public int SourceProjectId { get; set; }

        [JsonProperty("qlty-mtrcs-bg-calc-enabled")]
        public bool QltyMtrcsBgCalcEnabled { get; set; }

        [JsonProperty("exception-file")]
        public string ExceptionFile { get; set; }
    }

    /// <summary>
    /// Same "project" root key as GetProjectInfo_Response; which of the two is used decides the
    /// fields and types available.
    /// </summary>
    public class GetProject_Response
    {
        [JsonProperty("project")]
        public GetProject_Project Project { get; set; }
    }

    /// <summary>
    /// Narrower project record; it lacks keys such as "db-admin-user", "maintenance-state" and
    /// "qis-is-enabled", which are silently ignored if present.
    /// </summary>
    public class GetProject_Project
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("uid")]
        public string Uid { get; set; }

        [JsonProperty("domain-name")]
        public string DomainName { get; set; }

        [JsonProperty("domain-id")]
        public int DomainId { get; set; }

        [JsonProperty("db-name")]
        public string DbName { get; set; }

        [JsonProperty("db-type")]
        public int DbType { get; set; }

        [JsonProperty("create-from-project")]
        public string CreateFromProject { get; set; }

        [JsonProperty("create-from-domain")]
        public string CreateFromDomain { get; set; }

        [JsonProperty("physical-directory")]
        public string PhysicalDirectory { get; set; }

        [JsonProperty("db-connstr-format")]
        public string DbConnstrFormat { get; set; }

        [JsonProperty("is-db-native-auth")]
        public string IsDbNativeAuth { get; set; }

        [JsonProperty("db-server-name")]
        public string DbServerName { get; set; }

        [JsonProperty("is-active")]
        public bool IsActive { get; set; }

        [JsonProperty("is-auto-mail-enabled")]
        public bool IsAutoMailEnabled { get; set; }

        [JsonProperty("has-vcs-db")]
        public bool HasVcsDb { get; set; }

        [JsonProperty("users-quota")]
        public int UsersQuota { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("search-language")]
        public string SearchLanguage { get; set; }

        [JsonProperty("project-type")]
        public string ProjectType { get; set; }

        [JsonProperty("exception-file")]
        public string ExceptionFile { get; set; }

        [JsonProperty("is-template")]
        public bool IsTemplate { get; set; }

        [JsonProperty("is-unicode")]
        public bool IsUnicode { get; set; }

        [JsonProperty("smart-repository-enabled")]
        public string SmartRepositoryEnabled { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("is-qpm-auto-calc-enabled")]
        public bool IsQpmAutoCalcEnabled { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// A long, so the JSON value must convert to a number or deserialization fails; missing
        /// means 0.
        /// </summary>
        [JsonProperty("smart-repository-gc-last-run-time")]
        public long SmartRepositoryGcLastRunTime { get; set; }
    }

    /// <summary>
    /// Wraps one parameter under the "site-parameter" key; null SiteParameter means the key was
    /// absent.
    /// </summary>
    public class GetSiteParam_Response
    {
        [JsonProperty("site-parameter")]
        public SiteParameter SiteParameter { get; set; }
    }

    public class SiteParameter
    {
        /// <summary>
        /// Typed string, so numeric or boolean parameter values arrive as text and the caller
        /// converts them.
        /// </summary>
        [JsonProperty("value")]
        public string Value { get; set; }

        [JsonProperty("is-system")]
        public bool IsSystem { get; set; }

        [JsonProperty("is-metadata")]
        public bool IsMetadata { get; set; }

        [JsonProperty("is-visible")]
        public bool IsVisible { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("is-encrypted")]
        public bool IsEncrypted { get; set; }
    }

    /// <summary>
    /// Root of the project-link body: "project-links" holding a "project-link" list.
    /// </summary>
    public class LinkedProject_Response
    {
        [JsonProperty("project-links")]
        public ProjectLinkList ProjectLinkList { get; set; }
    }

    public class ProjectLinkList
    {
        [JsonProperty("project-link")]
        public List<ProjectLink> ProjectLinks { get; set; }
    }

    /// <summary>
    /// One link between a source and a target project, each named by domain and project strings
    /// rather than ids.
    /// </summary>
    public class ProjectLink
    {
        [JsonProperty("link-id")]
        public int LinkId { get; set; }

        [JsonProperty("link-type")]
        public string LinkType { get; set; }

        [JsonProperty("source-domain")]
        public string SourceDomain { get; set; }

        [JsonProperty("source-project")]
        public string SourceProject { get; set; }

        [JsonProperty("target-domain")]
        public string TargetDomain { get; set; }

        [JsonProperty("target-project")]
        public string TargetProject { get; set; }
    }

    /// <summary>
    /// List form: {"projects": {"total-results": ..., "project": [...]}}; shares the Project type
    /// with Project_Response.
    /// </summary>
    public class Projects_Response
    {
        [JsonProperty("projects")]
        public ProjectList ProjectList { get; set; }
    }

    /// <summary>
    /// Single-project form of the same Project shape, read from a "project" key.
    /// </summary>
    public class Project_Response
    {
        [JsonProperty("project")]
        public Project Project { get; set; }
    }

    public class ProjectList
    {
        [JsonProperty("total-results")]
        public string TotalResults { get; set; }

        [JsonProperty("project")]
        public List<Project> Projects { get; set; }
    }

    /// <summary>
    /// Short project summary with only name, ids, domain, type, template flag and status.
    /// </summary>
    public class Project
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("uid")]
        public string Uid { get; set; }

        [JsonProperty("domain-name")]
        public string DomainName { get; set; }

        [JsonProperty("project-type")]
        public string ProjectType { get; set; }

        [JsonProperty("is-template")]
        public bool IsTemplate { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }
    }

    /// <summary>
    /// Body for removing users, serialized as {"user": [{"name": ...}, ...]}; the list starts empty
    /// so names can be added directly, and with none added it writes "user": [].
    /// </summary>
    public class RemoveUsers_Request
    {
        [JsonProperty("user")]
        public List<RemoveUsers_User> Users { get; set; } = new List<RemoveUsers_User>();
    }

    public class RemoveUsers_User
    {
        /// <summary>
        /// Left null, it is written as "name": null under default serializer settings.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }
    }

    /// <summary>
    /// The initializers mean a body lacking "site-connections" or "site-connection" still yields an
    /// empty list instead of null; an explicit JSON null still overwrites them with null.
    /// </summary>
    public class SiteConnection_Response
    {
        [JsonProperty("site-connections")]
        public SiteConnection_List SiteConnectionList { get; set; } = new SiteConnection_List();
    }

    public class SiteConnection_List
    {
        [JsonProperty("total-results")]
        public string TotalResults { get; set; }

        [JsonProperty("site-connection")]
        public List<SiteConnection> SiteConnections { get; set; } = new List<SiteConnection>();
    }

    /// <summary>
    /// One live session record. ProjectSessionId is an int here but a string in ALMConnInfo, so
    /// copying between them needs a conversion such as ToString().
    /// </summary>
    public class SiteConnection
    {
        [JsonProperty("login-session-id")]
        public int LoginSessionId { get; set; }

        [JsonProperty("project-session-id")]
        public int ProjectSessionId { get; set; }

        [JsonProperty("domain")]
        public string Domain { get; set; }

        [JsonProperty("project")]
        public string Project { get; set; }

        [JsonProperty("host")]
        public string Host { get; set; }

        [JsonProperty("username")]
        public string Username { get; set; }

        /// <summary>
        /// Timestamps are kept as raw strings; no date parsing happens here.
        /// </summary>
        [JsonProperty("last-ping")]
        public string LastPing { get; set; }

        [JsonProperty("last-action")]
        public string LastAction { get; set; }

        [JsonProperty("login-time")]
        public string LoginTime { get; set; }

        [JsonProperty("client-type")]
        public string ClientType { get; set; }

        /// <summary>
        /// Opaque text; nothing here interprets its contents.
        /// </summary>
        [JsonProperty("session-data")]
        public string SessionData { get; set; }
    }
}
