/*
 * One wizard step asks for the server address. It shows the wizard's ServerUrl, returns the typed
 * text through Server, and enables Next whenever the box holds any text.
 */
using System;
using System.Windows.Forms;
using BravoTia.AgiliProve.ExcelAddin.UI;
using BravoTia.AgiliProve.ExcelAddin;
using log4net;
using MethodInfo = System.Reflection.MethodBase;
using Telsatra.Analyzer.Log;

namespace BravoTia.AgiliProve.ExcelAddin.UI
{	
	[AnalyzeLogging]
	public partial class ucConnect : UserControl
	{
		static ILog _logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
        private DlgImportWizard ImportWizard;

		public ucConnect(DlgImportWizard iw)
		{
			_logger.Trace("<constructor>ucConnect::iw(" + iw.LogParam() + ")");
			InitializeComponent();

            ImportWizard = iw;
            UpdateUIItems();
        }

        public void UpdateUIItems()
        {
			_logger.Trace("UpdateUIItems::");
			// Assigning Text raises TextChanged only when the value changes, which then runs
			// AllowNext. An empty ServerUrl fires nothing and leaves Next as the wizard last set
			// it.
			this.txtServer.Text = ImportWizard.ServerUrl;
        }

        public void InitFocus()
		{
			_logger.Trace("InitFocus::");
			txtServer.Focus();
        }

        public string Server
        {
            get { return txtServer.Text; }
        }

        private void txtServer_TextChanged(object sender, EventArgs e)
        {
			_logger.Trace("txtServer_TextChanged::sender(" + sender.LogParam() +")  e(" + e.LogParam() +")");
			AllowNext();
        }

        private void AllowNext()
        {
			_logger.Trace("AllowNext::");
			// Only the length is checked, so text made only of spaces also enables Next.
			if(this.txtServer.Text.Length > 0)
            {
                ImportWizard.AllowNextButton(true);
            }
            else
            {
                ImportWizard.AllowNextButton(false);
            }
        }
	}
}
