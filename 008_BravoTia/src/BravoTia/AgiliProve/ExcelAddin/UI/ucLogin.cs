/*
 * A login page for the import wizard that prefills user id and password from the wizard and lets
 * it advance only when both fields hold text. Every text change in either box re-evaluates whether
 * the wizard's Next button is enabled.
 */
using Microsoft.Office.Tools.Ribbon;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Windows.Forms;
using BravoTia.AgiliProve.ExcelAddin.Helpers;
using Microsoft.Office.Interop.Excel;
using BravoTia.AgiliProve.ExcelAddin.UI;
using Telsatra.Analyzer.Log;
using Category = Telsatra.Analyzer.Log.AnalyzeLoggingAttribute;
using System.Reflection;

namespace BravoTia.AgiliProve.ExcelAddin.UI {
    [@Category]
    public partial class ucLogin : UserControl {
        private static log4net.ILog _logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);

        private DlgImportWizard             ImportWizard;
        public ucLogin(DlgImportWizard iw) {
            _logger.Trace("<constructor>ucLogin::iw(" + _logger.LogParam(iw) + ")");
            InitializeComponent();
            // Assigned before UpdateUIItems because setting the text boxes can raise TextChanged,
            // whose handler calls into ImportWizard.
            ImportWizard = iw;
            UpdateUIItems();
        }
        public void UpdateUIItems() {
            _logger.Trace("UpdateUIItems::");
            // TextChanged, and so AllowNext, fires only if the value differs from the current
            // text.
            txtUserId.Text = ImportWizard.UserId;
            txtPassword.Text = ImportWizard.Password;
        }
        public void InitFocus() {
            _logger.Trace("InitFocus::");
            txtUserId.Focus();
        }
        private void General_TextChanged(object sender, EventArgs e) {
            _logger.Trace("General_TextChanged::sender(" + _logger.LogParam(sender) + ")  e(" + _logger.LogParam(e) + ")");
            AllowNext();
        }
        private void AllowNext() {
            _logger.Trace("AllowNext::");
            // Length checks only; whitespace counts as text.
            if (txtUserId.Text.Length > 0 && txtPassword.Text.Length > 0) {
                ImportWizard.AllowNextButton(true);
            } else {
                ImportWizard.AllowNextButton(false);
            }
        }
        public string UserId {
            get {
                return txtUserId.Text;
            }
        }
        public string Password {
            get {
                return txtPassword.Text;
            }
        }
    }
}
