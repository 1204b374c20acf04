/*
 * Builds the JSON body that links projects: one object under "project-links" holding a
 * "project-link" array, where each element names a link type plus a source and a target domain and
 * project. A new request serializes as {"project-links":{"project-link":[]}}, so callers append
 * AddLinkedProject_ProjectLink items to ProjectLinks before sending.
 */
namespace Telsatra.AgiliProve.ALM.Data.Rest.Model
{
    public class AddLinkedProject_Request
    {
        [Newtonsoft.Json.JsonProperty("project-links")]
        public AddLinkedProject_ProjectLinkList ProjectLinkList { get; set; } = new AddLinkedProject_ProjectLinkList();
    }

    public class AddLinkedProject_ProjectLinkList
    {
        [Newtonsoft.Json.JsonProperty("project-link")]
        public System.Collections.Generic.List<AddLinkedProject_ProjectLink> ProjectLinks { get; set; } = new System.Collections.Generic.List<AddLinkedProject_ProjectLink>();
    }

    public class AddLinkedProject_ProjectLink
    {
        /// <summary>
        /// Unset strings stay null and, under Json.NET's default settings, are written as null
        /// rather than left out.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("link-type")]
        public string LinkType { get; set; }

        [Newtonsoft.Json.JsonProperty("target-domain")]
        public string TargetDomain { get; set; }

        [Newtonsoft.Json.JsonProperty("target-project")]
        public string TargetProject { get; set; }

        [Newtonsoft.Json.JsonProperty("source-domain")]
        public string SourceDomain { get; set; }

        [Newtonsoft.Json.JsonProperty("source-project")]
        public string SourceProject { get; set; }
    }
}
