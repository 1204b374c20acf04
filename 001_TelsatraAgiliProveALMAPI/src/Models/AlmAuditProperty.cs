/*
 * Describes one changed field in an audit record: its name, its display label, and its old and new
 * values as strings.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces;

namespace Telsatra.AgiliProve.ALM.API.Models
{
    public class AlmAuditProperty : IAlmAuditProperty
    {
        public string FieldLabel { get; set; }
        public string FieldName { get; set; }
        public string NewValue { get; set; }
        public string OldValue { get; set; }
    }
}
