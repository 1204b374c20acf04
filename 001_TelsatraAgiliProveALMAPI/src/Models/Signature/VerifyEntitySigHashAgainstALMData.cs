/*
 * Input for checking an entity's signature hash against ALM: the entity type and id, whether only
 * the last signature counts, field and meaning exclusion lists, and the signature content tree.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces.Signature;
using Telsatra.AgiliProve.Core.API.Interfaces.DAL;
using Telsatra.AgiliProve.Core.API.Interfaces.Models;

namespace Telsatra.AgiliProve.ALM.API.Models.Signature
{
    public class VerifyEntitySigHashAgainstALMData : IVerifyEntitySigHashAgainstALMData
    {
        public string EntityType { get; set; }
        public string EntityId { get; set; }
        public bool LastSigOnly { get; set; }
        public string ExcludeFields { get; set; }
        public string ExcludeMeanings { get; set; }
        public ISignatureEntity entity { get; set; }
    }
}
