/*
 * Wraps one row of an Open XML Word table as a list of cell wrappers, each holding a Word cell
 * with a fixed width in dxa (twentieths of a point). Callers get cells by index, merge adjacent
 * cells by grid span, shade the whole row, and record border types. Setting a top or bottom border
 * also sets the matching border on the neighbouring row, which is found through the parent table.
 * The border values are only stored as properties on this class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using BorderType = Telsatra.CoreReporting.Interfaces.BorderType;

using Telsatra;
using Telsatra.CoreReporting;
using Telsatra.CoreReporting.Interfaces;

namespace Telsatra.OpenXmlReporting
{
    internal class TableRow : ITableRow
    {
        /// <summary>
        /// Used only to find the previous and next rows when top and bottom borders are mirrored.
        /// </summary>
        private Table _Parent;
        /// <summary>
        /// CellColSpan removes merged cells from this list, so its count can drop below the
        /// constructor's colCount and the indices after a merge shift left.
        /// </summary>
        private List<TableCell> _Cells;
        internal List<TableCell> Cells{ get{ return _Cells; } }

        /// <summary>
        /// These values are held on the row for other code to read; this class writes no border
        /// markup.
        /// </summary>
        internal BorderType BorderTop { get; private set; } = BorderType.None;
        internal BorderType BorderBottom { get; private set; } = BorderType.None;
        internal BorderType BorderLeft { get; private set; } = BorderType.None;
        internal BorderType BorderRight { get; private set; } = BorderType.None;
        internal BorderType BorderInVertical { get; private set; } = BorderType.None;

        /// <summary>
        /// colWidth is used as-is as a dxa width, and it must parse as a long, because CellColSpan
        /// sums cell widths with long.Parse.
        /// </summary>
        internal TableRow(Table parent, int colCount, string colWidth)
        {
            _Parent = parent;

            _Cells = new List<TableCell>();
            for(int i = 0; i < colCount; i++)
            {
                DocumentFormat.OpenXml.Wordprocessing.TableCell wpTableCell = new DocumentFormat.OpenXml.Wordprocessing.TableCell();
                TableCellProperties wpCellProperties = new TableCellProperties(
                        new TableCellWidth() { Width = colWidth, Type = TableWidthUnitValues.Dxa }
                    );

                wpTableCell.Append(wpCellProperties);

                TableCell cell = new TableCell(wpTableCell);
                _Cells.Add(cell);
            }
        }

        /// <summary>
        /// Widths are in inches and are scaled by 1440 dxa per inch, with the fraction truncated,
        /// so 1.5 becomes "2160". The list needs at least colCount entries.
        /// </summary>
        internal TableRow(Table parent, int colCount, List<float> colWidths)
        {
            _Parent = parent;

            _Cells = new List<TableCell>();
            for (int i = 0; i < colCount; i++)
            {
                DocumentFormat.OpenXml.Wordprocessing.TableCell wpTableCell = new DocumentFormat.OpenXml.Wordprocessing.TableCell();

                TableCellProperties wpCellProperties = new TableCellProperties(
                        new TableCellWidth() { Width = ((int)(colWidths[i] * 1440)).ToString(), Type = TableWidthUnitValues.Dxa }
                    );

                wpTableCell.Append(wpCellProperties);

                TableCell cell = new TableCell(wpTableCell);
                _Cells.Add(cell);
            }
        }

        public ITableCell GetCell(int col)
        {
            // Only the upper bound is checked; a negative col falls through to the list indexer.
            if (col >= _Cells.Count) throw new System.InvalidOperationException(string.Format("Row only contains {0} columns.  Requesting {1}", _Cells.Count, col));
            return _Cells[col];
        }

        /// <summary>
        /// Widens the cell at col over the next span - 1 cells: their widths are added to it and
        /// they are removed from the row. For example, widths 1440, 1440 and 2160 with
        /// CellColSpan(0, 3) give one cell of width 5040. The cells at col + 1 through col + span -
        /// 1 must exist, and a span of 1 or less only sets GridSpan.
        /// </summary>
        public ITableRow CellColSpan(int col, int span)
        {
            if (col >= _Cells.Count) throw new System.InvalidOperationException(string.Format("Row only contains {0} columns.  Requesting {1}", _Cells.Count, col));
            DocumentFormat.OpenXml.Wordprocessing.TableCell wpTableCell = _Cells[col].WPTableCell;

            if(wpTableCell.TableCellProperties == null)
            {
                wpTableCell.TableCellProperties = new TableCellProperties();
            }

            wpTableCell.TableCellProperties.GridSpan = new GridSpan() { Val = span };

            TableCellWidth wpTableCellWidth = wpTableCell.TableCellProperties.TableCellWidth;
            // Needs the cell to already have a width, as cells made by both constructors do.
            long widthValue = long.Parse(wpTableCellWidth.Width);
            for(int i = 1; i < span; i++)
            {
                widthValue += long.Parse(_Cells[col+1].WPTableCell.TableCellProperties.TableCellWidth.Width);
                _Cells.RemoveAt(col + 1);
            }
            wpTableCellWidth.Width = widthValue.ToString();

            return this;
        }

        /// <summary>
        /// The color string is used as the Fill value on every cell now in the row.
        /// </summary>
        public ITableRow Shading(string color)
        {
            foreach(TableCell cell in _Cells)
            {
                DocumentFormat.OpenXml.Wordprocessing.TableCell wpTableCell = cell.WPTableCell;
                if(wpTableCell.TableCellProperties == null)
                {
                    wpTableCell.TableCellProperties = new TableCellProperties();
                }
                wpTableCell.TableCellProperties.Shading = new DocumentFormat.OpenXml.Wordprocessing.Shading() { Fill = color };
            }

            return this;
        }

        public ITableRow Shading(System.Drawing.Color color)
        {
            return Shading(GetRGBColor(color));
        }

        public ITableRow SetBorder(BorderWhich which, BorderType type)
        {
            // The public overload always mirrors top and bottom borders onto the neighbouring
            // rows.
            return SetBorder(which, type, true);
        }

        /// <summary>
        /// The recursive calls pass false, so the neighbouring row does not mirror the border back
        /// and the calls stop after one step.
        /// </summary>
        internal ITableRow SetBorder(BorderWhich which, BorderType type, bool adjustOthers)
        {
            switch (which)
            {
                case BorderWhich.top:
                    BorderTop = type;
                    if (adjustOthers)
                    {
                        // The cast requires the parent's rows to be instances of this class.
                        TableRow prevRow = (TableRow)_Parent.GetPrevRow(this);
                        if (prevRow != null) prevRow.SetBorder(BorderWhich.bottom, type, false);
                    }
                    break;
                case BorderWhich.bottom:
                    BorderBottom = type;
                    if (adjustOthers)
                    {
                        TableRow nextRow = (TableRow)_Parent.GetNextRow(this);
                        if (nextRow != null) nextRow.SetBorder(BorderWhich.top, type, false);
                    }
                    break;
                // The vertical, left and right borders affect only this row.
                case BorderWhich.vertical:
                    BorderInVertical = type;
                    break;
                case BorderWhich.left:
                    BorderLeft = type;
                    break;
                case BorderWhich.right:
                    BorderRight = type;
                    break;
            }

            return this;
        }
        
        private string GetRGBColor(System.Drawing.Color clr)
        {
            // ToArgb packs the color as AARRGGBB, and "x8" formats it as eight lowercase hex
            // digits. Dropping the first two digits removes alpha, so Color.Red gives "ffff0000"
            // and then "ff0000".
            string hexValue = clr.ToArgb().ToString("x8");
            return hexValue.Substring(2);
        }
    }
}
