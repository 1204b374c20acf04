/*
 * Full data model of a defect: name, ALM id, name/value fields, attachments, links to other
 * defects kept apart from links to other entities, and the UI actions offered for it.
 */
using System.Collections.Generic;
using Telsatra.AgiliProve.Core.API.Interfaces;

namespace Telsatra.AgiliProve.ALM.API.Interfaces
{
    public interface IDefectEntity : IDataModel
    {
        string Name { get; set; }
        int AlmId { get; set; }

        List<Telsatra.AgiliProve.ALM.API.Interfaces.IEntityField> Fields { get; set; }

        List<Telsatra.AgiliProve.ALM.API.Interfaces.IALMAttachment> Attachments { get; set; }

        List<Telsatra.AgiliProve.ALM.API.Interfaces.ILink> LinkedDefects { get; set; }

        List<Telsatra.AgiliProve.ALM.API.Interfaces.ILink> LinkedOthers { get; set; }

        List<IUIAction> UIActions { get; set; }
    }
}
