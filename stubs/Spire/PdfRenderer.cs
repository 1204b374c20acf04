// Part of the Spire.Doc stand-in: draws a .docx package as PDF pages with PDFsharp, as
// Document.SaveToFile(file, ToPdfParameterList) does. It lays out paragraphs (runs with size, bold,
// italic, underline, colour and highlight; tab stops; line and page breaks; PAGE and NUMPAGES
// fields; inline pictures and VML picture icons), tables (cell widths, shading, borders, vertical
// alignment), each page's header and footer with a text watermark, and turns bookmarks and headings
// into PDF bookmarks. Text is drawn in one sans-serif face found on the machine; table rows do not
// split across pages.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using V = DocumentFormat.OpenXml.Vml;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Spire.Doc
{
    internal class PdfRenderer
    {
        private class Fmt
        {
            public string Font = "Arial"; public double Size = 11; public bool B, I, U;
            public XColor Color = XColors.Black; public XColor? Back;
            public Fmt Copy() => (Fmt)MemberwiseClone();
        }

        private class ParaFmt
        {
            public W.JustificationValues Jc = W.JustificationValues.Left;
            public double Before, After, LineFactor = 1; public int Outline = 9;
            public List<Tuple<double, W.TabStopValues>> Tabs = new List<Tuple<double, W.TabStopValues>>();
        }

        private class Piece { public double X, W, Ascent, Descent; public string Text, Mark; public Fmt F; public XFont Font; public XImage Image; }

        private class Line
        {
            public List<Piece> Pieces = new List<Piece>();
            public double Offset, Before, After, Ascent, Height; public bool PageBreak;
            public string Heading; public int Level;
            public double Total => Before + Height + After;
        }

        private static readonly double PadX = 5.4;
        private readonly WordprocessingDocument _doc;
        private readonly ToPdfParameterList _options;
        private readonly PdfDocument _pdf = new PdfDocument();
        private readonly Dictionary<string, W.Style> _styles;
        private readonly Dictionary<string, XFont> _fonts = new Dictionary<string, XFont>();
        private readonly XGraphics _measure = XGraphics.CreateMeasureContext(new XSize(2000, 2000), XGraphicsUnit.Point, XPageDirection.Downwards);
        private readonly List<Tuple<string, int, PdfPage, double, double>> _marks = new List<Tuple<string, int, PdfPage, double, double>>();
        private XGraphics _gfx;
        private PdfPage _page;
        private double _y, _pageW = 612, _pageH = 792, _top = 72, _bottom = 720, _left = 72, _right = 540, _headerY = 36, _footerY = 36;
        private int _pageNo, _pageCount;

        internal PdfRenderer(WordprocessingDocument doc, ToPdfParameterList options)
        {
            if (GlobalFontSettings.FontResolver == null) GlobalFontSettings.FontResolver = new SansFontResolver();
            _doc = doc; _options = options;
            _styles = (doc.MainDocumentPart.StyleDefinitionsPart?.Styles?.Elements<W.Style>() ?? Enumerable.Empty<W.Style>())
                .Where(s => s.StyleId != null).GroupBy(s => s.StyleId.Value).ToDictionary(g => g.Key, g => g.Last());
        }

        internal void Save(string fileName)
        {
            W.Body body = _doc.MainDocumentPart.Document.Body;
            W.SectionProperties sect = body.Elements<W.SectionProperties>().LastOrDefault();
            if (sect?.GetFirstChild<W.PageSize>() is W.PageSize size) { _pageW = size.Width / 20.0; _pageH = size.Height / 20.0; }
            if (sect?.GetFirstChild<W.PageMargin>() is W.PageMargin m)
            {
                _top = m.Top / 20.0; _bottom = _pageH - m.Bottom / 20.0; _left = m.Left / 20.0; _right = _pageW - m.Right / 20.0;
                _headerY = (m.Header ?? 720U) / 20.0; _footerY = (m.Footer ?? 720U) / 20.0;
            }
            NewPage();
            Blocks(body, _doc.MainDocumentPart, _left, _right - _left, true, true);
            _gfx.Dispose();

            _pageCount = _pdf.PageCount;
            OpenXmlPart header = Part<W.HeaderReference>(sect), footer = Part<W.FooterReference>(sect);
            for (_pageNo = 1; _pageNo <= _pageCount; _pageNo++)
            {
                _page = _pdf.Pages[_pageNo - 1];
                using (_gfx = XGraphics.FromPdfPage(_page, XGraphicsPdfPageOptions.Append))
                {
                    if (header != null)
                    {
                        Watermark(header.RootElement);
                        _y = _headerY;
                        Blocks(header.RootElement, header, _left, _right - _left, true, false);
                    }
                    if (footer != null)
                    {
                        _y = 0;
                        Blocks(footer.RootElement, footer, _left, _right - _left, false, false);
                        _y = _pageH - _footerY - _y;
                        Blocks(footer.RootElement, footer, _left, _right - _left, true, false);
                    }
                }
            }
            _measure.Dispose();
            Bookmarks();
            _pdf.Save(fileName);
        }

        private OpenXmlPart Part<T>(W.SectionProperties sect) where T : W.HeaderFooterReferenceType
        {
            T reference = sect?.Elements<T>().LastOrDefault(r => r.Type == null || r.Type == W.HeaderFooterValues.Default);
            return reference == null ? null : _doc.MainDocumentPart.GetPartById(reference.Id);
        }

        private void NewPage()
        {
            _gfx?.Dispose();
            _page = _pdf.AddPage();
            _page.Width = XUnit.FromPoint(_pageW);
            _page.Height = XUnit.FromPoint(_pageH);
            _gfx = XGraphics.FromPdfPage(_page);
            _y = _top;
        }

        private void Bookmarks()
        {
            PdfOutline[] levels = new PdfOutline[10];
            foreach (Tuple<string, int, PdfPage, double, double> mark in _marks)
            {
                if (mark.Item2 == 0 ? !_options.CreateWordBookmarks : !_options.CreateWordBookmarksUsingHeadings) continue;
                PdfOutlineCollection parent = mark.Item2 > 1 && levels[mark.Item2 - 1] != null ? levels[mark.Item2 - 1].Outlines : _pdf.Outlines;
                PdfOutline outline = parent.Add(mark.Item1, mark.Item3, false);
                outline.PageDestinationType = PdfPageDestinationType.Xyz;
                outline.Left = mark.Item5;
                outline.Top = _pageH - mark.Item4;
                if (mark.Item2 > 0) { levels[mark.Item2] = outline; Array.Clear(levels, mark.Item2 + 1, 9 - mark.Item2); }
            }
        }

        // Lays out (and when draw is set, draws) the paragraphs and tables under root from _y on;
        // with flow set a new page is begun where the page is full.
        private void Blocks(OpenXmlElement root, OpenXmlPart part, double x, double width, bool draw, bool flow)
        {
            foreach (OpenXmlElement el in root.ChildElements)
            {
                if (el is W.Paragraph p)
                {
                    foreach (Line line in Layout(p, part, width))
                    {
                        if (flow && _y + line.Total > _bottom && _y > _top) NewPage();
                        if (draw) DrawLine(line, x, _y + line.Before);
                        _y += line.Total;
                        if (flow && line.PageBreak) NewPage();
                    }
                    if (flow && p.ParagraphProperties?.SectionProperties != null) NewPage();
                }
                else if (el is W.Table t) Table(t, part, x, width, draw, flow);
                else if (el is W.SdtBlock sdt && sdt.SdtContentBlock != null) Blocks(sdt.SdtContentBlock, part, x, width, draw, flow);
            }
        }

        private void Table(W.Table table, OpenXmlPart part, double x, double width, bool draw, bool flow)
        {
            W.TableBorders tableBorders = table.GetFirstChild<W.TableProperties>()?.TableBorders;
            List<W.TableRow> rows = table.Elements<W.TableRow>().ToList();
            int gridCols = Math.Max(1, rows.Select(r => r.Elements<W.TableCell>().Sum(c => c.TableCellProperties?.GridSpan?.Val ?? 1)).DefaultIfEmpty(1).Max());
            for (int r = 0; r < rows.Count; r++)
            {
                List<W.TableCell> cells = rows[r].Elements<W.TableCell>().ToList();
                double[] widths = cells.Select(c => c.TableCellProperties?.TableCellWidth is W.TableCellWidth w && w.Type?.Value == W.TableWidthUnitValues.Dxa && double.TryParse(w.Width, out double dxa)
                    ? dxa / 20 : width / gridCols * (c.TableCellProperties?.GridSpan?.Val ?? 1)).ToArray();
                List<Line>[] content = cells.Select((c, i) => c.Descendants<W.Paragraph>().SelectMany(p => Layout(p, part, widths[i] - 2 * PadX)).ToList()).ToArray();
                double height = content.Select(lines => lines.Sum(l => l.Total)).DefaultIfEmpty(0).Max() + 2;
                if (flow && _y + height > _bottom && _y > _top) NewPage();
                if (draw)
                {
                    W.TableBorders rowBorders = rows[r].TablePropertyExceptions?.TableBorders;
                    double cx = x;
                    for (int i = 0; i < cells.Count; i++)
                    {
                        W.TableCellProperties props = cells[i].TableCellProperties;
                        if (props?.Shading?.Fill is StringValue fill && Color(fill) is XColor back)
                            _gfx.DrawRectangle(new XSolidBrush(back), cx, _y, widths[i], height);
                        W.TableVerticalAlignmentValues? valign = props?.TableCellVerticalAlignment?.Val?.Value;
                        double cy = _y + 1 + (valign == W.TableVerticalAlignmentValues.Center ? 0.5 : valign == W.TableVerticalAlignmentValues.Bottom ? 1 : 0)
                            * (height - 2 - content[i].Sum(l => l.Total));
                        foreach (Line line in content[i]) { DrawLine(line, cx + PadX, cy + line.Before); cy += line.Total; }
                        W.TableCellBorders cellBorders = props?.TableCellBorders;
                        Edge(cellBorders?.TopBorder, rowBorders?.TopBorder, r == 0 ? (W.BorderType)tableBorders?.TopBorder : tableBorders?.InsideHorizontalBorder, cx, _y, cx + widths[i], _y);
                        Edge(cellBorders?.BottomBorder, rowBorders?.BottomBorder, r == rows.Count - 1 ? (W.BorderType)tableBorders?.BottomBorder : tableBorders?.InsideHorizontalBorder, cx, _y + height, cx + widths[i], _y + height);
                        Edge(cellBorders?.LeftBorder, i == 0 ? (W.BorderType)rowBorders?.LeftBorder : rowBorders?.InsideVerticalBorder, i == 0 ? (W.BorderType)tableBorders?.LeftBorder : tableBorders?.InsideVerticalBorder, cx, _y, cx, _y + height);
                        Edge(cellBorders?.RightBorder, i == cells.Count - 1 ? (W.BorderType)rowBorders?.RightBorder : rowBorders?.InsideVerticalBorder, i == cells.Count - 1 ? (W.BorderType)tableBorders?.RightBorder : tableBorders?.InsideVerticalBorder, cx + widths[i], _y, cx + widths[i], _y + height);
                        cx += widths[i];
                    }
                }
                _y += height;
            }
        }

        // The first border given decides: the cell's, else the row's, else the table's.
        private void Edge(W.BorderType cell, W.BorderType row, W.BorderType table, double x1, double y1, double x2, double y2)
        {
            W.BorderType border = cell?.Val != null ? cell : row?.Val != null ? row : table;
            W.BorderValues? val = border?.Val?.Value;
            if (val == null || val == W.BorderValues.Nil || val == W.BorderValues.None) return;
            _gfx.DrawLine(new XPen(XColors.Black, Math.Max(0.5, (border.Size ?? 4U) / 8.0)), x1, y1, x2, y2);
        }

        private void Watermark(OpenXmlElement header)
        {
            V.TextPath text = header.Descendants<V.TextPath>().FirstOrDefault(t => !string.IsNullOrEmpty(t.String));
            if (text == null) return;
            XColor color = Color((text.Parent as V.Shape)?.FillColor ?? "silver") ?? XColors.Silver;
            XFont font = Font(new Fmt { Size = 72, B = true });
            XGraphicsState state = _gfx.Save();
            _gfx.RotateAtTransform(-45, new XPoint(_pageW / 2, _pageH / 2));
            _gfx.DrawString(text.String, font, new XSolidBrush(XColor.FromArgb(80, color)), new XRect(0, 0, _pageW, _pageH), XStringFormats.Center);
            _gfx.Restore(state);
        }

        private void DrawLine(Line line, double x, double top)
        {
            if (line.Heading != null) _marks.Add(Tuple.Create(line.Heading, line.Level, _page, top, x));
            double baseline = top + line.Ascent;
            foreach (Piece piece in line.Pieces)
            {
                double px = x + line.Offset + piece.X;
                if (piece.Mark != null) _marks.Add(Tuple.Create(piece.Mark, 0, _page, top, px));
                else if (piece.Image != null) _gfx.DrawImage(piece.Image, px, baseline - piece.Ascent, piece.W, piece.Ascent);
                else
                {
                    if (piece.F.Back is XColor back) _gfx.DrawRectangle(new XSolidBrush(back), px, baseline - piece.Ascent, piece.W, piece.Ascent + piece.Descent);
                    _gfx.DrawString(piece.Text, piece.Font, new XSolidBrush(piece.F.Color), px, baseline);
                    if (piece.F.U) _gfx.DrawLine(new XPen(piece.F.Color, 0.5), px, baseline + 1.5, px + piece.W, baseline + 1.5);
                }
            }
        }

        // Breaks a paragraph into lines of the given width.
        private List<Line> Layout(W.Paragraph p, OpenXmlPart part, double width)
        {
            ParaFmt pf = ParagraphFormat(p);
            List<Piece> items = new List<Piece>();
            foreach (OpenXmlElement el in p.Descendants())
            {
                if (el.Ancestors<W.SimpleField>().Any() && !(el is W.SimpleField)) continue;
                W.Run run = el.Ancestors<W.Run>().FirstOrDefault();
                if (el is W.Text t) items.Add(new Piece { Text = t.Text, F = RunFormat(run, p) });
                else if (el is W.TabChar) items.Add(new Piece { Text = "\t" });
                else if (el is W.Break br) items.Add(new Piece { Text = br.Type?.Value == W.BreakValues.Page ? "\f" : "\n" });
                else if (el is W.SimpleField field) items.Add(new Piece { Text = FieldText(field.Instruction), F = RunFormat(run ?? field.GetFirstChild<W.Run>(), p) });
                else if (el is W.FieldCode code && FieldText(code.Text) is string value && value.Length > 0) items.Add(new Piece { Text = value, F = RunFormat(run, p) });
                else if (el is W.BookmarkStart mark && mark.Name != null) items.Add(new Piece { Mark = mark.Name, Text = "" });
                else if (el is DocumentFormat.OpenXml.Drawing.Blip blip && blip.Embed != null && el.Ancestors<W.Drawing>().FirstOrDefault() is W.Drawing drawing)
                {
                    DocumentFormat.OpenXml.Drawing.Wordprocessing.Extent extent = drawing.Descendants<DocumentFormat.OpenXml.Drawing.Wordprocessing.Extent>().FirstOrDefault();
                    items.Add(Picture(part, blip.Embed, (extent?.Cx ?? 0) / 12700.0, (extent?.Cy ?? 0) / 12700.0, width));
                }
                else if (el is V.ImageData data && data.RelationshipId != null && data.Parent is V.Shape shape)
                {
                    Match w = Regex.Match(shape.Style ?? "", @"width:([\d.]+)pt"), h = Regex.Match(shape.Style ?? "", @"height:([\d.]+)pt");
                    items.Add(Picture(part, data.RelationshipId, w.Success ? double.Parse(w.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture) : 72,
                        h.Success ? double.Parse(h.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture) : 48, width));
                }
            }

            List<Line> lines = new List<Line>();
            Line line = new Line();
            double x = 0;
            Action newLine = () => { lines.Add(line); line = new Line(); x = 0; };
            for (int i = 0; i < items.Count; i++)
            {
                Piece item = items[i];
                if (item.Image != null || item.Mark != null)
                {
                    if (item.Image != null && x > 0 && x + item.W > width) newLine();
                    item.X = x; x += item.W; line.Pieces.Add(item);
                }
                else if (item.Text == "\n") newLine();
                else if (item.Text == "\f") { line.PageBreak = true; newLine(); }
                else if (item.Text == "\t")
                {
                    Tuple<double, W.TabStopValues> stop = pf.Tabs.Where(s => s.Item1 > x + 0.01).OrderBy(s => s.Item1).FirstOrDefault()
                        ?? Tuple.Create((Math.Floor(x / 36) + 1) * 36, W.TabStopValues.Left);
                    double segment = items.Skip(i + 1).TakeWhile(s => s.Text != "\t" && s.Text != "\n" && s.Text != "\f")
                        .Sum(s => s.Image != null ? s.W : s.F == null ? 0 : _measure.MeasureString(s.Text, Font(s.F)).Width);
                    double factor = stop.Item2 == W.TabStopValues.Center ? 0.5 : stop.Item2 == W.TabStopValues.Right || stop.Item2 == W.TabStopValues.Decimal ? 1 : 0;
                    x = Math.Max(x, stop.Item1 - factor * segment);
                }
                else
                {
                    XFont font = Font(item.F);
                    foreach (Match word in Regex.Matches(item.Text, @"\S+\s*|\s+"))
                    {
                        string text = word.Value;
                        double w = _measure.MeasureString(text, font).Width;
                        if (x > 0 && x + _measure.MeasureString(text.TrimEnd(), font).Width > width)
                        {
                            newLine();
                            if (text.Trim().Length == 0) continue;
                        }
                        // A word longer than the line is cut where the line ends.
                        while (w > width && text.Length > 1)
                        {
                            int n = text.Length - 1;
                            while (n > 1 && _measure.MeasureString(text.Substring(0, n), font).Width > width) n--;
                            line.Pieces.Add(TextPiece(text.Substring(0, n), item.F, font, x));
                            newLine();
                            text = text.Substring(n);
                            w = _measure.MeasureString(text, font).Width;
                        }
                        line.Pieces.Add(TextPiece(text, item.F, font, x));
                        x += w;
                    }
                }
            }
            lines.Add(line);

            XFont paraFont = Font(RunFormat(null, p));
            foreach (Line l in lines)
            {
                l.Ascent = l.Pieces.Select(pc => pc.Ascent).DefaultIfEmpty(Ascent(paraFont)).Max();
                l.Height = (l.Ascent + l.Pieces.Select(pc => pc.Descent).DefaultIfEmpty(paraFont.GetHeight() - Ascent(paraFont)).Max()) * pf.LineFactor;
                Piece last = l.Pieces.LastOrDefault(pc => pc.Image != null || pc.Text?.Trim().Length > 0);
                double used = last == null ? 0 : last.X + (last.Image != null ? last.W : _measure.MeasureString(last.Text.TrimEnd(), last.Font).Width);
                l.Offset = pf.Jc == W.JustificationValues.Center ? (width - used) / 2 : pf.Jc == W.JustificationValues.Right || pf.Jc == W.JustificationValues.End ? width - used : 0;
            }
            lines[0].Before = pf.Before;
            lines[lines.Count - 1].After = pf.After;
            if (pf.Outline < 9)
            {
                lines[0].Heading = string.Concat(items.Where(it => it.F != null).Select(it => it.Text)).Trim();
                lines[0].Level = pf.Outline + 1;
            }
            return lines;
        }

        private Piece TextPiece(string text, Fmt f, XFont font, double x) =>
            new Piece { Text = text, F = f, Font = font, X = x, W = _measure.MeasureString(text, font).Width, Ascent = Ascent(font), Descent = font.GetHeight() - Ascent(font) };

        private static double Ascent(XFont font) => font.Size * font.Metrics.Ascent / font.Metrics.UnitsPerEm;

        private Piece Picture(OpenXmlPart part, string id, double w, double h, double width)
        {
            XImage image;
            using (Stream stream = part.GetPartById(id).GetStream())
            using (System.Drawing.Image img = System.Drawing.Image.FromStream(stream))
            {
                MemoryStream png = new MemoryStream();
                img.Save(png, System.Drawing.Imaging.ImageFormat.Png);
                png.Position = 0;
                image = XImage.FromStream(png);
            }
            if (w > width) { h *= width / w; w = width; }
            return new Piece { Image = image, W = w, Ascent = h };
        }

        private string FieldText(string instruction)
        {
            string name = (instruction ?? "").Trim().Split(' ')[0].ToUpperInvariant();
            if (!_options.UpdateFields) return name == "PAGE" || name == "NUMPAGES" ? "" : null;
            return name == "PAGE" ? _pageNo.ToString() : name == "NUMPAGES" ? _pageCount.ToString() : null;
        }

        private IEnumerable<W.Style> Chain(string id)
        {
            List<W.Style> chain = new List<W.Style>();
            while (id != null && _styles.TryGetValue(id, out W.Style style) && !chain.Contains(style)) { chain.Insert(0, style); id = style.BasedOn?.Val; }
            return chain;
        }

        private string ParagraphStyle(W.Paragraph p) =>
            p.ParagraphProperties?.ParagraphStyleId?.Val ?? _styles.Values.FirstOrDefault(s => s.Type?.Value == W.StyleValues.Paragraph && s.Default?.Value == true)?.StyleId;

        private Fmt RunFormat(W.Run run, W.Paragraph p)
        {
            Fmt f = new Fmt();
            Apply(f, _doc.MainDocumentPart.StyleDefinitionsPart?.Styles?.DocDefaults?.RunPropertiesDefault?.RunPropertiesBaseStyle);
            foreach (W.Style s in Chain(ParagraphStyle(p))) Apply(f, s.StyleRunProperties);
            foreach (W.Style s in Chain(run?.RunProperties?.RunStyle?.Val)) Apply(f, s.StyleRunProperties);
            Apply(f, run?.RunProperties);
            return f;
        }

        private void Apply(Fmt f, OpenXmlElement props)
        {
            if (props == null) return;
            foreach (OpenXmlElement c in props.ChildElements)
            {
                if (c is W.RunFonts fonts && fonts.Ascii != null) f.Font = fonts.Ascii;
                else if (c is W.FontSize size && double.TryParse(size.Val, out double half)) f.Size = half / 2;
                else if (c is W.Bold b) f.B = b.Val?.Value ?? true;
                else if (c is W.Italic i) f.I = i.Val?.Value ?? true;
                else if (c is W.Underline u) f.U = u.Val?.Value != W.UnderlineValues.None;
                else if (c is W.Color color && Color(color.Val) is XColor xc) f.Color = xc;
                else if (c is W.Highlight h) f.Back = h.Val?.Value == W.HighlightColorValues.None ? (XColor?)null : Color(h.Val?.InnerText);
                else if (c is W.Shading shd) f.Back = Color(shd.Fill);
            }
        }

        private ParaFmt ParagraphFormat(W.Paragraph p)
        {
            ParaFmt pf = new ParaFmt();
            IEnumerable<OpenXmlElement> sources = new OpenXmlElement[] { _doc.MainDocumentPart.StyleDefinitionsPart?.Styles?.DocDefaults?.ParagraphPropertiesDefault?.ParagraphPropertiesBaseStyle }
                .Concat(Chain(ParagraphStyle(p)).Select(s => (OpenXmlElement)s.StyleParagraphProperties)).Concat(new[] { p.ParagraphProperties });
            foreach (OpenXmlElement c in sources.Where(s => s != null).SelectMany(s => s.ChildElements))
            {
                if (c is W.Justification jc && jc.Val != null) pf.Jc = jc.Val.Value;
                else if (c is W.OutlineLevel level && level.Val != null) pf.Outline = level.Val.Value;
                else if (c is W.Tabs tabs) pf.Tabs.AddRange(tabs.Elements<W.TabStop>().Where(s => s.Position != null && s.Val != null).Select(s => Tuple.Create(s.Position.Value / 20.0, s.Val.Value)));
                else if (c is W.SpacingBetweenLines spacing)
                {
                    if (double.TryParse(spacing.Before, out double before)) pf.Before = before / 20;
                    if (double.TryParse(spacing.After, out double after)) pf.After = after / 20;
                    if (double.TryParse(spacing.Line, out double line) && (spacing.LineRule == null || spacing.LineRule.Value == W.LineSpacingRuleValues.Auto)) pf.LineFactor = line / 240;
                }
            }
            return pf;
        }

        private XFont Font(Fmt f)
        {
            string key = f.Font + "|" + f.Size + "|" + f.B + "|" + f.I;
            if (!_fonts.TryGetValue(key, out XFont font))
                _fonts[key] = font = new XFont(f.Font, f.Size, (f.B ? XFontStyleEx.Bold : 0) | (f.I ? XFontStyleEx.Italic : 0));
            return font;
        }

        // A colour given as RRGGBB, as #RRGGBB or by name; "auto" and unknown names give none.
        private static XColor? Color(string value)
        {
            if (string.IsNullOrEmpty(value) || value == "auto") return null;
            if (Regex.IsMatch(value, "^#?[0-9A-Fa-f]{6}$")) return XColor.FromArgb(Convert.ToInt32(value.TrimStart('#'), 16) | unchecked((int)0xFF000000));
            System.Drawing.Color named = System.Drawing.Color.FromName(value);
            return named.IsKnownColor ? XColor.FromArgb(named.R, named.G, named.B) : (XColor?)null;
        }
    }

    /// <summary>Gives PDFsharp the font files: a sans-serif face of the machine for every family.</summary>
    internal class SansFontResolver : IFontResolver
    {
        private static readonly Dictionary<string, string> _Files = new[] { Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "/usr/share/fonts", "/usr/local/share/fonts" }
            .Where(d => d.Length > 0 && Directory.Exists(d)).SelectMany(d => Directory.GetFiles(d, "*.ttf", SearchOption.AllDirectories))
            .GroupBy(f => Path.GetFileNameWithoutExtension(f).ToLowerInvariant()).ToDictionary(g => g.Key, g => g.First());

        private static readonly Dictionary<string, string[]> _Faces = new Dictionary<string, string[]>
        {
            { "R", new[] { "dejavusans", "arial", "liberationsans-regular", "notosans-regular" } },
            { "B", new[] { "dejavusans-bold", "arialbd", "liberationsans-bold", "notosans-bold" } },
            { "I", new[] { "dejavusans-oblique", "ariali", "liberationsans-italic", "notosans-italic" } },
            { "BI", new[] { "dejavusans-boldoblique", "arialbi", "liberationsans-bolditalic", "notosans-bolditalic" } }
        };

        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic) => new FontResolverInfo((bold ? "B" : "") + (italic ? "I" : "") is string k && k.Length > 0 ? k : "R");

        public byte[] GetFont(string faceName)
        {
            string file = _Faces[faceName].Concat(_Faces["R"]).Select(n => _Files.TryGetValue(n, out string f) ? f : null).FirstOrDefault(f => f != null) ?? _Files.Values.First();
            return File.ReadAllBytes(file);
        }
    }
}
