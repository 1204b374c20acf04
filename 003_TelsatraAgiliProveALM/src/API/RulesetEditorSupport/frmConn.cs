/*
 * Shows a logon dialog for the connection the caller passes in, pre-filled from saved settings.
 * The embedded logon control raises events that switch the accept button on or off. On accept, the
 * form drops any open link, reconnects to the chosen domain and project in project mode, saves the
 * entered values and closes with OK. The caller keeps the connection object; the form only
 * connects and disconnects it. Cancel disconnects and closes with Cancel.
 */
using System;
using System.Windows.Forms;

using Mercury.TD.Client.Ota.QC9;
using QCConn = Mercury.TD.Client.Ota.QC9.TDConnection;
using Properties = Telsatra.AgiliProve.ALM.Data.Properties;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.Data.Properties;
using Telsatra.Analyzer.Log;
using static Telsatra.Analyzer.Log.Log4NetExtensions;

namespace Telsatra.AgiliProve.ALM.API.RulesetEditorSupport
{
    [AnalyzeLogging()]
    public class frmConn : Form
    {
        private static log4net.ILog _logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
        /// <summary>
        /// Owned by the caller, which reads this same object after the dialog closes, so it must
        /// not be replaced or released here.
        /// </summary>
        private QCConn tdConn = null;
        private IRulesetContext rulesetContext = null;
        /// <summary>
        /// True connects to one domain and project. False stops at a server login, leaving the
        /// connection open at server level.
        /// </summary>
        private bool connectDomainProject = true;

        public frmConn(QCConn tdConn, IRulesetContext rulesetContext, bool ConnectDomainProject = true)
        {
            _logger.Trace($"<constructor>frmConn::tdConn({LogParam(tdConn)})  rulesetContext({LogParam(rulesetContext)})  ConnectDomainProject({LogParam(ConnectDomainProject)})");
            InitializeComponent();
            this.tdConn = tdConn;
            this.rulesetContext = rulesetContext;
            this.connectDomainProject = ConnectDomainProject;
        }

        private void ctlLogon_QCLogonDataUpdated(object sender, QCLogonData e)
        {
            _logger.Trace($"ctlLogon_QCLogonDataUpdated::sender({LogParam(sender)})  e({LogParam(e)})");
            // In project mode the button needs a selected project. In server mode a login alone is
            // enough.
            if (e._bProjectSelected)
            {
                btnUseProject.Enabled = true;
            }
            else
            {
                if (!this.connectDomainProject && e._bLoggedIn)
                    btnUseProject.Enabled = true;
                else
                    btnUseProject.Enabled = false;
            }
        }

        private void frmConn_Load(object sender, EventArgs e)
        {
            _logger.Trace($"frmConn_Load::sender({LogParam(sender)})  e({LogParam(e)})");
            // The control gets the shared connection before its fields are filled, so its logon
            // works on the caller's object.
            ctlLogon.TDConn = tdConn;

            var host = Properties.Settings.Default.Host;
            // An empty saved host falls back to a fixed default URL rather than leaving the field
            // blank.
            if (host.Length > 0)
            {
                ctlLogon.Host = Properties.Settings.Default.Host;
            }
            else
            {
                ctlLogon.Host = @"http://MyProjectServer/qcbin";
            }

            ctlLogon.UserId = Properties.Settings.Default.UserId;
            ctlLogon.Domain = Properties.Settings.Default.Domain;
            ctlLogon.Project = Properties.Settings.Default.Project;
            ctlLogon.ConnectDomainProject = this.connectDomainProject;

            // Server mode uses a shorter form, 280 instead of 400 pixels.
            this.Height = this.connectDomainProject ? 400 : 280;

            // Populate other controls
            chkSaveHist.Checked = Properties.Settings.Default.SaveHist;

            btnUseProject.Text = this.connectDomainProject ? "Use Project" : "Use Server";
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            _logger.Trace($"btnCancel_Click::sender({LogParam(sender)})  e({LogParam(e)})");
            try
            {
                // A failed disconnect is ignored, so Cancel always closes the form.
                tdConn.Disconnect();
            }
            catch
            {
                // if it fails, probably not connected, but we need a way to unlock
            }
            Close();
        }

