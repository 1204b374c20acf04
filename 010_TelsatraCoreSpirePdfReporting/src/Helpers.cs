using System;
using Spire.Doc.Documents;
using Telsatra.CoreReporting;
using Telsatra.CoreReporting.Interfaces;
using Spire.Doc.Fields;
using System.Drawing;
using HtmlAgilityPack;

namespace Telsatra.CoreSpirePdfReporting
{
    static class Helpers
    {
        /// <summary>
        /// Unlike ColorHelper.GetColor, this has no case for none and throws for it, so callers
        /// must filter none out first.
        /// </summary>
        public static Color ConvertHighlightColor(HighlightColorValues hcv)
        {
            switch (hcv)
            {
                case HighlightColorValues.black:
                    return Color.Black;

                case HighlightColorValues.blue:
                    return Color.Blue;

                case HighlightColorValues.cyan:
                    return Color.Cyan;

                case HighlightColorValues.green:
                    return Color.Green;

                case HighlightColorValues.magenta:
                    return Color.Magenta;

                case HighlightColorValues.red:
                    return Color.Red;

                case HighlightColorValues.yellow:
                    return Color.Yellow;

                case HighlightColorValues.white:
                    return Color.White;

                case HighlightColorValues.darkBlue:
                    return Color.DarkBlue;

                case HighlightColorValues.darkCyan:
                    return Color.DarkCyan;

                case HighlightColorValues.darkGreen:
                    return Color.DarkGreen;

                case HighlightColorValues.darkMagenta:
                    return Color.DarkMagenta;

                case HighlightColorValues.darkRed:
                    return Color.DarkRed;

                case HighlightColorValues.darkYellow:
                    return Color.Yellow;

                case HighlightColorValues.darkGray:
                    return Color.DarkGray;

                case HighlightColorValues.lightGray:
                    return Color.LightGray;
            }
            throw new ArgumentException("Invalid Highligh Color");
        }

        public static void SetFormatInfo(TextRange spireTextRange, IFormatInfo formatInfo )
        {
            spireTextRange.CharacterFormat.TextColor = formatInfo.Color;
            // Skipping none leaves the run's existing highlight untouched rather than throwing
            // from ConvertHighlightColor.
            if (formatInfo.HighlightColor != HighlightColorValues.none)
                spireTextRange.CharacterFormat.HighlightColor = ConvertHighlightColor(formatInfo.HighlightColor);
            spireTextRange.CharacterFormat.FontName = formatInfo.Name;
            spireTextRange.CharacterFormat.FontSize = formatInfo.Size;
            spireTextRange.CharacterFormat.Bold = formatInfo.Bold;
        }


        /// <summary>
        /// Any value without a case maps to no border rather than throwing.
        /// </summary>
        public static BorderStyle GetSpireBorderType(Telsatra.CoreReporting.Interfaces.BorderType typ)
        {
            switch (typ)
            {
                // NoBorder and None both end up with no border.
                case Telsatra.CoreReporting.Interfaces.BorderType.NoBorder:
                    return BorderStyle.None;
                case Telsatra.CoreReporting.Interfaces.BorderType.None:
                    return BorderStyle.None;
                case Telsatra.CoreReporting.Interfaces.BorderType.Single:
                    return BorderStyle.Single;
                case Telsatra.CoreReporting.Interfaces.BorderType.Thick:
                    return BorderStyle.Thick;
                case Telsatra.CoreReporting.Interfaces.BorderType.Double:
                    return BorderStyle.Double;
                case Telsatra.CoreReporting.Interfaces.BorderType.Dotted:
                    return BorderStyle.Dot;
                // Dashed and DashSmallGap both produce the same Spire style.
                case Telsatra.CoreReporting.Interfaces.BorderType.Dashed:
                    return BorderStyle.DashSmallGap;
                case Telsatra.CoreReporting.Interfaces.BorderType.DotDash:
                    return BorderStyle.DotDash;
                case Telsatra.CoreReporting.Interfaces.BorderType.DotDotDash:
                    return BorderStyle.DotDotDash;
                case Telsatra.CoreReporting.Interfaces.BorderType.Triple:
                    return BorderStyle.Triple;
                case Telsatra.CoreReporting.Interfaces.BorderType.ThinThickSmallGap:
                    return BorderStyle.ThinThickSmallGap;
                case Telsatra.CoreReporting.Interfaces.BorderType.ThickThinSmallGap:
                    return BorderStyle.ThickThinSmallGap;
                case Telsatra.CoreReporting.Interfaces.BorderType.ThinThickThinSmallGap:
                    return BorderStyle.ThinThickThinSmallGap;
                case Telsatra.CoreReporting.Interfaces.BorderType.ThinThickMediumGap:
                    return BorderStyle.ThinThickMediumGap;
                case Telsatra.CoreReporting.Interfaces.BorderType.ThickThinMediumGap:
                    return BorderStyle.ThickThinMediumGap;
                case Telsatra.CoreReporting.Interfaces.BorderType.ThinThickThinMediumGap:
                    return BorderStyle.ThinThickThinMediumGap;
                case Telsatra.CoreReporting.Interfaces.BorderType.ThinThickLargeGap:
                    return BorderStyle.ThinThickLargeGap;
                case Telsatra.CoreReporting.Interfaces.BorderType.ThickThinLargeGap:
                    return BorderStyle.ThickThinLargeGap;
                case Telsatra.CoreReporting.Interfaces.BorderType.ThinThickThinLargeGap:
                    return BorderStyle.ThinThickThinLargeGap;
                case Telsatra.CoreReporting.Interfaces.BorderType.Wave:
                    return BorderStyle.Wave;
                case Telsatra.CoreReporting.Interfaces.BorderType.DoubleWave:
                    return BorderStyle.DoubleWave;
                case Telsatra.CoreReporting.Interfaces.BorderType.DashSmallGap:
                    return BorderStyle.DashSmallGap;
                case Telsatra.CoreReporting.Interfaces.BorderType.DashDotStroked:
                    return BorderStyle.DashDotStroker;
                default:
                    return BorderStyle.None;
            }
        }

        /// <summary>
        /// This is used with tab-stops. It converts the stop into a form the spire-doc engine can handle.
        /// </summary>
        internal static TabJustification GetTabStopType(enumTabStopValues location)
        {
            switch (location)
            {
                case enumTabStopValues.left:
                    return TabJustification.Left;
                case enumTabStopValues.right:
                    return TabJustification.Right;
                case enumTabStopValues.centered:
                    return TabJustification.Centered;
                case enumTabStopValues.decimal_:
                    return TabJustification.Decimal;
                // Unlisted stop kinds fall back to a left tab.
                default:
                    return TabJustification.Left;

            }
        }

        /// <summary>
        /// Returns only the body's inner markup when a body element exists, otherwise the whole
        /// parsed fragment, so a full page can be appended without its html and head wrappers.
        /// </summary>
        public static string CleanHtml(string html)
        {
            HtmlDocument htmlDoc = new HtmlDocument();
            htmlDoc.LoadHtml(html);    
            HtmlNode body = htmlDoc.DocumentNode.SelectSingleNode("//body");
            return body != null ? body.InnerHtml : htmlDoc.DocumentNode.InnerHtml;
        }
    }
}
