/*
 * Appends one attachment's name, size, hash and description to a shared StringBuilder as a single
 * bracketed token, unless the optional exclude definition rules out this attachment by name.
 */
using Telsatra.AgiliProve.Core.API.Interfaces.DAL;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Text;

namespace BravoTia.AgiliProve.ALM.API.Models.Signature
{
    public class SignatureAttachment : ISignatureAttachment
    {
        public string Name { get; set; }
        public System.Int64 FileSizeEx { get; set; }
        public string FileHash { get; set; }
        public string Description { get; set; }

        public void AddHash(StringBuilder sb, IExcludeDefinition excludeDefinition = null)
        {
            if (excludeDefinition != null && excludeDefinition.ShouldExcludeAttachment(this.Name)) return;

            // For example, Name "a.txt", size 12, hash "h" and description "d" append
            // "Attachment[a.txt:12:h:d]"; a null part is formatted as empty text.
            sb.Append(string.Format("Attachment[{0}:{1}:{2}:{3}]", this.Name, this.FileSizeEx, this.FileHash, this.Description));
        }
    }
}
