/*
 * Holds one audit log entry: the action, its description, the timestamp as text, the user, and the
 * list of changed fields. The constructor starts Records empty, and the JSON converter is given
 * AlmAuditProperty as the concrete type for the interface-typed list.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Converters;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Telsatra.AgiliProve.ALM.API.Models
{
    public class AlmAuditLog : IAlmAuditLog
    {
        public AlmAuditLog()
        {
            Records = new List<IAlmAuditProperty>();
        }
        public string Action { get; set; }
        public string Desc { get; set; }
        public string Timestamp { get; set; }
        [JsonConverter(typeof(ConcreteListTypeConverter<IAlmAuditProperty, AlmAuditProperty>))]
        public List<IAlmAuditProperty> Records { get; set; }
        public string User { get; set; }
    }
}
