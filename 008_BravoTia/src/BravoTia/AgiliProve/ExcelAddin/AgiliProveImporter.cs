/*
 * The ribbon's import button takes the Excel window that hosts the ribbon and hands it to an
 * import wizard. Two helpers read the active sheet's current selection into an import model and
 * serialize it as indented JSON carrying type names. Both take each field label from row 1 of the
 * sheet, in the selected column. One helper turns every selected row into a flat item, while the
 * other groups rows into tests, each with a list of steps.
 */
using Excel = Microsoft.Office.Interop.Excel;
using Microsoft.Office.Tools.Ribbon;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Windows.Forms;
using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.Core.API.Extensions;

namespace BravoTia.AgiliProve.ExcelAddin
{
    [AnalyzeLogging]
    public partial class AgiliProveImporter
    {
        private static log4net.ILog _logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

        private void AgiliProveImporter_Load(object sender, RibbonUIEventArgs e)
        {
            _logger.Trace("AgiliProveImporter_Load::sender(" + sender.LogParam() + ")  e(" + e.LogParam() + ")");

        }

        private void btnImport_Click(object sender, RibbonControlEventArgs e)
        {
            _logger.Trace("btnImport_Click::sender(" + sender.LogParam() + ")  e(" + e.LogParam() + ")");

            // For an Excel ribbon the control's Context is the window the ribbon sits in, so the
            // cast gives the wizard the window the user clicked in.
            var activexWindow = (Excel.Window)e.Control.Context;
            var dlg = new UI.DlgImportWizard(activexWindow);
            dlg.Start();

        }

        /// <summary>
        /// Builds one item per selected row, holding the row number and one field per selected
        /// column, keyed by that column's row-1 label.
        /// </summary>
        private string CollectReqInfo(Excel.Window window)
        {
            _logger.Trace("CollectReqInfo::window(" + window.LogParam() + ")");

            var worksheet = (Excel.Worksheet)window.Application.ActiveSheet;
            Excel.Range _sel = (Excel.Range)window.Application.Selection;

            var importData = new Telsatra.AgiliProve.ALM.API.Models.ExcelAddin.ImportData();

            // Labels are added in column order, one per selected column, which the index lookup
            // below depends on.
            foreach (Excel.Range col in _sel.Columns)
            {
                string fieldLabel = worksheet.Cells[1, col.Column].Text;
                importData.BaseFieldLabels.Add(new Telsatra.AgiliProve.ALM.API.Models.ExcelAddin.FieldLabel { ExcelColumn = col.Column, Name = fieldLabel  });
            }
            

            // Every selected row becomes an item, so a selected row 1 is read as data as well as
            // supplying the labels.
            foreach (Excel.Range row  in _sel.Rows)
            {
               
                
                var newRequirement = new Telsatra.AgiliProve.ALM.API.Models.ExcelAddin.ExcelBaseEntity();

                newRequirement.ExcelRow = row.Row;
                
                foreach (Excel.Range col in _sel.Columns)
                {
                    int colOffset = col.Column;
                    string fieldValue = worksheet.Cells[row.Row, colOffset].Text;
                    // The label is found by the column's offset from the selection's first column.
                    // For a selection starting at column C (3), column E (5) maps to index 5 - 3 =
                    // 2, the third label.
                    newRequirement.Fields.Add(importData.BaseFieldLabels[colOffset - _sel.Column].Name, fieldValue);
                }
                importData.Items.Add(newRequirement);
            }

            // TypeNameHandling.Objects writes a $type entry for each object, so the reader can
            // rebuild the concrete model classes.
            var jsonData = JsonConvert.SerializeObject(importData, Newtonsoft.Json.Formatting.Indented, new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.Objects
            });
            return jsonData;
        }
        /// <summary>
        /// Marks the data as a test import and splits columns by label: labels starting with "S:"
        /// describe steps, and all others describe the test itself.
        /// </summary>
        private string CollectTestInfo(Excel.Window window)
        {
            _logger.Trace("CollectTestInfo::window(" + window.LogParam() + ")");


            var worksheet = (Excel.Worksheet)window.Application.ActiveSheet;
            Excel.Range _sel = (Excel.Range)window.Application.Selection;

            var importData = new Telsatra.AgiliProve.ALM.API.Models.ExcelAddin.ImportData();
            importData.Type = Telsatra.AgiliProve.ALM.API.Models.ExcelAddin.ImportType.Test;

            foreach (Excel.Range col in _sel.Columns)
            {
                string fieldLabel = worksheet.Cells[1, col.Column].Text;
                if (fieldLabel.StartsWith("S:"))
                {
                    // The step label is stored after passing through GetTextAfter("S:").
                    importData.SubEntityFieldLabels.Add(new Telsatra.AgiliProve.ALM.API.Models.ExcelAddin.FieldLabel { ExcelColumn = col.Column, Name = fieldLabel.GetTextAfter("S:") });
                }
                else
                {
                    importData.BaseFieldLabels.Add(new Telsatra.AgiliProve.ALM.API.Models.ExcelAddin.FieldLabel
                    {
                        ExcelColumn = col.Column,
                        Name = fieldLabel
                    });
                }
            }
            // newTest is the test that later rows attach their steps to, and testCreated tells
            // whether the current row continues it.
            Telsatra.AgiliProve.ALM.API.Models.ExcelAddin.ExcelBaseEntity newTest = null;
            bool testCreated = false;
            foreach (Excel.Range row in _sel.Rows)
            {


                // A row starts a new test when any of its test columns has text, and otherwise
                // continues the previous one. The first row always starts a test, since newTest is
                // still null. Example: rows 5 to 7 with test text only in row 5 give one test
                // holding up to three steps.
                if (newTest != null)
                {
                    foreach (var label in importData.BaseFieldLabels)
                    {
                        if (!string.IsNullOrEmpty((string)worksheet.Cells[row.Row, label.ExcelColumn].Text))
                        {
                            testCreated = false;
                        }
                    }
                }

                if (!testCreated)
                {
                    newTest = new Telsatra.AgiliProve.ALM.API.Models.ExcelAddin.ExcelBaseEntity();

                    newTest.ExcelRow = row.Row;

                    foreach (var label in importData.BaseFieldLabels)
                    {
                        int colOffset = label.ExcelColumn;
                        string fieldValue = worksheet.Cells[row.Row, colOffset].Text;
                        newTest.Fields.Add(label.Name, fieldValue);
                    }

                    importData.Items.Add(newTest);

                    testCreated = true;
                }

                var newStep = new Telsatra.AgiliProve.ALM.API.Models.ExcelAddin.ExcelBaseEntity();

                // A step is kept only if at least one of its step cells has text, so rows with
                // empty step columns add no step.
                bool hasStepData = false;
                foreach (var label in importData.SubEntityFieldLabels)
                {
                    int colOffset = label.ExcelColumn;
                    string fieldValue = worksheet.Cells[row.Row, colOffset].Text;
                    newStep.Fields.Add(label.Name, fieldValue);

                    if (!string.IsNullOrEmpty(fieldValue))
                    {
                        hasStepData = true;
                    }
                }

                if (hasStepData)
                {
                    // newTest is set here, because the first row always creates a test.
                    newTest.SubEntities.Add(newStep);
                }

            }
            var jsonData = JsonConvert.SerializeObject(importData, Newtonsoft.Json.Formatting.Indented, new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.Objects,
            });
            return jsonData;
        }
    }
}
