/*
 * Full data model of a resource: name, type, ALM id, folder id, name/value fields, UI actions and
 * dependency links split into what it uses and what uses it.
 */
using System.Collections.Generic;
using Telsatra.AgiliProve.Core.API.Interfaces;
namespace Telsatra.AgiliProve.ALM.API.Interfaces
{
    public interface IResourceEntity : IDataModel
    {
        string Name { get; set; }
        string Type { get; set; }
        int AlmId { get; set; }
        int FolderAlmId { get; set; }

        List<Telsatra.AgiliProve.ALM.API.Interfaces.IEntityField> Fields { get; set; }

        List<Telsatra.AgiliProve.Core.API.Interfaces.IUIAction> UIActions { get; set; }

        List<Telsatra.AgiliProve.ALM.API.Interfaces.ILink> DependenciesUsing { get; set; }

        List<Telsatra.AgiliProve.ALM.API.Interfaces.ILink> DependenciesUsedBy { get; set; }
    }
}
