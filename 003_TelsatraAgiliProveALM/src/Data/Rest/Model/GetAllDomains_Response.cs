/*
 * Maps a "domains" object holding a "domain" array of GetAllDomains_Domain; with no initializers,
 * a missing key leaves DomainList or Domains null after deserialization.
 */
namespace Telsatra.AgiliProve.ALM.Data.Rest.Model
{
    public class GetAllDomains_Response
    {
        [Newtonsoft.Json.JsonProperty("domains")]
        public GetAllDomains_DomainList DomainList { get; set; }
    }

    public class GetAllDomains_DomainList
    {
        [Newtonsoft.Json.JsonProperty("domain")]
        public System.Collections.Generic.List<GetAllDomains_Domain> Domains { get; set; }
    }
}
