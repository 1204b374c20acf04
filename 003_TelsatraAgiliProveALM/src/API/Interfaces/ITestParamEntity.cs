/*
 * Name, numeric AlmId and entity fields as a data model; ITestEntity lists these in Params.
 */
using System.Collections.Generic;
using Telsatra.AgiliProve.Core.API.Interfaces;
namespace Telsatra.AgiliProve.ALM.API.Interfaces
{
    public interface ITestParamEntity : IDataModel
    {
       string Name { get; set; }
        int AlmId { get; set; }
        List<IEntityField> Fields { get; set; }
    }
}
