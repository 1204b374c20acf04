// Stand-in for Spire.Doc's tables, rows, cells, borders and cell formats (the members that 010
// calls), each over its DocumentFormat.OpenXml element.
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using DocumentFormat.OpenXml;
using Spire.Doc.Documents;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Spire.Doc.Documents
{
    public enum BorderStyle
    {
        None, Single, Thick, Double, Dot, DashSmallGap, DotDash, DotDotDash, Triple, ThinThickSmallGap, ThickThinSmallGap,
        ThinThickThinSmallGap, ThinThickMediumGap, ThickThinMediumGap, ThinThickThinMediumGap, ThinThickLargeGap,
        ThickThinLargeGap, ThinThickThinLargeGap, Wave, DoubleWave, DashDotStroker
    }

    /// <summary>The borders of a table (tblBorders) or of a row (tblPrEx); Vertical is the inside vertical one.</summary>
    public class Borders
    {
        private readonly OpenXmlCompositeElement _owner;
        internal Borders(OpenXmlCompositeElement owner) { _owner = owner; }

        private W.TableBorders TableBorders => _owner is W.TableProperties table
            ? table.TableBorders ?? (table.TableBorders = new W.TableBorders())
            : ((W.TablePropertyExceptions)_owner).TableBorders ?? (((W.TablePropertyExceptions)_owner).TableBorders = new W.TableBorders());

        public Border Left => new Border(() => TableBorders.LeftBorder ?? (TableBorders.LeftBorder = new W.LeftBorder()));
        public Border Top => new Border(() => TableBorders.TopBorder ?? (TableBorders.TopBorder = new W.TopBorder()));
        public Border Right => new Border(() => TableBorders.RightBorder ?? (TableBorders.RightBorder = new W.RightBorder()));
        public Border Bottom => new Border(() => TableBorders.BottomBorder ?? (TableBorders.BottomBorder = new W.BottomBorder()));
        public Border Vertical => new Border(() => TableBorders.InsideVerticalBorder ?? (TableBorders.InsideVerticalBorder = new W.InsideVerticalBorder()));
        public Border Horizontal => new Border(() => TableBorders.InsideHorizontalBorder ?? (TableBorders.InsideHorizontalBorder = new W.InsideHorizontalBorder()));

        /// <summary>Sets every edge.</summary>
        public BorderStyle BorderType
        {
            set { foreach (Border b in new[] { Top, Left, Bottom, Right, Horizontal, Vertical }) b.BorderType = value; }
        }
    }

    public class Border
    {
        private readonly System.Func<W.BorderType> _edge;
        internal Border(System.Func<W.BorderType> edge) { _edge = edge; }

        public BorderStyle BorderType
        {
            set
            {
                W.BorderType edge = _edge();
                string name = value == BorderStyle.Dot ? "Dotted" : value == BorderStyle.DashDotStroker ? "DashDotStroked" : value.ToString();
                edge.Val = (W.BorderValues)System.Enum.Parse(typeof(W.BorderValues), name);
                edge.Size = value == BorderStyle.Thick ? 12U : 4U;
            }
        }
    }

    public class CellFormat
    {
        private readonly W.TableCellProperties _props;
        internal CellFormat(W.TableCellProperties props) { _props = props; }

        public Color BackColor { set => _props.Shading = new W.Shading { Val = W.ShadingPatternValues.Clear, Fill = CharacterFormat.Hex(value) }; }

        public VerticalAlignment VerticalAlignment
        {
            set => _props.TableCellVerticalAlignment = new W.TableCellVerticalAlignment { Val = new[] { W.TableVerticalAlignmentValues.Top, W.TableVerticalAlignmentValues.Center, W.TableVerticalAlignmentValues.Bottom }[(int)value] };
        }
    }
}

namespace Spire.Doc
{
    public class TableFormat
    {
        internal TableFormat(W.TableProperties props) { Borders = new Borders(props); }
        public Borders Borders { get; }
    }

    public class Table : DocumentObject
    {
        public Table(Document doc) : base(doc, new W.Table(new W.TableProperties(new W.TableWidth { Type = W.TableWidthUnitValues.Auto, Width = "0" }))) { }

        internal W.Table T => (W.Table)Element;
        public TableFormat TableFormat => new TableFormat(T.GetFirstChild<W.TableProperties>());

        /// <summary>Adds a row without cells at the end.</summary>
        public TableRow AddRow()
        {
            W.TableRow row = T.AppendChild(new W.TableRow());
            return new TableRow(Doc, row);
        }
    }

    public class RowFormat
    {
        private readonly W.TableRow _row;
        internal RowFormat(W.TableRow row) { _row = row; }

        /// <summary>Fixed: the table keeps the cell widths it is given.</summary>
        public LayoutType LayoutType
        {
            set => _row.Ancestors<W.Table>().First().GetFirstChild<W.TableProperties>().TableLayout = new W.TableLayout { Type = value == LayoutType.Fixed ? W.TableLayoutValues.Fixed : W.TableLayoutValues.Autofit };
        }

        public Borders Borders => new Borders(_row.TablePropertyExceptions ?? (_row.TablePropertyExceptions = new W.TablePropertyExceptions()));
    }

    public class TableRow : DocumentObject
    {
        internal TableRow(Document doc, W.TableRow row) : base(doc, row) { }

        public CellCollection Cells => new CellCollection(Doc, (W.TableRow)Element);
        public RowFormat RowFormat => new RowFormat((W.TableRow)Element);
    }

    public class CellCollection
    {
        private readonly Document _doc;
        private readonly W.TableRow _row;
        internal CellCollection(Document doc, W.TableRow row) { _doc = doc; _row = row; }

        private List<W.TableCell> List => _row.Elements<W.TableCell>().ToList();
        public int Count => List.Count;
        public TableCell this[int index] => DocumentObject.Of(List[index], () => new TableCell(_doc, List[index]));
        public void Add(TableCell cell) => _row.Append(cell.Element);
        public void RemoveAt(int index) => List[index].Remove();
    }

    public class TableCell : DocumentObject
    {
        public TableCell(Document doc) : this(doc, new W.TableCell(new W.TableCellProperties())) { }
        internal TableCell(Document doc, W.TableCell cell) : base(doc, cell) { }

        private W.TableCellProperties Props => ((W.TableCell)Element).TableCellProperties ?? (((W.TableCell)Element).TableCellProperties = new W.TableCellProperties());
        public CellFormat CellFormat => new CellFormat(Props);
        public Collections.ParagraphCollection Paragraphs => new Collections.ParagraphCollection(Doc, Element);

        public void SetCellWidth(float width, CellWidthType type)
        {
            Props.TableCellWidth = new W.TableCellWidth { Type = W.TableWidthUnitValues.Dxa, Width = ((int)(width * 20)).ToString() };
        }

        public Paragraph AddParagraph()
        {
            Paragraph para = new Paragraph(Doc);
            Element.Append(para.Element);
            return para;
        }
    }
}
