/*
 * One level of a component tree under the node given by Id and ParentId, holding child folders and
 * child components in separate lists.
 */
using System.Collections.Generic;
using Telsatra.AgiliProve.Core.API.Interfaces;
namespace Telsatra.AgiliProve.ALM.API.Interfaces
{
    public interface IComponentTreeItem : IDataModel
    {
        int Id { get; set; }
        int ParentId { get; set; }
        List<IComponentFolderItem> ComponentFolderItems { get; set; }
        List<IComponentItem> ComponentItems { get; set; }
    }
}
