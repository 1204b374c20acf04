/*
 * A property bag implementing IeApproveSigAuditRecord, with no validation or logic, so callers set
 * and read each field directly.
 */
using System;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public class eApproveSigAuditRecord : IeApproveSigAuditRecord
    {
        public int AU_ACTION_ID { get; set; }
        public string UserId { get; set; }
        /// <summary>
        /// Holds the timestamp as text, not as a parsed value; inside this class the name hides the
        /// System.DateTime type, which must be written out in full here.
        /// </summary>
        public string DateTime { get; set; }
        public string AlmId { get; set; }
        public string AlmType { get; set; }
        public string UserFullName { get; set; }
        public string DescriptionFields { get; set; }
        public string Meaning { get; set; }
        public string Reason { get; set; }
        public string Url { get; set; }
        public string Domain { get; set; }
        public string Project { get; set; }
        public string LegacySig { get; set; }
    }
}
