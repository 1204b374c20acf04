/*
 * A test step as a data model: a name, a numeric AlmId, entity fields and attachments; ITestEntity
 * lists these in Steps.
 */
using System.Collections.Generic;
using Telsatra.AgiliProve.Core.API.Interfaces;
namespace Telsatra.AgiliProve.ALM.API.Interfaces
{
    public interface ITestStepEntity : IDataModel
    {
        string Name { get; set; }
        int AlmId { get; set; }
        List<IEntityField> Fields { get; set; }
        List<IALMAttachment> Attachments { get; set; }
    }
}
