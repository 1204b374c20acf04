// Stand-in for Spire.Doc's paragraphs, text ranges, pictures, character and paragraph formats and
// styles (the members that 010 calls), each over its DocumentFormat.OpenXml element.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using Spire.Doc.Fields;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Spire.Doc.Documents
{
    public enum BreakType { LineBreak, PageBreak }
    public enum BuiltinStyle { Heading1 = 1, Heading2, Heading3, Heading4, Heading5, Heading6, Heading7, Heading8, Heading9 }
    public enum HorizontalAlignment { Left, Center, Right, Justify }
    public enum VerticalAlignment { Top, Middle, Bottom }
    public enum TabJustification { Left, Centered, Right, Decimal }
    public enum TabLeader { NoLeader, Dotted }
    public enum WatermarkLayout { Diagonal, Horizontal }

    public class Paragraph : DocumentObject
    {
        public Paragraph(Document doc) : this(doc, new W.Paragraph()) { }
        internal Paragraph(Document doc, W.Paragraph para) : base(doc, para) { }

        internal W.Paragraph P => (W.Paragraph)Element;
        private W.ParagraphProperties Props => P.ParagraphProperties ?? (P.ParagraphProperties = new W.ParagraphProperties());

        public Section ParentSection => Doc.AddSection();
        public ParagraphFormat Format => new ParagraphFormat(Props);

        public TextRange AppendText(string text)
        {
            W.Run run = new W.Run();
            P.Append(run);
            return new TextRange(run) { Text = text };
        }

        public void AppendBreak(BreakType type)
        {
            P.Append(new W.Run(type == BreakType.PageBreak ? new W.Break { Type = W.BreakValues.Page } : new W.Break()));
        }

        public void AppendField(string fieldName, FieldType type)
        {
            P.Append(new W.SimpleField(new W.Run(new W.Text("1"))) { Instruction = type == FieldType.FieldPage ? " PAGE " : " NUMPAGES " });
        }

        public void AppendBookmarkStart(string name)
        {
            P.Append(new W.BookmarkStart { Name = name, Id = (Doc.NextId++).ToString() });
        }

        public void AppendBookmarkEnd(string name)
        {
            W.BookmarkStart start = Doc.Package.MainDocumentPart.Document.Descendants<W.BookmarkStart>().Concat(P.Elements<W.BookmarkStart>()).Last(b => b.Name == name);
            P.Append(new W.BookmarkEnd { Id = start.Id });
        }

        /// <summary>The HTML's first paragraph continues this one; its other blocks follow this paragraph.</summary>
        public void AppendHTML(string html)
        {
            IList<OpenXmlCompositeElement> blocks = new HtmlToOpenXml.HtmlConverter(Doc.Main) { ConsiderDivAsParagraph = true }.Parse(html);
            OpenXmlElement after = P;
            for (int i = 0; i < blocks.Count; i++)
            {
                if (i == 0 && blocks[0] is W.Paragraph first)
                    P.Append(first.Elements<W.Run>().Select(r => r.CloneNode(true)));
                else if (P.Parent != null)
                    after = P.Parent.InsertAfter(blocks[i], after);
            }
        }

        public DocPicture AppendPicture(string fileName) => AppendPicture(File.ReadAllBytes(fileName));

        public DocPicture AppendPicture(byte[] imageBytes)
        {
            // The picture goes into the part (body, header or footer) that holds the paragraph.
            OpenXmlPartRootElement root = P.Ancestors<OpenXmlPartRootElement>().FirstOrDefault();
            OpenXmlPart part = (OpenXmlPart)Doc.Main.HeaderParts.FirstOrDefault(h => h.Header == root) ?? (OpenXmlPart)Doc.Main.FooterParts.FirstOrDefault(f => f.Footer == root) ?? Doc.Main;
            ImagePart image;
            float width, height;
            using (Image img = Image.FromStream(new MemoryStream(imageBytes)))
            {
                width = img.Width * 72f / img.HorizontalResolution;
                height = img.Height * 72f / img.VerticalResolution;
                string type = img.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Jpeg) ? "image/jpeg"
                    : img.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Gif) ? "image/gif"
                    : img.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Bmp) ? "image/bmp" : "image/png";
                image = part is HeaderPart h ? h.AddImagePart(type) : part is FooterPart f ? f.AddImagePart(type) : ((MainDocumentPart)part).AddImagePart(type);
            }
            image.FeedData(new MemoryStream(imageBytes));
            int id = Doc.NextId++;
            string xml = "<w:drawing xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\">"
                + "<wp:inline xmlns:wp=\"http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing\"><wp:extent cx=\"0\" cy=\"0\"/>"
                + "<wp:docPr id=\"" + id + "\" name=\"Picture " + id + "\"/>"
                + "<a:graphic xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\"><a:graphicData uri=\"http://schemas.openxmlformats.org/drawingml/2006/picture\">"
                + "<pic:pic xmlns:pic=\"http://schemas.openxmlformats.org/drawingml/2006/picture\"><pic:nvPicPr><pic:cNvPr id=\"" + id + "\" name=\"Picture " + id + "\"/><pic:cNvPicPr/></pic:nvPicPr>"
                + "<pic:blipFill><a:blip r:embed=\"" + part.GetIdOfPart(image) + "\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"/><a:stretch><a:fillRect/></a:stretch></pic:blipFill>"
                + "<pic:spPr><a:xfrm><a:off x=\"0\" y=\"0\"/><a:ext cx=\"0\" cy=\"0\"/></a:xfrm><a:prstGeom prst=\"rect\"><a:avLst/></a:prstGeom></pic:spPr></pic:pic>"
                + "</a:graphicData></a:graphic></wp:inline></w:drawing>";
            W.Drawing drawing = new W.Drawing(xml);
            P.Append(new W.Run(drawing));
            return new DocPicture(drawing) { Width = width, Height = height };
        }

        public void ApplyStyle(BuiltinStyle style)
        {
            int level = (int)style;
            string id = "Heading" + level;
            W.Styles styles = Doc.Main.StyleDefinitionsPart.Styles;
            if (!styles.Elements<W.Style>().Any(s => s.StyleId == id))
                styles.Append(new W.Style(new W.StyleName { Val = "heading " + level },
                    new W.StyleParagraphProperties(new W.SpacingBetweenLines { Before = "240", After = "60" }, new W.OutlineLevel { Val = level - 1 }),
                    new W.StyleRunProperties(new W.Bold(), new W.FontSize { Val = Math.Max(22, 34 - 2 * level).ToString() }))
                { Type = W.StyleValues.Paragraph, StyleId = id });
            Props.ParagraphStyleId = new W.ParagraphStyleId { Val = id };
        }

        /// <summary>Throws when the document has no style of that name.</summary>
        public void ApplyStyle(string styleName)
        {
            Props.ParagraphStyleId = new W.ParagraphStyleId { Val = StyleId(Doc, styleName) };
        }

        internal static string StyleId(Document doc, string styleName)
        {
            W.Style style = doc.Main.StyleDefinitionsPart.Styles.Elements<W.Style>().FirstOrDefault(s => s.StyleId == styleName || s.StyleName?.Val == styleName);
            if (style == null) throw new ArgumentException("Style '" + styleName + "' does not exist");
            return style.StyleId;
        }
    }

    public class ParagraphFormat
    {
        private readonly W.ParagraphProperties _props;
        internal ParagraphFormat(W.ParagraphProperties props) { _props = props; }

        public TabCollection Tabs => new TabCollection(_props);

        public HorizontalAlignment HorizontalAlignment
        {
            set => _props.Justification = new W.Justification { Val = new[] { W.JustificationValues.Left, W.JustificationValues.Center, W.JustificationValues.Right, W.JustificationValues.Both }[(int)value] };
        }

        /// <summary>Space after the paragraph, in points.</summary>
        public float AfterSpacing
        {
            set => _props.SpacingBetweenLines = new W.SpacingBetweenLines { After = ((int)(value * 20)).ToString() };
        }
    }

    public class TabCollection
    {
        private readonly W.ParagraphProperties _props;
        internal TabCollection(W.ParagraphProperties props) { _props = props; }

        /// <summary>Adds a tab stop at a position in points.</summary>
        public void AddTab(float position, TabJustification justification, TabLeader leader)
        {
            if (_props.Tabs == null) _props.Tabs = new W.Tabs();
            _props.Tabs.Append(new W.TabStop
            {
                Val = new[] { W.TabStopValues.Left, W.TabStopValues.Center, W.TabStopValues.Right, W.TabStopValues.Decimal }[(int)justification],
                Leader = leader == TabLeader.Dotted ? W.TabStopLeaderCharValues.Dot : W.TabStopLeaderCharValues.None,
                Position = (int)(position * 20)
            });
        }
    }

    public class ParagraphStyle
    {
        internal readonly W.Style Style = new W.Style(new W.StyleRunProperties()) { Type = W.StyleValues.Paragraph };
        public ParagraphStyle(Document doc) { }

        public string Name
        {
            get => Style.StyleName?.Val;
            set { Style.StyleName = new W.StyleName { Val = value }; Style.StyleId = value.Replace(" ", ""); }
        }

        public CharacterFormat CharacterFormat => new CharacterFormat(Style.StyleRunProperties);
    }

    /// <summary>Run formatting, written into run or style properties in the order the schema wants.</summary>
    public class CharacterFormat
    {
        private static readonly Type[] _Order = { typeof(W.RunStyle), typeof(W.RunFonts), typeof(W.Bold), typeof(W.Italic), typeof(W.Color), typeof(W.FontSize), typeof(W.Highlight), typeof(W.Underline), typeof(W.Shading) };
        private readonly OpenXmlCompositeElement _props;
        internal CharacterFormat(OpenXmlCompositeElement props) { _props = props; }

        internal void Set(OpenXmlElement value, Type type = null)
        {
            type = type ?? value.GetType();
            _props.ChildElements.Where(c => c.GetType() == type).ToList().ForEach(c => c.Remove());
            if (value == null) return;
            OpenXmlElement next = _props.ChildElements.FirstOrDefault(c => Array.IndexOf(_Order, c.GetType()) > Array.IndexOf(_Order, type));
            if (next != null) _props.InsertBefore(value, next); else _props.Append(value);
        }

        public string FontName { set => Set(new W.RunFonts { Ascii = value, HighAnsi = value, ComplexScript = value }); }
        public float FontSize { set => Set(new W.FontSize { Val = ((int)Math.Round(value * 2)).ToString() }); }
        public bool Bold { set => Set(value ? new W.Bold() : null, typeof(W.Bold)); }
        public Color TextColor { set => Set(new W.Color { Val = Hex(value) }); }

        /// <summary>A named highlight colour where Word has one, else a shading of the colour; Transparent clears it.</summary>
        public Color HighlightColor
        {
            set
            {
                bool named = Enum.TryParse(value.Name, out W.HighlightColorValues highlight) && value.IsKnownColor;
                Set(named ? new W.Highlight { Val = highlight } : null, typeof(W.Highlight));
                Set(!named && value.A != 0 ? new W.Shading { Val = W.ShadingPatternValues.Clear, Fill = Hex(value) } : null, typeof(W.Shading));
            }
        }

        internal static string Hex(Color color) => color.ToArgb().ToString("X8").Substring(2);
    }
}

