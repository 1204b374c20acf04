/*
 * Holds font settings (defaults: 12-point black Arial, not bold, no highlight) and turns them into
 * WordprocessingML run properties, which paragraph and run code attach to runs.
 */
using System;
using System.Linq;
using System.Text;

namespace Telsatra.OpenXmlReporting
{
    using DocumentFormat.OpenXml.Wordprocessing;
    using Interfaces = Telsatra.CoreReporting.Interfaces;

    internal class FormatInfo : Interfaces.IFormatInfo
    {
        public string Name { get; set; } = "Arial";

        public float Size { get; set; } = 12f;

        public bool Bold { get; set; } = false;

        public System.Drawing.Color Color { get; set; } = System.Drawing.Color.Black;

        public Interfaces.HighlightColorValues HighlightColor { get; set; } = Interfaces.HighlightColorValues.None;

        internal RunProperties GetRunProperties()
        {
            RunProperties retVal = new RunProperties();

            if (Name != null)
            {
                retVal.Append(new RunFonts
                {
                    Ascii = Name,
                    HighAnsi = Name,
                    ComplexScript = Name
                });
            }

            // Font size is written in half-points, so 12 gives "24" and 10.5 gives "21".
            retVal.Append(new FontSize { Val = ((float)(Size * 2f)).ToString() });

            if (Bold == true)
            {
                retVal.Bold = new Bold();
            }

            retVal.Color = new Color() { Val = GetRGBColor(Color) };

            // The highlight is matched by enum member name, so each interface value needs a
            // Wordprocessing value with the same name, or Enum.Parse throws.
            retVal.Highlight = new Highlight() { Val = (HighlightColorValues)System.Enum.Parse(typeof(HighlightColorValues), HighlightColor.ToString()) };

            return retVal;
        }

        private string GetRGBColor(System.Drawing.Color clr)
        {
            // ToArgb as eight hex digits reads AARRGGBB; dropping the first two removes alpha, so
            // Black gives "ff000000", then "000000".
            string retVal = clr.ToArgb().ToString("x8");
            return retVal.Substring(2);
        }
    }
}
