using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Telsatra.Analyzer.Log;
using static Telsatra.Analyzer.Log.Log4NetExtensions;

namespace Telsatra.AgiliProve.ALM.API.RulesetEditorSupport
{
    /// <summary>
    /// Lets the user pick the files to upload to the project named in the title, and whether files
    /// already there are overwritten.
    /// </summary>
    [AnalyzeLogging()]
    public class frmSelectFiles : Form
    {
        private static log4net.ILog _logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
        private readonly ListBox lstFiles = new ListBox { Dock = DockStyle.Fill, SelectionMode = SelectionMode.MultiExtended };
        private readonly CheckBox chkOverwrite = new CheckBox { Text = "Overwrite existing files", Dock = DockStyle.Bottom };

        public frmSelectFiles(string domain, string project)
        {
            _logger.Trace($"<constructor>frmSelectFiles::domain({LogParam(domain)})  project({LogParam(project)})");
            Text = $"Upload files to {domain} / {project}";
            Width = 500; Height = 320; StartPosition = FormStartPosition.CenterScreen;
            var btnAdd = new Button { Text = "Add Files...", Dock = DockStyle.Top };
            btnAdd.Click += (s, e) =>
            {
                using (var ofd = new OpenFileDialog { Multiselect = true })
                    if (ofd.ShowDialog(this) == DialogResult.OK)
                        lstFiles.Items.AddRange(ofd.FileNames.Where(f => !lstFiles.Items.Contains(f)).ToArray());
            };
            var pnlButtons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 32 };
            var btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var btnOK = new Button { Text = "Upload", DialogResult = DialogResult.OK };
            pnlButtons.Controls.AddRange(new Control[] { btnCancel, btnOK });
            Controls.AddRange(new Control[] { lstFiles, btnAdd, chkOverwrite, pnlButtons });
            AcceptButton = btnOK; CancelButton = btnCancel;
        }

        /// <summary>
        /// Shows the dialog; true when the user confirmed with at least one file listed.
        /// </summary>
        public bool GetFileList(out List<string> selectedFiles, out bool isOverwrite)
        {
            _logger.Trace("GetFileList::");
            bool ok = ShowDialog() == DialogResult.OK && lstFiles.Items.Count > 0;
            selectedFiles = lstFiles.Items.Cast<string>().ToList();
            isOverwrite = chkOverwrite.Checked;
            return ok;
        }
    }
}
