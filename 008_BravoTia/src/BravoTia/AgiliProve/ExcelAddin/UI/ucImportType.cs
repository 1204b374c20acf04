/*
 * A wizard page where the user chooses requirements or tests, the field label row, sheet or range
 * selection and whether list item case is fixed; the public getters expose those choices straight
 * from the controls. The constructor sets the default selection type from the current Excel
 * selection, shows only the radio buttons whose module names appear in the modules string, then
 * copies the wizard's saved state in through UpdateUIItems. A hidden Get Info button, shown by
 * holding Ctrl+Shift, runs the info collector directly and puts its result on the clipboard as
 * JSON.
 */
using System;
using System.Windows.Forms;
using Newtonsoft.Json;
using BravoTia.AgiliProve.ExcelAddin.UI;
using BravoTia.AgiliProve.ExcelAddin.Helpers;
using Telsatra.AgiliProve.ALM.API.Models.ExcelAddin;
using Telsatra.Analyzer.Log;
using Microsoft.Office.Interop.Excel;
using Category = Telsatra.Analyzer.Log.AnalyzeLoggingAttribute;
using System.Reflection;

namespace BravoTia.AgiliProve.ExcelAddin.UI {
    [Category]
    public partial class ucImportType : UserControl {
        private static log4net.ILog _logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);

