/*
 * One level of the resource tree under the node given by Id and ParentId, listing child folders
 * and resources separately.
 */
using Telsatra.AgiliProve.Core.API.Interfaces;
using System.Collections.Generic;
namespace Telsatra.AgiliProve.ALM.API.Interfaces
{
    public interface IResourceTreeItems : IDataModel
    {
        int Id { get; set; }
        int ParentId { get; set; }
        List<IResourceFolderItem> ResourceFolderItems { get; set; }
        List<IResourceItem> ResourceItems { get; set; }
    }
}
