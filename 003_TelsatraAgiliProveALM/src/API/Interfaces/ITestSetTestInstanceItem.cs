/*
 * Pairs a numeric test set id and test instance id with a name.
 */
namespace Telsatra.AgiliProve.ALM.API.Interfaces
{
    public interface ITestSetTestInstanceItem
    {
        int TestSetId { get; set; }
        int TestInstanceId { get; set; }
        string Name { get; set; }
    }
}
