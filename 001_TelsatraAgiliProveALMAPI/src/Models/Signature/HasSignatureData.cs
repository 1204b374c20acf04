/*
 * Query data for an entity's signature: entity type and id, signing user, an active flag, and a
 * meaning to ignore.
 */
namespace Telsatra.AgiliProve.ALM.API.Models.Signature
{
    public class HasSignatureData
    {  
        public string EntityType { get; set; }
        public string EntityId { get; set; }
        public string SigningUser { get; set; }
        public bool Active { get; set; }
        public string IgnoreMeaning { get; set; }
    }
}
