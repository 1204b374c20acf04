using Telsatra.AgiliProve.ALM.API.Interfaces;
using System.Collections.Generic;

namespace Telsatra.AgiliProve.ALM.API.Models
{
    /// <summary>
    /// Describes an ALM snap-in: its available modules and the schema fields of main entities keyed
    /// by entity name.
    /// </summary>
    public class AlmSnapInInfo
    {
        /// <summary>
        /// List of modules available
        /// </summary>
        public List<string> ModuleList { get; set; }
        /// <summary>
        /// Schemas for main entities
        /// </summary>
        public Dictionary<string, List<IALMSchemaField>> MainSchemas { get; set; }
    }
}
