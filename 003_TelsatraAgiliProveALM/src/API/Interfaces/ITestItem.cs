/*
 * A test tree node with a numeric Id and ParentId, a name, a path, and a TypeId typed as a string.
 */
using Telsatra.AgiliProve.Core.API.Interfaces;
namespace Telsatra.AgiliProve.ALM.API.Interfaces
{
    public interface ITestItem : IDataModel
    {
        int Id { get; set; }
        string Name { get; set; }
        string TypeId { get; set; }
        int ParentId { get; set; }
        string Path { get; set; }
    }
}
