/*
 * Gives the JSON body for creating a project from a template on a SQL Server database server. It
 * matches the Oracle template request but has no tablespace keys, and it has its own copy-options
 * type with the same two defaulted keys. Initializers create the nested objects, so callers set
 * values without null checks.
 */
namespace Telsatra.AgiliProve.ALM.Data.Rest.Model
{
    public class CreateProjFromTemp_SqlServer_Request
    {
        [Newtonsoft.Json.JsonProperty("create-project")]
        public CreateProjFromTemp_SqlServer_CreateProject CreateProject { get; set; } = new CreateProjFromTemp_SqlServer_CreateProject();
    }

    public class CreateProjFromTemp_SqlServer_CreateProject
    {
        [Newtonsoft.Json.JsonProperty("create-from-domain")]
        public string CreateFromDomain { get; set; }

        [Newtonsoft.Json.JsonProperty("create-from-project")]
        public string CreateFromProject { get; set; }

        /// <summary>
        /// The template requests send this bool in place of the string "hasLinked" used when
        /// copying from a project.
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
        /// DbType and DbServerId are ints that default to 0 and are always written, so leaving them
        /// unset sends 0.
        /// </summary>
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

        [Newtonsoft.Json.JsonProperty("is-origin-active")]
        public bool IsOriginActive { get; set; }

        [Newtonsoft.Json.JsonProperty("is-async-mode")]
        public bool IsAsyncMode { get; set; }

        [Newtonsoft.Json.JsonProperty("copy-options")]
        public CreateProjFromTemp_SqlServer_CopyOptions CopyOptions { get; set; } = new CreateProjFromTemp_SqlServer_CopyOptions();
    }

    /// <summary>
    /// The defaults make a fresh instance serialize as
    /// {"copy-customization":"1","link-to-template":true}; CopyCustomization is a string, so "1" is
    /// quoted.
    /// </summary>
    public class CreateProjFromTemp_SqlServer_CopyOptions
    {
        [Newtonsoft.Json.JsonProperty("copy-customization")]
        public string CopyCustomization { get; set; } = "1";

        [Newtonsoft.Json.JsonProperty("link-to-template")]
        public bool LinkToTemplate { get; set; } = true;
    }
}
