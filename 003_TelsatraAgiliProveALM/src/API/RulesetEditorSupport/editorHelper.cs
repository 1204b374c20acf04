using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Mercury.TD.Client.Ota.QC9;
using QCConn = Mercury.TD.Client.Ota.QC9.TDConnection;
using RulesetEditorHelper_COM = Telsatra.AgiliProve.ALM.Data.COM.RulesetEditorSupport.RulesetEditorHelper;
using Telsatra.AgiliProve.ALM.Data;
using Telsatra.AgiliProve.ALM.Data.COM.RulesetEditorSupport;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.Analyzer.Log;
using static Telsatra.Analyzer.Log.Log4NetExtensions;
using Telsatra.AgiliProve.Core.Ruleset;
using System.IO;
using System.Diagnostics;

namespace Telsatra.AgiliProve.ALM.API.RulesetEditorSupport
{
    [ComVisible(false)]
    public class QCLogonData : EventArgs
    {
        public bool _bLoggedIn = false;
        public bool _bProjectSelected = false;
    }

    [AnalyzeLogging()]
    [ComVisible(false)]
    public class EditorHelper
    {
        private static log4net.ILog _logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

        /// <summary>
        /// Shows the logon dialog, and on OK saves the ruleset to the chosen project. The
        /// connection is always disconnected, logged out and released afterwards, even on cancel or
        /// error.
        /// </summary>
        public static bool SaveRulesetToProject(IRulesetContext rulesetContext)
        {
            _logger.Trace($"SaveRulesetToProject::rulesetContext({LogParam(rulesetContext)})");
            bool retVal = true;
            
                // A fresh connection per call; the dialog logs on with it and the finally block
                // releases it.
                QCConn qcConn = new QCConn();

                frmConn frm = new frmConn(qcConn, rulesetContext);
                DialogResult dr = frm.ShowDialog();

                try
                {
                    if (dr == DialogResult.OK)
                        {
                        // if shift and ctrl, ask if they want to save as legacy?
                        rulesetContext.SaveLegacy = false;
                        // Holding Shift and Ctrl while the dialog closes offers a legacy save; the
                        // flag is reset to false first so a value left from an earlier call never
                        // carries over.
                        if ((Control.ModifierKeys & Keys.Shift) == Keys.Shift && (Control.ModifierKeys & Keys.Control) == Keys.Control)
                        {
                            DialogResult dialogR = MessageBox.Show(@"Save ruleset as legacy?", "Legacy", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                            if (dialogR == DialogResult.Yes)
                                rulesetContext.SaveLegacy = true;
                        }

                        retVal = RulesetEditorHelper_COM.SaveRulesetToProject(rulesetContext, qcConn);
                        }
                }
                catch(Exception)
                {
                    throw;
                }
                finally
                {
                    // Each cleanup step has its own try so a failure in one, such as disconnecting
                    // when never connected, does not skip logout and release.
                    try
                    {
                        qcConn.Disconnect();
                    }
                    catch
                    {
                        // if it fails, probably not connected, but we need a way to unlock
                    }

                    try
                    {
                    qcConn.Logout();
                    }
                    catch
                    {
                        // if it fails, probably not connected, but we need a way to unlock
                    }

                    try
                    {
                    qcConn.ReleaseConnection();
                    }
                    catch
                    {
                        // if it fails, probably not connected, but we need a way to unlock
                    }
                }

            return retVal;
        }

        /// <summary>
        /// Returns null when the user cancels the logon dialog, otherwise what the data helper
        /// loaded.
        /// </summary>
        public static string LoadRulesetFromProject(IRulesetContext rulesetContext)
        {
            _logger.Trace($"LoadRulesetFromProject::rulesetContext({LogParam(rulesetContext)})");
            string retVal = null;
            
                QCConn qcConn = new QCConn();

                frmConn frm = new frmConn(qcConn, rulesetContext);
                DialogResult dr = frm.ShowDialog();

                try
                {
                    if (dr == DialogResult.OK)
                    {
                        // pulling from ALM the ruleset
                        var almHelper = AlmHelperFactory.Get(qcConn);
                        retVal = almHelper.LoadRulesetFromProject(rulesetContext);
                        // Dispose is skipped if the load throws.
                        almHelper.Dispose();
                    }
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    try
                    {
                        qcConn.Disconnect();
                    }
                    catch
                    {
                        // if it fails, probably not connected, but we need a way to unlock
                    }

                    try
                    {
                    qcConn.Logout();
                    }
                    catch
                    {
                        // if it fails, probably not connected, but we need a way to unlock
                    }

                    try
                    {
                    qcConn.ReleaseConnection();
                    }
                    catch
                    {
                        // if it fails, probably not connected, but we need a way to unlock
                    }
                }
            return retVal;
        }

        /// <summary>
        /// The dialog is opened without connecting to a domain and project, so the session is only
        /// logged on to the server until each selected project is connected below.
        /// </summary>
        public static bool SaveRulesetToMultipleProjects(IRulesetContext rulesetContext)
        {
            _logger.Trace($"SaveRulesetToMultipleProjects::rulesetContext({LogParam(rulesetContext)})");
            bool retVal = true;
            
                QCConn qcConn = new QCConn();

                frmConn frm = new frmConn(qcConn, rulesetContext, false);
                DialogResult dr = frm.ShowDialog();

                try
                {
                    if (dr == DialogResult.OK)
                    {

                        var projectList = new System.Collections.Generic.List<string>();

                        
                        // multi-domain multi-project
                        // the logon method executed connect with empty domain/project name, retrieve the list of project domain and names
                        //  allow the user to select any number
                        List ProjectList = qcConn.GetAllVisibleProjectDescriptors();
                        // The OTA List is indexed from 1, so the loop runs 1 to Count inclusive;
                        // starting at 0 would fail.
                        for (int iIdx = 1; iIdx <= ProjectList.Count; iIdx++)
                        {
                            ProjectDescriptor pd = (ProjectDescriptor)ProjectList[iIdx];
                            // The " / " separator is split again after the user picks projects, so
                            // both places must use the same text.
                            projectList.Add(pd.DomainName + " / " + pd.Name);
                        }

                        // let the user select the projects from list
                        var frmSelectDomainProjects = new frmSelectDomainProjects();
                        var projectsSelected = frmSelectDomainProjects.showDialog(projectList);
                        // The wait cursor is reset after the loop only on success; if a save
                        // throws, it stays until something else resets it.
                        Cursor.Current = Cursors.WaitCursor;
                        foreach (var project in projectsSelected)
                        {
                            // Domain is the text before " / " and project the text after it, which
                            // assumes that separator never appears inside a domain name.
                            var domain = project.GetTextBefore(" / ");
                            var proj = project.GetTextAfter(" / ");
                            // Connect switches the single connection to each selected project in
                            // turn, so the save below always goes to the project just connected.
                            qcConn.Connect(domain, proj);
                            // A failure for any project makes the result false, even when later
                            // projects succeed. An exception stops the loop, leaving
                            // later projects unsaved.
                            if (!RulesetEditorHelper_COM.SaveRulesetToProject(rulesetContext, qcConn))
                                retVal = false;
                        }
                        Cursor.Current = Cursors.Default;
                        // The count is the number of projects chosen, not the number saved
                        // successfully.
                        MessageBox.Show($"Updated {projectsSelected.Count} projects.", "Projects Updated", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                        }
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    try
                    {
                        qcConn.Disconnect();
                    }
                    catch
                    {
                        // if it fails, probably not connected, but we need a way to unlock
                    }

                    try
                    {
                    qcConn.Logout();
                    }
                    catch
                    {
                        // if it fails, probably not connected, but we need a way to unlock
                    }

                    try
                    {
                    qcConn.ReleaseConnection();
                    }
                    catch
                    {
                        // if it fails, probably not connected, but we need a way to unlock
                    }
                }

            return retVal;
        }

        /// <summary>
        /// Always returns true; failures show up only as exceptions.
        /// </summary>
        public static bool UploadFilesToProject(IRulesetContext rulesetContext)
        {
            _logger.Trace($"UploadFilesToProject::rulesetContext({LogParam(rulesetContext)})");

            QCConn qcConn = new QCConn();

            frmConn frm = new frmConn(qcConn, rulesetContext);
            DialogResult dr = frm.ShowDialog();

            try
            {
                if (dr == DialogResult.OK)
                {
                    // Domain and project are read from the connection the dialog just opened.
                    frmSelectFiles f = new frmSelectFiles(qcConn.DomainName, qcConn.ProjectName);

                    List<string> selectedFiles = null;
                    bool isOverwrite = false;

                    // False means the user backed out of file selection, so nothing is uploaded.
                    if (f.GetFileList(out selectedFiles, out isOverwrite))
                    {
                        Cursor.Current = Cursors.WaitCursor;
                        List<string> updatedFiles = new List<string>();
                        // check file names, add version if needed
                        foreach (var filename in selectedFiles)
                        {
                            var fn = filename.GetTextAfterLast(@"\");
                            // Only .dll files not already starting with the version delimiter get
                            // renamed, so a file that already carries its version is uploaded as
                            // is and not versioned twice.
                            if (fn.EndsWith(".dll") && !fn.StartsWith(ALMConstants.StartingVersionDelimiter.ToString()))
                            {
                                // we are going to modify the .dlls to add the version in the file name so that we have
                                // changed binaries in ALM for future compares
                                FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(filename);
                                // The copy lands in the same folder as the source, named start
                                // delimiter, file version, end delimiter, then the original name.
                                // File.Copy throws if that name already exists there.
                                string fullname = $"{filename.GetTextBeforeLast(@"\")}\\{ALMConstants.StartingVersionDelimiter}{fvi.FileVersion}{ALMConstants.EndingVersionDelimeter}{fn}";
                                File.Copy(filename, fullname);
                                updatedFiles.Add(fullname);
                            }
                            else
                                updatedFiles.Add(filename);
                        }

                        try
                        {
                            // write files to project attachment
                            RulesetEditorHelper_COM.DoUploadFilesToProject(qcConn, updatedFiles, isOverwrite);
                        }
                        finally
                        {
                            // delete temporary .dlls that were renamed
                            foreach (var filename in updatedFiles)
                            {
                                // Renamed copies are the only entries not in the user's list, so this
                                // removes just the temporary copies and never a selected file. This
                                // runs even if the upload throws.
                                if (!selectedFiles.Contains(filename))
                                {
                                    File.Delete(filename);
                                }
                            }
                        }
                        
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                try
                {
                    qcConn.Disconnect();
                }
                catch
                {
                    // if it fails, probably not connected, but we need a way to unlock
                }

                try
                {
                qcConn.Logout();
                }
                catch
                {
                    // if it fails, probably not connected, but we need a way to unlock
                }

                try
                {
                qcConn.ReleaseConnection();
                }
                catch
                {
                    // if it fails, probably not connected, but we need a way to unlock
                }
                // Reset here as well because the cursor is set to waiting inside the try and an
                // exception would otherwise leave it.
                Cursor.Current = Cursors.Default;
            }

            return true;
        }

        /// <summary>
        /// Unlike the single-project upload, .dll files are uploaded under their own names here,
        /// with no version added.
        /// </summary>
        public static bool UploadFilesToMultipleProjects(RulesetContext rulesetContext)
        {
            _logger.Trace($"UploadFilesToMultipleProjects::rulesetContext({LogParam(rulesetContext)})");
            QCConn qcConn = new QCConn();

            frmConn frm = new frmConn(qcConn, rulesetContext, false);
            DialogResult dr = frm.ShowDialog();

            try
            {
                if (dr == DialogResult.OK)
                {
                    frmSelectFiles f = new frmSelectFiles(qcConn.DomainName, qcConn.ProjectName);

                    List<string> selectedFiles = null;
                    bool isOverwrite = false;

                    if (f.GetFileList(out selectedFiles, out isOverwrite))
                    {
                        var projectList = new System.Collections.Generic.List<string>();

                        
                        // multi-domain multi-project
                        // the logon method executed connect with empty domain/project name, retrieve the list of project domain and names
                        //  allow the user to select any number
                        List projectCollection = qcConn.GetAllVisibleProjectDescriptors();
                        for (int iIdx = 1; iIdx <= projectCollection.Count; iIdx++)
                        {
                            ProjectDescriptor pd = (ProjectDescriptor)projectCollection[iIdx];
                            projectList.Add(pd.DomainName + " / " + pd.Name);
                        }

                        // let the user select the projects from list
                        var frm2 = new frmSelectDomainProjects();
                        var projectsSelected = frm2.showDialog(projectList);
                        Cursor.Current = Cursors.WaitCursor;
                        foreach (var project in projectsSelected)
                        {
                            var domain = project.GetTextBefore(" / ");
                            var proj = project.GetTextAfter(" / ");
                            // Each project is disconnected inside the loop before the next
                            // Connect, so the finally block only logs out and releases.
                            qcConn.Connect(domain, proj);
                            RulesetEditorHelper_COM.DoUploadFilesToProject(qcConn, selectedFiles, isOverwrite);
                            qcConn.Disconnect();
                        }
                        Cursor.Current = Cursors.Default;
                        MessageBox.Show($"Updated {projectsSelected.Count} projects.", "Projects Updated", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                try
                {
                qcConn.Logout();
                }
                catch
                {
                    // if it fails, probably not connected, but we need a way to unlock
                }

                try
                {
                qcConn.ReleaseConnection();
                }
                catch
                {
                    // if it fails, probably not connected, but we need a way to unlock
                }
                Cursor.Current = Cursors.Default;
            }

            return true;
        }

    }
}
