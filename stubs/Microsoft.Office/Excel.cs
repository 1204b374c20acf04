// Stand-in for the Excel object model (Microsoft.Office.Interop.Excel), for hosts without Excel:
// a workbook held in memory. Each cell holds text and, where the host gives one, a font for each
// character. Only the members that the add-in reads are here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlCellType { xlCellTypeLastCell = 11 }

    public class Font
    {
        /// <summary>Excel's colour number: red in the low byte, blue in the high one.</summary>
        public dynamic Color { get; set; } = 0;
        public dynamic Bold { get; set; } = false;
        public dynamic Italic { get; set; } = false;
        /// <summary>Excel's underline style: -4142 none, 2 single, 5 double...</summary>
        public dynamic Underline { get; set; } = -4142;
    }

    public class Application
    {
        public dynamic ActiveSheet { get; set; }
        /// <summary>The selected cells of the active sheet (a Range).</summary>
        public dynamic Selection { get; set; }
    }

    public class Window
    {
        public Window(Application application, params Worksheet[] selectedSheets)
        {
            Application = application;
            SelectedSheets = new Sheets(selectedSheets);
        }
        public Application Application { get; }
        public dynamic ActiveSheet => Application.ActiveSheet;
        public Sheets SelectedSheets { get; }
    }

    public class Sheets : IEnumerable
    {
        private readonly List<Worksheet> sheets;
        public Sheets(IEnumerable<Worksheet> sheets) { this.sheets = sheets.ToList(); }
        public int Count => sheets.Count;
        /// <summary>1-based, as in Excel.</summary>
        public dynamic this[object index] => sheets[Convert.ToInt32(index) - 1];
        public IEnumerator GetEnumerator() => sheets.GetEnumerator();
    }

    public class Worksheet
    {
        private readonly Dictionary<(int, int), string> texts = new Dictionary<(int, int), string>();
        private readonly Dictionary<(int, int), Font[]> fonts = new Dictionary<(int, int), Font[]>();
        private readonly Font plain = new Font();

        public Worksheet(Application application, string name)
        {
            Application = application;
            Name = name;
        }
        public string Name { get; set; }
        public Application Application { get; }
        /// <summary>Every cell of the sheet; Cells[row, column] is one cell.</summary>
        public Range Cells => new Range(this, 1, 1, 1048576, 16384);
        /// <summary>Range[cell1, cell2] spans the two cells.</summary>
        public Range Range => Cells;

        /// <summary>Puts plain text in a cell.</summary>
        public void Set(int row, int column, string text)
        {
            texts[(row, column)] = text;
            fonts.Remove((row, column));
        }

        /// <summary>Puts rich text in a cell: runs of text, each in its font.</summary>
        public void Set(int row, int column, params (string Text, Font Font)[] runs)
        {
            texts[(row, column)] = string.Concat(runs.Select(r => r.Text));
            fonts[(row, column)] = runs.SelectMany(r => r.Text.Select(c => r.Font)).ToArray();
        }

        internal string TextAt(int row, int column) => texts.TryGetValue((row, column), out var t) ? t : "";

        internal Font FontAt(int row, int column, int position) =>
            fonts.TryGetValue((row, column), out var f) && position <= f.Length ? f[position - 1] : plain;

        internal (int Row, int Column) LastCell =>
            (texts.Keys.Select(k => k.Item1).DefaultIfEmpty(1).Max(), texts.Keys.Select(k => k.Item2).DefaultIfEmpty(1).Max());
    }

    /// <summary>
    /// A block of cells. Rows and Columns give the same block seen as rows or as columns, which
    /// is what a foreach over it walks; a plain range walks its cells row by row.
    /// </summary>
    public class Range : IEnumerable
    {
        private enum Walk { Cells, Rows, Columns }
        private readonly Worksheet sheet;
        private readonly int row1, column1, row2, column2;
        private readonly Walk walk;

        public Range(Worksheet sheet, int row1, int column1, int row2, int column2) : this(sheet, row1, column1, row2, column2, Walk.Cells) { }

        private Range(Worksheet sheet, int row1, int column1, int row2, int column2, Walk walk)
        {
            this.sheet = sheet;
            this.row1 = Math.Min(row1, row2);
            this.column1 = Math.Min(column1, column2);
            this.row2 = Math.Max(row1, row2);
            this.column2 = Math.Max(column1, column2);
            this.walk = walk;
        }

        public Worksheet Worksheet => sheet;
        public Range Rows => new Range(sheet, row1, column1, row2, column2, Walk.Rows);
        public Range Columns => new Range(sheet, row1, column1, row2, column2, Walk.Columns);
        public Range Cells => new Range(sheet, row1, column1, row2, column2, Walk.Cells);
        public int Row => row1;
        public int Column => column1;
        public int Count => walk == Walk.Rows ? row2 - row1 + 1 : walk == Walk.Columns ? column2 - column1 + 1 : (row2 - row1 + 1) * (column2 - column1 + 1);

        /// <summary>The text of the first cell, as the cell shows it.</summary>
        public string Text => sheet.TextAt(row1, column1);
        /// <summary>The value of the first cell: null when it is empty.</summary>
        public dynamic Value => Text.Length == 0 ? null : Text;
        public Characters Characters => new Characters(sheet, row1, column1, 1, Text.Length);

        /// <summary>[row, column] counted from this range's first cell, or [cell1, cell2] spanning two cells.</summary>
        public Range this[object rowOrCell1, object columnOrCell2]
        {
            get
            {
                if (rowOrCell1 is Range a && columnOrCell2 is Range b)
                    return new Range(sheet, a.row1, a.column1, b.row1, b.column1);
                int r = row1 + Convert.ToInt32(rowOrCell1) - 1, c = column1 + Convert.ToInt32(columnOrCell2) - 1;
                return new Range(sheet, r, c, r, c);
            }
        }

        public Range SpecialCells(XlCellType type)
        {
            var last = sheet.LastCell;
            return new Range(sheet, last.Row, last.Column, last.Row, last.Column);
        }

        public IEnumerator GetEnumerator()
        {
            if (walk == Walk.Rows)
                return Enumerable.Range(row1, row2 - row1 + 1).Select(r => new Range(sheet, r, column1, r, column2)).GetEnumerator();
            if (walk == Walk.Columns)
                return Enumerable.Range(column1, column2 - column1 + 1).Select(c => new Range(sheet, row1, c, row2, c)).GetEnumerator();
            return Enumerable.Range(row1, row2 - row1 + 1)
                .SelectMany(r => Enumerable.Range(column1, column2 - column1 + 1).Select(c => new Range(sheet, r, c, r, c))).GetEnumerator();
        }
    }

    /// <summary>Characters of one cell's text, from Start (1-based) for Count characters.</summary>
    public class Characters
    {
        private readonly Worksheet sheet;
        private readonly int row, column, start;

        internal Characters(Worksheet sheet, int row, int column, int start, int count)
        {
            this.sheet = sheet;
            this.row = row;
            this.column = column;
            this.start = start;
            Count = count;
        }

        public int Count { get; }
        public string Text => sheet.TextAt(row, column).Substring(start - 1, Count);
        /// <summary>The font of the first of these characters.</summary>
        public Font Font => sheet.FontAt(row, column, start);

        /// <summary>[start, length]; a missing argument means from the first or to the last character.</summary>
        public Characters this[object Start, object Length]
        {
            get
            {
                int s = Start is int i ? i : 1;
                int n = Length is int l ? l : sheet.TextAt(row, column).Length - s + 1;
                return new Characters(sheet, row, column, s, n);
            }
        }
    }
}
