/*
 * Attachment metadata: name, modified time and size as strings, plus an image flag.
 */
namespace Telsatra.AgiliProve.ALM.API.Interfaces
{
    public interface IALMAttachment
    {
        string Name { get; set; }
        string Modified { get; set; }
        string Size { get; set; }
        bool IsImage { get; set; }
    }
}
