/*
 * Audit query request made of an optional paging definition and filter values keyed by
 * AuditFilterField.
 */
using Telsatra.AgiliProve.Core.API.Enums;
using System.Collections.Generic;

namespace Telsatra.AgiliProve.Core.API.Models.Filter
{
    public class AuditFilterRequest
    {
        public PagedSearchDefinition PagedSearchDefinition { get; set; } = null;
        /// <summary>
        /// Starts empty rather than null, so filters can be added directly.
        /// </summary>
        public Dictionary<AuditFilterField, object> FilterFields { get; set; } = new Dictionary<AuditFilterField, object>();
    }
}
