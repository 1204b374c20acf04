/*
 * A step of a component, identified by name and ALM id, with its values as name/value field pairs.
 */
using System.Collections.Generic;
using Telsatra.AgiliProve.Core.API.Interfaces;
namespace Telsatra.AgiliProve.ALM.API.Interfaces
{
    public interface IComponentStepEntity : IDataModel
    {
        string Name { get; set; }
        int AlmId { get; set; }
        List<Telsatra.AgiliProve.ALM.API.Interfaces.IEntityField> Fields { get; set; }
    }
}
