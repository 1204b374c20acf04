/*
 * Holds a list of audit records plus a separate total count, which can differ from the number of
 * records in the list.
 */
using Telsatra.AgiliProve.Core.API.Interfaces.DAL;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Telsatra.AgiliProve.Core.API.Models.DAL
{
    public class AuditBatch : IAuditBatch
    {
        public long TotalRecords { get; set; }
        public List<IAudit> AuditRecords { get; set; }

        public AuditBatch() 
        {
            AuditRecords = new List<IAudit>();
            TotalRecords = 0;
        }

        /// <summary>
        /// Json.NET uses this constructor and cannot build the IAudit interface itself, so records
        /// arrive as concrete Audit objects and are upcast into the list. A null list throws here.
        /// </summary>
        [JsonConstructor]
        public AuditBatch(long totalRecords, List<Audit> auditRecords)
        {
            TotalRecords = totalRecords;
            AuditRecords = auditRecords.ConvertAll<IAudit>(o => o);
        }

    }
}
