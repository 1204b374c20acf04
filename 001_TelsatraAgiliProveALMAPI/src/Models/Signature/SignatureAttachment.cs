/*
 * Describes one attachment of signable content and appends it to the hash text as
 * Attachment[name:size:hash:description], unless the exclude definition drops attachments.
 */
using Telsatra.AgiliProve.Core.API.Interfaces.DAL;
using System.Linq;
using System.Text;
namespace Telsatra.AgiliProve.ALM.API.Models.Signature
{
    public class SignatureAttachment : ISignatureAttachment
    {
        #region Implementation of ISignatureAttachment

        public string Name { get; set; }
        public long FileSizeEx { get; set; }
        public string FileHash { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// Null parts appear as empty text in the interpolated string, so Name a.txt with size 10
        /// and no hash or description gives Attachment[a.txt:10::].
        /// </summary>
        public void AddHash(StringBuilder sb, IExcludeDefinition excludeDefinition = null)
        {
            if (excludeDefinition != null)
            {
                if (excludeDefinition.ShouldExcludeAttachment(Name)) return;
            }
            sb.Append($"Attachment[{Name}:{FileSizeEx}:{FileHash}:{Description}]");
        }

        #endregion
    }
}
