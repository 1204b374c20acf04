using System;
using System.Drawing;
using Telsatra.CoreReporting;
using Telsatra.CoreReporting.Interfaces;
namespace Telsatra.CoreSpirePdfReporting
{    
    class ColorHelper
    {
        /// <summary>
        /// Maps a highlight value to a System.Drawing colour; none and any unlisted value fall to
        /// Transparent.
        /// </summary>
        public static Color GetColor(HighlightColorValues highlightColor)
        {
            switch (highlightColor)
            {

                case  HighlightColorValues.black:
                    return Color.Black;

                case  HighlightColorValues.blue:
                    return Color.Blue;

                case HighlightColorValues.cyan:
                    return Color.Cyan;

                case  HighlightColorValues.darkBlue:
                    return Color.Blue;

                case   HighlightColorValues.darkCyan:
                    return Color.DarkCyan;

                case  HighlightColorValues.darkGray:
                    return Color.DarkGray;

                case HighlightColorValues.darkGreen:
                    return Color.DarkGreen;

                case  HighlightColorValues.darkMagenta:
                    return Color.Magenta;

                case HighlightColorValues.darkRed:
                    return Color.Red;

                case  HighlightColorValues.darkYellow:
                    return Color.Yellow;

                case HighlightColorValues.green:
                    return Color.Green;

                case  HighlightColorValues.lightGray:
                    return Color.LightGray;

                case  HighlightColorValues.magenta:
                    return Color.Magenta;

                case HighlightColorValues.red:
                    return Color.Red;

                case  HighlightColorValues.white:
                    return Color.White;

                case  HighlightColorValues.yellow:
                    return Color.Yellow;

                default:
                    return Color.Transparent;
            }
        }

        /// <summary>
        /// Expects at least six hex digits with no leading '#', such as "1a2b3c" giving (26, 43,
        /// 60); a shorter string throws from Substring and non-hex text throws from Convert.
        /// </summary>
        public static (byte r, byte g, byte b) GetRGBFromString(string color)
        {
            byte red = Convert.ToByte(color.Substring(0, 2), 16);
            byte green = Convert.ToByte(color.Substring(2, 2), 16);
            byte blue = Convert.ToByte(color.Substring(4, 2),16);
            return (red, green, blue);
        }

        /// <summary>
        /// ToArgb gives alpha first, so "x8" yields eight digits and dropping the first two leaves
        /// RRGGBB; opaque red becomes "ffff0000" and then "ff0000".
        /// </summary>
        public static string GetRGBColor(Color clr)
        {
            return clr.ToArgb().ToString("x8").Substring(2);
        }
    }
}
