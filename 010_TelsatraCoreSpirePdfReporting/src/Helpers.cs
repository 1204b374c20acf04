/*
 * Translates the reporting layer's formatting, border, tab-stop and HTML inputs into forms the
 * Spire.Doc engine accepts. Paragraph calls SetFormatInfo to apply an IFormatInfo to a newly
 * appended text range, and SetFormatInfo in turn calls ConvertHighlightColor. Paragraph also
 * passes tab stops through GetTabStopType and runs HTML through CleanHtml before appending it. The
 * methods keep no state, so they can be called in any order.
 */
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
        /// Unlike ColorHelper.GetColor, each dark value maps to its dark System.Drawing color.
        /// DarkYellow is the exception: System.Drawing has no DarkYellow, so it falls back to
        /// Yellow.
        /// </summary>
        public static Color ConvertHighlightColor(HighlightColorValues hcv)
        {
            switch (hcv)
            {
                case HighlightColorValues.Black:
                    return Color.Black;

                case HighlightColorValues.Blue:
                    return Color.Blue;

                case HighlightColorValues.Cyan:
                    return Color.Cyan;

                case HighlightColorValues.Green:
                    return Color.Green;

                case HighlightColorValues.Magenta:
                    return Color.Magenta;

                case HighlightColorValues.Red:
                    return Color.Red;

                case HighlightColorValues.Yellow:
                    return Color.Yellow;

                case HighlightColorValues.White:
                    return Color.White;

                case HighlightColorValues.DarkBlue:
                    return Color.DarkBlue;

                case HighlightColorValues.DarkCyan:
                    return Color.DarkCyan;

                case HighlightColorValues.DarkGreen:
                    return Color.DarkGreen;

                case HighlightColorValues.DarkMagenta:
                    return Color.DarkMagenta;

                case HighlightColorValues.DarkRed:
                    return Color.DarkRed;

                case HighlightColorValues.DarkYellow:
                    return Color.Yellow;

                case HighlightColorValues.DarkGray:
                    return Color.DarkGray;

                case HighlightColorValues.LightGray:
                    return Color.LightGray;
            }
            // This line is reached for None or for any value outside the listed cases.
            // SetFormatInfo checks for None before calling, so an unhighlighted format never gets
            // here.
            throw new ArgumentException("Invalid Highligh Color");
        }

        /// <summary>
        /// Copies color, font name, size and bold onto the range's character format. A highlight is
        /// set only when one is requested, so None leaves the range's existing highlight in place
        /// instead of throwing.
        /// </summary>
        public static void SetFormatInfo(TextRange spireTextRange, IFormatInfo formatInfo )
        {
            spireTextRange.CharacterFormat.TextColor = formatInfo.Color;
            if (formatInfo.HighlightColor != HighlightColorValues.None)
                spireTextRange.CharacterFormat.HighlightColor = ConvertHighlightColor(formatInfo.HighlightColor);
            spireTextRange.CharacterFormat.FontName = formatInfo.Name;
            spireTextRange.CharacterFormat.FontSize = formatInfo.Size;
            spireTextRange.CharacterFormat.Bold = formatInfo.Bold;
        }


        /// <summary>
        /// Maps each reporting border type to the Spire style with the same look. Dashed and
        /// DashSmallGap both become DashSmallGap, and Dotted becomes Dot. Any unlisted value gives
        /// None rather than throwing.
        /// </summary>
        public static BorderStyle GetSpireBorderType(Telsatra.CoreReporting.Interfaces.BorderType typ)
        {
            switch (typ)
            {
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
            // Center maps to Spire's Centered name, and the other listed values keep their names.
            switch (location)
            {
                case enumTabStopValues.Left:
                    return TabJustification.Left;
                case enumTabStopValues.Right:
                    return TabJustification.Right;
                case enumTabStopValues.Center:
                    return TabJustification.Centered;
                case enumTabStopValues.Decimal:
                    return TabJustification.Decimal;
                // Unlisted values become a left tab instead of failing.
                default:
                    return TabJustification.Left;

            }
        }

        /// <summary>
        /// Parses the input with HtmlAgilityPack and returns only the markup inside body when one
        /// exists, so a full page loses its html, head and body wrappers. For example,
        /// "&lt;html&gt;&lt;body&gt;&lt;b&gt;x&lt;/b&gt;&lt;/body&gt;&lt;/html&gt;" gives
        /// "&lt;b&gt;x&lt;/b&gt;". Input without a body element is returned whole, as the parser
        /// serializes it.
        /// </summary>
        public static string CleanHtml(string html)
        {
            HtmlDocument htmlDoc = new HtmlDocument();
            htmlDoc.LoadHtml(html);    
            // The XPath //body selects the first body element at any depth.
            HtmlNode body = htmlDoc.DocumentNode.SelectSingleNode("//body");
            return body != null ? body.InnerHtml : htmlDoc.DocumentNode.InnerHtml;
        }
    }
}
