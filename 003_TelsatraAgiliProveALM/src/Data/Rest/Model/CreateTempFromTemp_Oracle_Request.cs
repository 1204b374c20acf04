/*
 * Lays out the JSON body for creating a template from another template on an Oracle database
 * server. Its "create-project" object has the same keys as the Oracle project-from-template
 * request, including tablespace and temp-tablespace. Initializers create the outer and nested
 * objects. It differs in its copy-options, which carry only "copy-customization" and no
 * "link-to-template" key.
 */
namespace Telsatra.AgiliProve.ALM.Data.Rest.Model
{
    public class CreateTempFromTemp_Oracle_Request
    {
        [Newtonsoft.Json.JsonProperty("create-project")]
        public CreateTempFromTemp_Oracle_CreateProject CreateProject { get; set; } = new CreateTempFromTemp_Oracle_CreateProject();
    }

    public class CreateTempFromTemp_Oracle_CreateProject
    {
        [Newtonsoft.Json.JsonProperty("create-from-domain")]
        public string CreateFromDomain { get; set; }

        [Newtonsoft.Json.JsonProperty("create-from-project")]
        public string CreateFromProject { get; set; }

        /// <summary>
        /// A bool sent in every request, false when unset, as in the project-from-template
        /// requests.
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

        /// <summary>
        /// A plain bool with no initializer, so it is sent as false unless the caller sets it.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("is-template")]
        public bool IsTemplate { get; set; }

        [Newtonsoft.Json.JsonProperty("db-type")]
        public int DbType { get; set; }

        [Newtonsoft.Json.JsonProperty("dbServerId")]
        public int DbServerId { get; set; }

        [Newtonsoft.Json.JsonProperty("db-server-name")]
        public string DbServerName { get; set; }

        [Newtonsoft.Json.JsonProperty("db-admin-user")]
        public string DbAdminUser { get; set; }

        [Newtonsoft.Json.JsonProperty("is-unicode")]
        public bool IsUnicode { get; set; }

        /// <summary>
        /// Oracle-only strings; when left null they go out as null under default Json.NET settings.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("tablespace")]
        public string Tablespace { get; set; }

        [Newtonsoft.Json.JsonProperty("temp-tablespace")]
        public string TempTablespace { get; set; }

        [Newtonsoft.Json.JsonProperty("is-origin-active")]
        public bool IsOriginActive { get; set; }

        [Newtonsoft.Json.JsonProperty("is-async-mode")]
        public bool IsAsyncMode { get; set; }

        [Newtonsoft.Json.JsonProperty("copy-options")]
        public CreateTempFromTemp_Oracle_CopyOptions CopyOptions { get; set; } = new CreateTempFromTemp_Oracle_CopyOptions();
    }

    /// <summary>
    /// A fresh instance serializes as {"copy-customization":"1"}, with the string default sent
    /// quoted.
    /// </summary>
    public class CreateTempFromTemp_Oracle_CopyOptions
    {
        [Newtonsoft.Json.JsonProperty("copy-customization")]
        public string CopyCustomization { get; set; } = "1";
    }
}
