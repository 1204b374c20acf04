// Stand-in for Telerik UI for WinForms (the HTML and plain text format providers of the rich text document):
// HTML is read with HtmlAgilityPack into the document model and written back from it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using HtmlAgilityPack;
using Telerik.WinForms.Documents.Model;
using Telerik.WinForms.Documents.Model.Styles;

namespace Telerik.WinForms.Documents.FormatProviders.Txt
{
    public class TxtFormatProvider
    {
        /// <summary>One line per paragraph; a table row is one line with its cells separated by tabs.</summary>
        public string Export(RadDocument document) => string.Join(Environment.NewLine, document.Blocks.SelectMany(Lines));

        internal static IEnumerable<string> Lines(Block block) => block is Table table
            ? table.Rows.Select(r => string.Join("\t", r.Cells.Select(c => string.Join(" ", c.Blocks.SelectMany(Lines)))))
            : new[] { string.Concat(((Paragraph)block).Inlines.OfType<Span>().Select(s => s.Text)) };
    }
}

namespace Telerik.WinForms.Documents.FormatProviders.Html
{
    public enum DocumentExportLevel { Document, Fragment }
    public enum StylesExportMode { Classes, Inline }
    public enum StyleRepositoryExportMode { ExportStyles, DontExportStyles }

    public class HtmlExportSettings
    {
        public DocumentExportLevel DocumentExportLevel { get; set; }
        public StylesExportMode StylesExportMode { get; set; }
        public StyleRepositoryExportMode StyleRepositoryExportMode { get; set; }
        /// <summary>Accepted; this provider writes no style metadata either way.</summary>
        public bool ExportStyleMetadata { get; set; } = true;
        public bool ExportFontStylesAsTags { get; set; }
        public bool ExportBoldAsStrong { get; set; }
        public bool ExportItalicAsEm { get; set; }
    }

    public class HtmlFormatProvider
    {
        public HtmlExportSettings ExportSettings { get; set; } = new HtmlExportSettings();

        public RadDocument Import(string html)
        {
            var document = new RadDocument();
            var htmlDocument = new HtmlDocument();
            htmlDocument.LoadHtml(html ?? "");
            new Reader(document.Sections[0].Blocks).Read(htmlDocument.DocumentNode.SelectSingleNode("//body") ?? htmlDocument.DocumentNode, new Span());
            return document;
        }

        public string Export(RadDocument document)
        {
            var body = new StringBuilder();
            foreach (var block in document.Blocks) Write(body, document, block);
            if (ExportSettings.DocumentExportLevel == DocumentExportLevel.Fragment) return body.ToString();
            var styles = ExportSettings.StyleRepositoryExportMode == StyleRepositoryExportMode.DontExportStyles ? ""
                : "<style type=\"text/css\">" + string.Concat(document.StyleRepository.Select(s => "." + s.Name + " { " + ParagraphCss(s) + SpanCss(s.SpanProperties.FontFamily?.Source, s.SpanProperties.FontSize) + "} ")) + "</style>";
            return "<html><head>" + styles + "</head><body>" + body + "</body></html>";
        }

