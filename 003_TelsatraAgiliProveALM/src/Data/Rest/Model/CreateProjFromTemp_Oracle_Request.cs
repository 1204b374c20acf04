/*
 * Models the JSON body for creating a project from a template on an Oracle database server. It
 * carries the template's domain and project and a bool "copyLinkChecked", which takes the place of
 * the hasLinked and copyFrom fields in the copy-from-project requests. It also holds the new
 * project's settings, including Oracle tablespaces, and a "copy-options" object. Initializers
 * create both nested objects, so a fresh request is ready to fill.
 */
namespace Telsatra.AgiliProve.ALM.Data.Rest.Model
{
    public class CreateProjFromTemp_Oracle_Request
    {
        [Newtonsoft.Json.JsonProperty("create-project")]
        public CreateProjFromTemp_Oracle_CreateProject CreateProject { get; set; } = new CreateProjFromTemp_Oracle_CreateProject();
    }

    public class CreateProjFromTemp_Oracle_CreateProject
    {
        [Newtonsoft.Json.JsonProperty("create-from-domain")]
        public string CreateFromDomain { get; set; }

        [Newtonsoft.Json.JsonProperty("create-from-project")]
        public string CreateFromProject { get; set; }

        /// <summary>
        /// A bool, so it is always sent, as false when unset.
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
        /// Oracle-only strings; when left null they are written as null under default Json.NET
        /// settings.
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
        public CreateProjFromTemp_Oracle_CopyOptions CopyOptions { get; set; } = new CreateProjFromTemp_Oracle_CopyOptions();
    }

    /// <summary>
    /// Unlike the copy-from-project options, these have no null handling and carry defaults, so a
    /// fresh instance serializes as {"copy-customization":"1","link-to-template":true}.
    /// </summary>
    public class CreateProjFromTemp_Oracle_CopyOptions
    {
        /// <summary>
        /// The default is the string "1", so it is sent quoted, not as a number.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("copy-customization")]
        public string CopyCustomization { get; set; } = "1";

        [Newtonsoft.Json.JsonProperty("link-to-template")]
        public bool LinkToTemplate { get; set; } = true;
    }
}
