using Telsatra.AgiliProve.ALM.API.Interfaces;

namespace Telsatra.AgiliProve.ALM.API.Models
{
    /// <summary>
    /// ALM Attachment
    /// </summary>
    public class ALMAttachment : IALMAttachment
    {
        /// <summary>
        /// Name of the attachment
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Last Modified
        /// </summary>
        public string Modified { get; set; }
        /// <summary>
        /// File Size
        /// </summary>
        public string Size { get; set; }

        /// <summary>
        /// True when the attachment is an image
        /// </summary>
        public bool IsImage { get; set; } = false;

    }
}
