/*
 * Appends a link's type, target entity id and name to the shared StringBuilder, unless the exclude
 * definition rules out that link type.
 */
using Telsatra.AgiliProve.Core.API.Interfaces.DAL;
using System.Linq;
using System.Linq.Expressions;
using System.Text;

namespace BravoTia.AgiliProve.ALM.API.Models.Signature
{
    public class SignatureLinkedItem : ISignatureLinkedItem
    {
        public string LinkType { get; set; }
        public string EntityId { get; set; }
        public string Name { get; set; }

        public void AddHash(StringBuilder sb, IExcludeDefinition excludeDefinition = null)
        {
            if (excludeDefinition != null && excludeDefinition.ShouldExcludeLink(this.LinkType)) return;

            // ToString on a string returns the same text, but it throws if LinkType is null.
            sb.Append(LinkType.ToString());
            sb.Append(EntityId);
            sb.Append(Name);
        }
    }
}
