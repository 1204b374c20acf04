/*
 * Carries the data for one electronic signature on an entity: the entity's type, id and name, the
 * signer's id and full name, when it was signed, the meaning, the fields to exclude, and the
 * signature entity.
 */
using Telsatra.AgiliProve.Core.API.Interfaces.DAL;
using System;

namespace Telsatra.AgiliProve.ALM.API.Models.Signature
{
    public class DoSignatureData : IDoSignatureData
    {
        public string EntityType { get ; set ; }
        public string EntityId { get ; set ; }
        public string EntityName { get ; set ; }
        public string UserId { get ; set ; }
        public string UserFullName { get ; set ; }
        public DateTime Timestamp { get ; set; }
        public string Meaning { get ; set ; }
        public string ExcludeFields { get ; set ; }
        public ISignatureEntity entity { get; set ; }
    }
}
