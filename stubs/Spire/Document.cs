// Stand-in for Spire.Doc's Document, Section, headers and footers, styles and save options (the
// members that 010 calls). The document is a .docx package held in memory with
// DocumentFormat.OpenXml: a .docx file is that package written out, a PDF is drawn from it by
// PdfRenderer. No licence key is checked and no evaluation notice is written.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using Spire.Doc.Documents;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Spire.Doc.License
{
    public static class LicenseProvider
    {
        public static void SetLicenseKey(string key) { }
    }
}

namespace Spire.Doc
{
    public enum FileFormat { Docx, Docx2013 }
    public enum FieldType { FieldPage, FieldNumPages }
    public enum CellWidthType { Point }
    public enum LayoutType { AutoFit, Fixed }

    public class ToPdfParameterList
    {
        /// <summary>Word bookmarks become PDF bookmarks (outline entries) at their place.</summary>
        public bool CreateWordBookmarks { get; set; }
        /// <summary>Headings become PDF bookmarks, nested by heading level.</summary>
        public bool CreateWordBookmarksUsingHeadings { get; set; }
        /// <summary>PAGE and NUMPAGES fields show the page number and page count.</summary>
        public bool UpdateFields { get; set; }
        /// <summary>Accepted; there is one way of drawing.</summary>
        public bool UsePSCoversion { get; set; }
    }

    /// <summary>What can be added to a body, header, footer or cell; the wrapper is kept on its element.</summary>
    public abstract class DocumentObject
    {
        internal readonly Document Doc;
        internal readonly OpenXmlCompositeElement Element;

        protected DocumentObject(Document doc, OpenXmlCompositeElement element)
        {
            Doc = doc; Element = element;
            element.AddAnnotation(this);
        }

        internal static T Of<T>(OpenXmlElement element, Func<T> create) where T : DocumentObject => element.Annotation<T>() ?? create();
    }

    public class Document
    {
        private MemoryStream _stream;
        internal WordprocessingDocument Package;
        private Section _section;
        internal int NextId = 1;

        public Document()
        {
            _stream = new MemoryStream();
            Package = WordprocessingDocument.Create(_stream, WordprocessingDocumentType.Document);
            Package.AddMainDocumentPart().Document = new W.Document(new W.Body(new W.SectionProperties(
                new W.PageSize { Width = 12240U, Height = 15840U },
                new W.PageMargin { Top = 1440, Bottom = 1440, Left = 1440U, Right = 1440U, Header = 720U, Footer = 720U })));
            Main.AddNewPart<StyleDefinitionsPart>().Styles = new W.Styles();
        }

        internal MainDocumentPart Main => Package.MainDocumentPart;
        internal W.Body Body => Main.Document.Body;
        public StyleCollection Styles => new StyleCollection(this);

        /// <summary>The document has one section, which this returns.</summary>
        public Section AddSection() => _section ?? (_section = new Section(this));

        /// <summary>A diagonal text drawn behind every page, written into the header.</summary>
        public TextWatermark Watermark
        {
            set
            {
                // Shape type 136 is the VML text path (WordArt) shape.
                var type = new DocumentFormat.OpenXml.Vml.Shapetype(new DocumentFormat.OpenXml.Vml.Path { AllowTextPath = true }, new DocumentFormat.OpenXml.Vml.TextPath { On = true, FitShape = true })
                { Id = "_x0000_t136", CoordinateSize = "21600,21600", OptionalNumber = 136, Adjustment = "10800", EdgePath = "m@7,l@8,m@5,21600l@6,21600e" };
                var shape = new DocumentFormat.OpenXml.Vml.Shape(new DocumentFormat.OpenXml.Vml.Fill { Opacity = ".5" }, new DocumentFormat.OpenXml.Vml.TextPath { String = value.Text, Style = "font-family:\"Arial\";font-size:" + value.FontSize + "pt" })
                {
                    Type = "#_x0000_t136",
                    Style = "position:absolute;margin-left:0;margin-top:0;width:468pt;height:117pt;rotation:" + (value.Layout == WatermarkLayout.Diagonal ? 315 : 0)
                        + ";z-index:-251657216;mso-position-horizontal:center;mso-position-horizontal-relative:margin;mso-position-vertical:center;mso-position-vertical-relative:margin",
                    FillColor = "#" + value.Color.ToArgb().ToString("x8").Substring(2), Stroked = false
                };
                AddSection().HeadersFooters.Header.AddParagraph().Element.Append(new W.Run(new W.Picture(type, shape)));
            }
        }

        public void LoadFromFile(string fileName) => LoadFromFile(fileName, FileFormat.Docx);

        public void LoadFromFile(string fileName, FileFormat fileFormat)
        {
            Package.Dispose();
            _stream = new MemoryStream();
            byte[] bytes = File.ReadAllBytes(fileName);
            _stream.Write(bytes, 0, bytes.Length);
            Package = WordprocessingDocument.Open(_stream, true);
            _section = null;
        }

        public void SaveToFile(string fileName, FileFormat fileFormat)
        {
            Complete();
            using (Package.Clone(fileName)) { }
        }

        public void SaveToFile(string fileName, ToPdfParameterList parameters)
        {
            Complete();
            new PdfRenderer(Package, parameters).Save(fileName);
        }

