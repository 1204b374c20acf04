/*
 * Internal parameter set for checking an entity's signature hash: entity type and id, a
 * last-signature-only flag, excluded fields as one string, and the entity.
 */
using Telsatra.AgiliProve.Core.API.Interfaces.DAL;

namespace Telsatra.AgiliProve.ALM.API.Interfaces.Signature
{
    interface IVerifyEntitySigHashAgainstALMData
    {
        string EntityType { get; set; }
        string EntityId { get; set; }
        bool LastSigOnly { get; set; }
        string ExcludeFields { get; set; }

        ISignatureEntity entity { get; set; }
    }
}
