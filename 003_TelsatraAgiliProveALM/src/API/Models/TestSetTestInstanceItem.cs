/*
 * Holds a name, a test instance id and the id of the test set it is tied to.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Newtonsoft.Json;

namespace Telsatra.AgiliProve.ALM.API.Models
{
    public class TestSetTestInstanceItem : ITestSetTestInstanceItem
    {
        public string Name { get; set; }
        public int TestInstanceId { get; set; }
        public int TestSetId { get; set; }
    }
}
