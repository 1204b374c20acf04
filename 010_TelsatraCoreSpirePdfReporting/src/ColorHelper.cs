/*
 * Converts between the reporting layer's highlight-color enum, System.Drawing colors and six-digit
 * hex RGB strings. The three static methods work independently: one maps enum values to named
 * colors, one parses a hex string into byte components, and one formats a Color back into such a
 * string.
 */
using System;
using System.Drawing;
using Telsatra.CoreReporting;
using Telsatra.CoreReporting.Interfaces;
namespace Telsatra.CoreSpirePdfReporting
{    
    class ColorHelper
    {
        /// <summary>
        /// Several dark values map to their plain color here, e.g. DarkRed returns Color.Red;
        /// Helpers.ConvertHighlightColor maps them to the dark colors instead.
        /// </summary>
        public static Color GetColor(HighlightColorValues highlightColor)
        {
            switch (highlightColor)
            {

                case  HighlightColorValues.Black:
                    return Color.Black;

                case  HighlightColorValues.Blue:
                    return Color.Blue;

                case HighlightColorValues.Cyan:
                    return Color.Cyan;

                case  HighlightColorValues.DarkBlue:
                    return Color.Blue;

                case   HighlightColorValues.DarkCyan:
                    return Color.DarkCyan;

                case  HighlightColorValues.DarkGray:
                    return Color.DarkGray;

                case HighlightColorValues.DarkGreen:
                    return Color.DarkGreen;

                case  HighlightColorValues.DarkMagenta:
                    return Color.Magenta;

                case HighlightColorValues.DarkRed:
                    return Color.Red;

                case  HighlightColorValues.DarkYellow:
                    return Color.Yellow;

                case HighlightColorValues.Green:
                    return Color.Green;

                case  HighlightColorValues.LightGray:
                    return Color.LightGray;

                case  HighlightColorValues.Magenta:
                    return Color.Magenta;

                case HighlightColorValues.Red:
                    return Color.Red;

                case  HighlightColorValues.White:
                    return Color.White;

                case  HighlightColorValues.Yellow:
                    return Color.Yellow;

                // Any value not listed above, including None, yields Transparent.
                default:
                    return Color.Transparent;
            }
        }

        /// <summary>
        /// Reads the first six characters as hex pairs in RR GG BB order, e.g. "1A2B3C" gives (26,
        /// 43, 60); characters after the sixth are ignored, while a leading '#' or a string shorter
        /// than six characters makes Convert.ToByte or Substring throw.
        /// </summary>
        public static (byte r, byte g, byte b) GetRGBFromString(string color)
        {
            byte red = Convert.ToByte(color.Substring(0, 2), 16);
            byte green = Convert.ToByte(color.Substring(2, 2), 16);
            byte blue = Convert.ToByte(color.Substring(4, 2),16);
            return (red, green, blue);
        }

        public static string GetRGBColor(Color clr)
        {
            // ToArgb puts alpha in the top byte, so the eight hex digits read AARRGGBB and
            // dropping the first two leaves rrggbb, e.g. Color.Red gives "ffff0000" then "ff0000",
            // which GetRGBFromString parses back.
            return clr.ToArgb().ToString("x8").Substring(2);
        }
    }
}
