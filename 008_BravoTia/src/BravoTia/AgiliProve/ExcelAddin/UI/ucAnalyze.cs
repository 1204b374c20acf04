/*
 * Shows a busy screen while the wizard analyzes the data, then moves the wizard forward or back
 * depending on the result. The constructor calls DoAnalyze at once, so creating this control
 * starts the analysis.
 */
using System;
using System.Windows.Forms;
using System.Threading.Tasks;
using BravoTia.AgiliProve.ExcelAddin.UI;
using BravoTia.AgiliProve.ExcelAddin;
using System.Text;
using log4net;
using MethodInfo = System.Reflection.MethodBase;
using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.ALM.API.Models.ExcelAddin;

namespace BravoTia.AgiliProve.ExcelAddin.UI
{	
	[AnalyzeLogging]
	public partial class ucAnalyze : UserControl
	{
		static ILog _logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
        private DlgImportWizard ImportWizard;

		public ucAnalyze(DlgImportWizard iw)
		{
			_logger.Trace("<constructor>ucAnalyze::iw(" + iw.LogParam() + ")");
			InitializeComponent();

            ImportWizard = iw;
            DoAnalyze();
		}

        /// <summary>
        /// DoAnalyzeData runs on a thread-pool thread, and the await resumes on the UI thread, so
        /// MessageBox, DoNext and DoPrev run there. A null result counts as failure: the text
        /// gathered in sbErrorMessage is shown, then the wizard steps back.
        /// </summary>
        private async void DoAnalyze()
        {
			_logger.Trace("DoAnalyze::");

            StringBuilder sbErrorMessage = new StringBuilder();
            ImportData data = await Task.Run(() =>
                {
                    return this.ImportWizard.DoAnalyzeData(sbErrorMessage);
                });

            if (data != null)
            {
                ImportWizard.DoNext();
            }
            else
            {
                MessageBox.Show(sbErrorMessage.ToString());
                ImportWizard.DoPrev();
            }
        }
	}
}
