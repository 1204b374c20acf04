/*
 * Reads worksheet content from an Excel window into an ImportData object for a requirement or test
 * import, and shows row-by-row progress on a WinForms label. Each public entry point first reads
 * the header row at fieldLabelRow to sort columns into field label lists by prefix: "S:", "C:",
 * "TRC:", "Attachment" or plain. It then walks the data rows and builds entities from the cells in
 * those label columns. In Sheet mode the labels come from the first selected sheet, and every
 * other selected sheet must repeat them column for column. Requirements give one entity per row
 * that has data. Tests group rows: a row with base field text starts an item, and the "S:" columns
 * of each row become sub-entities of the current item.
 */
using log4net;
using log4net.Core;
using Telsatra.AgiliProve.ALM.API.Models.ExcelAddin;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.Analyzer.Log;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Label = System.Windows.Forms.Label;

namespace BravoTia.AgiliProve.ExcelAddin.Helpers
{
    [AnalyzeLogging]
    public class InfoCollector
    {
        #region Variables

        /// <summary>
        /// Logger named after the full type name of this class, shared by all the static methods.
        /// </summary>
        private static readonly ILog _logger =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);

        #endregion

        #region

        /// <summary>
        /// Labels are collected before data because the data readers take every cell position from
        /// the label lists that CollectLabels fills in. Both steps read the same window, so its
        /// selection must not change between them.
        /// </summary>
        public static ImportData CollectReqInfo(Window window, SelectionType selectionType, int fieldLabelRow, bool fixListCase, Label lblCollectInfo)
        {
            _logger.Trace($"CollectReqInfo::window({window.LogParam()})  selectionType({selectionType.LogParam()})  fieldLabelRow({fieldLabelRow.LogParam()})  fixListCase({fixListCase.LogParam()})  lblCollectInfo({lblCollectInfo.LogParam()})");

            //Local Variables
            var results = new ImportData {Type = ImportType.Requirement, SelectionType = selectionType,  FixListCase = fixListCase};

            //Execute Steps
            CollectLabels(window, results, fieldLabelRow);
            CollectReqData(window, results, lblCollectInfo, fieldLabelRow);

            //Return Value
            return results;
        }

