/*
 * A progress page that starts the wizard's data processing as soon as it is built, shows a
 * throbber while it runs, and then moves the wizard forward or back depending on the result.
 */
using Microsoft.Office.Tools.Ribbon;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Windows.Forms;
using BravoTia.AgiliProve.ExcelAddin.Helpers;
using Microsoft.Office.Interop.Excel;
using BravoTia.AgiliProve.ExcelAddin.UI;
using System.Threading.Tasks;
using Telsatra.AgiliProve.ALM.API.Models.ExcelAddin;
using Telsatra.Analyzer.Log;
using System.Text;
using Category = Telsatra.Analyzer.Log.AnalyzeLoggingAttribute;
using System.Reflection;

namespace BravoTia.AgiliProve.ExcelAddin.UI {
    [@Category]
    public partial class ucProcess : UserControl {
        private static log4net.ILog _logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);

        private DlgImportWizard             ImportWizard;
        public ucProcess(DlgImportWizard iw) {
            _logger.Trace("<constructor>ucProcess::iw(" + _logger.LogParam(iw) + ")");
            InitializeComponent();
            ImportWizard = iw;
            DoProcess();
        }
        /// <summary>
        /// async void is started from the constructor, so the continuation after await resumes on
        /// the UI thread and may touch the wizard and show dialogs.
        /// </summary>
        private async void DoProcess() {
            _logger.Trace("DoProcess::");
            StringBuilder       sbErrorMessage = new StringBuilder();
            // DoProcessData runs on a thread-pool thread and reports failures by appending to
            // sbErrorMessage, which is read here only after the await completes.
            var d = await Task<ImportData>.Run(() => {
                return ImportWizard.DoProcessData(sbErrorMessage);
            });
            // A null result means failure: the collected error text is shown and the wizard
            // returns to the previous page.
            if (d != null) {
                ImportWizard.DoNext();
            } else {
                MessageBox.Show(sbErrorMessage.ToString());
                ImportWizard.DoPrev();
            }
        }
    }
}
