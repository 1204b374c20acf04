using System.Collections.Generic;
using Telsatra.AgiliProve.Core.API.Interfaces;
namespace Telsatra.AgiliProve.ALM.API.Interfaces
{
/// <summary>
/// This is the generic runEntity interface that will be inherited for all systems interface.
/// </summary>
public interface IRunEntity : IDataModel
    {
        /// <summary>
        /// Run detail. Run-level values stay in Fields while each step carries its own fields.
        /// </summary>
        string Name { get; set; }
        int AlmId { get; set; }

        List<Telsatra.AgiliProve.ALM.API.Interfaces.IEntityField> Fields { get; set; }

        List<Telsatra.AgiliProve.ALM.API.Interfaces.IRunStepEntity> Steps { get; set; }

        List<Telsatra.AgiliProve.ALM.API.Interfaces.IALMAttachment> Attachments { get; set; }

        /// <summary>
        /// Defects linked to this run, as links rather than full defect entities.
        /// </summary>
        List<Telsatra.AgiliProve.ALM.API.Interfaces.ILink> LinkedDefects { get; set; }

        List<IUIAction> UIActions { get; set; }
    }
}
