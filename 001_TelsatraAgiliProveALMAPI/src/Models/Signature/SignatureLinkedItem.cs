/*
 * Holds one link from a signed entity and appends its link type, entity id and name to the hash
 * text, skipping it when the exclude definition covers its link type.
 */
using Telsatra.AgiliProve.Core.API.Interfaces.DAL;
using System.Linq;
using System.Text;

namespace Telsatra.AgiliProve.ALM.API.Models.Signature
{
    public class SignatureLinkedItem : ISignatureLinkedItem
    {
        public string LinkType { get; set; }
        public string EntityId { get; set; }
        public string Name { get; set; }

        public void AddHash(StringBuilder sb, Telsatra.AgiliProve.Core.API.Interfaces.DAL.IExcludeDefinition excludeDefinition = null)
        {
            if (excludeDefinition != null)
            {
                if (excludeDefinition.ShouldExcludeLink(LinkType)) return;
            }
            // LinkType must not be null because ToString is called on it, whereas a null EntityId
            // or Name simply appends nothing.
            sb.Append(LinkType.ToString());
            sb.Append(EntityId);
            sb.Append(Name);
        }
    }
}
