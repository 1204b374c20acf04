/*
 * Holds a list of approver view items together with a separate Count. The JSON converter is given
 * ApproverViewEntityItem as the concrete type for the interface-typed list when the JSON is read.
 */
using System.Collections.Generic;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Converters;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Newtonsoft.Json;

namespace Telsatra.AgiliProve.ALM.API.Models
{
    public class ApproverViewEntityItemsImpl : IApproverViewEntityItems, IDataModel
    {
        public int Count { get; set; }
        [JsonConverter(typeof(ConcreteListTypeConverter<IApproverViewEntityItem, ApproverViewEntityItem>))]
        public List<IApproverViewEntityItem> ApproverViewEntityItems { get; set; }
    }
}
