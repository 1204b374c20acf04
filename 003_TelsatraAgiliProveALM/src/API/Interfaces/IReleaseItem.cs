/*
 * A release node in the release tree, with id, name, parent id, path and the cycles it contains.
 */
using Telsatra.AgiliProve.Core.API.Interfaces;
using System.Collections.Generic;
namespace Telsatra.AgiliProve.ALM.API.Interfaces
{
    public interface IReleaseItem : IDataModel
    {
        int Id { get; set; }
        string Name { get; set; }
        int ParentId { get; set; }
        string Path { get; set; }
        List<ICycleItem> CycleItems { get; set; }
    }
}
