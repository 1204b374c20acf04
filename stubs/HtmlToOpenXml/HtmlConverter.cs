// Stand-in for the HtmlToOpenXml library's HtmlConverter, which is not served here. It turns the
// HTML that the reports send (paragraphs, divs, headings, line breaks, bold/italic/underline, lists
// and tables) into Wordprocessing paragraphs and tables; other tags pass their text through.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using HtmlAgilityPack;

namespace HtmlToOpenXml
{
    public class HtmlConverter
    {
        private readonly MainDocumentPart _mainPart;
        private List<OpenXmlCompositeElement> _blocks;
        private Paragraph _current;

        public HtmlConverter(MainDocumentPart mainPart) { _mainPart = mainPart; }

        /// <summary>True: a div starts a paragraph of its own, as p does.</summary>
        public bool ConsiderDivAsParagraph { get; set; }

        public IList<OpenXmlCompositeElement> Parse(string html)
        {
            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(html ?? "");
            return Blocks(doc.DocumentNode, new Fmt());
        }

        private struct Fmt { public bool B, I, U; public string List; public int Number; }

        private List<OpenXmlCompositeElement> Blocks(HtmlNode node, Fmt fmt)
        {
            List<OpenXmlCompositeElement> saved = _blocks; Paragraph savedCurrent = _current;
            _blocks = new List<OpenXmlCompositeElement>(); _current = null;
            Walk(node, fmt);
            List<OpenXmlCompositeElement> result = _blocks;
            _blocks = saved; _current = savedCurrent;
            return result;
        }

        private Paragraph Current()
        {
            if (_current == null) { _current = new Paragraph(); _blocks.Add(_current); }
            return _current;
        }

        private void Walk(HtmlNode node, Fmt fmt)
        {
            foreach (HtmlNode child in node.ChildNodes)
            {
                Fmt f = fmt;
                switch (child.Name)
                {
                    case "#text":
                        string text = Regex.Replace(HtmlEntity.DeEntitize(child.InnerText), @"\s+", " ");
                        if (_current == null) text = text.TrimStart();
                        if (text.Length == 0) break;
                        RunProperties props = new RunProperties();
                        if (f.B) props.Bold = new Bold();
                        if (f.I) props.Italic = new Italic();
                        if (f.U) props.Underline = new Underline { Val = UnderlineValues.Single };
                        Current().Append(new Run(props, new Text(text) { Space = SpaceProcessingModeValues.Preserve }));
                        break;
                    case "br": Current().Append(new Run(new Break())); break;
                    case "b": case "strong": f.B = true; Walk(child, f); break;
                    case "i": case "em": f.I = true; Walk(child, f); break;
                    case "u": f.U = true; Walk(child, f); break;
                    case "script": case "style": case "head": case "#comment": break;
                    case "ul": case "ol": f.List = child.Name; f.Number = 0; _current = null; WalkList(child, f); _current = null; break;
                    case "table": _current = null; _blocks.Add(Table(child)); break;
                    case "p": case "h1": case "h2": case "h3": case "h4": case "h5": case "h6": case "div":
                        if (child.Name == "div" && !ConsiderDivAsParagraph) { Walk(child, f); break; }
                        f.B |= child.Name[0] == 'h';
                        _current = null; Walk(child, f); _current = null; break;
                    default: Walk(child, f); break;
                }
            }
        }

        private void WalkList(HtmlNode list, Fmt f)
        {
            foreach (HtmlNode li in list.Elements("li"))
            {
                _current = null;
                Current().Append(new Run(new Text(f.List == "ol" ? ++f.Number + ". " : "\u2022 ") { Space = SpaceProcessingModeValues.Preserve }));
                Walk(li, f);
                _current = null;
            }
        }

        private Table Table(HtmlNode table)
        {
            T Edge<T>() where T : BorderType, new() => new T { Val = BorderValues.Single, Size = 4U };
            Table result = new Table(new TableProperties(new TableBorders(Edge<TopBorder>(), Edge<LeftBorder>(), Edge<BottomBorder>(),
                Edge<RightBorder>(), Edge<InsideHorizontalBorder>(), Edge<InsideVerticalBorder>())));
            // Rows of this table only, not those of a table nested in one of its cells.
            foreach (HtmlNode tr in table.Descendants("tr").Where(r => r.Ancestors("table").First() == table))
            {
                TableRow row = new TableRow();
                foreach (HtmlNode td in tr.ChildNodes.Where(e => e.Name == "td" || e.Name == "th"))
                {
                    TableCell cell = new TableCell(new TableCellProperties());
                    int span = td.GetAttributeValue("colspan", 1);
                    if (span > 1) cell.TableCellProperties.GridSpan = new GridSpan { Val = span };
                    cell.Append(Blocks(td, new Fmt { B = td.Name == "th" }));
                    if (!cell.Elements<Paragraph>().Any()) cell.Append(new Paragraph());
                    row.Append(cell);
                }
                result.Append(row);
            }
            int columns = result.Elements<TableRow>().Select(r => r.Elements<TableCell>().Sum(c => c.TableCellProperties.GridSpan?.Val ?? 1)).DefaultIfEmpty(0).Max();
            result.InsertAfter(new TableGrid(Enumerable.Range(0, columns).Select(i => new GridColumn())), result.GetFirstChild<TableProperties>());
            return result;
        }
    }
}
