/*
 * Holds one page of simple task entities with the total record count, and is rebuilt from JSON
 * through the annotated constructor.
 */
using System.Collections.Generic;
using Telsatra.AgiliProve.Core.API.Interfaces.DAL;
using Newtonsoft.Json;
using Telsatra.AgiliProve.Core.API.Interfaces.ServerTask;

namespace Telsatra.AgiliProve.Core.API.Models.DAL
{
    public class TaskEntitySimpleBatch : ITaskEntitySimpleBatch
    {
        public long TotalRecords { get; set; }

        public List<ITaskEntitySimple> TaskEntities { get; set; }

        public TaskEntitySimpleBatch()
        {
            TaskEntities = new List<ITaskEntitySimple>();
            TotalRecords = 0;
        }

        [JsonConstructor]
        public TaskEntitySimpleBatch(int totalRecords, [JsonProperty("TaskEntities")] List<ITaskEntitySimple> auditRecords)
        {
            // The constructor takes an int, so totals read back through it stay within int range
            // although the property is a long.
            TotalRecords = totalRecords;
            // Json fills this from "TaskEntities", the property name used in serialized data.
            TaskEntities = auditRecords.ConvertAll(o => o);

        }
    }
}
