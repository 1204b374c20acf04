/*
 * Full data model of a requirement: name, type, ALM id and parent id, name/value fields,
 * attachments, linked defects, requirement links split by direction, test coverage links and UI
 * actions.
 */
using System.Collections.Generic;
using Telsatra.AgiliProve.Core.API.Interfaces;

namespace Telsatra.AgiliProve.ALM.API.Interfaces
{
    public interface IReqEntity : IDataModel
    {
        string Name { get; set; }
        string Type { get; set; }
        int AlmId { get; set; }
        int ParentAlmId { get; set; }

        List<IEntityField> Fields { get; set; }

        List<IALMAttachment> Attachments { get; set; }

        List<ILink> LinkedDefects { get; set; }

        List<ILink> LinkedReqsFrom { get; set; }

        List<ILink> LinkedReqsTo { get; set; }

        List<ILink> TestCoverage { get; set; }

        List<IUIAction> UIActions { get; set; }
    }
}
