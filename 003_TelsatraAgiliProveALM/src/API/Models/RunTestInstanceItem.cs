/*
 * Pairs a name with an integer run id; nothing else is stored.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Newtonsoft.Json;

namespace Telsatra.AgiliProve.ALM.API.Models
{
    public class RunTestInstanceItem : IRunTestInstanceItem
    {
        public string Name { get; set; }
        public int RunId { get; set; }
    }
}
