/*
 * A cycle node with id, name, parent id and path; release items list these as children.
 */
using Telsatra.AgiliProve.Core.API.Interfaces;
namespace Telsatra.AgiliProve.ALM.API.Interfaces
{
    public interface ICycleItem : IDataModel
    {
        int Id { get; set; }
        string Name { get; set; }
        int ParentId { get; set; }
        string Path { get; set; }
    }
}
