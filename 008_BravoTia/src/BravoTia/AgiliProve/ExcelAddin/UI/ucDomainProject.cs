/*
 * Two linked drop-downs pick a domain and a project from ImportWizard.DomainProjectList,
 * preselecting the wizard's DomainName and ProjectName. UpdateUIItems fills the domains. A domain
 * selection, by code or by the user, raises SelectedIndexChanged, which refills the projects for
 * that domain.
 */
using System;
using System.Windows.Forms;
using System.Linq;
using BravoTia.AgiliProve.ExcelAddin.UI;
using BravoTia.AgiliProve.ExcelAddin;
using log4net;
using MethodInfo = System.Reflection.MethodBase;
using Telsatra.Analyzer.Log;

namespace BravoTia.AgiliProve.ExcelAddin.UI
{	
	[AnalyzeLogging]
	public partial class ucDomainProject : UserControl
	{
		static ILog _logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
        private DlgImportWizard ImportWizard;

		public ucDomainProject(DlgImportWizard iw)
		{
			_logger.Trace("<constructor>ucDomainProject::iw(" + iw.LogParam() + ")");
			InitializeComponent();

            ImportWizard = iw;
            UpdateUIItems();
        }

        public void UpdateUIItems()
        {
			_logger.Trace("UpdateUIItems::");
			cboDomain.Items.Clear();
            cboProject.Items.Clear();

            // Each domain appears once however many projects it has; e.g. pairs (A,p1), (A,p2),
            // (B,p3) give the domains A and B.
            var distinctDomains = ImportWizard.DomainProjectList.Select(x => x.Domain).Distinct();
            foreach(var item in distinctDomains)
            {
                int i = this.cboDomain.Items.Add(item);
                if(item.Equals(ImportWizard.DomainName))
                {
                    // Setting SelectedIndex fires cboDomain_SelectedIndexChanged right here, which
                    // fills the projects. If no domain matches, nothing is selected and the
                    // project list stays empty.
                    cboDomain.SelectedIndex = i;
                }
            }
        }

        public void InitFocus()
		{
			_logger.Trace("InitFocus::");
			cboDomain.Focus();
        }

        private void cboDomain_SelectedIndexChanged(object sender, EventArgs e)
        {
			_logger.Trace("cboDomain_SelectedIndexChanged::sender(" + sender.LogParam() +")  e(" + e.LogParam() +")");
			cboProject.Items.Clear();
            string selectedDomain = cboDomain.SelectedItem.ToString();
            // Matching uses case-sensitive string Equals; for domain A in the example above the
            // projects are p1 and p2.
            foreach(var item in ImportWizard.DomainProjectList.Where(x => x.Domain.Equals(selectedDomain)))
            {
                int i = this.cboProject.Items.Add(item.Project);
                if(item.Project.Equals(ImportWizard.ProjectName))
                {
                    cboProject.SelectedIndex = i;
                }
            }
        }

        /// <summary>
        /// Read this only while a domain is selected; SelectedItem is null otherwise, and the same
        /// holds for ProjectName.
        /// </summary>
        public string DomainName
        {
            get { return cboDomain.SelectedItem.ToString(); }
        }

        public string ProjectName
        {
            get { return cboProject.SelectedItem.ToString(); }
        }
	}
}
