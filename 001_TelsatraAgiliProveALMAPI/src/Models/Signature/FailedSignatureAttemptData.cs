/*
 * Names the entity type, entity id and signing user of a failed signature attempt.
 */
namespace Telsatra.AgiliProve.ALM.API.Models.Signature
{
    public class FailedSignatureAttemptData
    {
        public string EntityType { get; set; }
        public string EntityId { get; set; }
        public string SigningUser { get; set; }
    }
}
