/*
 * Holds one page of process execution records with the overall record count, plus a constructor
 * Json.NET uses to rebuild it.
 */
using System.Collections.Generic;
using Telsatra.AgiliProve.Core.API.Interfaces.DAL;
using Newtonsoft.Json;

namespace Telsatra.AgiliProve.Core.API.Models.DAL
{
    public class ProcExecutionBatch : IProcExecutionBatch
    {
        public int TotalRecords { get; set; }

        public List<IProcExecution> Records { get; set; }

        public ProcExecutionBatch()
        {
            Records = new List<IProcExecution>();
            TotalRecords = 0;
        }

        [JsonConstructor]
        public ProcExecutionBatch(int totalRecords, List<ProcExecution> records)
        {
            TotalRecords = totalRecords;
            // Json.NET reads the items as concrete ProcExecution objects, which are then put into
            // a new interface-typed list; a null records argument throws.
            Records = records.ConvertAll<IProcExecution>(o => o);

        }
    }

}
