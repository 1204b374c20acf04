/*
 * Defect rows plus a separately stored total count. The row list is read and written through a
 * JsonConverter given IDefectListItem and DefectListItem as type arguments.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Converters;

namespace Telsatra.AgiliProve.ALM.API.Models
{
    public class DefectListResult:IDefectListResult
    {
        [JsonConverter(typeof(ConcreteListTypeConverter<IDefectListItem, DefectListItem>))]
        public List<IDefectListItem> DefectItems { get; set; }

        public int TotalCount { get; set; }
    }
}
