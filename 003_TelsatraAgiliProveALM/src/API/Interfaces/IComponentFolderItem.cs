/*
 * A folder node in a component tree, located by its own id, parent id and path string.
 */
using Telsatra.AgiliProve.Core.API.Interfaces;

namespace Telsatra.AgiliProve.ALM.API.Interfaces
{
    public interface IComponentFolderItem : IDataModel
    {
        int Id { get; set; }
        int ParentId { get; set; }
        string Name { get; set; }
        string Path { get; set; }
    }
}
