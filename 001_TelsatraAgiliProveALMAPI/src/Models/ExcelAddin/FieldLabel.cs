/*
 * Maps an Excel column number to a field name and an HTML-formatting flag.
 */
namespace Telsatra.AgiliProve.ALM.API.Models.ExcelAddin
{
    public class FieldLabel
    {
        public int ExcelColumn { get; set; }
        public string Name { get; set; } = "";
        public bool HtmlFormatting { get; set; } = false;
    }
}
