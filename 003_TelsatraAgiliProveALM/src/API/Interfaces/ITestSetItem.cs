/*
 * A test set tree node with a numeric Id and ParentId, a name and a path; ITestSetTreeItems lists
 * these.
 */
using Telsatra.AgiliProve.Core.API.Interfaces;
namespace Telsatra.AgiliProve.ALM.API.Interfaces
{
    public interface ITestSetItem : IDataModel
    {
        int Id { get; set; }
        string Name { get; set; }
        int ParentId { get; set; }
        string Path { get; set; }
    }
}
