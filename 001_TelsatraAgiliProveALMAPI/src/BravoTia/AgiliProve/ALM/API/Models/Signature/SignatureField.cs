/*
 * Appends a field's system name, UI label and value to the shared StringBuilder, unless the
 * exclude definition rules out that system name.
 */
using Telsatra.AgiliProve.Core.API.Interfaces.DAL;
using System.Linq;
using System.Linq.Expressions;
using System.Text;

namespace BravoTia.AgiliProve.ALM.API.Models.Signature
{
    public class SignatureField : ISignatureField
    {
        public string SystemName { get; set; }
        public string UILabel { get; set; }
        public string Value { get; set; }

        public void AddHash(StringBuilder sb, IExcludeDefinition excludeDefinition = null)
        {
            if (excludeDefinition != null && excludeDefinition.ShouldExcludeField(this.SystemName)) return;

            // The three parts are joined with no separator, so "ab"+"c" and "a"+"bc" append the
            // same text.
            sb.Append(this.SystemName);
            sb.Append(this.UILabel);
            sb.Append(this.Value);
        }
    }
}
