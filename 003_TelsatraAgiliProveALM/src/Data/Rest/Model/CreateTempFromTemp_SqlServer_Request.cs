/*
 * Defines the JSON body for creating a template from another template on a SQL Server database
 * server. It has the same keys as the SQL Server project-from-template request, so it has no
 * tablespace fields, while its copy-options hold only "copy-customization". Initializers build the
 * outer and nested objects, so a new request can be filled field by field.
 */
namespace Telsatra.AgiliProve.ALM.Data.Rest.Model
{
    public class CreateTempFromTemp_SqlServer_Request
    {
        [Newtonsoft.Json.JsonProperty("create-project")]
        public CreateTempFromTemp_SqlServer_CreateProject CreateProject { get; set; } = new CreateTempFromTemp_SqlServer_CreateProject();
    }

    public class CreateTempFromTemp_SqlServer_CreateProject
    {
        [Newtonsoft.Json.JsonProperty("create-from-domain")]
        public string CreateFromDomain { get; set; }

        [Newtonsoft.Json.JsonProperty("create-from-project")]
        public string CreateFromProject { get; set; }

        /// <summary>
        /// A bool, so it is always sent and is false unless assigned.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("copyLinkChecked")]
        public bool CopyLinkChecked { get; set; }

        [Newtonsoft.Json.JsonProperty("copyIsActive")]
        public bool CopyIsActive { get; set; }

        [Newtonsoft.Json.JsonProperty("domain")]
        public string Domain { get; set; }

        [Newtonsoft.Json.JsonProperty("name")]
        public string Name { get; set; }

        [Newtonsoft.Json.JsonProperty("is-active")]
        public bool IsActive { get; set; }

        [Newtonsoft.Json.JsonProperty("has-vcs-db")]
        public bool HasVcsDb { get; set; }

        [Newtonsoft.Json.JsonProperty("is-template")]
        public bool IsTemplate { get; set; }

        /// <summary>
        /// DbType and DbServerId are ints, always written, and 0 when unset.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("db-type")]
        public int DbType { get; set; }

        [Newtonsoft.Json.JsonProperty("dbServerId")]
        public int DbServerId { get; set; }

        /// <summary>
        /// Strings such as DbServerName and DbAdminUser are written as null when left unset, under
        /// default Json.NET settings.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("db-server-name")]
        public string DbServerName { get; set; }

        [Newtonsoft.Json.JsonProperty("db-admin-user")]
        public string DbAdminUser { get; set; }

        [Newtonsoft.Json.JsonProperty("is-unicode")]
        public bool IsUnicode { get; set; }

        [Newtonsoft.Json.JsonProperty("is-origin-active")]
        public bool IsOriginActive { get; set; }

        [Newtonsoft.Json.JsonProperty("is-async-mode")]
        public bool IsAsyncMode { get; set; }

        [Newtonsoft.Json.JsonProperty("copy-options")]
        public CreateTempFromTemp_SqlServer_CopyOptions CopyOptions { get; set; } = new CreateTempFromTemp_SqlServer_CopyOptions();
    }

    /// <summary>
    /// There is no "link-to-template" key here; a fresh instance serializes as
    /// {"copy-customization":"1"}.
    /// </summary>
    public class CreateTempFromTemp_SqlServer_CopyOptions
    {
        [Newtonsoft.Json.JsonProperty("copy-customization")]
        public string CopyCustomization { get; set; } = "1";
    }
}