        private void Write(StringBuilder html, RadDocument document, Block block)
        {
            if (block is Table table)
            {
                var width = table.PreferredWidth == null || double.IsNaN(table.PreferredWidth.Value) || table.PreferredWidth.Type == TableWidthUnitType.Auto ? ""
                    : " width=\"" + table.PreferredWidth.Value.ToString(CultureInfo.InvariantCulture) + (table.PreferredWidth.Type == TableWidthUnitType.Percent ? "%" : "") + "\"";
                html.Append("<table border=\"1\"" + width + (table.LayoutMode == TableLayoutMode.Fixed ? " style=\"table-layout: fixed;\"" : "") + "><tbody>");
                foreach (var row in table.Rows)
                {
                    html.Append("<tr>");
                    foreach (var cell in row.Cells)
                    {
                        html.Append("<td>");
                        foreach (var cellBlock in cell.Blocks) Write(html, document, cellBlock);
                        html.Append("</td>");
                    }
                    html.Append("</tr>");
                }
                html.Append("</tbody></table>");
                return;
            }
            var paragraph = (Paragraph)block;
            var inline = ExportSettings.StylesExportMode == StylesExportMode.Inline;
            var css = inline ? ParagraphCss(document.StyleRepository[paragraph.StyleName ?? "Normal"]) : "";
            html.Append("<p" + (!inline && paragraph.StyleName != null ? " class=\"" + paragraph.StyleName + "\"" : "") + (css.Length > 0 ? " style=\"" + css + "\"" : "") + ">");
            if (paragraph.Inlines.Count == 0) html.Append("&nbsp;");
            var inherited = document.Resolve(paragraph);
            foreach (var item in paragraph.Inlines)
            {
                if (item is ImageInline image)
                {
                    var source = image.Data != null ? "data:" + image.ContentType + ";base64," + Convert.ToBase64String(image.Data) : image.Source;
                    html.Append("<img" + (image.Width != null ? " width=\"" + image.Width + "\"" : "") + (image.Height != null ? " height=\"" + image.Height + "\"" : "")
                        + " alt=\"" + WebUtility.HtmlEncode(image.Alt ?? "") + "\" src=\"" + source + "\" />");
                    continue;
                }
                var span = (Span)item;
                var asTags = ExportSettings.ExportFontStylesAsTags;
                var style = SpanCss(span.FontFamily ?? (inline ? inherited.FontFamily?.Source : null), span.FontSize > 0 ? span.FontSize : inline ? inherited.FontSize : 0)
                    + (span.ForeColor is System.Drawing.Color c ? $"color: #{c.R:X2}{c.G:X2}{c.B:X2};" : "")
                    + (asTags ? "" : (span.Bold ? "font-weight: bold;" : "") + (span.Italic ? "font-style: italic;" : "") + (span.Underline ? "text-decoration: underline;" : ""));
                var tags = !asTags ? new string[0] : new[] {
                    span.Bold ? (ExportSettings.ExportBoldAsStrong ? "strong" : "b") : null,
                    span.Italic ? (ExportSettings.ExportItalicAsEm ? "em" : "i") : null,
                    span.Underline ? "u" : null }.Where(t => t != null).ToArray();
                html.Append(string.Concat(tags.Select(t => "<" + t + ">")) + "<span" + (style.Length > 0 ? " style=\"" + style + "\"" : "") + ">"
                    + WebUtility.HtmlEncode(span.Text) + "</span>" + string.Concat(tags.Reverse().Select(t => "</" + t + ">")));
            }
            html.Append("</p>");
        }

        private static string ParagraphCss(StyleDefinition style)
        {
            var p = style?.ParagraphProperties;
            return p == null ? "" : (p.SpacingBefore.HasValue ? $"margin-top: {Num(p.SpacingBefore.Value)}px;" : "")
                + (p.SpacingAfter.HasValue ? $"margin-bottom: {Num(p.SpacingAfter.Value)}px;" : "") + (p.LineSpacing.HasValue ? $"line-height: {Num(p.LineSpacing.Value)};" : "");
        }

        private static string SpanCss(string family, double size) => (family != null ? "font-family: '" + family + "';" : "") + (size > 0 ? $"font-size: {Num(size)}px;" : "");

        private static string Num(double value) => value.ToString("0.##", CultureInfo.InvariantCulture);

        /// <summary>Reads the children of one HTML element into blocks; text and inline elements go into the current paragraph.</summary>
        private class Reader
        {
            private static readonly string[] BlockTags = { "p", "div", "li", "h1", "h2", "h3", "h4", "h5", "h6", "pre", "blockquote" };
            private readonly List<Block> _blocks;
            private Paragraph _paragraph;
            private string _styleName;

            public Reader(List<Block> blocks) { _blocks = blocks; }

            private Paragraph Current()
            {
                if (_paragraph == null) _blocks.Add(_paragraph = new Paragraph { StyleName = _styleName });
                return _paragraph;
            }

            public void Read(HtmlNode node, Span format)
            {
                foreach (var child in node.ChildNodes)
                {
                    var name = child.Name.ToLowerInvariant();
                    if (child.NodeType == HtmlNodeType.Text)
                    {
                        var text = Regex.Replace(HtmlEntity.DeEntitize(child.InnerText), @"\s+", " ");
                        if (_paragraph == null && text.Trim().Length == 0) continue;
                        var span = format.Copy();
                        span.Text = text;
                        Current().Inlines.Add(span);
                    }
                    else if (child.NodeType != HtmlNodeType.Element || name == "head" || name == "script" || name == "style" || name == "title") { }
                    else if (name == "br")
                    {
                        if (_paragraph == null) Current();
                        _paragraph = null;
                    }
                    else if (name == "img") Current().Inlines.Add(ReadImage(child));
                    else if (name == "table")
                    {
                        _paragraph = null;
                        _blocks.Add(ReadTable(child, format));
                    }
                    else if (BlockTags.Contains(name))
                    {
                        _paragraph = null;
                        _styleName = child.GetAttributeValue("class", null);
                        var count = _blocks.Count;
                        Read(child, Format(child, format));
                        if (_blocks.Count == count && name == "p") Current();
                        _paragraph = null;
                        _styleName = null;
                    }
                    else Read(child, Format(child, format));
                }
            }