        // A table cell must hold a paragraph, and a table its grid: the widths of its fullest row.
        private void Complete()
        {
            IEnumerable<OpenXmlPartRootElement> roots = new OpenXmlPartRootElement[] { Main.Document }
                .Concat(Main.HeaderParts.Select(h => h.Header)).Concat(Main.FooterParts.Select(f => f.Footer));
            foreach (W.TableCell cell in roots.SelectMany(r => r.Descendants<W.TableCell>()).Where(c => !c.Elements<W.Paragraph>().Any()))
                cell.Append(new W.Paragraph());
            foreach (W.Table table in roots.SelectMany(r => r.Descendants<W.Table>()).Where(t => t.GetFirstChild<W.TableGrid>() == null))
                table.InsertAfter(new W.TableGrid(table.Elements<W.TableRow>().OrderByDescending(r => r.Elements<W.TableCell>().Count()).FirstOrDefault()?.Elements<W.TableCell>()
                    .Select(c => new W.GridColumn { Width = c.TableCellProperties?.TableCellWidth?.Width }) ?? Enumerable.Empty<W.GridColumn>()), table.GetFirstChild<W.TableProperties>());
        }
    }

    public class Section
    {
        private readonly Document _doc;
        internal Section(Document doc) { _doc = doc; HeadersFooters = new HeadersFooters(doc); }

        public Document Document => _doc;
        public HeadersFooters HeadersFooters { get; }
        public Collections.ParagraphCollection Paragraphs => new Collections.ParagraphCollection(_doc, _doc.Body);
        public Collections.DocumentObjectCollection Tables => new Collections.DocumentObjectCollection(_doc.Body);

        public Paragraph AddParagraph()
        {
            Paragraph para = new Paragraph(_doc);
            new Collections.DocumentObjectCollection(_doc.Body).Add(para);
            return para;
        }
    }

    public class HeadersFooters
    {
        internal HeadersFooters(Document doc)
        {
            Header = new HeaderFooter(doc, true);
            Footer = new HeaderFooter(doc, false);
        }

        public HeaderFooter Header { get; }
        public HeaderFooter Footer { get; }
    }

    /// <summary>The page header or footer; its part is made when something is first added.</summary>
    public class HeaderFooter
    {
        private readonly Document _doc;
        private readonly bool _header;
        internal HeaderFooter(Document doc, bool header) { _doc = doc; _header = header; }

        private OpenXmlCompositeElement Root
        {
            get
            {
                W.SectionProperties sectPr = _doc.Body.GetFirstChild<W.SectionProperties>();
                if (_header)
                {
                    W.HeaderReference reference = sectPr.Elements<W.HeaderReference>().LastOrDefault();
                    if (reference != null) return ((HeaderPart)_doc.Main.GetPartById(reference.Id)).Header;
                    HeaderPart part = _doc.Main.AddNewPart<HeaderPart>();
                    part.Header = new W.Header();
                    sectPr.PrependChild(new W.HeaderReference { Type = W.HeaderFooterValues.Default, Id = _doc.Main.GetIdOfPart(part) });
                    return part.Header;
                }
                W.FooterReference footerRef = sectPr.Elements<W.FooterReference>().LastOrDefault();
                if (footerRef != null) return ((FooterPart)_doc.Main.GetPartById(footerRef.Id)).Footer;
                FooterPart footer = _doc.Main.AddNewPart<FooterPart>();
                footer.Footer = new W.Footer();
                sectPr.InsertAfter(new W.FooterReference { Type = W.HeaderFooterValues.Default, Id = _doc.Main.GetIdOfPart(footer) }, sectPr.Elements<W.HeaderReference>().LastOrDefault());
                return footer.Footer;
            }
        }

        public Collections.DocumentObjectCollection ChildObjects => new Collections.DocumentObjectCollection(Root);

        public Paragraph AddParagraph()
        {
            Paragraph para = new Paragraph(_doc);
            ChildObjects.Add(para);
            return para;
        }
    }

    public class TextWatermark
    {
        public string Text { get; set; }
        public float FontSize { get; set; }
        public System.Drawing.Color Color { get; set; }
        public WatermarkLayout Layout { get; set; }
    }

    public class StyleCollection
    {
        private readonly Document _doc;
        internal StyleCollection(Document doc) { _doc = doc; }

        public void Add(ParagraphStyle style)
        {
            W.Styles styles = _doc.Main.StyleDefinitionsPart.Styles;
            styles.Elements<W.Style>().Where(s => s.StyleId == style.Style.StyleId).ToList().ForEach(s => s.Remove());
            styles.Append(style.Style);
        }
    }
}

namespace Spire.Doc.Collections
{
    /// <summary>Adds paragraphs and tables to a body, header, footer or cell; in a body they go before its section properties.</summary>
    public class DocumentObjectCollection
    {
        private readonly OpenXmlCompositeElement _owner;
        internal DocumentObjectCollection(OpenXmlCompositeElement owner) { _owner = owner; }

        public void Add(DocumentObject obj)
        {
            W.SectionProperties sectPr = _owner.GetFirstChild<W.SectionProperties>();
            if (_owner is W.Body && sectPr != null) _owner.InsertBefore(obj.Element, sectPr);
            else _owner.Append(obj.Element);
        }
    }

    public class ParagraphCollection
    {
        private readonly Document _doc;
        private readonly OpenXmlCompositeElement _owner;
        internal ParagraphCollection(Document doc, OpenXmlCompositeElement owner) { _doc = doc; _owner = owner; }

        private List<W.Paragraph> List => _owner.Elements<W.Paragraph>().ToList();
        public int Count => List.Count;
        public Paragraph this[int index] => DocumentObject.Of(List[index], () => new Paragraph(_doc, List[index]));

        /// <summary>Puts the paragraph at the index, so that it is followed by the one that was there.</summary>
        public void Insert(int index, Paragraph paragraph)
        {
            List<W.Paragraph> list = List;
            if (index < list.Count) _owner.InsertBefore(paragraph.Element, list[index]);
            else if (list.Count > 0) _owner.InsertAfter(paragraph.Element, list[list.Count - 1]);
            else new DocumentObjectCollection(_owner).Add(paragraph);
        }

        public void Clear() => List.ForEach(p => p.Remove());
    }
}
