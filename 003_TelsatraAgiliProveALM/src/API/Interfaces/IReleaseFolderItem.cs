/*
 * A folder node in the release tree, with id, parent id, name and path.
 */
using Telsatra.AgiliProve.Core.API.Interfaces;

namespace Telsatra.AgiliProve.ALM.API.Interfaces
{
    public interface IReleaseFolderItem : IDataModel
    {
        int Id { get; set; }
        int ParentId { get; set; }
        string Name { get; set; }
        string Path { get; set; }
    }
}
