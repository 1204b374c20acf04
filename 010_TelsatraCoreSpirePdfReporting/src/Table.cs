/*
 * Wraps a Spire.Doc table in the ITable interface and keeps a list of TableRow objects in step
 * with the Spire rows. Widths come either from an even split of a default width or from an
 * explicit per-column list, and that choice decides how rows added later are built. Asking for a
 * row past the end grows the table instead of failing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telsatra.CoreReporting.Interfaces;

namespace Telsatra.CoreSpirePdfReporting
{
    class Table : ITable
    {
        internal Spire.Doc.Table _spTable;

        internal bool FixedLayout { get; } = true;
        internal Report _report = null;

        List<TableRow> _Rows;

        int _ColCount;
        /// <summary>
        /// A value of -1 marks that widths come from _ColWidths, as set by the second constructor;
        /// CheckTableSize uses this to pick which TableRow constructor to call.
        /// </summary>
        float _ColWidth = -1;
        List<float> _ColWidths = null;

        internal Table(Report report, int rowCount, int colCount, bool fixedLayout = true, float defaultWidthInches = 6.5f)
        {
            FixedLayout = fixedLayout;
            _report = report;
            _spTable = new Spire.Doc.Table(_report._spDocument);
            _spTable.TableFormat.Borders.BorderType = Spire.Doc.Documents.BorderStyle.Single;

            _ColCount = colCount;
            // Splits the width evenly; for example 6.5 inches over 4 columns gives 1.625 inches
            // per column.
            _ColWidth = (float)defaultWidthInches / colCount;

            _Rows = new List<TableRow>();
            _ColWidths = new List<float>();
            for (var f = 0; f < rowCount; f++)
            {
                _ColWidths.Add(_ColWidth);
                _Rows.Add(new TableRow(this, _ColCount, _ColWidth));
            }
        }

        internal Table(Report report, int rowCount, int colCount, bool fixedLayout, List<float> colWidths)
        {
            FixedLayout = fixedLayout;
            _report = report;
            _spTable = new Spire.Doc.Table(_report._spDocument);
            _spTable.TableFormat.Borders.BorderType = Spire.Doc.Documents.BorderStyle.Single;

            _ColCount = colCount;

            _Rows = new List<TableRow>();
            // The caller's list is kept by reference, and each row reads it by column index, so it
            // needs at least colCount entries.
            _ColWidths = colWidths;
            for (var f = 0; f < rowCount; f++)
            {
                _Rows.Add(new TableRow(this,_ColCount, colWidths));
            }
        }

        public ITableCell GetCell(int row, int col)
        {
            // Adds rows if needed; a column out of range still throws from TableRow.GetCell.
            CheckTableSize(row, col);
            return _Rows[row].GetCell(col);
        }

        public int ColCount => _ColCount;

        public int RowCount => _Rows.Count;

        public ITableRow GetNextRow(ITableRow row)
        {
            // Matches by reference, so the last row or a row that is not in this table returns
            // null.
            for (var r = 0; r < _Rows.Count - 1; r++)
            {
                if (row == _Rows[r])
                    return _Rows[r + 1];
            }

            return null;
        }

        public ITableRow GetPrevRow(ITableRow row)
        {
            for (var r = 1; r < _Rows.Count; r++)
            {
                if (_Rows[r] == row)
                    return _Rows[r-1];
            }

            return null;
        }

        public ITableRow GetRow(int row)
        {
            CheckTableSize(row);  //May Redimension the table to a larger size
            return _Rows[row];
        }

        public void SetTableBorder()
        {
            _spTable.TableFormat.Borders.BorderType = Spire.Doc.Documents.BorderStyle.Single;
        }

        /// <summary>
        /// Adds rows until index row exists, using the even width when _ColWidth is set and the
        /// per-column list otherwise.
        /// </summary>
        void CheckTableSize(int row, int col = -1)
        {
            if (row > _Rows.Count - 1)
            {
                while (_Rows.Count <= row)
                {
                    if (_ColWidth != -1)
                        _Rows.Add(new TableRow(this, _ColCount, _ColWidth));
                    else
                        _Rows.Add(new TableRow(this, _ColCount, _ColWidths));
                }
            }
        }

    }
}
