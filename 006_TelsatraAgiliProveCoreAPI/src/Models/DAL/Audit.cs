/*
 * Mutable record of one audited change: the object updated, the acting user, the action and entity
 * type, when it happened, and an untyped data payload.
 */
using Telsatra.AgiliProve.Core.API.Enums;
using System;
using Telsatra.AgiliProve.Core.API.Interfaces.DAL;

namespace Telsatra.AgiliProve.Core.API.Models.DAL
{
    public class Audit : IAudit
    {
        public string ObjectUpdated { get; set; }

        public AuditAction Action { get; set; }

        public DateTime Timestamp { get; set; }

        public string Id { get; set; }

        /// <summary>
        /// Typed as object, so any value can be stored here.
        /// </summary>
        public object AuditData { get; set; }

        public AuditEntityType Type { get; set; }

        public string UserId { get; set; }
    }
}
