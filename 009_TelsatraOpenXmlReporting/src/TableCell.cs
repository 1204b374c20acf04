/*
 * Adapts a single Word table cell to the reporting cell interface. Each method edits the wrapped
 * element in place, and most return the cell itself so calls can be chained. Text and paragraphs
 * are built through the Paragraph wrapper and appended as Word paragraphs. SetWidth, Shading and
 * SetVerticalAlignment write into the cell's properties.
 */
using System;
using System.Drawing;
using Telsatra.CoreReporting.Interfaces;
using DocumentFormat.OpenXml.Wordprocessing;
using Color = System.Drawing.Color;

namespace Telsatra.OpenXmlReporting
{
  internal class TableCell : ITableCell
  {
    internal DocumentFormat.OpenXml.Wordprocessing.TableCell WPTableCell { get { return _TableCell;}}

    private  DocumentFormat.OpenXml.Wordprocessing.TableCell 
                                 _TableCell = null;

    internal TableCell(DocumentFormat.OpenXml.Wordprocessing.TableCell cell)
    {
      _TableCell = cell;
    }

    /// <summary>
    /// Replaces any existing paragraphs with a single new one, so repeated calls do not stack text.
    /// </summary>
    public IParagraph SetText(string textData, IFormatInfo formatInfo=null)
    {
      this._TableCell.RemoveAllChildren<DocumentFormat.OpenXml.Wordprocessing.Paragraph>();

      Paragraph para = new Paragraph(new DocumentFormat.OpenXml.Wordprocessing.Paragraph());
      para.SetLineSpacing(0);
      para.AddRun(textData, formatInfo);

      this._TableCell.Append(para.WPPara);

      return para;
    }

    /// <summary>
    /// Converts inches to twips (dxa) and truncates; for example 1.5 inches becomes 2160.
    /// </summary>
    public ITableCell SetWidth(float widthInches)
    {
      if(this._TableCell.TableCellProperties.TableCellWidth == null)
      {
        this._TableCell.TableCellProperties.TableCellWidth = new TableCellWidth();
      }
      _TableCell.TableCellProperties.TableCellWidth.Width = ((int)(widthInches*1440)).ToString();
      _TableCell.TableCellProperties.TableCellWidth.Type = TableWidthUnitValues.Dxa;

      return this;
    }

    /// <summary>
    /// Appends rather than replaces, so the new paragraph follows any existing content.
    /// </summary>
    public IParagraph AddParagraph()
    {
      Paragraph para = new Paragraph(new DocumentFormat.OpenXml.Wordprocessing.Paragraph());

      this._TableCell.Append(para.WPPara);

      return para;
    }

    public IParagraph AddParagraph(string textData)
    {
      IParagraph para = AddParagraph();

      para.AddRun(textData, null);

      return para;
    }

    /// <summary>
    /// The report must be a WordReport because the cast and the HTML parsing depend on it.
    /// </summary>
    public void AppendHtml(IReport rpt, string htmlData)
    {
      // Convert the HTML string to OpenXML elements.
      this._TableCell.Append(((WordReport)rpt).ParseHtmlText(htmlData));
    }

    public ITableCell Shading(string color)
    {
      if(_TableCell.TableCellProperties==null)
      {
        _TableCell.TableCellProperties = new TableCellProperties();
      }
          // Setting Shading replaces any earlier fill on the cell.
          _TableCell.TableCellProperties.Shading = new Shading
          {
            Fill = color
          };  

      return this;
    }

    public ITableCell Shading(Color color)
    {
      return Shading(GetRGBColor(color));
    }

    /// <summary>
    /// ToArgb returns AARRGGBB; formatted as 8 hex digits and with the first two dropped, this
    /// leaves RRGGBB, so red gives "ffff0000", which becomes "ff0000".
    /// </summary>
    private string GetRGBColor(Color clr)
    {
      // strip the ARGB values from the ToArgb function to get RGB value
      string strColor = clr.ToArgb().ToString("x8");
      return strColor.Substring(2);
    }

    /// <summary>
    /// Converts by enum member name, so each enumTableVerticalAlignmentValues name must also exist
    /// in TableVerticalAlignmentValues.
    /// </summary>
    public ITableCell SetVerticalAlignment(enumTableVerticalAlignmentValues alignValue)
    {
      if(_TableCell.TableCellProperties==null)
      {
        _TableCell.TableCellProperties = new TableCellProperties();
      }
      _TableCell.TableCellProperties.TableCellVerticalAlignment = new TableCellVerticalAlignment()
        {
          Val = (TableVerticalAlignmentValues)Enum.Parse(typeof(TableVerticalAlignmentValues), alignValue.ToString())
        };

      return this;
    }
  }

}
