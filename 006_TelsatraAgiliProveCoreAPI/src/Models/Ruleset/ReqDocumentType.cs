/*
 * Document type with a name, an extra-fields string, and a list of named child types, each with
 * its own extra-fields string.
 */
using System.Collections.Generic;

namespace Telsatra.AgiliProve.Core.API.Models.Ruleset
{
    public class ReqDocumentType
    {
        public string DocTypeName { get; set; }
        public string AddlFields { get; set; }
        public List<ReqDocumentChildType> ChildTypes { get; set; } = new List<ReqDocumentChildType>();
    }

    public class ReqDocumentChildType
    {
        public string Name { get; set; }
        public string AddlFields { get; set; }
    }


}
