/*
 * A single field of an entity as a name and a string value.
 */
using Telsatra.AgiliProve.Core.API.Interfaces;

namespace Telsatra.AgiliProve.ALM.API.Interfaces
{
    public interface IEntityField : IDataModel
    {
        string Name { get; set; }
        string Value { get; set; }
     }
}
