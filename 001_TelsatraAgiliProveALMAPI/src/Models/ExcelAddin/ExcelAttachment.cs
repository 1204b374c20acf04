/*
 * Holds one attachment's source path, file name and temporary file location.
 */
namespace Telsatra.AgiliProve.ALM.API.Models.ExcelAddin
{
    public class ExcelAttachment
    {
        public string SourceFullPath { get; set; }
        public string FileName { get; set; }
        public string TempFile { get; set; }
    }
}
