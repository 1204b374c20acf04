/*
 * Holds one field of signable content and appends its system name, UI label and value to the hash
 * text with no separators, unless the exclude definition names the field.
 */
using System.Linq;
using System.Text;
using Telsatra.AgiliProve.Core.API.Interfaces.DAL;

namespace Telsatra.AgiliProve.ALM.API.Models.Signature
{
    public class SignatureField : ISignatureField
    {
        public string SystemName { get; set; }
        public string UILabel { get; set; }
        public string Value { get; set; }

        /// <summary>
        /// Exclusion is decided by SystemName alone; UILabel plays no part.
        /// </summary>
        public void AddHash(StringBuilder sb, IExcludeDefinition excludeDefinition = null)
        {
            if (excludeDefinition != null)
            {
                if (excludeDefinition.ShouldExcludeField(SystemName)) return;
            }
            sb.Append(SystemName);
            sb.Append(UILabel);
            sb.Append(Value);
        }
    }
}
