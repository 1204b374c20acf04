/*
 * Wraps a Word table as a grid of TableRow wrappers that callers fill through GetRow and GetCell
 * before Generate writes them out. A constructor builds table properties with single borders on
 * every edge and a fixed layout. It then creates the rows with either one shared width in twips or
 * a list of widths in inches. Rows are grown on demand when an index past the end is requested.
 * Generate must run after the content is set: it turns each wrapper row into a Word row and
 * applies the per-row border settings to the row's cells.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using DocumentFormat.OpenXml.Wordprocessing;
using Telsatra.CoreReporting.Interfaces;

namespace Telsatra.OpenXmlReporting
{
  internal class Table : ITable
  {
    internal DocumentFormat.OpenXml.Wordprocessing.Table WPTable { get { return _Table;}}

    /// <summary>
    /// Splits the total width evenly across the columns in twips (1440 per inch); for example 6.5
    /// inches over 4 columns gives 9360 / 4 = 2340.
    /// </summary>
    public Table(int rowCount, int colCount, float defaultWidthInches = 6.5f)
    {
      this._Table = null;
      this._Rows = null;
      this._ColCount = 0;        
      this._ColWidth = null;
      this._ColWidths = null;

      _ColCount = colCount;
      _Table = new DocumentFormat.OpenXml.Wordprocessing.Table();

      TableProperties tableProperties = new TableProperties();

      // Add the table borders.
      tableProperties.Append(DefaultTableBorders());

      TableLook tableLook = new TableLook() { Val = "04A0" };
      tableProperties.Append(tableLook);

      TableLayout tableLayout = new TableLayout() 
        {
          Type = TableLayoutValues.Fixed
        };
      tableProperties.TableLayout = tableLayout;

      _Table.Append(tableProperties);
      // The width is formatted with the invariant culture so the attribute never gets a
      // culture-specific digit format.
      this._ColWidth = ((int)Math.Round((defaultWidthInches * 1440)/colCount)).ToString(CultureInfo.InvariantCulture);

      _Rows = new List<TableRow>();

      for (int i = 0; i < rowCount; i++)
      {
        _Rows.Add(new TableRow(this, _ColCount, _ColWidth));
      }
    }

    public int ColCount 
    { 
      get 
      { 
        return _ColCount; 
      }
    }

    public int RowCount 
    { 
      get 
      { 
        return _Rows.Count; 
      }
    }

    /// <summary>
    /// Leaves _ColWidth null, which is how CheckTableSize knows to build any later rows from the
    /// width list.
    /// </summary>
    public Table(int rowCount, int colCount, List<float> colWidths)
    {
      this._Table    = null;
      this._Rows     = null;
      this._ColCount = 0;        
      this._ColWidth = null;
      this._ColWidths = null;

      _ColCount = colCount;
      _Table = new DocumentFormat.OpenXml.Wordprocessing.Table();

      TableProperties tableProperties = new TableProperties();

      // Add the table borders.
      tableProperties.Append(DefaultTableBorders());

      TableLook tableLook = new TableLook() { Val = "04A0" };
      tableProperties.Append(tableLook);

      TableLayout tableLayout = new TableLayout() 
        {
          Type = TableLayoutValues.Fixed
        };

      tableProperties.TableLayout = tableLayout;

      _Table.Append(tableProperties);
      _ColWidths = colWidths;

      _Rows = new List<TableRow>();

      for (int i = 0; i < rowCount; i++)
      {
        _Rows.Add(new TableRow(this, _ColCount, colWidths));
      }
    }

    public ITableRow GetRow(int row)
    {
      CheckTableSize(row);
      return _Rows[row];
    }

    /// <summary>
    /// Matches rows by reference. The loop starts at 1, so the first row or an unknown row yields
    /// null.
    /// </summary>
    public ITableRow GetPrevRow(ITableRow row)
    { 
      for(int i=1;i<_Rows.Count;i++)
      {
        if(_Rows[i]==row)
        {
          return _Rows[i-1];
        }
      }
      return null;
    }

    /// <summary>
    /// Stops one short of the end, so the last row or an unknown row yields null.
    /// </summary>
    public ITableRow GetNextRow(ITableRow row)
    { 
      for(int i=0;i<_Rows.Count-1;i++)
      {
        if(_Rows[i]==row)
        {
          return _Rows[i+1];
        }
      }
      return null;
    }

    public ITableCell GetCell(int row, int col)
    {
      this.CheckTableSize(row, col);
      return this._Rows[row].GetCell(col);
    }

    /// <summary>
    /// Changes only the inside horizontal border created by DefaultTableBorders, so it expects the
    /// table properties built by a constructor.
    /// </summary>
    public void SetTableBorder()
    {
      TableProperties tblProps = _Table.GetFirstChild<TableProperties>();
      TableBorders border = tblProps.GetFirstChild<TableBorders>();
      border.InsideHorizontalBorder.Val = BorderValues.DashDotStroked;

    }

    /// <summary>
    /// Each call appends one new Word row per wrapper row to _Table, taking the existing Word cell
    /// objects from the wrappers.
    /// </summary>
    internal void Generate()
    {
      foreach(var tableRow in _Rows)
      { 
        DocumentFormat.OpenXml.Wordprocessing.TableRow row = new DocumentFormat.OpenXml.Wordprocessing.TableRow();
        for(int ii = 0; ii<tableRow.Cells.Count; ii++)
        { 
          TableCell cell = tableRow.Cells[ii];
          DocumentFormat.OpenXml.Wordprocessing.TableCell wpCell = cell.WPTableCell;

          if(wpCell.GetFirstChild<DocumentFormat.OpenXml.Wordprocessing.Paragraph>() == null)
          {
            DocumentFormat.OpenXml.Wordprocessing.Paragraph p1 = new DocumentFormat.OpenXml.Wordprocessing.Paragraph(); // Create at least one paragraph

            p1.ParagraphProperties = new ParagraphProperties();

            p1.ParagraphProperties.SpacingBetweenLines = 
              new SpacingBetweenLines(){ After = "0", Line = "240", LineRule = LineSpacingRuleValues.Auto };

            var run = new DocumentFormat.OpenXml.Wordprocessing.Run();
            var text = new Text() {Text = ""};
            run.Append(text);
            p1.Append(run);
            wpCell.Append(p1);
          }

          // Borders for row.
          if(tableRow.BorderTop != CoreReporting.Interfaces.BorderType.None)
          {
            if(wpCell.TableCellProperties.TableCellBorders == null)
              wpCell.TableCellProperties.TableCellBorders = new TableCellBorders();
              wpCell.TableCellProperties.TableCellBorders.TopBorder = new TopBorder() 
                { Val = GetBorderValue(tableRow.BorderTop) };
          }
          if(tableRow.BorderBottom != CoreReporting.Interfaces.BorderType.None)
          {
            if(wpCell.TableCellProperties.TableCellBorders == null)
              wpCell.TableCellProperties.TableCellBorders = new TableCellBorders();
              wpCell.TableCellProperties.TableCellBorders.BottomBorder = new BottomBorder() 
                { Val = GetBorderValue(tableRow.BorderBottom) };
          }      

          // Borders for row cells.
          if(ii==0 && tableRow.BorderLeft != CoreReporting.Interfaces.BorderType.None)
          {
            if(wpCell.TableCellProperties.TableCellBorders == null)
              wpCell.TableCellProperties.TableCellBorders = new TableCellBorders();

            wpCell.TableCellProperties.TableCellBorders.LeftBorder = new LeftBorder() 
              { Val = GetBorderValue(tableRow.BorderLeft) };          

            wpCell.TableCellProperties.TableCellBorders.InsideVerticalBorder = new InsideVerticalBorder() 
              { Val = GetBorderValue(tableRow.BorderLeft) };
          }

          // The outer right border goes only on the last cell.
          if(ii==tableRow.Cells.Count-1 && tableRow.BorderRight != CoreReporting.Interfaces.BorderType.None)
          {
            if(wpCell.TableCellProperties.TableCellBorders == null)
              wpCell.TableCellProperties.TableCellBorders = new TableCellBorders();

            wpCell.TableCellProperties.TableCellBorders.RightBorder = new RightBorder() 
              { Val =GetBorderValue(tableRow.BorderRight) };      
          }
          // Inner vertical borders skip the outer edges, setting the left side on every cell
          // except the first and the right side on every cell except the last. This keeps them
          // from overwriting the edge styles set above.
          if(tableRow.BorderInVertical != CoreReporting.Interfaces.BorderType.None)
          {
            if(wpCell.TableCellProperties.TableCellBorders == null)
              wpCell.TableCellProperties.TableCellBorders = new TableCellBorders();

            if(ii!=0)
              wpCell.TableCellProperties.TableCellBorders.LeftBorder = new LeftBorder()
                {Val = GetBorderValue(tableRow.BorderInVertical) };

            if(ii!=tableRow.Cells.Count-1)
              wpCell.TableCellProperties.TableCellBorders.RightBorder = new RightBorder()
                {Val = GetBorderValue(tableRow.BorderInVertical) };
          }
          row.Append(wpCell);
        }
        this._Table.Append(row);
      }
    }

    /// <summary>
    /// Builds the default grid: single lines of size 4 with automatic colour on all four edges and
    /// on both inside directions.
    /// </summary>
    private TableBorders DefaultTableBorders()
    {
      TableBorders tblBorders = new TableBorders();
      var top = new TopBorder() { Val = BorderValues.Single, Color = "auto", Size = 4U, Space = 0U};
      var left = new LeftBorder() { Val = BorderValues.Single, Color = "auto", Size = 4U, Space = 0U};
      var bottom = new BottomBorder() { Val = BorderValues.Single, Color = "auto", Size = 4U, Space = 0U};
      var right = new RightBorder() { Val = BorderValues.Single, Color = "auto", Size = 4U, Space = 0U};
      var insH = new InsideHorizontalBorder() { Val = BorderValues.Single, Color = "auto", Size = 4U, Space = 0U};
      var insV = new InsideVerticalBorder() { Val = BorderValues.Single, Color = "auto", Size = 4U, Space = 0U};

       tblBorders.Append(top);
       tblBorders.Append(left);
       tblBorders.Append(bottom);
       tblBorders.Append(right);
       tblBorders.Append(insH);
       tblBorders.Append(insV);
       return tblBorders;
    }

    /// <summary>
    /// Adds rows until the row index exists; for example a 3-row table asked for row 5 gains rows
    /// 3, 4 and 5. Only rows are grown here.
    /// </summary>
    private void CheckTableSize(int row, int col = -1)
    {
      if(row>this._Rows.Count-1)
      {
        while(_Rows.Count<=row)
        {
          if(_ColWidth!=null)
            this._Rows.Add(new TableRow(this, _ColCount, _ColWidth));
          else
            this._Rows.Add(new TableRow(this, _ColCount, _ColWidths));
        }
      }
    }

    /// <summary>
    /// Converts by enum member name, so every BorderType name must also be a BorderValues name or
    /// Enum.Parse throws.
    /// </summary>
    private BorderValues GetBorderValue(CoreReporting.Interfaces.BorderType type)
    {
      var val = (BorderValues)Enum.Parse(typeof(BorderValues), type.ToString());
      return val;
    }

    #region Private Fields
      /// <summary>
      /// The Word element that Generate fills and WPTable exposes.
      /// </summary>
      private DocumentFormat.OpenXml.Wordprocessing.Table _Table;
      private List<TableRow> _Rows;
      private int _ColCount;
      /// <summary>
      /// Column width in twips for the even-width constructor, passed to every row it creates.
      /// </summary>
      private string _ColWidth;
      /// <summary>
      /// Per-column widths in inches for the list constructor.
      /// </summary>
      private List<float> _ColWidths;
    #endregion

  }

}
