/*
 * Task query request made of an optional paging definition and filter values keyed by
 * TaskFilterField.
 */
using Telsatra.AgiliProve.Core.API.Enums;
using System.Collections.Generic;

namespace Telsatra.AgiliProve.Core.API.Models.Filter
{
    public class TaskFilterRequest
    {
        public PagedSearchDefinition PagedSearchDefinition { get; set; } = null;
        /// <summary>
        /// Starts empty rather than null, so filters can be added directly.
        /// </summary>
        public Dictionary<TaskFilterField, object> FilterFields { get; set; } = new Dictionary<TaskFilterField, object>();
    }
}