namespace Spire.Doc.Fields
{
    public class TextRange
    {
        internal readonly W.Run Run;
        internal TextRange(W.Run run) { Run = run; }

        /// <summary>The run's text; a tab character becomes a tab.</summary>
        public string Text
        {
            get => string.Concat(Run.ChildElements.Select(c => c is W.Text t ? t.Text : c is W.TabChar ? "\t" : ""));
            set
            {
                Run.RemoveAllChildren<W.Text>();
                Run.RemoveAllChildren<W.TabChar>();
                string[] parts = (value ?? "").Split('\t');
                for (int i = 0; i < parts.Length; i++)
                {
                    if (i > 0) Run.Append(new W.TabChar());
                    if (parts[i].Length > 0) Run.Append(new W.Text(parts[i]) { Space = SpaceProcessingModeValues.Preserve });
                }
            }
        }

        public Documents.CharacterFormat CharacterFormat => new Documents.CharacterFormat(Run.RunProperties ?? Run.PrependChild(new W.RunProperties()));

        /// <summary>Throws when the document has no style of that name.</summary>
        public void ApplyStyle(string styleName)
        {
            Document doc = Run.Ancestors<W.Paragraph>().First().Annotation<Documents.Paragraph>().Doc;
            CharacterFormat.Set(new W.RunStyle { Val = Documents.Paragraph.StyleId(doc, styleName) });
        }
    }

    /// <summary>An inline picture; sizes in points.</summary>
    public class DocPicture
    {
        private readonly W.Drawing _drawing;
        internal DocPicture(W.Drawing drawing) { _drawing = drawing; }

        private DocumentFormat.OpenXml.Drawing.Wordprocessing.Extent Extent => _drawing.Descendants<DocumentFormat.OpenXml.Drawing.Wordprocessing.Extent>().First();
        private DocumentFormat.OpenXml.Drawing.Extents Extents => _drawing.Descendants<DocumentFormat.OpenXml.Drawing.Extents>().First();

        public float Width
        {
            get => Extent.Cx / 12700f;
            set { Extent.Cx = (long)(value * 12700); Extents.Cx = Extent.Cx; }
        }

        public float Height
        {
            get => Extent.Cy / 12700f;
            set { Extent.Cy = (long)(value * 12700); Extents.Cy = Extent.Cy; }
        }

        /// <summary>Scales width and height by a percentage.</summary>
        public void SetScale(float percent)
        {
            float width = Width, height = Height;
            Width = width * percent / 100;
            Height = height * percent / 100;
        }
    }
}
