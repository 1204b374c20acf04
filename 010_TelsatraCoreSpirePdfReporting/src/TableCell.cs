/*
 * Wraps one Spire.Doc table cell so that text, paragraphs, HTML, alignment, width and background
 * can be set through ITableCell. Widths arrive in inches and are stored as points, and text goes
 * through Paragraph objects tied to the owning Report.
 */
using Telsatra.CoreReporting.Interfaces;

namespace Telsatra.CoreSpirePdfReporting
{
    class TableCell : ITableCell
    {
        internal Report _report;
        internal Spire.Doc.TableCell _spTableCell;
        internal TableRow _tableRow; //for referencial purposes only
        /// <summary>
        /// Creates a new Spire cell; 1.625 inches becomes 117 points. The caller must still add it
        /// to the Spire row, as TableRow does.
        /// </summary>
        public TableCell(TableRow tableRow, float width)
        {
            _report = tableRow._report;
            _tableRow = tableRow;
            _spTableCell = new Spire.Doc.TableCell(_report._spDocument);
            _spTableCell.SetCellWidth(width * 72, Spire.Doc.CellWidthType.Point);
        }

        /// <summary>
        /// Wraps a Spire cell that already exists and leaves its width and format as they are.
        /// </summary>
        public TableCell(TableRow tableRow, Spire.Doc.TableCell spTableCell)
        {
            _report = tableRow._report;
            _tableRow = tableRow;
            _spTableCell = spTableCell;
        }

        public IParagraph SetText(string textData, IFormatInfo formatInfo = null)
        {
            // Clearing first means SetText replaces the cell's content with one paragraph rather
            // than appending to it.
            _spTableCell.Paragraphs.Clear();
            var pgh = new Paragraph(_spTableCell.AddParagraph(), _report);
            pgh.AddRun(textData, formatInfo);
            return pgh;
        }

        public IParagraph AddParagraph()
        {
            return new Paragraph(_spTableCell.AddParagraph(), _report);
        }

        public IParagraph AddParagraph(string textData)
        {
            var pgh = new Paragraph(_spTableCell.AddParagraph(), _report);
            pgh.AddRun(textData);
            return pgh;
        }

        public void AppendHtml(IReport rpt, string htmlData)
        {
            // The HTML is passed through Helpers.CleanHtml and appended in a new paragraph;
            // paragraphs already in the cell stay.
            _spTableCell.AddParagraph().AppendHTML(Helpers.CleanHtml(htmlData));
        }

        public ITableCell SetVerticalAlignment(enumTableVerticalAlignmentValues alignValue)
        {
            // Only these three values are mapped; any other value leaves the alignment unchanged.
            switch (alignValue)
            {
                case enumTableVerticalAlignmentValues.Top:
                    _spTableCell.CellFormat.VerticalAlignment = Spire.Doc.Documents.VerticalAlignment.Top;
                    break;
                case enumTableVerticalAlignmentValues.Center:
                    _spTableCell.CellFormat.VerticalAlignment = Spire.Doc.Documents.VerticalAlignment.Middle;
                    break;
                case enumTableVerticalAlignmentValues.Bottom:
                    _spTableCell.CellFormat.VerticalAlignment = Spire.Doc.Documents.VerticalAlignment.Bottom;
                    break;
            }
            return this;
        }

        public ITableCell SetWidth(float widthInches)
        {
            _spTableCell.SetCellWidth(widthInches * 72, Spire.Doc.CellWidthType.Point);
            return this;
        }

        public ITableCell Shading(System.Drawing.Color color)
        {
            _spTableCell.CellFormat.BackColor = color;
            return this;
        }

        public ITableCell Shading(string color)
        {
            // ColorHelper turns the string into red, green and blue parts, and the resulting
            // colour is fully opaque.
            var (r, g, b) = ColorHelper.GetRGBFromString(color);
            _spTableCell.CellFormat.BackColor = System.Drawing.Color.FromArgb(r,g,b);
            return this;
        }
    }
}
