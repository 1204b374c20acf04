/*
 * Carries the JSON body for copying a project onto a SQL Server database server. It matches the
 * Oracle copy request key for key, except that it has no tablespace or temp-tablespace keys, and
 * its types carry no Oracle suffix. Initializers create the "create-project" and "copy-options"
 * objects up front, so callers only set values.
 */
namespace Telsatra.AgiliProve.ALM.Data.Rest.Model
{
    public class CreateProjFromProj_SqlServer_Request
    {
        [Newtonsoft.Json.JsonProperty("create-project")]
        public CreateProjFromProj_CreateProject CreateProject { get; set; } = new CreateProjFromProj_CreateProject();
    }

    public class CreateProjFromProj_CreateProject
    {
        [Newtonsoft.Json.JsonProperty("create-from-domain")]
        public string CreateFromDomain { get; set; }

        [Newtonsoft.Json.JsonProperty("create-from-project")]
        public string CreateFromProject { get; set; }

        /// <summary>
        /// The template requests send a bool "copyLinkChecked" instead; the copy-from-project
        /// requests send this string "hasLinked" together with copyFromDomain and copyFromProject.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("hasLinked")]
        public string HasLinked { get; set; }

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

        /// <summary>
        /// Both database fields are ints that default to 0, and 0 is sent as-is when they are not
        /// assigned, so callers choosing a server set them explicitly.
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

        /// <summary>
        /// Any string outside copy-options that is left null is written as null under default
        /// Json.NET settings, instead of being left out.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("is-origin-active")]
        public bool IsOriginActive { get; set; }

        [Newtonsoft.Json.JsonProperty("is-async-mode")]
        public bool IsAsyncMode { get; set; }

        [Newtonsoft.Json.JsonProperty("copy-options")]
        public CreateProjFromProj_CopyOptions CopyOptions { get; set; } = new CreateProjFromProj_CopyOptions();
    }

    /// <summary>
    /// NullValueHandling.Ignore drops null options, so setting a property to null removes its key
    /// rather than sending null; setting only CopyAll yields a copy-options object with the single
    /// "copy-all" key.
    /// </summary>
    public class CreateProjFromProj_CopyOptions
    {
        [Newtonsoft.Json.JsonProperty("Sprinter", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Sprinter { get; set; } = null;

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
