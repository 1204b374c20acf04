/*
 * Summary record of one applied signature: who signed which entity, when, with what meaning,
 * whether it is active, and its hash, signature hash and exclusion text. The copy constructor
 * copies each property from another ISignatureSimple one by one, so a property added here must
 * also be copied there.
 */
using System;
using Telsatra.AgiliProve.Core.API.Interfaces.Models;

namespace Telsatra.AgiliProve.ALM.API.Models.Signature
{
    public class SignatureSimple : ISignatureSimple
    {
        public SignatureSimple() { }
        /// <summary>
        /// sigSimple must not be null.
        /// </summary>
        public SignatureSimple(ISignatureSimple sigSimple)
        {
            Id = sigSimple.Id;
            Active = sigSimple.Active;
            EntityType = sigSimple.EntityType;
            EntityId = sigSimple.EntityId;
            EntityName = sigSimple.EntityName;
            DateApplied = sigSimple.DateApplied;
            UserId = sigSimple.UserId;
            UserFullName = sigSimple.UserFullName;
            Meaning = sigSimple.Meaning;
            Hash = sigSimple.Hash;
            SigHash = sigSimple.SigHash;
            SigExclude = sigSimple.SigExclude;
        }
        public string Id { get; set; }
        public bool Active { get; set; }
        public string EntityType { get; set; }
        public string EntityId { get; set; }
        public string EntityName { get; set; }
        public DateTime DateApplied { get; set; }
        public string UserId { get; set; }
        public string UserFullName { get; set; }
        public string Meaning { get; set; }
        public string Hash { get; set; }
        public string SigHash { get; set; }
        public string SigExclude { get; set; }
    }
}
