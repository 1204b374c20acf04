/*
 * One level of the release tree under the node given by Id and ParentId, listing child folders and
 * releases separately.
 */
using System.Collections.Generic;
using Telsatra.AgiliProve.Core.API.Interfaces;
namespace Telsatra.AgiliProve.ALM.API.Interfaces
{
    public interface IReleaseTreeItems : IDataModel
    {
        int Id { get; set; }
        int ParentId { get; set; }
        List<IReleaseFolderItem> ReleaseFolderItems { get; set; }
        List<IReleaseItem> ReleaseItems { get; set; }
    }
}
