namespace Telsatra.CoreReporting.Interfaces
{
    /// <summary>A table; asking for a row past the end grows it.</summary>
    public interface ITable
    {
        int ColCount { get; }
        int RowCount { get; }
        ITableRow GetRow(int row);
        ITableRow GetPrevRow(ITableRow row);
        ITableRow GetNextRow(ITableRow row);
        ITableCell GetCell(int row, int col);
        void SetTableBorder();
    }

    public interface ITableRow
    {
        ITableCell GetCell(int col);
        ITableRow CellColSpan(int col, int span);
        ITableRow Shading(string color);
        ITableRow Shading(System.Drawing.Color color);
        ITableRow SetBorder(BorderWhich which, BorderType type);
    }

    public interface ITableCell
    {
        IParagraph SetText(string textData, IFormatInfo formatInfo = null);
        ITableCell SetWidth(float widthInches);
        IParagraph AddParagraph();
        IParagraph AddParagraph(string textData);
        void AppendHtml(IReport rpt, string htmlData);
        ITableCell Shading(string color);
        ITableCell Shading(System.Drawing.Color color);
        ITableCell SetVerticalAlignment(enumTableVerticalAlignmentValues alignValue);
    }
}
