/*
 * Full data model of a component: name, type, ALM id, its folder's ALM id, name/value fields,
 * steps, parameters, dependency links in both directions and the UI actions offered for it.
 */
using System.Collections.Generic;
using Telsatra.AgiliProve.Core.API.Interfaces;
namespace Telsatra.AgiliProve.ALM.API.Interfaces
{
    public interface IComponentEntity : IDataModel
    {
        string Name { get; set; }
        string Type { get; set; }
        int AlmId { get; set; }
        int FolderAlmId { get; set; }

        List<Telsatra.AgiliProve.ALM.API.Interfaces.IEntityField> Fields { get; set; }
        List<Telsatra.AgiliProve.ALM.API.Interfaces.IComponentStepEntity> Steps { get; set; }
        List<Telsatra.AgiliProve.ALM.API.Interfaces.IComponentParamEntity> Params { get; set; }

        /// <summary>
        /// Links to items this component uses; DependenciesUsedBy below holds the reverse
        /// direction.
        /// </summary>
        List<Telsatra.AgiliProve.ALM.API.Interfaces.ILink> DependenciesUsing { get; set; }

        List<Telsatra.AgiliProve.ALM.API.Interfaces.ILink> DependenciesUsedBy { get; set; }

        List<IUIAction> UIActions { get; set; }
    }
}
