using System.Collections.Generic;

namespace Telsatra.AgiliProve.Core.API.Models.Ruleset
{
    /// <summary>
    /// The requirement document settings: the requirement types that start a document and the
    /// document types with their child types.
    /// </summary>
    public class ReqDocumentConfig
    {
        public string ConfigVersion { get; set; }
        public List<string> TopLevelReqTypes { get; set; } = new List<string>();
        public List<ReqDocumentType> DocTypes { get; set; } = new List<ReqDocumentType>();
    }
}