        private DlgImportWizard                     ImportWizard;
        public ucImportType(DlgImportWizard iw, string modules) {
            _logger.Trace("<constructor>ucImportType::iw(" + _logger.LogParam(iw) + ")  modules(" + _logger.LogParam(modules) + ")");
            InitializeComponent();
            // ModifierKeys is read at construction time, so Ctrl+Shift must already be held when
            // the page is created for the button to start visible.
            if ((ModifierKeys & Keys.Shift) == Keys.Shift &&
                (ModifierKeys & Keys.Control) == Keys.Control
                ) {
                btnGetInfo.Visible = true;
            }
            // With a group of sheets selected, whole-sheet mode is used no matter what cells are
            // selected.
            if (iw.ExcelWindow.SelectedSheets.Count > 1) {      // Resolve selection between group of sheets
                    cboType.SelectedIndex = 0;
            } else {
                // Range mode is picked only when the active sheet is a Worksheet and its selection
                // is a Range of more than one cell; a single cell, a non-Range selection or a
                // non-Worksheet sheet (the ?. gives null, so the pattern fails) falls back to
                // Sheet.
                if ((iw.ExcelWindow.ActiveSheet as Worksheet)?.Application.Selection is Microsoft.Office.Interop.Excel.Range xlRange &&
                    xlRange.Cells.Count > 1) {
                    cboType.SelectedIndex = 1;
                } else {
                    cboType.SelectedIndex = 0;
                }
            }

            // A case-sensitive substring match, so for example "Requirement,Test" shows both
            // buttons; modules must not be null.
            if (modules.Contains("Requirement")) {
                rbRequirement.Visible = true;
                rbRequirement.Enabled = true;
            } else {
                rbRequirement.Visible = false;
                rbRequirement.Enabled = false;
            }
            if (modules.Contains("Test")) {
                rbTests.Visible = true;
                rbTests.Enabled = true;
            } else {
                rbTests.Visible = false;
                rbTests.Enabled = false;
            }
            // Must be set before UpdateUIItems, which reads ImportWizard.
            ImportWizard = iw;
            UpdateUIItems();
        }
        public void UpdateUIItems() {
            _logger.Trace("UpdateUIItems::");
            // If neither branch applies, the designer default (rbRequirement checked) is left as
            // it is.
            if (ImportWizard.ImportType == ImportType.Requirement  && rbRequirement.Visible) {
                rbRequirement.Checked = true;
            } else if (rbTests.Visible) {
                rbTests.Checked = true;
            }
            txtFieldLabelRow.Text = ImportWizard.FieldLabelRow.ToString();
        }
        public void InitFocus() {
            _logger.Trace("InitFocus::");
        }
        public int FieldLabelRow {
            get {
                int     flr = 1;
                // TryParse writes 0 on failure, so the starting 1 does not survive: "abc" gives 0,
                // while "3" gives 3.
                Int32.TryParse(txtFieldLabelRow.Text, out flr);
                return flr;
            }
        }
        public ImportType ImportType {
            get {
                // Test only when its button is checked; every other state, including both buttons
                // hidden, reports Requirement.
                if (rbTests.Checked)
                    return ImportType.Test;
                return ImportType.Requirement;
            }
        }
        public SelectionType SelectionType {
            get {
                // Index 0 is Sheet; any other index, including -1 with nothing selected, maps to
                // Selection.
                if (cboType.SelectedIndex == 0)
                    return SelectionType.Sheet;
                else
                    return SelectionType.Selection;
            }
        }
        public bool FixListCase {
            get {
                return chkFixListCase.Checked;
            }
        }
        public System.Windows.Forms.Label SetupCollectInfo() {
            _logger.Trace("SetupCollectInfo::");
            // The designer places the panel at x 446, to the right of the 580-wide control; moving
            // it to 20,20 brings it into view over the other inputs.
            pnlCollectInfo.Left = 20;
            pnlCollectInfo.Top = 20;
            pnlCollectInfo.Visible = true;
            return lblCollectInfo;
        }
        public void ClearCollectInfo() {
            _logger.Trace("ClearCollectInfo::");
            pnlCollectInfo.Visible = false;
        }
        /// <summary>
        /// Only reachable when the Ctrl+Shift-revealed button is visible.
        /// </summary>
        private void btnGetInfo_Click(object sender, EventArgs e) {
            _logger.Trace("btnGetInfo_Click::sender(" + _logger.LogParam(sender) + ")  e(" + _logger.LogParam(e) + ")");
            switch (ImportType) {
                case ImportType.Requirement: {
                        ImportData      reqImportData = null;
                        try {
                            // SetupCollectInfo runs while the arguments are evaluated, so the
                            // panel is visible during collection; the catch handlers here return
                            // without hiding it.
                            reqImportData = InfoCollector.CollectReqInfo(ImportWizard.ExcelWindow, SelectionType, FieldLabelRow, chkFixListCase.Checked, SetupCollectInfo());
                            ClearCollectInfo();
                        } catch (DuplicateFieldException ex) {
                            MessageBox.Show(ex.Message, "Error with Selected Data", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        } catch (InvalidAttachmentException ex) {
                            MessageBox.Show(ex.Message, "Error with Selected Data", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }
                        // TypeNameHandling.Auto writes $type entries wherever a runtime type
                        // differs from its declared type.
                        Clipboard.SetText(JsonConvert.SerializeObject(reqImportData, Newtonsoft.Json.Formatting.Indented,
                            new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto }));
                    }
                    break;
                case ImportType.Test: {
                        ImportData      tstImportData = null;
                        try {
                            tstImportData = InfoCollector.CollectTestInfo(ImportWizard.ExcelWindow, SelectionType, FieldLabelRow, chkFixListCase.Checked, SetupCollectInfo());
                            ClearCollectInfo();
                        } catch (DuplicateFieldException ex) {
                            MessageBox.Show(ex.Message, "Error with Selected Data", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        } catch (InvalidAttachmentException ex) {
                            MessageBox.Show(ex.Message, "Error with Selected Data", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        } catch (SheetLabelFieldException ex) {
                            MessageBox.Show(ex.Message, "Error with Label Rows", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            ClearCollectInfo();
                            Refresh();
                            return;
                        } catch (Exception ex) {
                            MessageBox.Show(ex.Message, "Unknown Exception", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }
                        Clipboard.SetText(JsonConvert.SerializeObject(tstImportData, Newtonsoft.Json.Formatting.Indented,
                            new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto }));
                    }
                    break;
            }
        }

        private void ucImportType_Click(object sender, EventArgs e) {
            _logger.Trace("ucImportType_Click::sender(" + _logger.LogParam(sender) + ")  e(" + _logger.LogParam(e) + ")");
            // Ctrl+Shift clicks on the control's background toggle the button.
            if ((ModifierKeys & Keys.Shift) == Keys.Shift &&
                (ModifierKeys & Keys.Control) == Keys.Control
                ) {
                btnGetInfo.Visible = !btnGetInfo.Visible;
            }
        }
    }
}
