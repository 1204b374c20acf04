/*
 * A component leaf in a tree, with id, name, type id as a string, parent id and path.
 */
using Telsatra.AgiliProve.Core.API.Interfaces;
namespace Telsatra.AgiliProve.ALM.API.Interfaces
{
    public interface IComponentItem : IDataModel
    {
        int Id { get; set; }
        string Name { get; set; }
        string TypeId { get; set; }
        int ParentId { get; set; }
        string Path { get; set; }
    }
}
