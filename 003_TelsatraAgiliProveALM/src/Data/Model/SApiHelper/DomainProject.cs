/*
 * Settable domain and project pair with a type label; ToString renders e.g. "D / P -- Type<T>",
 * and null fields print as empty text.
 */
using Telsatra.AgiliProve.ALM.Data.Interfaces.SApiHelper;
using Telsatra.AgiliProve.Core.API.Interfaces;

namespace Telsatra.AgiliProve.ALM.Data.Model.SApiHelper
{
    public class DomainProject : IDomainProject, IDataModel
    {
        public string Domain { get; set; }
        public string Project { get; set; }
        public string Type { get; set; }

        public override string ToString()
        {
            return $"{Domain} / {Project} -- Type<{Type}>";
        }
    }
}
