/*
 * Pairs a domain with a project and a Type string as a data model.
 */
using Telsatra.AgiliProve.Core.API.Interfaces;

namespace Telsatra.AgiliProve.ALM.Data.Interfaces.SApiHelper
{
   public interface IDomainProject : IDataModel
   {
      string Domain { get; set; }
      string Project { get; set; }
      string Type { get; set; }
   }
}
