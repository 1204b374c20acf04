/*
 * Runs a step-by-step Excel import wizard: it connects to a server, logs in, picks a domain and
 * project, reads the selected sheet data as requirements or tests, and then hands that data to the
 * server for analysis and processing. One step control at a time sits at (101,1), and
 * ucCurrentType records which step it is. Next and Back switch on that value, dispose the current
 * control and build the neighbouring one, and each step control is constructed with the form
 * itself. Choices made at each step are kept on the form and saved to settings for the next Start.
 * The single HttpRestService carries the session from step to step, and closing the form logs out
 * from any step past Connect.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Reflection;
using Telsatra.AgiliProve.ALM.API.Models.ExcelAddin;
using BravoTia.AgiliProve.ExcelAddin.Helpers;
using Newtonsoft.Json;
using Microsoft.Office.Interop.Excel;
using BravoTia.AgiliProve.ExcelAddin.Rest;
using Telsatra.AgiliProve.ALM.Data.Interfaces.SApiHelper;
using Telsatra.Analyzer.Log;

namespace BravoTia.AgiliProve.ExcelAddin.UI
{
    [AnalyzeLogging]
    public partial class DlgImportWizard : Form
    {
        /// <summary>
        /// One logger for the whole class, named after the declaring type's full name; every method
        /// traces its entry and arguments through it.
        /// </summary>
        private static ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);

        #region Properties

        /// <summary>
        /// Worksheet window the collectors read from; set only in the constructor.
        /// </summary>
        public Window ExcelWindow;
        /// <summary>
        /// The connection values start empty, are loaded from saved settings in Start, and are
        /// overwritten only when the matching step succeeds; Password is neither loaded nor saved
        /// here.
        /// </summary>
        public string ServerUrl { get; set; }  = "";
        public string UserId { get; set; } = "";
        public string Password { get; set; } = "";
        public string DomainName { get; set; } = "";
        public string ProjectName { get; set; } = "";
        /// <summary>
        /// Falls back to Requirement in Start when no import type has been saved yet.
        /// </summary>
        public ImportType ImportType { get; set; }
        public int FieldLabelRow { get; set; }
        public SelectionType SelectionType { get; set; }
        /// <summary>
        /// Holds the sheet data built at the import-type step, and is then replaced by whatever
        /// DoAnalyzeData and DoProcessData get back, so it always holds the output of the latest
        /// stage.
        /// </summary>
        public ImportData AnalyzeData { get; set; }
        /// <summary>
        /// The only step control hosted at a time; every transition removes and disposes it before
        /// creating the next one.
        /// </summary>
        private UserControl ucCurrent;
        /// <summary>
        /// Must be changed together with ucCurrent, because Next, Back and FormClosing all decide
        /// what to do from this value alone.
        /// </summary>
        private enumCurrentControl ucCurrentType;
        /// <summary>
        /// Steps in forward order; None is the field's default value before Start assigns Connect.
        /// </summary>
        private enum enumCurrentControl
        {
            None,
            Connect,
            Login,
            DomainProject,
            ImportType,
            Analyze,
            AnalyzeResults,
            Process,
            ProcessResults
        }
        /// <summary>
        /// Rebuilt as a new list after each successful login, so logging in again replaces the
        /// earlier entries.
        /// </summary>
        public List<IDomainProject> DomainProjectList;
        /// <summary>
        /// Rights string from the service after a domain and project connect; every new
        /// ucImportType receives it, and an empty value stops the wizard from going further.
        /// </summary>
        private string Modules = "";
        /// <summary>
        /// One service per dialog, holding the server session that later steps rely on.
        /// </summary>
        private HttpRestService Service = new HttpRestService();

        #endregion

        #region Constructors

        public DlgImportWizard(Microsoft.Office.Interop.Excel.Window excelWindow)
        {
            _logger.Trace($"<constructor>DlgImportWizard::excelWindow({Log4NetExtensions.LogParam(excelWindow)})");

            InitializeComponent();
            lblVersion.Text = $"v {Assembly.GetExecutingAssembly().GetName().Version.ToString()}";
            ExcelWindow = excelWindow;
        }

        #endregion

        #region Dialog Start

        /// <summary>
        /// Must be called after construction: it loads saved choices, puts up the Connect step and
        /// then blocks in ShowDialog until the wizard closes.
        /// </summary>
        public void Start()
        {
            _logger.Trace($"Start::");

            ServerUrl = Properties.Settings.Default.ServerUrl;
            UserId = Properties.Settings.Default.UserId;
            DomainName = Properties.Settings.Default.DomainName;
            ProjectName = Properties.Settings.Default.ProjectName;
            // The saved text was written with Enum.GetName in Next, so Enum.Parse reads back the
            // same ImportType member; text that names no member makes Enum.Parse throw.
            string importTypeString = Properties.Settings.Default.ImportType;
            if (!string.IsNullOrEmpty(importTypeString))
            {
                ImportType = (ImportType)Enum.Parse(typeof(ImportType), importTypeString);
            }
            else
            {
                ImportType = ImportType.Requirement;
            }
            FieldLabelRow = Properties.Settings.Default.FieldLabelRow;

            // Placed at x 101, just right of the 102-pixel-wide picture box that spans the left
            // edge.
            ucCurrent = new ucConnect(this);
            ucCurrentType = enumCurrentControl.Connect;
            Controls.Add(ucCurrent);
            ucCurrent.Location = new System.Drawing.Point(101, 1);
            ucCurrent.Visible = true;

            ShowDialog();
        }

        #endregion

        #region Button Handlers

        /// <summary>
        /// Checks and commits the current step, then swaps in the next control; when a server call
        /// or data check fails, it shows the message and leaves the current step in place.
        /// </summary>
        private void btnNext_Click(object sender, EventArgs e)
        {
            _logger.Trace($"btnNext_Click::sender({Log4NetExtensions.LogParam(sender)})  e({Log4NetExtensions.LogParam(e)})");

            try
            {
                // The finally block restores the cursor and focuses whichever control is current
                // afterwards, even if the step did not change.
                Cursor.Current = Cursors.WaitCursor;
                switch (ucCurrentType)
                {
                    case enumCurrentControl.Connect:
                        string server = ((ucConnect)ucCurrent).Server;
                        if (server.EndsWith("/"))
                        {
                            server = server.Substring(0, server.Length - 1);
                        }
                        if (!server.ToLower().StartsWith("http") && !server.ToLower().StartsWith("https"))
                        {
                            server = $"http://{server}";
                        }
                        ServerUrl = server;
                        StringBuilder errorMessage = new StringBuilder();
                        string version = "";
                        // Ping returns the server version through out and any error text through
                        // the builder; the version is appended to the label whether or not the
                        // ping succeeds, and Back from Login rebuilds the label from the assembly
                        // version.
                        bool pinged = Service.Ping(server, errorMessage, out version);
                        lblVersion.Text += $"   {version}";
                        if (pinged)
                        {
                            // Only an address that answered the ping is saved for the next Start.
                            Properties.Settings.Default.ServerUrl = ServerUrl;
                            Properties.Settings.Default.Save();

                            Controls.Remove(ucCurrent);
                            ucCurrent.Dispose();
                            ucCurrent = new ucLogin(this);
                            ucCurrentType = enumCurrentControl.Login;
                            Controls.Add(ucCurrent);
                            ucCurrent.Location = new System.Drawing.Point(101, 1);
                            btnBack.Enabled = true;
                        }
                        else
                        {
                            MessageBox.Show(errorMessage.ToString());
                        }
                        break;

                    case enumCurrentControl.Login:
                        ucLogin ucLogin = (ucLogin)ucCurrent;
                        string userId = ucLogin.UserId;
                        string password = ucLogin.Password;
                        StringBuilder sb = new StringBuilder();
                        // On failure the break leaves the Login step showing; on success only the
                        // user id is saved, never the password.
                        if (Service.Login(userId, password, sb))
                        {
                            UserId = userId;
                            Properties.Settings.Default.UserId = UserId;
                            Properties.Settings.Default.Save();
                        }
                        else
                        {
                            MessageBox.Show(sb.ToString());
                            break;
                        }

                        DomainProjectList = new List<IDomainProject>();
                        DomainProjectList.AddRange(Service.DomainProjectList);

                        if (DomainProjectList != null)
                        {
                            Controls.Remove(ucCurrent);
                            ucCurrent.Dispose();
                            ucCurrent = new ucDomainProject(this);
                            ucCurrentType = enumCurrentControl.DomainProject;
                            Controls.Add(ucCurrent);
                            ucCurrent.Location = new System.Drawing.Point(101, 1);
                            btnBack.Enabled = true;
                        }
                        else
                        {
                            MessageBox.Show(sb.ToString());
                        }
                        break;

                    case enumCurrentControl.DomainProject:
                        // The service must accept the domain and project before they are saved;
                        // the allowed modules are then asked for under that connection.
                        ucDomainProject ucDomainProject = (ucDomainProject)ucCurrent;
                        string domainName = ucDomainProject.DomainName;
                        string projectName = ucDomainProject.ProjectName;
                        StringBuilder sbError = new StringBuilder();

                        if (Service.ConnectDomainProject(domainName, projectName, sbError))
                        {
                            DomainName = domainName;
                            ProjectName = projectName;
                            Properties.Settings.Default.DomainName = DomainName;
                            Properties.Settings.Default.ProjectName = ProjectName;
                            Properties.Settings.Default.Save();

                            Modules = ModulesAllowed();

                            if (Modules.Length > 0)
                            {
                                Controls.Remove(ucCurrent);
                                ucCurrent.Dispose();
                                ucCurrent = new ucImportType(this, Modules);
                                ucCurrentType = enumCurrentControl.ImportType;
                                Controls.Add(ucCurrent);
                                ucCurrent.Location = new System.Drawing.Point(101, 1);
                                btnBack.Enabled = true;
                            }
                            else
                            {
                                // An empty rights string keeps the user on the domain/project
                                // step, so they can pick another project or go back.
                                MessageBox.Show("You do not have rights to import data using Excel in this project.  Please Contact your administrator", "No Rights", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            }
                        }
                        else
                        {
                            MessageBox.Show(sbError.ToString());
                        }

                        break;

                    case enumCurrentControl.ImportType:
                        ucImportType ucImportType = (ucImportType)ucCurrent;
                        // Label row and selection type are copied before collecting, because the
                        // collectors receive them as arguments.
                        FieldLabelRow = ucImportType.FieldLabelRow;
                        SelectionType = ucImportType.SelectionType;

                        switch (ucImportType.ImportType)
                        {
                            case ImportType.Requirement:
                                ImportType = ImportType.Requirement;

                                try
                                {
                                    // The buttons are disabled and the form repainted before the
                                    // collector runs on the UI thread, so nothing can be clicked
                                    // and the disabled state shows during the read.
                                    btnBack.Enabled = false;
                                    btnNext.Enabled = false;
                                    btnCancel.Enabled = false;
                                    Refresh();

                                    // ClearCollectInfo runs only after a successful collection; if
                                    // an exception is thrown it is skipped.
                                    AnalyzeData = InfoCollector.CollectReqInfo(ExcelWindow, SelectionType, FieldLabelRow, ucImportType.FixListCase, ucImportType.SetupCollectInfo());
                                    ucImportType.ClearCollectInfo();

                                    btnBack.Enabled = true;
                                    btnNext.Enabled = true;
                                    btnCancel.Enabled = true;
                                }
                                catch (DuplicateFieldException ex)
                                {
                                    // The three known data exceptions each show a message and
                                    // return, so the ImportType step stays current and no settings
                                    // are saved; the finally block still turns the buttons back
                                    // on. Any other exception passes out of the handler after that
                                    // finally block has run.
                                    MessageBox.Show(ex.Message, "Error with Selected Data", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    return;
                                }
                                catch(InvalidAttachmentException iaex)
                                {
                                    MessageBox.Show(iaex.Message, "Error with Selected Data", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    return;
                                }
                                catch (SheetLabelFieldException slfex)
                                {
                                    MessageBox.Show(slfex.Message, "Error with Label Rows", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    return;
                                }
                                finally
                                {
                                    btnBack.Enabled = true;
                                    btnNext.Enabled = true;
                                    btnCancel.Enabled = true;
                                }
                                var test2 = JsonConvert.SerializeObject(AnalyzeData, Formatting.Indented, new JsonSerializerSettings
                                {
                                    TypeNameHandling = TypeNameHandling.Auto
                                });

                                break;

                            // Mirrors the Requirement branch, but collects with CollectTestInfo
                            // instead.
                            case ImportType.Test:
                                ImportType = ImportType.Test;

                                try
                                {
                                    btnBack.Enabled = false;
                                    btnNext.Enabled = false;
                                    btnCancel.Enabled = false;
                                    Refresh();

                                    AnalyzeData = InfoCollector.CollectTestInfo(ExcelWindow, SelectionType, FieldLabelRow, ucImportType.FixListCase, ucImportType.SetupCollectInfo());
                                    ucImportType.ClearCollectInfo();

                                    btnBack.Enabled = true;
                                    btnNext.Enabled = true;
                                    btnCancel.Enabled = true;
                                }
                                catch (DuplicateFieldException ex)
                                {
                                    MessageBox.Show(ex.Message, "Error with Selected Data", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    return;
                                }
                                catch (InvalidAttachmentException iaex)
                                {
                                    MessageBox.Show(iaex.Message, "Error with Selected Data", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    return;
                                }
                                catch (SheetLabelFieldException slfex)
                                {
                                    MessageBox.Show(slfex.Message, "Error with Label Rows", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    return;
                                }
                                finally
                                {
                                    btnBack.Enabled = true;
                                    btnNext.Enabled = true;
                                    btnCancel.Enabled = true;
                                }
                                var test = JsonConvert.SerializeObject(AnalyzeData, Formatting.Indented, new JsonSerializerSettings
                                {
                                    TypeNameHandling = TypeNameHandling.Auto
                                });
                                break;
                        }
                        // Reached only after a collection without a caught exception. The import
                        // type is stored by name, which is what Start's Enum.Parse expects.
                        Properties.Settings.Default.FieldLabelRow = FieldLabelRow;
                        Properties.Settings.Default.ImportType = Enum.GetName(typeof(ImportType), ImportType);
                        Properties.Settings.Default.Save();

                        Controls.Remove(ucCurrent);
                        ucCurrent.Dispose();
                        ucCurrent = new ucAnalyze(this);
                        ucCurrentType = enumCurrentControl.Analyze;
                        Controls.Add(ucCurrent);
                        ucCurrent.Location = new System.Drawing.Point(101, 1);
                        // Analyze opens with Back and Next off; within this form only
                        // AllowNextButton, DoNext or another transition change them.
                        btnBack.Enabled = false;
                        btnNext.Enabled = false;
                        break;

                    // Moves from the Analyze step to its results page, with both Back and Next on.
                    case enumCurrentControl.Analyze: // Analyze - press next
                        Controls.Remove(ucCurrent);
                        ucCurrent.Dispose();
                        ucCurrent = new ucAnalyzeResults(this);
                        ucCurrentType = enumCurrentControl.AnalyzeResults;
                        Controls.Add(ucCurrent);
                        ucCurrent.Location = new System.Drawing.Point(101, 1);
                        btnBack.Enabled = true;
                        btnNext.Enabled = true;
                        break;

                    // Processing starts with both navigation buttons off, as the Analyze step
                    // does.
                    case enumCurrentControl.AnalyzeResults:
                        Controls.Remove(ucCurrent);
                        ucCurrent.Dispose();
                        ucCurrent = new ucProcess(this);
                        ucCurrentType = enumCurrentControl.Process;
                        Controls.Add(ucCurrent);
                        ucCurrent.Location = new System.Drawing.Point(101, 1);
                        btnBack.Enabled = false;
                        btnNext.Enabled = false;
                        break;

                    // Last forward move: the results page is shown and ButtonsFinished leaves only
                    // Close active. ProcessResults has no case here, so a later Next does nothing.
                    case enumCurrentControl.Process:
                        Controls.Remove(ucCurrent);
                        ucCurrent.Dispose();
                        ucCurrent = new ucProcessResults(this);
                        ucCurrentType = enumCurrentControl.ProcessResults;
                        Controls.Add(ucCurrent);
                        ucCurrent.Location = new System.Drawing.Point(101, 1);
                        ButtonsFinished();
                        break;
                }
            }
            finally
            {
                Cursor.Current = Cursors.Default;
                // Runs whether or not the step changed, so a failed check keeps focus on the same
                // control.
                ucCurrent.Focus();
            }

        }

        /// <summary>
        /// Close raises FormClosing, which handles logout, so Cancel needs no server call of its
        /// own.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            _logger.Trace($"btnCancel_Click::sender({Log4NetExtensions.LogParam(sender)})  e({Log4NetExtensions.LogParam(e)})");

            Close();
        }

        /// <summary>
        /// Each step undoes its own server state before showing the previous control. Any step from
        /// Analyze onward jumps straight back to ImportType with the Modules from the last
        /// connection. Connect and None have no case, so Back does nothing there.
        /// </summary>
        private void btnBack_Click(object sender, EventArgs e)
        {
            _logger.Trace($"btnBack_Click::sender({Log4NetExtensions.LogParam(sender)})  e({Log4NetExtensions.LogParam(e)})");

            try
            {
                Cursor.Current = Cursors.WaitCursor;
                switch (ucCurrentType)
                {
                    case enumCurrentControl.Login:
                        Controls.Remove(ucCurrent);
                        ucCurrent.Dispose();
                        ucCurrent = new ucConnect(this);
                        ucCurrentType = enumCurrentControl.Connect;
                        Controls.Add(ucCurrent);
                        ucCurrent.Location = new System.Drawing.Point(101, 1);
                        // Rebuilding the label drops the server version that Ping appended, so the
                        // next successful ping adds it to a fresh label.
                        lblVersion.Text = $"v {Assembly.GetExecutingAssembly().GetName().Version.ToString()}";
                        btnBack.Enabled = false;
                        break;

                    case enumCurrentControl.DomainProject:
                        // Logs out before showing Login again, so Next then performs a fresh
                        // login.
                        Service.Logout();
                        Controls.Remove(ucCurrent);
                        ucCurrent.Dispose();
                        ucCurrent = new ucLogin(this);
                        ucCurrentType = enumCurrentControl.Login;
                        Controls.Add(ucCurrent);
                        ucCurrent.Location = new System.Drawing.Point(101, 1);
                        btnBack.Enabled = true;
                        break;

                    case enumCurrentControl.ImportType:
                        // The domain/project connection is dropped before that step is shown
                        // again; Next connects it again and fetches Modules again.
                        Service.Disconnect();
                        Controls.Remove(ucCurrent);
                        ucCurrent.Dispose();
                        ucCurrent = new ucDomainProject(this);
                        ucCurrentType = enumCurrentControl.DomainProject;
                        Controls.Add(ucCurrent);
                        ucCurrent.Location = new System.Drawing.Point(101, 1);
                        btnBack.Enabled = true;
                        break;

                    // AnalyzeData is not cleared here; the next pass through the ImportType step
                    // collects the sheet again and replaces it.
                    case enumCurrentControl.Analyze:
                        Controls.Remove(ucCurrent);
                        ucCurrent.Dispose();
                        ucCurrent = new ucImportType(this, Modules);
                        ucCurrentType = enumCurrentControl.ImportType;
                        Controls.Add(ucCurrent);
                        ucCurrent.Location = new System.Drawing.Point(101, 1);
                        btnBack.Enabled = true;
                        btnNext.Enabled = true;
                        break;

                    case enumCurrentControl.AnalyzeResults:
                        Controls.Remove(ucCurrent);
                        ucCurrent.Dispose();
                        ucCurrent = new ucImportType(this, Modules);
                        ucCurrentType = enumCurrentControl.ImportType;
                        Controls.Add(ucCurrent);
                        ucCurrent.Location = new System.Drawing.Point(101, 1);
                        btnBack.Enabled = true;
                        btnNext.Enabled = true;
                        break;

                    case enumCurrentControl.Process:
                        Controls.Remove(ucCurrent);
                        ucCurrent.Dispose();
                        ucCurrent = new ucImportType(this, Modules);
                        ucCurrentType = enumCurrentControl.ImportType;
                        Controls.Add(ucCurrent);
                        ucCurrent.Location = new System.Drawing.Point(101, 1);
                        btnBack.Enabled = true;
                        btnNext.Enabled = true;
                        break;

                    case enumCurrentControl.ProcessResults:
                        Controls.Remove(ucCurrent);
                        ucCurrent.Dispose();
                        ucCurrent = new ucImportType(this, Modules);
                        ucCurrentType = enumCurrentControl.ImportType;
                        Controls.Add(ucCurrent);
                        ucCurrent.Location = new System.Drawing.Point(101, 1);
                        btnBack.Enabled = true;
                        btnNext.Enabled = true;
                        break;
                }
            }
            finally
            {
                ucCurrent.Focus();
            }
        }

        #endregion

        #region UI Custom Methods

        /// <summary>
        /// Changes only Next; Back and Cancel keep their current state.
        /// </summary>
        public void AllowNextButton(bool allow)
        {
            _logger.Trace($"AllowNextButton::allow({Log4NetExtensions.LogParam(allow)})");

            btnNext.Enabled = allow;
        }


        /// <summary>
        /// DoPrev, DoNext and DoCancel call the click handlers with null sender and arguments, so
        /// they make exactly the same moves as the buttons; the handlers use those arguments only
        /// in their trace lines.
        /// </summary>
        public void DoPrev()
        {
            _logger.Trace($"DoPrev::");

            btnBack_Click(null, null);
        }

        public void DoNext()
        {
            _logger.Trace($"DoNext::");

            btnNext_Click(null, null);
        }

        public void DoCancel()
        {
            _logger.Trace($"DoCancel::");

            btnCancel_Click(null, null);
        }

        /// <summary>
        /// Final state: Back and Next are off and Cancel is relabelled Close, but its click still
        /// just calls Close.
        /// </summary>
        public void ButtonsFinished()
        {
            _logger.Trace($"ButtonsFinished::");

            btnBack.Enabled = false;
            btnNext.Enabled = false;
            btnCancel.Text = "Close";
        }

        #endregion

        /// <summary>
        /// Sends the current AnalyzeData and overwrites the field with the reply, so a later
        /// DoProcessData sends the analysed version and not the raw sheet data.
        /// </summary>
        public ImportData DoAnalyzeData(StringBuilder sbErrorMessage)
        {
            _logger.Trace($"DoAnalyzeData::sbErrorMessage({Log4NetExtensions.LogParam(sbErrorMessage)})");

            ImportData analyzedData = Service.AnalyzeData(AnalyzeData, sbErrorMessage);
            AnalyzeData = analyzedData;
            return analyzedData;
        }

        /// <summary>
        /// Picks the upload call from the attachment count; Attachments must be non-null, because
        /// Count is read directly.
        /// </summary>
        public ImportData DoProcessData(StringBuilder sbErrorMessage)
        {
            _logger.Trace($"DoProcessData::sbErrorMessage({Log4NetExtensions.LogParam(sbErrorMessage)})");

            ImportData processedData = null;

            if (AnalyzeData.Attachments.Count > 0)
            {
                // Passes the attachments' source paths in list order; for example, two attachments
                // give a two-item list holding their two SourceFullPath values.
                processedData = Service.ProcessDataWAttachments(AnalyzeData, AnalyzeData.Attachments.Select(x =>
                {
                    return x.SourceFullPath;
                }).ToList(), sbErrorMessage);

            }
            else
            {
                processedData = Service.ProcessData(AnalyzeData, sbErrorMessage);
            }

            // Like DoAnalyzeData, this replaces AnalyzeData with the service's reply, whatever
            // that reply holds.
            AnalyzeData = processedData;
            return processedData;
        }

        /// <summary>
        /// The returned string is stored in Modules, where an empty value blocks the move to the
        /// import-type step.
        /// </summary>
        public string ModulesAllowed()
        {
            _logger.Trace($"ModulesAllowed::");

            return Service.Allowed();
        }

        /// <summary>
        /// Runs for Cancel, Close and the window's own close box alike; None and Connect match no
        /// case and make no server call.
        /// </summary>
        private void DlgImportWizard_FormClosing(object sender, FormClosingEventArgs e)
        {
            _logger.Trace($"DlgImportWizard_FormClosing::sender({Log4NetExtensions.LogParam(sender)})  e({Log4NetExtensions.LogParam(e)})");

            // logout once the login step has been reached
            switch (ucCurrentType)
            {
                case enumCurrentControl.Login:
                case enumCurrentControl.DomainProject:
                case enumCurrentControl.ImportType:
                case enumCurrentControl.Analyze:    // Analyze - press next
                case enumCurrentControl.AnalyzeResults:
                case enumCurrentControl.Process:
                case enumCurrentControl.ProcessResults:
                    Service.Logout();
                    break;
            }
        }

        /// <summary>
        /// Opens the About dialog modally; the current wizard step and its buttons stay as they
        /// are.
        /// </summary>
        private void btnAbout_Click(object sender, EventArgs e)
        {
            _logger.Trace($"btnAbout_Click::sender({Log4NetExtensions.LogParam(sender)})  e({Log4NetExtensions.LogParam(e)})");

            DlgAbout dlg = new DlgAbout();
            dlg.ShowDialog();
        }
    }
}
