/*
 * A folder node with a numeric Id and ParentId, a name and a path; ITestTreeItems lists these.
 */
using Telsatra.AgiliProve.Core.API.Interfaces;
namespace Telsatra.AgiliProve.ALM.API.Interfaces
{
    public interface ITestFolderItem : IDataModel
    {
        int Id { get; set; }
        int ParentId { get; set; }
        string Name { get; set; }
        string Path{ get; set; }
    }
}
