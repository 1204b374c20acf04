/*
 * Describes a run step as a data model: a name, a numeric AlmId, and lists of fields, attachments
 * and defect links.
 */
using System.Collections.Generic;
using Telsatra.AgiliProve.Core.API.Interfaces;
namespace Telsatra.AgiliProve.ALM.API.Interfaces
{
    public interface IRunStepEntity : IDataModel
    {
        string Name { get; set; }
        int AlmId { get; set; }
        List<IEntityField> Fields { get; set; }
        List<IALMAttachment> Attachments{ get; set; }
        List<ILink> LinkedDefects { get; set; }
    }
}
