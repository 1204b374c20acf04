/*
 * Holds the JSON body for creating a project by copying an existing one onto an Oracle database
 * server. The outer request holds one "create-project" object. That object carries the source
 * names, the new domain and name, and the database placement, including Oracle tablespaces. It
 * also holds a nested "copy-options" object. Initializers create both nested objects, so a fresh
 * request already serializes with every create-project key present, and only the copy options a
 * caller assigns appear.
 */
namespace Telsatra.AgiliProve.ALM.Data.Rest.Model
{
    public class CreateProjFromProj_Oracle_Request
    {
        [Newtonsoft.Json.JsonProperty("create-project")]
        public CreateProjFromProj_Oracle_CreateProject CreateProject { get; set; } = new CreateProjFromProj_Oracle_CreateProject();
    }

    public class CreateProjFromProj_Oracle_CreateProject
    {
        [Newtonsoft.Json.JsonProperty("create-from-domain")]
        public string CreateFromDomain { get; set; }

        [Newtonsoft.Json.JsonProperty("create-from-project")]
        public string CreateFromProject { get; set; }

        /// <summary>
        /// Typed as string, not bool, so the value goes out as JSON text exactly as assigned; this
        /// key is camelCase unlike most here, and editing the attribute string changes the key that
        /// is sent.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("hasLinked")]
        public string HasLinked { get; set; }

        /// <summary>
        /// Value-type fields such as this bool and the ints below are always written, as false or 0
        /// when left unset.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("copyIsActive")]
        public bool CopyIsActive { get; set; }

        [Newtonsoft.Json.JsonProperty("copyFromDomain")]
        public string CopyFromDomain { get; set; }

        [Newtonsoft.Json.JsonProperty("copyFromProject")]
        public string CopyFromProject { get; set; }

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
        /// Tablespace and TempTablespace appear only in the Oracle variants of these create
        /// requests; the SQL Server ones have no such keys.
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
        public CreateProjFromProj_Oracle_CopyOptions CopyOptions { get; set; } = new CreateProjFromProj_Oracle_CopyOptions();
    }

    /// <summary>
    /// Every property here starts null and carries NullValueHandling.Ignore, so only the options a
    /// caller assigns reach the JSON; a fresh instance serializes as {}.
    /// </summary>
    public class CreateProjFromProj_Oracle_CopyOptions
    {
        [Newtonsoft.Json.JsonProperty("Sprinter", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Sprinter { get; set; } = null;

        /// <summary>
        /// Keys may contain spaces, as here; JsonProperty sends them verbatim, so the C# names only
        /// mirror them.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("Quality Center", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string QualityCenter { get; set; } = null;

        [Newtonsoft.Json.JsonProperty("Analysis Extension", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string AnalysisExtension { get; set; } = null;

        [Newtonsoft.Json.JsonProperty("ALM Lab Extension for functional and performance testing", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ALMLabExtensionForFunctionalAndPerformanceTesting { get; set; } = null;

        [Newtonsoft.Json.JsonProperty("copy-customization", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string CopyCustomization { get; set; } = null;

        [Newtonsoft.Json.JsonProperty("copy-all", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string CopyAll { get; set; } = null;
    }
}
