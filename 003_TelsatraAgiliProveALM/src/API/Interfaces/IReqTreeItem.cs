/*
 * A requirement node in a tree, with id, parent id, child count, internal and display paths, name,
 * type and an integer Ver.
 */
using Telsatra.AgiliProve.Core.API.Interfaces;
namespace Telsatra.AgiliProve.ALM.API.Interfaces
{
    public interface IReqTreeItem : IDataModel
    {
        int Id { get; set; }
        int ParentId { get; set; }

        int ChildCount { get; set; }

        string InternalPath { get; set; }

        string Name { get; set; }

        string Path { get; set; }

        string Type { get; set; }

        int Ver { get; set; }
    }
}
