/*
 * Builds one Spire.Doc row on the parent table and keeps a matching list of TableCell wrappers and
 * column widths in inches. Both constructors give every column a cell, whether or not the Spire
 * row arrives with cells, and they apply fixed layout when the table asks for it. CellColSpan
 * merges neighbouring cells by deleting them, so column indexes after the merge shift left.
 */
using Telsatra.CoreReporting.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telsatra.CoreSpirePdfReporting
{
    class TableRow : ITableRow
    {
        internal Report _report;
        internal Spire.Doc.TableRow _spTableRow;
        Table _table;
        int _colCount;

        List<ITableCell> _cells;

        /// <summary>
        /// Holds the width in inches of each current column; CellColSpan sums and removes entries
        /// here in step with _cells.
        /// </summary>
        List<float> _colWidths = new List<float>();

        public TableRow(Table table, int colCount, float colWidth)
        {
            _report = table._report;
            _table = table;
            _colCount = colCount;
            var conFloat = colWidth;
            _colWidths = new List<float>();

            _spTableRow = _table._spTable.AddRow();

            _cells = new List<ITableCell>();

            for (var c = 0; c < colCount; c++)
            {
                _colWidths.Add(conFloat);
                // Cells that Spire already placed in the row are reused, resized and shaded white;
                // only missing positions get a new cell appended.
                if (_spTableRow.Cells.Count <= c)
                {
                    var tc = new TableCell(this, conFloat);
                    _cells.Add(tc);
                    _spTableRow.Cells.Add(tc._spTableCell);
                }
                else
                {
                    // Uses 72 points per inch, the same conversion as TableCell.
                    _spTableRow.Cells[c].SetCellWidth(conFloat * 72, Spire.Doc.CellWidthType.Point);
                    var tc = new TableCell(this, _spTableRow.Cells[c]);
                    tc.Shading(System.Drawing.Color.White);
                    _cells.Add(tc);
                }
            }
            // Fixed layout keeps the set widths instead of letting Spire resize columns to fit
            // their content.
            if (_table.FixedLayout)
            {
                _spTableRow.RowFormat.LayoutType = Spire.Doc.LayoutType.Fixed;
            }

        }

        public TableRow(Table table, int colCount, List<float> colWidths)
        {
            _report = table._report;
            _table = table;
            _colCount = colCount;
            // Copies the widths, so merges in this row do not change the table's list; colWidths
            // needs at least colCount entries.
            _colWidths.AddRange(colWidths);

            _spTableRow = _table._spTable.AddRow();

            _cells = new List<ITableCell>();

            for (var c = 0; c < colCount; c++)
            {
                if (_spTableRow.Cells.Count <= c)
                {
                    var tc = new TableCell(this, colWidths[c]);
                    _cells.Add(tc);
                    _spTableRow.Cells.Add(tc._spTableCell);
                }
                else
                {
                    _spTableRow.Cells[c].SetCellWidth(colWidths[c] * 72, Spire.Doc.CellWidthType.Point);
                    var tc = new TableCell(this, _spTableRow.Cells[c]);
                    tc.Shading(System.Drawing.Color.White);
                    _cells.Add(tc);
                }

            }
            if (_table.FixedLayout)
            {
                _spTableRow.RowFormat.LayoutType = Spire.Doc.LayoutType.Fixed;
            }
       }

        public ITableCell GetCell(int col)
        {
            // Only the upper bound is checked; after a merge the count is smaller than the table's
            // column count.
            if (col >= _cells.Count) throw new InvalidOperationException($"Row only contains {_cells.Count} columns.  Requesting {col}");
            return _cells[col];
        }

        public ITableRow CellColSpan(int col, int span)
        {
            // Valid when col + span does not exceed the current column count; for example, with 4
            // columns, col 1 and span 2, the widths of columns 1 and 2 are summed, column 2 is
            // removed and the count drops to 3.
            if (_colCount >= col + span)
            {
                float OrigColWidth = _colWidths[col];

                //Merge all of the columns together as you are going to delete all but the parent object
                for(var i = 1; i < span; i++)
                {
                    // Always removes at col + 1 because each removal shifts the next cell into
                    // that slot.
                    OrigColWidth += _colWidths[col+1];
                    _cells.RemoveAt(col+1);
                    _colWidths.RemoveAt(col+1);
                    _spTableRow.Cells.RemoveAt(col + 1);
                    _colCount--;
                }
                // With a span of 1 or less nothing is removed and only this width is reset.
                _spTableRow.Cells[col].SetCellWidth(OrigColWidth * 72, Spire.Doc.CellWidthType.Point);

            }
            else
            {
                throw new ArgumentException($"Invalid ColSpan Values  : Row has {_spTableRow.Cells.Count}");
            }
            return this;
        }

        public ITableRow SetBorder(BorderWhich which, BorderType type)
        {
            // Only these five sides are mapped; any other value leaves the borders as they are.
            switch (which)
            {
                case BorderWhich.left: _spTableRow.RowFormat.Borders.Left.BorderType = Helpers.GetSpireBorderType(type); break;
                case BorderWhich.top: _spTableRow.RowFormat.Borders.Top.BorderType = Helpers.GetSpireBorderType(type); break;
                case BorderWhich.bottom: _spTableRow.RowFormat.Borders.Bottom.BorderType = Helpers.GetSpireBorderType(type); break;
                case BorderWhich.right: _spTableRow.RowFormat.Borders.Right.BorderType = Helpers.GetSpireBorderType(type); break;
                case BorderWhich.vertical: _spTableRow.RowFormat.Borders.Vertical.BorderType = Helpers.GetSpireBorderType(type); break;
            }
            return this;
        }

        public ITableRow Shading(System.Drawing.Color color)
        {
            // Loops over the Spire cells rather than _cells, so it colours whatever cells the row
            // holds after any merges.
            for (var c = 0; c < _spTableRow.Cells.Count; c++)
            {
                _spTableRow.Cells[c].CellFormat.BackColor = color;
            }
            return this;
        }
        public ITableRow Shading(string color)
        {
            var (r, g, b) = ColorHelper.GetRGBFromString(color);
            var col = System.Drawing.Color.FromArgb(r, g, b);
            Shading(col);
            return this;
        }
    }
}
