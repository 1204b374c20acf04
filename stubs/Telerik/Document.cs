// Stand-in for Telerik UI for WinForms (the rich text document model: document, sections, paragraphs, spans,
// images, tables, styles), kept as plain objects that the format providers and the editor read and write.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Telerik.WinControls.RichTextEditor.UI;
using Telerik.WinForms.Documents.Layout;
using Telerik.WinForms.Documents.Model.Styles;

namespace Telerik.WinForms.Documents.Layout
{
    public class Padding
    {
        public Padding(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public double Left { get; }
        public double Top { get; }
        public double Right { get; }
        public double Bottom { get; }
    }
}

namespace Telerik.WinForms.Documents.Model
{
    public enum DocumentLayoutMode { Paged, Flow, FlowNoWrap }
    public enum TableLayoutMode { AutoFit, Fixed }
    public enum TableWidthUnitType { Auto, Fixed, Percent }

    /// <summary>Converts lengths to device independent pixels (1/96 inch), the unit of the model.</summary>
    public static class Unit
    {
        public static double InchToDip(double inch) => inch * 96;
        public static double PointToDip(double point) => point * 96 / 72;
    }

    public class TableWidthUnit
    {
        public TableWidthUnit(TableWidthUnitType type, double value) { Type = type; Value = value; }
        public TableWidthUnitType Type { get; }
        public double Value { get; }
    }

    public class RadDocument : IDisposable
    {
        private DocumentLayoutMode _layoutMode = DocumentLayoutMode.Paged;
        internal Telerik.WinControls.UI.RadRichTextBoxElement Owner;

        public RadDocument()
        {
            Sections.Add(new Section());
            StyleRepository.Add(new StyleDefinition { Name = "Normal", DisplayName = "Normal", Type = StyleType.Paragraph });
            Selection = new DocumentSelection(this);
        }

        public List<Section> Sections { get; } = new List<Section>();
        public StyleDefinition Style { get; } = new StyleDefinition();
        public StyleRepository StyleRepository { get; } = new StyleRepository();
        public DocumentSelection Selection { get; }
        public Size SectionDefaultPageSize { get; set; }
        public Padding SectionDefaultPageMargin { get; set; }

        /// <summary>FlowNoWrap turns word wrap off in the editor that shows the document.</summary>
        public DocumentLayoutMode LayoutMode
        {
            get { return _layoutMode; }
            set { _layoutMode = value; Owner?.ApplyLayout(); }
        }

        internal IEnumerable<Block> Blocks => Sections.SelectMany(s => s.Blocks);

        /// <summary>The span properties that apply to text of the paragraph with no font of its own.</summary>
        internal SpanProperties Resolve(Paragraph p)
        {
            var chain = new[] { p?.StyleName == null ? null : StyleRepository[p.StyleName], StyleRepository["Normal"], Style };
            return new SpanProperties
            {
                FontFamily = chain.Select(s => s?.SpanProperties.FontFamily).FirstOrDefault(f => f != null),
                FontSize = chain.Select(s => s?.SpanProperties.FontSize ?? 0).FirstOrDefault(f => f > 0),
            };
        }

        public void Dispose() { Owner = null; }
    }

    /// <summary>The part of the document that editing commands apply to.</summary>
    public class DocumentSelection
    {
        private readonly RadDocument _document;
        internal DocumentSelection(RadDocument document) { _document = document; }
        internal bool IsAll { get; private set; }

        public void SelectAll() { IsAll = true; _document.Owner?.SelectAll(); }
        public void Clear() { IsAll = false; _document.Owner?.ClearSelection(); }
    }

    public class Section
    {
        public List<Block> Blocks { get; } = new List<Block>();
    }

    public abstract class Block { }

    public class Paragraph : Block
    {
        public string StyleName { get; set; }
        public List<Inline> Inlines { get; } = new List<Inline>();
    }

    public abstract class Inline { }

    public class Span : Inline
    {
        public string Text { get; set; } = "";
        public string FontFamily { get; set; }
        public double FontSize { get; set; }
        public bool Bold { get; set; }
        public bool Italic { get; set; }
        public bool Underline { get; set; }
        public System.Drawing.Color? ForeColor { get; set; }

        internal Span Copy() => (Span)MemberwiseClone();
    }

    public class ImageInline : Inline
    {
        public string Source { get; set; }
        public byte[] Data { get; set; }
        public string ContentType { get; set; } = "image/png";
        public string Width { get; set; }
        public string Height { get; set; }
        public string Alt { get; set; }
    }

    public class Table : Block
    {
        public List<TableRow> Rows { get; } = new List<TableRow>();
        public TableLayoutMode LayoutMode { get; set; }
        public TableWidthUnit PreferredWidth { get; set; }
    }

    public class TableRow
    {
        public List<TableCell> Cells { get; } = new List<TableCell>();
    }

    public class TableCell
    {
        public List<Block> Blocks { get; } = new List<Block>();
    }
}

namespace Telerik.WinForms.Documents.Model.Styles
{
    public enum StyleType { Paragraph, Character }
    public enum BuiltInStylesVersion { Office2013 }

    public class StyleDefinition
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public StyleType Type { get; set; }
        public ParagraphProperties ParagraphProperties { get; } = new ParagraphProperties();
        public SpanProperties SpanProperties { get; } = new SpanProperties();
    }

    public class SpanProperties
    {
        public FontFamily FontFamily { get; set; }
        /// <summary>In device independent pixels; 0 is unset.</summary>
        public double FontSize { get; set; }
    }

    public class ParagraphProperties
    {
        public double? SpacingBefore { get; set; }
        public double? SpacingAfter { get; set; }
        public double? LineSpacing { get; set; }
        public bool AutomaticSpacingBefore { get; set; } = true;
        public bool AutomaticSpacingAfter { get; set; } = true;
    }

    public class StyleRepository : IEnumerable<StyleDefinition>
    {
        private readonly List<StyleDefinition> _styles = new List<StyleDefinition>();

        public StyleDefinition this[string name] => _styles.FirstOrDefault(s => s.Name == name);

        /// <summary>A style of the same name is replaced.</summary>
        public void Add(StyleDefinition style) { _styles.RemoveAll(s => s.Name == style.Name); _styles.Add(style); }

        public IEnumerator<StyleDefinition> GetEnumerator() => _styles.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