            private static Span Format(HtmlNode node, Span format)
            {
                var span = format.Copy();
                var name = node.Name.ToLowerInvariant();
                span.Bold |= name == "b" || name == "strong" || Regex.IsMatch(name, "^h[1-6]$");
                span.Italic |= name == "i" || name == "em";
                span.Underline |= name == "u";
                if (name == "font")
                {
                    span.FontFamily = node.GetAttributeValue("face", span.FontFamily);
                    span.ForeColor = Color(node.GetAttributeValue("color", null)) ?? span.ForeColor;
                }
                foreach (var declaration in node.GetAttributeValue("style", "").Split(';'))
                {
                    var pair = declaration.Split(new[] { ':' }, 2);
                    if (pair.Length < 2) continue;
                    var value = pair[1].Trim().ToLowerInvariant();
                    switch (pair[0].Trim().ToLowerInvariant())
                    {
                        case "font-family": span.FontFamily = pair[1].Split(',')[0].Trim(' ', '\'', '"'); break;
                        case "font-size": span.FontSize = Length(value) ?? span.FontSize; break;
                        case "font-weight": span.Bold = value == "bold" || value == "bolder" || (int.TryParse(value, out var weight) && weight >= 600); break;
                        case "font-style": span.Italic = value == "italic" || value == "oblique"; break;
                        case "text-decoration": span.Underline = value.Contains("underline"); break;
                        case "color": span.ForeColor = Color(value) ?? span.ForeColor; break;
                    }
                }
                return span;
            }

            /// <summary>A CSS length in device independent pixels (px as is, pt converted); null when not understood.</summary>
            private static double? Length(string value)
            {
                var match = Regex.Match(value, @"^([\d.]+)\s*(px|pt)?$");
                if (!match.Success || !double.TryParse(match.Groups[1].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var number)) return null;
                return match.Groups[2].Value == "pt" ? Unit.PointToDip(number) : number;
            }

            private static System.Drawing.Color? Color(string value)
            {
                try { return string.IsNullOrWhiteSpace(value) ? (System.Drawing.Color?)null : System.Drawing.ColorTranslator.FromHtml(value.Trim()); }
                catch (Exception) { return null; }
            }

            /// <summary>Data URIs are decoded and file sources read, so the image is held in the document.</summary>
            private static ImageInline ReadImage(HtmlNode node)
            {
                var source = WebUtility.HtmlDecode(node.GetAttributeValue("src", ""));
                var image = new ImageInline { Source = source, Width = node.GetAttributeValue("width", null), Height = node.GetAttributeValue("height", null), Alt = node.GetAttributeValue("alt", null) };
                var data = Regex.Match(source, @"^data:([^;,]+)(;base64)?,(.*)$", RegexOptions.Singleline);
                try
                {
                    if (data.Success)
                    {
                        image.ContentType = data.Groups[1].Value;
                        image.Data = Convert.FromBase64String(data.Groups[3].Value);
                    }
                    else
                    {
                        var path = source.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? source.Substring(7) : source;
                        image.Data = File.ReadAllBytes(path);
                        var extension = Path.GetExtension(path).ToLowerInvariant();
                        image.ContentType = extension == ".jpg" || extension == ".jpeg" ? "image/jpeg" : extension == ".gif" ? "image/gif" : extension == ".bmp" ? "image/bmp" : "image/png";
                    }
                }
                catch (Exception) { image.Data = null; }
                return image;
            }

            private Table ReadTable(HtmlNode node, Span format)
            {
                var table = new Table { LayoutMode = node.GetAttributeValue("style", "").Replace(" ", "").Contains("table-layout:fixed") ? TableLayoutMode.Fixed : TableLayoutMode.AutoFit };
                var width = node.GetAttributeValue("width", "");
                if (double.TryParse(width.TrimEnd('%'), NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                    table.PreferredWidth = new TableWidthUnit(width.EndsWith("%") ? TableWidthUnitType.Percent : TableWidthUnitType.Fixed, value);
                var rows = node.ChildNodes.SelectMany(c => c.Name == "tr" ? new[] { c } : c.Name == "thead" || c.Name == "tbody" || c.Name == "tfoot" ? c.ChildNodes.Where(r => r.Name == "tr") : new HtmlNode[0]);
                foreach (var tr in rows)
                {
                    var row = new TableRow();
                    foreach (var td in tr.ChildNodes.Where(c => c.Name == "td" || c.Name == "th"))
                    {
                        var cell = new TableCell();
                        new Reader(cell.Blocks).Read(td, Format(td, format));
                        if (cell.Blocks.Count == 0) cell.Blocks.Add(new Paragraph());
                        row.Cells.Add(cell);
                    }
                    table.Rows.Add(row);
                }
                return table;
            }
        }
    }
}
