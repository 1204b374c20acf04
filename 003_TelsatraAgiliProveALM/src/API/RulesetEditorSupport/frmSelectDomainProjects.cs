using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Telsatra.Analyzer.Log;
using static Telsatra.Analyzer.Log.Log4NetExtensions;

namespace Telsatra.AgiliProve.ALM.API.RulesetEditorSupport
{
    /// <summary>
    /// Lets the user tick any number of "Domain / Project" entries.
    /// </summary>
    [AnalyzeLogging()]
    public class frmSelectDomainProjects : Form
    {
        private static log4net.ILog _logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
        private readonly CheckedListBox lstProjects = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };

        public frmSelectDomainProjects()
        {
            Text = "Select Projects";
            Width = 400; Height = 400; StartPosition = FormStartPosition.CenterScreen;
            var pnlButtons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 32 };
            var btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var btnOK = new Button { Text = "OK", DialogResult = DialogResult.OK };
            pnlButtons.Controls.AddRange(new Control[] { btnCancel, btnOK });
            Controls.AddRange(new Control[] { lstProjects, pnlButtons });
            AcceptButton = btnOK; CancelButton = btnCancel;
        }

        /// <summary>
        /// Shows the projects and returns those ticked; none when the dialog is cancelled.
        /// </summary>
        public List<string> showDialog(List<string> projectList)
        {
            _logger.Trace($"showDialog::projectList({LogParam(projectList)})");
            lstProjects.Items.Clear();
            lstProjects.Items.AddRange(projectList.ToArray());
            if (ShowDialog() != DialogResult.OK) return new List<string>();
            return lstProjects.CheckedItems.Cast<string>().ToList();
        }
    }
}
