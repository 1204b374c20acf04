/*
 * Shapes the body for creating a project from a template with no database placement. Compared with
 * the Oracle and SQL Server template requests, it has no db-type, dbServerId, db-server-name,
 * db-admin-user, is-unicode or tablespace keys. The rest of the shape matches those requests,
 * including the nested "copy-options" object, which an initializer creates.
 */
namespace Telsatra.AgiliProve.ALM.Data.Rest.Model
{
    public class CreateProjFromTemp_Saas_Request
    {
        [Newtonsoft.Json.JsonProperty("create-project")]
        public CreateProjFromTemp_Saas_CreateProject CreateProject { get; set; } = new CreateProjFromTemp_Saas_CreateProject();
    }

    public class CreateProjFromTemp_Saas_CreateProject
    {
        [Newtonsoft.Json.JsonProperty("create-from-domain")]
        public string CreateFromDomain { get; set; }

        [Newtonsoft.Json.JsonProperty("create-from-project")]
        public string CreateFromProject { get; set; }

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

        [Newtonsoft.Json.JsonProperty("is-origin-active")]
        public bool IsOriginActive { get; set; }

        [Newtonsoft.Json.JsonProperty("is-async-mode")]
        public bool IsAsyncMode { get; set; }

        /// <summary>
        /// Serialized as {"copy-customization":"1","link-to-template":true} unless the caller
        /// changes those defaults.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("copy-options")]
        public CreateProjFromTemp_Oracle_CopyOptions CopyOptions { get; set; } = new CreateProjFromTemp_Oracle_CopyOptions();
    }

    /// <summary>
    /// Holds the same two keys and defaults as the template copy options in the other create
    /// requests.
    /// </summary>
    public class CreateProjFromTemp_Saas_CopyOptions
    {
        [Newtonsoft.Json.JsonProperty("copy-customization")]
        public string CopyCustomization { get; set; } = "1";

        [Newtonsoft.Json.JsonProperty("link-to-template")]
        public bool LinkToTemplate { get; set; } = true;
    }
}
