/*
 * One run row in a list result, whose values are kept as a plain string array.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Newtonsoft.Json;
using Telsatra.AgiliProve.Core.API.Converters;

namespace Telsatra.AgiliProve.ALM.API.Models
{
    public class RunListItem : IRunListItem
    {
        public string[] Elements { get; set; }
    }
}
