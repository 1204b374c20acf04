/*
 * Run rows plus a separately stored total count. The row list goes through a JsonConverter given
 * IRunListItem and RunListItem as type arguments.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Converters;

namespace Telsatra.AgiliProve.ALM.API.Models
{
    public class RunListResult:IRunListResult
    {
        [JsonConverter(typeof(ConcreteListTypeConverter<IRunListItem, RunListItem>))]
        public List<IRunListItem> RunItems { get; set; }

        public int TotalCount { get; set; }
    }
}