        /// <summary>
        /// Same two-step flow as CollectReqInfo, but the test reader also groups rows into items
        /// and fills sub-entities from the "S:" columns.
        /// </summary>
        public static ImportData CollectTestInfo(Window window, SelectionType selectionType, int fieldLabelRow, bool fixListCase, Label lblCollectInfo)
        {
            _logger.Trace($"CollectTestInfo::window({window.LogParam()})  selectionType({selectionType.LogParam()})  fieldLabelRow({fieldLabelRow.LogParam()})  fixListCase({fixListCase.LogParam()})  lblCollectInfo({lblCollectInfo.LogParam()})");

            //Local Variables
            var results = new ImportData {Type = ImportType.Test, SelectionType = selectionType, FixListCase = fixListCase };

            //Execute Steps
            CollectLabels(window, results, fieldLabelRow);
            CollectTestData(window, results, lblCollectInfo, fieldLabelRow);

            //Return Value
            return results;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Selection mode uses only the active sheet's selection. Sheet mode reads each
        /// selected sheet from its first non-empty data row to its last used cell.
        /// </summary>
        private static void CollectReqData(Window window, ImportData importData, Label lblCollectInfo, int fieldLabelRow)
        {
            _logger.Trace($"CollectReqData::window({window.LogParam()})  importData({importData.LogParam()})  lblCollectInfo({lblCollectInfo.LogParam()})  fieldLabelRow({fieldLabelRow.LogParam()})");


            //Execute Steps
            if (importData.SelectionType == SelectionType.Selection)
            {
                // In selection mode rows are taken exactly as selected, with no skipping of the
                // label row or of blank rows.
                var xlWs = (Worksheet)window.Application.ActiveSheet;
                Range dataRange = window.Application.Selection;

                CollectReqDataSheet(importData, xlWs, "", dataRange, lblCollectInfo);
            }
            else if (importData.SelectionType == SelectionType.Sheet)
            {

                var sheetCount = window.SelectedSheets.Count;

                for (var i = 1; i <= sheetCount; i++)
                {
                    var xlWs = (Worksheet)window.SelectedSheets[i];

                    // The last cell is the bottom-right corner of the sheet's used area, so the
                    // data range spans from column 1 to the last used column and row.
                    var sheetEnd = xlWs.Cells.SpecialCells(XlCellType.xlCellTypeLastCell);

                    // Data can only start below the label row; the loop below moves this down past
                    // blank rows.
                    var rowStart = fieldLabelRow + 1;
                    // Skips empty rows below the label row until column 1 has a value, stopping at
                    // the last used row. A sheet with no value in column 1 below the label row is
                    // skipped. A non-string cell value such as a number is read as its string form.
                    while (rowStart <= sheetEnd.Row && string.IsNullOrEmpty(Convert.ToString((object)(xlWs.Cells[rowStart, 1] as Range).Value)))
                    {
                        rowStart++;
                    }

                    if (rowStart > sheetEnd.Row) continue;

                    var sheetStart = xlWs.Cells[rowStart, 1] as Range;
                    // The range runs from column 1 of the first data row to the last used cell, so
                    // its column count matches the label scan.
                    Range sheetData = xlWs.Range[sheetStart, sheetEnd];

                    // The suffix, for example " < 2 > of < 3 >" plus a line break, is shown after
                    // the sheet name in the progress label.
                    CollectReqDataSheet(importData, xlWs, $" < {i} > of < {sheetCount} >\r\n", sheetData, lblCollectInfo);
                }

            }


        }

        /// <summary>
        /// Turns each row of useRange into one ExcelBaseEntity and adds it to importData.Items, but
        /// only when at least one base or coverage cell in that row has text. Cells are read by the
        /// absolute row of dataRow and the column stored in each label, so the range's own column
        /// offset does not matter. A missing attachment file throws and stops the whole collection.
        /// </summary>
        private static void CollectReqDataSheet(ImportData importData, Worksheet useWorksheet, string sheetCount, Range useRange, Label lblCollectInfo)
        {
            _logger.Trace($"CollectReqDataSheet::importData({importData.LogParam()})  useWorksheet({useWorksheet.LogParam()})  sheetCount({sheetCount.LogParam()})  useRange({useRange.LogParam()})  lblCollectInfo({lblCollectInfo.LogParam()})");

            //Local Variables
            var rowCount = useRange.Rows.Count;
            var currentCount = 0;

            //Execute Steps
            foreach (Range dataRow in useRange.Rows)
            {
                currentCount++;
                // The text has the form "Sheet -> name", then "Collecting data from Row < n > of <
                // count >", where count is the number of rows in this range only.
                lblCollectInfo.Text = GetCollectionDataLabel(useWorksheet.Name + " " + sheetCount, currentCount,
                    rowCount);
                // Refresh repaints the label at once, because this loop runs without returning to
                // the message loop.
                lblCollectInfo.Refresh();

                var hasData = false;
                var entity = new ExcelBaseEntity {
                    ExcelSheetName = useWorksheet.Name,
                    ExcelRow = dataRow.Row
                };
                foreach (var fldLabel in importData.BaseFieldLabels)
                {
                    // Range.Text is the cell's displayed, formatted text, not its underlying
                    // value.
                    var data = (useWorksheet.Cells[dataRow.Row, fldLabel.ExcelColumn] as Range).Text;

                    // A label that ended in "*" stores the HTML conversion of the cell. The plain
                    // text in data is still used for the hasData test below.
                    if (fldLabel.HtmlFormatting)
                    {
                        entity.Fields.Add(fldLabel.Name,
                            (useWorksheet.Cells[dataRow.Row, fldLabel.ExcelColumn] as Range).Covert2Html());
                    }
                    else
                    {
                        // Multi-line plain text is wrapped as HTML, so "a\nb" becomes
                        // "<html><body>a<br/>b</body></html>".
                        if (data.Contains("\n")) data = "<html><body>" + data.Replace("\n", "<br/>") + "</body></html>";
                        entity.Fields.Add(fldLabel.Name, data);
                    }

                    if (data.Length > 0)
                    {
                        hasData = true;
                    }
                }

                // Coverage values are stored as raw text with no HTML handling, but like base
                // fields they count toward hasData.
                foreach (var fldLabel in importData.CoverageFieldLabels)
                {
                    var data = (useWorksheet.Cells[dataRow.Row, fldLabel.ExcelColumn] as Range).Text;

                    entity.CoverageFields.Add(fldLabel.Name, data);

                    if (data.Length > 0)
                    {
                        hasData = true;
                    }
                }

                // TRC values are stored but do not count toward hasData, so a row with only TRC
                // text is dropped.
                foreach (var fldLabel in importData.TRCFieldLabels)
                {
                    var col = fldLabel.ExcelColumn;
                    var data = (useWorksheet.Cells[dataRow.Row, col] as Range).Text;

                    entity.TRCFields.Add(fldLabel.Name, data);
                }

                // The Attachment column holds one file path per line inside the cell. The
                // attachment alone does not make a row count as having data.
                if (importData.AttachmentLabel != null)
                {
                    var rawAttachments = (useWorksheet.Cells[dataRow.Row, importData.AttachmentLabel.ExcelColumn] as Range)
                        .Text;
                    rawAttachments = rawAttachments.Trim();
                    if (rawAttachments.Length > 0)
                    {
                        var attachments = rawAttachments.Split('\n');
                        foreach (var attach in attachments)
                        {
                            var fileName = attach.Trim();
                            // Each path must exist on disk at collection time. The first missing
                            // one throws InvalidAttachmentException and ends the collection with
                            // that row number.
                            if (!File.Exists(fileName))
                            {
                                throw new InvalidAttachmentException($"Attachment < {fileName} > from row {dataRow.Row}");
                            }

                            entity.AttachmentFiles.Add(fileName);

                            // importData.Attachments holds each source path once, compared
                            // case-insensitively, even when many rows or items name the same file.
                            // The entity keeps its own full list.
                            if (0 == importData.Attachments.Where(x => x.SourceFullPath.Equals(fileName, StringComparison.OrdinalIgnoreCase)).Count())
                            {
                                importData.Attachments.Add(new ExcelAttachment()
                                {
                                    FileName = Path.GetFileName(fileName),
                                    SourceFullPath = fileName,
                                    TempFile = ""
                                });
                            }
                        }


                    }

                }


                if (hasData)
                {
                    importData.Items.Add(entity);
                }


            }
        }

        /// <summary>
        /// Chooses the rows to read the same way CollectReqData does: the active sheet's selection
        /// as-is, or each selected sheet from its first non-blank column-1 row below the labels to
        /// its last used cell. The rows are then passed to CollectTestDataSheet.
        /// </summary>
        private static void CollectTestData(Window window, ImportData importData, Label lblCollectInfo, int fieldLabelRow)
        {
            _logger.Trace($"CollectTestData::window({window.LogParam()})  importData({importData.LogParam()})  lblCollectInfo({lblCollectInfo.LogParam()})  fieldLabelRow({fieldLabelRow.LogParam()})");


            //Execute Steps
            if (importData.SelectionType == SelectionType.Selection)
            {
                var xlWs = (Worksheet)window.Application.ActiveSheet;
                Range dataRange = window.Application.Selection;

                CollectTestDataSheet(importData, xlWs, "", dataRange, lblCollectInfo);
            }
            else if (importData.SelectionType == SelectionType.Sheet)
            {
                var sheetCount = window.SelectedSheets.Count;

                for (var i = 1; i <= sheetCount; i++)
                {
                    // SelectedSheets is 1-based, as Excel collections are.
                    var xlWs = (Worksheet)window.SelectedSheets[i];

                    var sheetEnd = xlWs.Cells.SpecialCells(XlCellType.xlCellTypeLastCell);

                    var rowStart = fieldLabelRow + 1;
                    // Same row skip as in CollectReqData, stopping at the last used row. A sheet
                    // with no value in column 1 below the label row is skipped.
                    while (rowStart <= sheetEnd.Row && string.IsNullOrEmpty(Convert.ToString((object)(xlWs.Cells[rowStart, 1] as Range).Value)))
                    {
                        rowStart++;
                    }

                    if (rowStart > sheetEnd.Row) continue;

                    var sheetStart = xlWs.Cells[rowStart, 1] as Range;
                    Range sheetData = xlWs.Range[sheetStart, sheetEnd];

                    CollectTestDataSheet(importData, xlWs, $" < {i} > of < {sheetCount} >\r\n", sheetData, lblCollectInfo);
                }

            }
        }

        /// <summary>
        /// Groups rows into test items. The first row of the range always starts an item, even if
        /// its base cells are blank. After that, any row with text in a base field column starts a
        /// new item, and other rows only add sub-entities to the current one. currentItem is local,
        /// so grouping never carries over from one sheet to the next. For example, rows with base
        /// text B,-,-,B,- give two items, covering rows 1-3 and 4-5.
        /// </summary>
        private static void CollectTestDataSheet(ImportData importData, Worksheet useWorksheet, string sheetCount, Range useRange, Label lblCollectInfo)
        {
            _logger.Trace($"CollectTestDataSheet::importData({importData.LogParam()})  useWorksheet({useWorksheet.LogParam()})  sheetCount({sheetCount.LogParam()})  useRange({useRange.LogParam()})  lblCollectInfo({lblCollectInfo.LogParam()})");

            //Local Variables
            ExcelBaseEntity currentItem = null;
            var newItemAdded = false;
            var rowCount = useRange.Rows.Count;
            var currentCount = 0;

            //Execute Steps
            foreach (Range dataRow in useRange.Rows)
            {
                currentCount++;
                lblCollectInfo.Text = GetCollectionDataLabel(useWorksheet.Name + " " + sheetCount, currentCount, rowCount);
                lblCollectInfo.Refresh();

                // newItemAdded stays true from the previous row unless this row has text in some
                // base field column. If it does, the flag is cleared and a new item is started.
                if (currentItem != null)
                {
                    foreach (var fldLabel in importData.BaseFieldLabels)
                    {
                        if (!string.IsNullOrEmpty((useWorksheet.Cells[dataRow.Row, fldLabel.ExcelColumn] as Range).Text))
                        {
                            newItemAdded = false;
                        }
                    }
                }

                if (!newItemAdded)
                {
                    // The item keeps the sheet name and the row where it starts, so errors and
                    // results can point back to that row.
                    currentItem = new ExcelBaseEntity();
                    currentItem.ExcelSheetName = useWorksheet.Name;
                    currentItem.ExcelRow = dataRow.Row;

                    foreach (var fldLabel in importData.BaseFieldLabels)
                    {
                        var col = fldLabel.ExcelColumn;
                        var data = (useWorksheet.Cells[dataRow.Row, col] as Range).Text;
					
					   if (fldLabel.HtmlFormatting)
                        {
                            currentItem.Fields.Add(fldLabel.Name, (useWorksheet.Cells[dataRow.Row, col] as Range).Covert2Html());
                        }
                        else
                        {
                            if (data.Contains("\n")) data = "<html><body>" + data.Replace("\n", "<br/>") + "</body></html>";
							
                            currentItem.Fields.Add(fldLabel.Name, data);
                        }
                    }

                    // Unlike the requirement reader, coverage values here never decide whether an
                    // item is created.
                    foreach (var fldLabel in importData.CoverageFieldLabels)
                    {
                        var col = fldLabel.ExcelColumn;
                        var data = (useWorksheet.Cells[dataRow.Row, col] as Range).Text;


                        currentItem.CoverageFields.Add(fldLabel.Name, data);
                    }


                    // Attachments belong to the item's first row. Attachment cells on continuation
                    // rows are never read.
                    if (importData.AttachmentLabel != null)
                    {
                        var rawAttachments = (useWorksheet.Cells[dataRow.Row, importData.AttachmentLabel.ExcelColumn] as Range)
                            .Text;
                        rawAttachments = rawAttachments.Trim();
                        if (rawAttachments.Length > 0)
                        {
                            var attachments = rawAttachments.Split('\n');
                            foreach (var file in attachments)
                            {
                                var fileName = file.Trim();
                                if (!File.Exists(fileName))
                                {
                                    throw new InvalidAttachmentException($"Attachment < {fileName} > from row {dataRow.Row}");
                                }

                                currentItem.AttachmentFiles.Add(fileName);

                                if (0 == importData.Attachments.Where(x => x.SourceFullPath.Equals(fileName, StringComparison.OrdinalIgnoreCase)).Count())
                                {
                                    importData.Attachments.Add(new ExcelAttachment()
                                    {
                                        FileName = Path.GetFileName(fileName),
                                        SourceFullPath = fileName,
                                        TempFile = ""
                                    });
                                }


                            }


                        }

                    }

                    // The item is added to the list right away. Sub-entities added later go onto
                    // this same object, so they show up in importData.Items too.
                    importData.Items.Add(currentItem);

                    newItemAdded = true;
                }

                // Every row, including the item's first row, can give a sub-entity built from the
                // "S:" columns.
                var subEntity = new ExcelBaseEntity();
                subEntity.ExcelSheetName = useWorksheet.Name;
                subEntity.ExcelRow = dataRow.Row;

                var hasData = false;
                foreach (var fldLabel in importData.SubEntityFieldLabels)
                {
                    var col = fldLabel.ExcelColumn;
                    var data = (useWorksheet.Cells[dataRow.Row, col] as Range).Text;

                    if (fldLabel.HtmlFormatting)
                    {
                        subEntity.Fields.Add(fldLabel.Name,
                            (useWorksheet.Cells[dataRow.Row, col] as Range).Covert2Html());
                    }
                    else
                    {
                        if (data.Contains("\n")) data = "<html><body>" + data.Replace("\n", "<br/>") + "</body></html>";
                        subEntity.Fields.Add(fldLabel.Name, data);
                    }

                    // Only "S:" column text decides whether this row adds a sub-entity. For an
                    // HTML-formatted column the raw text is tested, not the converted value.
                    if (!string.IsNullOrEmpty(data))
                    {
                        hasData = true;
                    }
                }

                if (hasData)
                {
                    currentItem.SubEntities.Add(subEntity);
                }
            }

        }

        /// <summary>
        /// Builds the two-line progress text; sheetName already carries any " &lt; i &gt; of &lt; n
        /// &gt;" suffix.
        /// </summary>
        private static string GetCollectionDataLabel(string sheetName, int current, int count)
        {
            _logger.Trace($"GetCollectionDataLabel::sheetName({sheetName.LogParam()})  current({current.LogParam()})  count({count.LogParam()})");

            return $"Sheet -> {sheetName}\r\n   Collecting data from Row < {current} > of < {count} >";
        }

        /// <summary>
        /// Fills the label lists from the first source: the active sheet's selection, or the first
        /// selected sheet. In Sheet mode it then checks that every other selected sheet has
        /// identical labels in the same column positions.
        /// </summary>
        private static void CollectLabels(Window window, ImportData importData, int fieldLabelRow)
        {
            _logger.Trace($"CollectLabels::window({window.LogParam()})  importData({importData.LogParam()})  fieldLabelRow({fieldLabelRow.LogParam()})");


            //Local Variables
            Worksheet xlWs;
            Range dataRange;
            List<string> rawLabels;

            //Execute Steps
            if (importData.SelectionType == SelectionType.Selection)
            {
                xlWs = (Worksheet)window.Application.ActiveSheet;
                dataRange = window.Application.Selection;
            }
            else
            {
                xlWs = (Worksheet)window.SelectedSheets[1];
                var sheetEnd = xlWs.Cells.SpecialCells(XlCellType.xlCellTypeLastCell);
                // Only the columns of this range matter here, since label text is always read from
                // fieldLabelRow. Starting at row 2 just gives a range that spans column 1 to the
                // last used column.
                var sheetStart = xlWs.Cells[2, 1] as Range;
                dataRange = xlWs.Range[sheetStart, sheetEnd];
            }


            rawLabels = new List<string>();
            // rawLabels records every column's label text in order, including blanks, as the
            // reference that later sheets are compared against.
            CollectLabelSheet(xlWs, dataRange, importData, rawLabels, fieldLabelRow);
            if (importData.SelectionType == SelectionType.Sheet)
            {
                var sheetCount = window.SelectedSheets.Count;
                for (var i = 2; i <= sheetCount; i++)
                {
                    xlWs = (Worksheet)window.SelectedSheets[i];
                    var sheetEnd = xlWs.Cells.SpecialCells(XlCellType.xlCellTypeLastCell);
                    var sheetStart = xlWs.Cells[2, 1] as Range;
                    dataRange = xlWs.Range[sheetStart, sheetEnd];

                    VerifyLabelSheet(xlWs, dataRange, importData, rawLabels, fieldLabelRow);
                }
            }
        }

        /// <summary>
        /// Sorts each column's trimmed header text at fieldLabelRow into a label list by prefix,
        /// checked in this order: "S:" sub-entity fields, "C:" coverage, "TRC:", a case-insensitive
        /// "Attachment", and otherwise a base field. Blank headers add no field but still take a
        /// place in rawLabels. A repeated name within the same list throws DuplicateFieldException
        /// that names the column letter. The same name in two different lists is allowed.
        /// </summary>
        private static void CollectLabelSheet(Worksheet worksheet, Range useRange, ImportData importData,
            List<string> rawLabels, int fieldLabelRow)
        {
            _logger.Trace($"CollectLabelSheet::worksheet({worksheet.LogParam()})  useRange({useRange.LogParam()})  importData({importData.LogParam()})  rawLabels({rawLabels.LogParam()})  fieldLabelRow({fieldLabelRow.LogParam()})");

            // The loop variable is a column range despite its name; only its Column number is
            // used.
            foreach (Range row in useRange.Columns)
            {
                var label = ((Range)worksheet.Cells[fieldLabelRow, row.Column]).Text.ToString().Trim();
                rawLabels.Add(label);

                if (label.Length > 0)
                {
                    if (label.StartsWith("S:"))
                    {
                        var fldLabel = new FieldLabel() { ExcelColumn = row.Column, Name = label.GetTextAfter("S:")};
                        // A trailing "*" is removed from the name and turns on HTML formatting, so
                        // "S:Step*" gives the field "Step" read through Covert2Html.
                        if (fldLabel.Name.EndsWith("*"))
                        {
                            fldLabel.Name = fldLabel.Name.Substring(0, fldLabel.Name.Length - 1);
                            fldLabel.HtmlFormatting = true;
                        }
                        
  
                        // The duplicate check compares the name after the "*" is removed, and the
                        // comparison is case-sensitive.
                        if (importData.SubEntityFieldLabels.Count(m => m.Name.Equals(fldLabel.Name)) > 0)
                        {
                            throw new DuplicateFieldException($"Column <{GetExcelColumnName(row.Column)}> is a duplicate name: {label}");
                        }

                        importData.SubEntityFieldLabels.Add(fldLabel);
                    }
                    else if (label.StartsWith("C:"))
                    {
                        var name = label.GetTextAfter("C:");
                        if (importData.CoverageFieldLabels.Count(m => m.Name.Equals(name)) > 0)
                        {
                            throw new DuplicateFieldException($"Column <{GetExcelColumnName(row.Column)}> is a duplicate name: {label}");
                        }

                        importData.CoverageFieldLabels.Add(new FieldLabel() {ExcelColumn = row.Column, Name = label.GetTextAfter("C:")});
                    }
                    else if (label.StartsWith("TRC:"))
                    {
                        var name = label.GetTextAfter("TRC:");
                        if (importData.TRCFieldLabels.Count(m => m.Name.Equals(name)) > 0)
                        {
                            throw new DuplicateFieldException($"Column <{GetExcelColumnName(row.Column)}> is a duplicate name: {label}");
                        }

                        importData.TRCFieldLabels.Add(new FieldLabel() { ExcelColumn = row.Column, Name = label.GetTextAfter("TRC:") });
                    }
                    else if (label.Equals("Attachment", StringComparison.OrdinalIgnoreCase))
                    {
                        // A later Attachment column replaces an earlier one instead of raising a
                        // duplicate error.
                        importData.AttachmentLabel = new FieldLabel() { ExcelColumn = row.Column, Name = label, HtmlFormatting = false };
                    }
                    else
                    {
                        var fldLabel = new FieldLabel() { ExcelColumn = row.Column, Name = label };
                        // Base fields follow the same "*" rule as "S:" fields.
                        if (fldLabel.Name.EndsWith("*"))
                        {
                            fldLabel.Name = fldLabel.Name.Substring(0, fldLabel.Name.Length - 1);
                            fldLabel.HtmlFormatting = true;
                        }
                        if (importData.BaseFieldLabels.Count(m => m.Name.Equals(fldLabel.Name)) > 0)
                        {
                            throw new DuplicateFieldException($"Column <{GetExcelColumnName(row.Column)}> is a duplicate name: {label}");
                        }

                        importData.BaseFieldLabels.Add(fldLabel);
                    }
                }
            }


        }

        /// <summary>
        /// Compares each column's trimmed header on a later sheet with the entry at the same
        /// position in rawLabels from the first sheet. The match is exact and case-sensitive. The
        /// first mismatch throws SheetLabelFieldException, which shows the sheet name, column
        /// number, expected text and found text.
        /// </summary>
        private static void VerifyLabelSheet(Worksheet worksheet, Range useRange, ImportData importData,
            List<string> rawLabels, int fieldLabelRow)
        {
            _logger.Trace($"VerifyLabelSheet::worksheet({worksheet.LogParam()})  useRange({useRange.LogParam()})  importData({importData.LogParam()})  rawLabels({rawLabels.LogParam()})  fieldLabelRow({fieldLabelRow.LogParam()})");

            var rawLabelCount = 0;
            foreach (Range row in useRange.Columns)
            {
                var label = ((Range)worksheet.Cells[fieldLabelRow, row.Column]).Text.ToString().Trim();

                if (!rawLabels[rawLabelCount].Equals(label))
                {
                    throw new SheetLabelFieldException(
                        $"Field Label Error: \r\n    Sheet[{worksheet.Name}] ->\r\n      Expected [{row.Column}]:[{rawLabels[rawLabelCount]}]\r\n      Got [{label}]");

                }

                rawLabelCount++;

            }
        }

        /// <summary>
        /// Turns a 1-based column number into its Excel letters with a base-26 system that has no
        /// zero digit. Example: 28 gives modulo (27 % 26) = 1, so 'B', and dividend (28 - 1) / 26 =
        /// 1. Then modulo 0 gives 'A', so the result is "AB". Zero or a negative number gives an
        /// empty string.
        /// </summary>
        private static string GetExcelColumnName(int columnNumber)
        {
            _logger.Trace($"GetExcelColumnName::columnNumber({columnNumber.LogParam()})");


            var dividend = columnNumber;
            var columnName = string.Empty;

            while (dividend > 0)
            {
                var modulo = (dividend - 1) % 26;
                // 65 is 'A', so modulo values 0 to 25 map to 'A' to 'Z', and each new letter is
                // added on the left.
                columnName = Convert.ToChar(65 + modulo) + columnName;
                dividend = (int)((dividend - modulo) / 26);
            }

            //Return Value
            return columnName;
        }

        #endregion
    }
}