        private void btnUseProject_Click(object sender, EventArgs e)
        {
            _logger.Trace($"btnUseProject_Click::sender({LogParam(sender)})  e({LogParam(e)})");

            // wait cursor
            this.Cursor = Cursors.WaitCursor;

            try
            {
                // Any current link is dropped first so the connect below starts clean. Errors are
                // ignored because there may be nothing to drop.
                tdConn.Disconnect();
            }
            catch
            {
                // if it fails, probably not connected, but we need a way to unlock
            }

            // connect after user selects domain and project
            if (this.connectDomainProject)
            {
                try
                {
                    tdConn.Connect(ctlLogon.Domain, ctlLogon.Project);
                }
                catch (Exception ex)
                {
                    // Returning here leaves DialogResult unset, so the form stays open and the
                    // user can retry.
                    _logger.Error("Connect to project failed", ex);
                    this.Cursor = Cursors.Default;
                    MessageBox.Show(this, ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }

            //Everything appears successful...
            //Store query values into Settings
            Properties.Settings.Default.Host = ctlLogon.Host;
            // With the Host line above, settings are written only after a connect succeeded, or
            // with no connect at all in server mode.
            Properties.Settings.Default.UserId = ctlLogon.UserId;
            Properties.Settings.Default.Project = ctlLogon.Project;
            Properties.Settings.Default.Domain = ctlLogon.Domain;
            Properties.Settings.Default.SaveHist = chkSaveHist.Checked;
            Properties.Settings.Default.Save();  //Save settings

            // default cursor
            this.Cursor = Cursors.Default;

            // OK tells the caller the connection is ready to use.
            DialogResult = DialogResult.OK;
            Close();
        }

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.chkSaveHist = new System.Windows.Forms.CheckBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnUseProject = new System.Windows.Forms.Button();
            this.ctlLogon = new CtlQCLogon();
            this.SuspendLayout();
            // 
            // chkSaveHist
            // 
            this.chkSaveHist.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.chkSaveHist.AutoSize = true;
            this.chkSaveHist.Location = new System.Drawing.Point(28, 325);
            this.chkSaveHist.Name = "chkSaveHist";
            this.chkSaveHist.Size = new System.Drawing.Size(86, 17);
            this.chkSaveHist.TabIndex = 6;
            this.chkSaveHist.Text = "Save History";
            this.chkSaveHist.UseVisualStyleBackColor = true;
            this.chkSaveHist.Visible = false;
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(485, 323);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(80, 26);
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnUseProject
            // 
            this.btnUseProject.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnUseProject.Enabled = false;
            this.btnUseProject.Location = new System.Drawing.Point(392, 323);
            this.btnUseProject.Name = "btnUseProject";
            this.btnUseProject.Size = new System.Drawing.Size(80, 26);
            this.btnUseProject.TabIndex = 4;
            this.btnUseProject.Text = "Use Project";
            this.btnUseProject.UseVisualStyleBackColor = true;
            this.btnUseProject.Click += new System.EventHandler(this.btnUseProject_Click);
            // 
            // ctlLogon
            // 
            this.ctlLogon.ConnectDomainProject = true;
            this.ctlLogon.Domain = "";
            this.ctlLogon.Host = "http://203.0.113.10/qcbin";
            this.ctlLogon.Location = new System.Drawing.Point(12, 12);
            this.ctlLogon.Name = "ctlLogon";
            this.ctlLogon.Password = "";
            this.ctlLogon.Project = "";
            this.ctlLogon.Size = new System.Drawing.Size(553, 298);
            this.ctlLogon.TabIndex = 7;
            this.ctlLogon.TDConn = null;
            this.ctlLogon.UserId = "";
            this.ctlLogon.QCLogonDataUpdated += new CtlQCLogonDataUpdated(this.ctlLogon_QCLogonDataUpdated);
            // 
            // frmConn
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(577, 361);
            this.Controls.Add(this.chkSaveHist);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnUseProject);
            this.Controls.Add(this.ctlLogon);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmConn";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Connect to Project";
            this.Load += new System.EventHandler(this.frmConn_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// This checkbox is created hidden, yet its value is still loaded on open and saved on
        /// accept.
        /// </summary>
        private System.Windows.Forms.CheckBox chkSaveHist;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnUseProject;
        private CtlQCLogon ctlLogon;
    }
}
