/*
 * Wraps a REST site-administration client behind the ISapiHelper interface and turns each
 * asynchronous REST call into a blocking one by reading its Result. Most wrappers pass their
 * arguments straight through, but the project-creation workflows also open OTA TDConnection
 * sessions to the source and the new project. Through those sessions they copy a settings
 * category, project parameters and root-requirement attachments, then register the new project's
 * PUID in the AgiliProve database. The REST client is shared instance state and stays null until
 * Connect, or GetSiteAdminCreds, creates it, so Connect must come before the other calls. Dispose
 * releases the client if one exists.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

using log4net;
using Mercury.TD.Client.Ota.QC9;

using System.Reflection;

using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.ALM.Data.COM;
using Telsatra.AgiliProve.ALM.Data.Enums;
using Telsatra.AgiliProve.ALM.Data.Interfaces;
using Telsatra.AgiliProve.ALM.Data.Model;
using System.Runtime.InteropServices;
using SApiHelper = Telsatra.AgiliProve.ALM.Data.Interfaces.SApiHelper;

namespace Telsatra.AgiliProve.ALM.Data.Rest
{
    [Telsatra.Analyzer.Log.AnalyzeLogging]
    class SapiHelperRest : ISapiHelper, IDisposable
    {
        #region class declares
        /// <summary>
        /// One static logger shared by all instances, named after the declaring type's full name,
        /// which is resolved through reflection on the current method.
        /// </summary>
        private static log4net.ILog _logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

        #endregion class declares


        private const string PROJ_TYPE_STANDARD = "Standard";
        private const string LINK_TYPE_TEMPLATE = "template";
        private const string TASK_COPY_PROJ_OPTIONS_Everything = "Everything";

        /// <summary>
        /// Set only by the constructor. When true, the template-based project workflow skips
        /// cross-project customization and the history-flag update, while the other two creation
        /// workflows ignore it.
        /// </summary>
        private bool _isSaaS = false;
        /// <summary>
        /// Created by Connect or lazily by GetSiteAdminCreds. Every other wrapper dereferences it
        /// without a check, so calling one before Connect throws a NullReferenceException.
        /// </summary>
        private RestSApi _restSApi = null;

        public SapiImplType SapiImplType { get; } = SapiImplType.REST;


        public SapiHelperRest()
        {
            Log4NetExtensions.Trace(_logger, "<constructor>SapiHelperRest::");

            // The ALM.Tags entries are upper-cased and split on commas but not trimmed, so
            // "alm,saas" gives ["ALM","SAAS"] and sets SaaS mode, while "ALM, SAAS" gives " SAAS"
            // and leaves it off. A missing key returns null and ToUpper throws.
            var tags = System.Configuration.ConfigurationManager.AppSettings.Get("ALM.Tags").ToUpper().Split(',');
            // Both tags must be present. "SAAS" on its own does not switch on SaaS mode.
            if (tags.Contains("ALM") && tags.Contains("SAAS"))
                _isSaaS = true;


        } // constructor

        public void ActivateProject(string domain, string project)
        {
            Log4NetExtensions.Trace(_logger, $"ActivateProject::domain({Log4NetExtensions.LogParam(domain)})  project({Log4NetExtensions.LogParam(project)})");

            // Reading Result blocks until the REST task finishes. A failed task surfaces as an
            // AggregateException wrapping the REST error, and every wrapper below follows this
            // same pattern.
            _ = _restSApi.ActivateProject(domain, project).Result;
        }

        public void AddUsersToGroup(string domainName, string projectName, string groupName, string userNames)
        {
            Log4NetExtensions.Trace(_logger, $"AddUsersToGroup::domainName({Log4NetExtensions.LogParam(domainName)})  projectName({Log4NetExtensions.LogParam(projectName)})  groupName({Log4NetExtensions.LogParam(groupName)})  userNames({Log4NetExtensions.LogParam(userNames)})");

            // userNames travels as a single string. The creation workflows pass either one
            // site-admin user id or the whole TDAdminUsers value unchanged.
            _ = _restSApi.AddUsersToGroup(domainName, projectName, groupName, userNames).Result;
        }

        public void AddUsersToProject(string domainName, string projectName, string userNames)
        {
            Log4NetExtensions.Trace(_logger, $"AddUsersToProject::domainName({Log4NetExtensions.LogParam(domainName)})  projectName({Log4NetExtensions.LogParam(projectName)})  userNames({Log4NetExtensions.LogParam(userNames)})");

            _ = _restSApi.AddUsersToProject(domainName, projectName, userNames).Result;
        }

        public void Connect()
        {
            Log4NetExtensions.Trace(_logger, $"Connect::");

            // Each call builds a fresh client and assigns it over any earlier one before
            // initialising its connection.
            _restSApi = new RestSApi();
            _restSApi.InitConn();
        }

        public void DeactivateProject(string domain, string project)
        {
            Log4NetExtensions.Trace(_logger, $"DeactivateProject::domain({Log4NetExtensions.LogParam(domain)})  project({Log4NetExtensions.LogParam(project)})");

            _ = _restSApi.DeactivateProject(domain, project).Result;
        }

        public void DeleteProject(string saUser, string saPassword, string domainName, string projectName)
        {
            // The site-admin password is written to the trace as *** so its value never reaches
            // the log.
            Log4NetExtensions.Trace(_logger, $"DeleteProject::saUser({Log4NetExtensions.LogParam(saUser)})  saPassword(***)  domainName({Log4NetExtensions.LogParam(domainName)})  projectName({Log4NetExtensions.LogParam(projectName)})");

            _ = _restSApi.DeleteProject(domainName, projectName).Result;
        }

        public void Disconnect()
        {
            Log4NetExtensions.Trace(_logger, $"Disconnect::");

            // The client object is kept after the disconnect, so Dispose can still release it
            // later.
            _ = _restSApi.DoDisconnect(true).Result;
        }

        public void Dispose()
        {
            Log4NetExtensions.Trace(_logger, $"Dispose::");

            // The null check lets Dispose run safely on an instance that was never connected.
            if (_restSApi!=null)
            {
                _restSApi.Dispose();
            }
        }

        /// <summary>
        /// Clones a project, then runs a fixed sequence. It disables version control, activates the
        /// project and makes sure the site admin can open the source through OTA. Next it grants
        /// admin rights on the new project, copies the settings category, parameters and
        /// attachments, and writes the PUID to the database. Finally it updates history flags,
        /// optionally enables version control and undoes any access it granted on the source.
        /// </summary>
        public void DoCreateNewAgiliProveProjectFromProject(SApiHelper.IProjectCreationParams projectCreationParams, string copyOptions, IDbCreateAlmProjectAgiliProveDB dbHelper, AdminTaskUpdateDelegate updateFunction = null)
        {
            Log4NetExtensions.Trace(_logger, $"DoCreateNewAgiliProveProjectFromProject::projectCreationParams({Log4NetExtensions.LogParam(projectCreationParams)})  copyOptions({Log4NetExtensions.LogParam(copyOptions)})  dbHelper({Log4NetExtensions.LogParam(dbHelper)})  updateFunction({Log4NetExtensions.LogParam(updateFunction)})");

            string sourceDomain = projectCreationParams.SourceDomain;
            string sourceTemplate = projectCreationParams.SourceTemplate;
            string targetDomain = projectCreationParams.TargetDomain;
            string projectName = projectCreationParams.ProjectName;
            bool versionControl = projectCreationParams.VersionControl;
            string siteAdminUser = projectCreationParams.SiteAdminUser;
            string siteAdminPass = projectCreationParams.SiteAdminPass;
            string siteAdminUserId = projectCreationParams.SiteAdminUserId;
            string oraTablespace = projectCreationParams.OraTablespace;
            string oraTempTablespace = projectCreationParams.OraTempTablespace;
            string additionalAdminUsers = projectCreationParams.TDAdminUsers;

            // Both connections are created before the try block so the finally cleanup always
            // receives real objects, even when a failure happens before they are reassigned
            // further down.
            TDConnection templateTdConn = new TDConnection();
            TDConnection projectTdConn = new TDConnection();

            try
            {
                if (updateFunction != null)
                    updateFunction($"Creating project {projectCreationParams.TargetDomain}/{projectCreationParams.ProjectName}");

                // Only Oracle targets receive the tablespace names. Other database types fall back
                // to the empty-string defaults of CreateProjectFromProject.
                if (projectCreationParams.AlmDb.Type == AlmDBType.Oracle)
                {
                    CreateProjectFromProject(sourceDomain, sourceTemplate, targetDomain, projectName, projectCreationParams.AlmDb, copyOptions, oraTablespace, oraTempTablespace);
                } else
                {
                    CreateProjectFromProject(sourceDomain, sourceTemplate, targetDomain, projectName, projectCreationParams.AlmDb, copyOptions);
                }

                if (updateFunction != null)
                    updateFunction($"Disabling Version Control :: {projectCreationParams.TargetDomain}/{projectCreationParams.ProjectName}");
                // Any failure while deactivating or disabling version control is caught and
                // ignored, so the workflow always moves on to reactivating the project.
                try
                {
                    _ = _restSApi.DeactivateProject(targetDomain, projectName).Result;
                    _ = _restSApi.DisableVersionControl(targetDomain, projectName).Result;
                }
                catch (Exception e)
                {
                }

                if (updateFunction != null)
                    updateFunction($"Activate Project :: {projectCreationParams.TargetDomain}/{projectCreationParams.ProjectName}");
                // Activation happens before any membership change or OTA login on the new project.
                _ = _restSApi.ActivateProject(targetDomain, projectName).Result;

                // These flags record what was changed on the source so it can be reverted at the
                // end. userJoinedProj means the admin was added to the source project itself, and
                // userAdded means the admin was added to the TDAdmin group only or together with
                // joining.
                bool userAdded = false;
                bool userJoinedProj = false;
                // Membership is checked on the source, not the target, because the OTA session
                // opened below logs into the source as the site admin.
                bool inProject = IsUserInProject(sourceDomain, sourceTemplate, siteAdminUserId);
                bool inTDAdmin = false;
                if (!inProject)
                {
                    if (updateFunction != null)
                        updateFunction($"Add User toProject :: {projectCreationParams.TargetDomain}/{projectCreationParams.ProjectName} - {siteAdminUser}");

                    userAdded = true;
                    userJoinedProj = true;

                    AddUsersToProject(sourceDomain, sourceTemplate, siteAdminUserId);
                    AddUsersToGroup(sourceDomain, sourceTemplate, "TDAdmin", siteAdminUserId);
                    inTDAdmin = true;
                }

                string almUrl = ConfigurationManager.AppSettings["ALM.Url"];

                // Replaces the placeholder connection from the method's start with one logged into
                // the source through the ALM.Url setting.
                templateTdConn = new TDConnection();
                templateTdConn.InitConnectionEx(almUrl);
                templateTdConn.Login(siteAdminUser, siteAdminPass);
                templateTdConn.Connect(sourceDomain, sourceTemplate);

                // An admin who was already a member may still lack TDAdmin. If so, the group is
                // added through REST and the OTA session is closed and reopened so that it starts
                // after the group change.
                if (userJoinedProj == false)
                {
                    Customization templateCustomization = templateTdConn.Customization;
                    CustomizationUsers templateUsers = templateCustomization.Users;
                    CustomizationUser templateCurUser = templateUsers[siteAdminUserId];
                    // The CustomizationUser indexer with a group name reports whether this user
                    // belongs to that group.
                    inTDAdmin = templateCurUser["TDAdmin"];
                    if (inTDAdmin == false)
                    {
                        AddUsersToGroup(sourceDomain, sourceTemplate, "TDAdmin", siteAdminUserId);
                        userAdded = true;

                        templateTdConn.Disconnect();
                        templateTdConn.Logout();
                        templateTdConn.ReleaseConnection();

                        templateTdConn.InitConnectionEx(almUrl);
                        templateTdConn.Login(siteAdminUser, siteAdminPass);
                        templateTdConn.Connect(sourceDomain, sourceTemplate);
                    }
                }

                // The site admin is put into the new project and its TDAdmin group before the OTA
                // login below opens that project with those credentials.
                AddUsersToProject(targetDomain, projectName, siteAdminUserId);
                AddUsersToGroup(targetDomain, projectName, "TDAdmin", siteAdminUserId);

                // Only a null value skips this step. An empty string is still sent to both REST
                // calls.
                if (additionalAdminUsers != null)
                {
                    AddUsersToProject(targetDomain, projectName, additionalAdminUsers);
                    AddUsersToGroup(targetDomain, projectName, "TDAdmin", additionalAdminUsers);
                }

                projectTdConn = new TDConnection();
                projectTdConn.InitConnectionEx(almUrl);
                projectTdConn.Login(siteAdminUser, siteAdminPass);
                projectTdConn.Connect(targetDomain, projectName);

                if (updateFunction != null)
                    updateFunction($"Copy Ruleset :: {projectCreationParams.TargetDomain}/{projectCreationParams.ProjectName}");
                // Source and target sessions must both be connected here, because the three copy
                // steps read from the first and write to the second.
                CopyRuleset(templateTdConn, projectTdConn);

                if (updateFunction != null)
                    updateFunction($"Copy Project Params :: {projectCreationParams.TargetDomain}/{projectCreationParams.ProjectName}");
                CopyProjectParams(templateTdConn, projectTdConn);

                if (updateFunction != null)
                    updateFunction($"Copy Engine Files :: {projectCreationParams.TargetDomain}/{projectCreationParams.ProjectName}");
                CopyEngineFilesToProject(templateTdConn, projectTdConn);

                // Create AgiliProve Project

                if (updateFunction != null)
                    updateFunction($"Create AgiliProve Project :: {projectCreationParams.TargetDomain}/{projectCreationParams.ProjectName}");
                // The PUID is looked up among the projects visible to the OTA session, so this
                // step depends on the membership added above and throws InvalidOperationException
                // when the project is not found.
                dbHelper.CreateAlmProjectAgiliProveDB(GetProjectPUID(projectTdConn), targetDomain, projectName, siteAdminUserId);

                // UpdateHistoryFlags casts this helper to AlmHelperCOM, so the factory must return
                // that type for an OTA connection or the cast throws.
                var almHelper = AlmHelperFactory.Get(projectTdConn);
                UpdateHistoryFlags(almHelper);

                // Version control needs the project deactivated first. Errors are rethrown, and the
                // finally block reactivates the project whether or not version control was
                // enabled.
                try
                {
                    if (versionControl == true)
                    {
                        if (updateFunction != null)
                            updateFunction($"Adding version control :: {projectCreationParams.TargetDomain}/{projectCreationParams.ProjectName}");

                        _ = _restSApi.DeactivateProject(targetDomain, projectName).Result;
                        _ = _restSApi.EnableVersionControl(targetDomain, projectName).Result;
                    }
                }
                catch(Exception e)
                {
                    throw;
                }
                finally {
                    _ = _restSApi.ActivateProject(targetDomain, projectName).Result;
                }

                // Cleanup mirrors the earlier grant. A user who joined the source is removed from
                // it through REST, and a user who was only added to TDAdmin is taken out of that
                // group through the OTA customization.
                if (userJoinedProj == true)
                {
                    RemoveUsersFromProject(sourceDomain, sourceTemplate, siteAdminUserId);
                }
                else if (userAdded == true)
                {
                    Customization templateCustomization = templateTdConn.Customization;
                    CustomizationUsers templateUsers = templateCustomization.Users;
                    CustomizationUser templateCurUser = templateUsers[siteAdminUserId];

                    // The customization is loaded before the group change and committed after it,
                    // which is how the OTA session writes the removal back to the server.
                    templateCustomization.Load();
                    templateCurUser.RemoveFromGroup("TDAdmin");
                    templateCustomization.Commit();
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                // Cleanup runs on success and on failure. CleanupTDConnection swallows its own
                // errors, so it cannot replace the exception being propagated.
                CleanupTDConnection(templateTdConn);
                CleanupTDConnection(projectTdConn);
            }
        }

        /// <summary>
        /// Follows the same sequence as DoCreateNewAgiliProveProjectFromProject with three
        /// differences. It creates from a template with the link flag left at its default, it runs
        /// cross-project customization, and it skips that step and the history-flag update in SaaS
        /// mode.
        /// </summary>
        public void DoCreateNewAgiliProveProjectFromTemplate(SApiHelper.IProjectCreationParams projectCreationParams, IDbCreateAlmProjectAgiliProveDB dbHelper, AdminTaskUpdateDelegate updateFunction = null)
        {
            Log4NetExtensions.Trace(_logger, $"DoCreateNewAgiliProveProjectFromTemplate::projectCreationParams({Log4NetExtensions.LogParam(projectCreationParams)})  dbHelper({Log4NetExtensions.LogParam(dbHelper)})  updateFunction({Log4NetExtensions.LogParam(updateFunction)})");

            string sourceDomain = projectCreationParams.SourceDomain;
            string sourceTemplate = projectCreationParams.SourceTemplate;
            string targetDomain = projectCreationParams.TargetDomain;
            string projectName = projectCreationParams.ProjectName;
            bool versionControl = projectCreationParams.VersionControl;
            string siteAdminUser = projectCreationParams.SiteAdminUser;
            string siteAdminPass = projectCreationParams.SiteAdminPass;
            string siteAdminUserId = projectCreationParams.SiteAdminUserId;
            string oraTablespace = projectCreationParams.OraTablespace;
            string oraTempTablespace = projectCreationParams.OraTempTablespace;
            string additionalAdminUsers = projectCreationParams.TDAdminUsers;

            TDConnection templateTdConn = new TDConnection();
            TDConnection projectTdConn = new TDConnection();

            try
            {
                if (updateFunction != null)
                    updateFunction($"Creating project {projectCreationParams.TargetDomain}/{projectCreationParams.ProjectName}");

                // No copy options apply here. CreateProjectFromTemplate receives the Oracle
                // tablespaces or its empty-string defaults.
                if (projectCreationParams.AlmDb.Type == AlmDBType.Oracle)
                {
                    CreateProjectFromTemplate(sourceDomain, sourceTemplate, targetDomain, projectName, projectCreationParams.AlmDb, oraTablespace, oraTempTablespace);
                } else
                {
                    CreateProjectFromTemplate(sourceDomain, sourceTemplate, targetDomain, projectName, projectCreationParams.AlmDb);
                }

                if (updateFunction != null)
                    updateFunction($"Disabling Version Control :: {projectCreationParams.TargetDomain}/{projectCreationParams.ProjectName}");
                // As in the project-based workflow, failures while deactivating or disabling
                // version control are ignored.
                try
                {
                    _ = _restSApi.DeactivateProject(targetDomain, projectName).Result;
                    _ = _restSApi.DisableVersionControl(targetDomain, projectName).Result;
                }
                catch (Exception e)
                {
                }

                if (updateFunction != null)
                    updateFunction($"Activate Project :: {projectCreationParams.TargetDomain}/{projectCreationParams.ProjectName}");
                _ = _restSApi.ActivateProject(targetDomain, projectName).Result;

                bool userAdded = false;
                bool userJoinedProj = false;
                // Source membership and TDAdmin rights are checked and granted exactly as in the
                // project-based workflow, with the same two undo flags.
                bool inProject = IsUserInProject(sourceDomain, sourceTemplate, siteAdminUserId);
                bool inTDAdmin = false;
                if (!inProject)
                {
                    if (updateFunction != null)
                        updateFunction($"Add User toProject :: {projectCreationParams.TargetDomain}/{projectCreationParams.ProjectName} - {siteAdminUser}");

                    userAdded = true;
                    userJoinedProj = true;

                    AddUsersToProject(sourceDomain, sourceTemplate, siteAdminUserId);
                    AddUsersToGroup(sourceDomain, sourceTemplate, "TDAdmin", siteAdminUserId);
                    inTDAdmin = true;
                }

                string almUrl = ConfigurationManager.AppSettings["ALM.Url"];

                templateTdConn = new TDConnection();
                templateTdConn.InitConnectionEx(almUrl);
                templateTdConn.Login(siteAdminUser, siteAdminPass);
                templateTdConn.Connect(sourceDomain, sourceTemplate);

                // When the admin was already a source member but lacked TDAdmin, the group is
                // added and the OTA session is reopened after the change.
                if (userJoinedProj == false)
                {
                    Customization templateCustomization = templateTdConn.Customization;
                    CustomizationUsers templateUsers = templateCustomization.Users;
                    CustomizationUser templateCurUser = templateUsers[siteAdminUserId];
                    inTDAdmin = templateCurUser["TDAdmin"];
                    if (inTDAdmin == false)
                    {
                        AddUsersToGroup(sourceDomain, sourceTemplate, "TDAdmin", siteAdminUserId);
                        userAdded = true;

                        templateTdConn.Disconnect();
                        templateTdConn.Logout();
                        templateTdConn.ReleaseConnection();

                        templateTdConn.InitConnectionEx(almUrl);
                        templateTdConn.Login(siteAdminUser, siteAdminPass);
                        templateTdConn.Connect(sourceDomain, sourceTemplate);
                    }
                }

                // This progress message is sent even in SaaS mode, where the customization call
                // itself is skipped.
                if (updateFunction != null)
                    updateFunction($"Cross Project Customization :: {projectCreationParams.TargetDomain}/{projectCreationParams.ProjectName}");

                if (!_isSaaS) // Cannot do XPC BOCO on SaaS since we do not have access to the server
                    PerformCrossProjectCustomization(templateTdConn, targetDomain, projectName);
                // Admin membership on the new project is granted after the cross-project
                // customization call and before the project session opens.
                AddUsersToProject(targetDomain, projectName, siteAdminUserId);
                AddUsersToGroup(targetDomain, projectName, "TDAdmin", siteAdminUserId);

                if (additionalAdminUsers != null)
                {
                    AddUsersToProject(targetDomain, projectName, additionalAdminUsers);
                    AddUsersToGroup(targetDomain, projectName, "TDAdmin", additionalAdminUsers);
                }

                projectTdConn = new TDConnection();
                projectTdConn.InitConnectionEx(almUrl);
                projectTdConn.Login(siteAdminUser, siteAdminPass);
                projectTdConn.Connect(targetDomain, projectName);

                if (updateFunction != null)
                    updateFunction($"Copy Ruleset :: {projectCreationParams.TargetDomain}/{projectCreationParams.ProjectName}");
                // The same three copy steps run from the template session into the new project
                // session.
                CopyRuleset(templateTdConn, projectTdConn);

                if (updateFunction != null)
                    updateFunction($"Copy Project Params :: {projectCreationParams.TargetDomain}/{projectCreationParams.ProjectName}");
                CopyProjectParams(templateTdConn, projectTdConn);

                if (updateFunction != null)
                    updateFunction($"Copy Engine Files :: {projectCreationParams.TargetDomain}/{projectCreationParams.ProjectName}");
                CopyEngineFilesToProject(templateTdConn, projectTdConn);

                // Create AgiliProve Project

                if (updateFunction != null)
                    updateFunction($"Create AgiliProve Project :: {projectCreationParams.TargetDomain}/{projectCreationParams.ProjectName}");
                // Registers the new project under the PUID found through the project's own OTA
                // session.
                dbHelper.CreateAlmProjectAgiliProveDB(GetProjectPUID(projectTdConn), targetDomain, projectName, siteAdminUserId);

                var almHelper = AlmHelperFactory.Get(projectTdConn);
                if (!_isSaaS) // Cannot do history filters on SaaS since we do not have access to the server
                    UpdateHistoryFlags(almHelper);

                // Version control is enabled only on request, and the finally block reactivates
                // the project in every case.
                try
                {
                    if (versionControl == true)
                    {
                        if (updateFunction != null)
                            updateFunction($"Adding version control :: {projectCreationParams.TargetDomain}/{projectCreationParams.ProjectName}");

                        _ = _restSApi.DeactivateProject(targetDomain, projectName).Result;
                        _ = _restSApi.EnableVersionControl(targetDomain, projectName).Result;
                    }
                }
                catch(Exception e)
                {
                    throw;
                } 
                finally {
                    _ = _restSApi.ActivateProject(targetDomain, projectName).Result;
                }

                // Reverts whatever access was granted on the source, using the same two flags as
                // the project-based workflow.
                if (userJoinedProj == true)
                {
                    RemoveUsersFromProject(sourceDomain, sourceTemplate, siteAdminUserId);
                }
                else if (userAdded == true)
                {
                    Customization templateCustomization = templateTdConn.Customization;
                    CustomizationUsers templateUsers = templateCustomization.Users;
                    CustomizationUser templateCurUser = templateUsers[siteAdminUserId];

                    templateCustomization.Load();
                    templateCurUser.RemoveFromGroup("TDAdmin");
                    templateCustomization.Commit();
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                // Both sessions are released whether creation succeeded or threw.
                CleanupTDConnection(templateTdConn);
                CleanupTDConnection(projectTdConn);
            }
        }

        /// <summary>
        /// Mirrors DoCreateNewAgiliProveProjectFromProject, but the copy is made by
        /// CreateTemplateFromTemplate. Unlike the template-based project workflow, it updates
        /// history flags whatever the SaaS setting is.
        /// </summary>
        public void DoCreateNewAgiliProveTemplateFromTemplate(SApiHelper.IProjectCreationParams projectCreationParams, string copyOptions, IDbCreateAlmProjectAgiliProveDB dbHelper, AdminTaskUpdateDelegate updateFunction = null)
        {
            Log4NetExtensions.Trace(_logger, $"DoCreateNewAgiliProveTemplateFromTemplate::projectCreationParams({Log4NetExtensions.LogParam(projectCreationParams)})  copyOptions({Log4NetExtensions.LogParam(copyOptions)})  dbHelper({Log4NetExtensions.LogParam(dbHelper)})  updateFunction({Log4NetExtensions.LogParam(updateFunction)})");

            string sourceDomain = projectCreationParams.SourceDomain;
            string sourceTemplate = projectCreationParams.SourceTemplate;
            string targetDomain = projectCreationParams.TargetDomain;
            string projectName = projectCreationParams.ProjectName;
            bool versionControl = projectCreationParams.VersionControl;
            string siteAdminUser = projectCreationParams.SiteAdminUser;
            string siteAdminPass = projectCreationParams.SiteAdminPass;
            string siteAdminUserId = projectCreationParams.SiteAdminUserId;
            string oraTablespace = projectCreationParams.OraTablespace;
            string oraTempTablespace = projectCreationParams.OraTempTablespace;
            string additionalAdminUsers = projectCreationParams.TDAdminUsers;

            TDConnection templateTdConn = new TDConnection();
            TDConnection projectTdConn = new TDConnection();
            try
            {
                if (updateFunction != null)
                    updateFunction($"Creating project {projectCreationParams.TargetDomain}/{projectCreationParams.ProjectName}");

                // Oracle targets pass their tablespace names, and other database types use the
                // empty-string defaults.
                if (projectCreationParams.AlmDb.Type == AlmDBType.Oracle)
                {
                    CreateTemplateFromTemplate(sourceDomain, sourceTemplate, targetDomain, projectName, projectCreationParams.AlmDb, oraTablespace, oraTempTablespace);
                } else
                {
                    CreateTemplateFromTemplate(sourceDomain, sourceTemplate, targetDomain, projectName, projectCreationParams.AlmDb);
                }

                if (updateFunction != null)
                    updateFunction($"Disabling Version Control :: {projectCreationParams.TargetDomain}/{projectCreationParams.ProjectName}");
                // Failures while deactivating or disabling version control are caught and ignored
                // here too.
                try
                {
                    _ = _restSApi.DeactivateProject(targetDomain, projectName).Result;
                    _ = _restSApi.DisableVersionControl(targetDomain, projectName).Result;
                }
                catch (Exception e)
                {
                }

                if (updateFunction != null)
                    updateFunction($"Activate Project :: {projectCreationParams.TargetDomain}/{projectCreationParams.ProjectName}");
                _ = _restSApi.ActivateProject(targetDomain, projectName).Result;

                bool userAdded = false;
                bool userJoinedProj = false;
                // Membership is checked against the source template that the OTA session logs into
                // next.
                bool inProject = IsUserInProject(sourceDomain, sourceTemplate, siteAdminUserId);
                bool inTDAdmin = false;

                if (!inProject)
                {
                    if (updateFunction != null)
                        updateFunction($"Add User toProject :: {projectCreationParams.TargetDomain}/{projectCreationParams.ProjectName} - {siteAdminUser}");

                    userAdded = true;
                    userJoinedProj = true;

                    AddUsersToProject(sourceDomain, sourceTemplate, siteAdminUserId);
                    AddUsersToGroup(sourceDomain, sourceTemplate, "TDAdmin", siteAdminUserId);
                    inTDAdmin = true;
                }

                string almUrl = ConfigurationManager.AppSettings["ALM.Url"];

                templateTdConn = new TDConnection();
                templateTdConn.InitConnectionEx(almUrl);
                templateTdConn.Login(siteAdminUser, siteAdminPass);
                templateTdConn.Connect(sourceDomain, sourceTemplate);

                // An existing member without TDAdmin is added to the group, and the session is
                // rebuilt after the change.
                if (userJoinedProj == false)
                {
                    Customization templateCustomization = templateTdConn.Customization;
                    CustomizationUsers templateUsers = templateCustomization.Users;
                    CustomizationUser templateCurUser = templateUsers[siteAdminUserId];
                    inTDAdmin = templateCurUser["TDAdmin"];
                    if (inTDAdmin == false)
                    {
                        AddUsersToGroup(sourceDomain, sourceTemplate, "TDAdmin", siteAdminUserId);
                        userAdded = true;

                        templateTdConn.Disconnect();
                        templateTdConn.Logout();
                        templateTdConn.ReleaseConnection();

                        templateTdConn.InitConnectionEx(almUrl);
                        templateTdConn.Login(siteAdminUser, siteAdminPass);
                        templateTdConn.Connect(sourceDomain, sourceTemplate);
                    }
                }

                // The new project must list the site admin before projectTdConn logs into it.
                AddUsersToProject(targetDomain, projectName, siteAdminUserId);
                AddUsersToGroup(targetDomain, projectName, "TDAdmin", siteAdminUserId);

                if (additionalAdminUsers != null)
                {
                    AddUsersToProject(targetDomain, projectName, additionalAdminUsers);
                    AddUsersToGroup(targetDomain, projectName, "TDAdmin", additionalAdminUsers);
                }

                projectTdConn = new TDConnection();
                projectTdConn.InitConnectionEx(almUrl);
                projectTdConn.Login(siteAdminUser, siteAdminPass);
                projectTdConn.Connect(targetDomain, projectName);

                if (updateFunction != null)
                    updateFunction($"Copy Ruleset :: {projectCreationParams.TargetDomain}/{projectCreationParams.ProjectName}");
                // The settings category, project parameters and root attachments are copied from
                // source to target in this order.
                CopyRuleset(templateTdConn, projectTdConn);

                if (updateFunction != null)
                    updateFunction($"Copy Project Params :: {projectCreationParams.TargetDomain}/{projectCreationParams.ProjectName}");
                CopyProjectParams(templateTdConn, projectTdConn);

                if (updateFunction != null)
                    updateFunction($"Copy Engine Files :: {projectCreationParams.TargetDomain}/{projectCreationParams.ProjectName}");
                CopyEngineFilesToProject(templateTdConn, projectTdConn);

                if (updateFunction != null)
                    updateFunction($"Create AgiliProve Project :: {projectCreationParams.TargetDomain}/{projectCreationParams.ProjectName}");
                // Throws InvalidOperationException when the OTA session cannot see the new
                // project's PUID.
                dbHelper.CreateAlmProjectAgiliProveDB(GetProjectPUID(projectTdConn), targetDomain, projectName, siteAdminUserId);

                var almHelper = AlmHelperFactory.Get(projectTdConn);
                UpdateHistoryFlags(almHelper);

                // Deactivates and enables version control only on request, and reactivates the
                // project in every case.
                try
                {
                    if (versionControl == true)
                    {
                        if (updateFunction != null)
                            updateFunction($"Adding version control :: {projectCreationParams.TargetDomain}/{projectCreationParams.ProjectName}");

                        _ = _restSApi.DeactivateProject(targetDomain, projectName).Result;
                        _ = _restSApi.EnableVersionControl(targetDomain, projectName).Result;
                    }
                }
                catch(Exception e)
                {
                    throw;
                } 
                finally {
                    _ = _restSApi.ActivateProject(targetDomain, projectName).Result;
                }

                // Undoes the source membership or the TDAdmin grant recorded earlier.
                if (userJoinedProj == true)
                {
                    RemoveUsersFromProject(sourceDomain, sourceTemplate, siteAdminUserId);
                }
                else if (userAdded == true)
                {
                    Customization templateCustomization = templateTdConn.Customization;
                    CustomizationUsers templateUsers = templateCustomization.Users;
                    CustomizationUser templateCurUser = templateUsers[siteAdminUserId];

                    templateCustomization.Load();
                    templateCurUser.RemoveFromGroup("TDAdmin");
                    templateCustomization.Commit();
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                // Releases both OTA sessions on every exit path.
                CleanupTDConnection(templateTdConn);
                CleanupTDConnection(projectTdConn);
            }
        }

        /// <summary>
        /// Imports a project from a file through REST and registers its PUID in the database. No
        /// OTA session is opened, so the PUID comes from the REST lookup instead.
        /// </summary>
        public void DoCreateTemplateFromQCP(IDbCreateAlmProjectAgiliProveDB dbHelper,
            string domainName, string projectName, AlmDBType dbType, string dbServerName,
            bool versionControl, string QCPFile, string tableSpace = "", string tempTableSpace = "")
        {
            Log4NetExtensions.Trace(_logger, $"DoCreateTemplateFromQCP::dbHelper({Log4NetExtensions.LogParam(dbHelper)})  domainName({Log4NetExtensions.LogParam(domainName)})  projectName({Log4NetExtensions.LogParam(projectName)})  dbType({Log4NetExtensions.LogParam(dbType)})  dbServerName({Log4NetExtensions.LogParam(dbServerName)})  versionControl({Log4NetExtensions.LogParam(versionControl)})  QCPFile({Log4NetExtensions.LogParam(QCPFile)})  tableSpace({Log4NetExtensions.LogParam(tableSpace)})  tempTableSpace({Log4NetExtensions.LogParam(tempTableSpace)})");

            // An unknown server name throws KeyNotFoundException here, before anything is
            // imported.
            SApiHelper.IAlmDBInfo almDBInfo = GetDBServer(dbServerName);
            // The type code starts at 1 and gains 2 when version control is requested, so true
            // gives 3 and false gives 1.
            int projectType = 1;
            if (versionControl)
                projectType = projectType + 2;



            // The third element of the credentials tuple is the user id recorded as the project's
            // owner in the database.
            var creds = GetSiteAdminCreds();
            string siteAdminUserId = creds.Item3;

            _ = _restSApi.ImportTemplate(domainName, projectName, almDBInfo, tableSpace, tempTableSpace, projectType, 
                                                    QCPFile).Result;
            // Uses the REST PUID lookup, which needs no OTA session on the new project.
            var projPUID = GetProjectPUID(domainName, projectName);

            dbHelper.CreateAlmProjectAgiliProveDB(projPUID, domainName, projectName, siteAdminUserId);
        }

        public List<SApiHelper.IAlmDBInfo> GetAllDBServers()
        {
            Log4NetExtensions.Trace(_logger, $"GetAllDBServers::");

            var dbServers = _restSApi.GetAllDBServers().Result;
            return dbServers;
        }

        public List<string> GetAllDomains()
        {
            Log4NetExtensions.Trace(_logger, $"GetAllDomains::");

            var domains = _restSApi.GetAllDomains().Result;
            return domains;
        }

        public List<AlmUserInfo> GetAllUsers()
        {
            Log4NetExtensions.Trace(_logger, $"GetAllUsers::");

            var users = _restSApi.GetAllUsers().Result;
            return users;
        }

        public List<string> GetALMSessionInfo()
        {
            Log4NetExtensions.Trace(_logger, $"GetALMSessionInfo::");

            var connInfos = _restSApi.GetConnectionInfos().Result;
            // Keeps only the project session id of each connection entry, in the order returned.
            var userSesionIds = connInfos.Select(o => o.ProjectSessionId).ToList();
            return userSesionIds;
        }

        public List<ALMConnInfo> GetConnectionInfos()
        {
            Log4NetExtensions.Trace(_logger, $"GetConnectionInfos::");

            var connInfos = _restSApi.GetConnectionInfos().Result;
            return connInfos;
        }

        public SApiHelper.IAlmDBInfo GetDBServer(string name)
        {
            Log4NetExtensions.Trace(_logger, $"GetDBServer::name({Log4NetExtensions.LogParam(name)})");

            var dbServers = _restSApi.GetAllDBServers().Result;
            // Matches names case-insensitively and takes the first hit, so "ORA1" finds a server
            // listed as "ora1".
            var dbServer = dbServers.FirstOrDefault(o => o.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (dbServer != null)
            {
                return dbServer;
            } else
            {
                // Callers such as DoCreateTemplateFromQCP rely on this exception to stop before
                // creating anything.
                throw new KeyNotFoundException($"Couldn't find DBServer <{name}>");
            }
        }

        public List<SApiHelper.IDomainProject> GetDomainProjectList(bool activeOnly = false)
        {
            Log4NetExtensions.Trace(_logger, $"GetDomainProjectList::activeOnly({Log4NetExtensions.LogParam(activeOnly)})");

            var domainProjects = _restSApi.GetDomainProjectList(activeOnly).Result;
            return domainProjects;
        }

        public List<SApiHelper.IDomainProject> GetLinkedProjects(string domainName, string templateName)
        {
            Log4NetExtensions.Trace(_logger, $"GetLinkedProjects::domainName({Log4NetExtensions.LogParam(domainName)})  templateName({Log4NetExtensions.LogParam(templateName)})");

            var projs = _restSApi.GetLinkedProjects(domainName, templateName).Result;
            return projs;
        }

        public List<SApiHelper.ITablespaceInfo> GetOracleTablespaceInfo(SApiHelper.IAlmDBInfo almDBInfo)
        {
            Log4NetExtensions.Trace(_logger, $"GetOracleTablespaceInfo::almDBInfo({Log4NetExtensions.LogParam(almDBInfo)})");

            var tblspcs = _restSApi.GetOracleTablespaceInfo(almDBInfo).Result;
            return tblspcs;
        }

        public List<string> GetProjectsInDomain(string domain, bool activeOnly = false)
        {
            Log4NetExtensions.Trace(_logger, $"GetProjectsInDomain::domain({Log4NetExtensions.LogParam(domain)})  activeOnly({Log4NetExtensions.LogParam(activeOnly)})");

            var domainProjectList = _restSApi.GetDomainProjectList(activeOnly).Result;
            // Fetches every domain's projects and filters on the client side with a
            // case-insensitive domain match. An unknown domain gives an empty list rather than an
            // error.
            var projectsInDomain = domainProjectList.Where(o => o.Domain.Equals(domain, StringComparison.OrdinalIgnoreCase)).ToList().Select(o => o.Project).ToList();
            return projectsInDomain;
        }

        /// <summary>
        /// Creates the REST client itself when none exists, so it works before Connect. The tuple's
        /// third element is read as the site-admin user id elsewhere in this class.
        /// </summary>
        public (string, string, string) GetSiteAdminCreds()
        {
            Log4NetExtensions.Trace(_logger, $"GetSiteAdminCreds::");

            bool doDisconnect = false;
            if (_restSApi == null)
            {
                _restSApi = new RestSApi();
            }

            // This call is synchronous, with no task to wait on.
            var adminCreds = _restSApi.GetSiteAdminCreds();

            if (doDisconnect)
            {
                _restSApi = null;
            }
            return adminCreds;
        }

        public string GetSiteSingleParam(string paramName)
        {
            Log4NetExtensions.Trace(_logger, $"GetSiteSingleParam::paramName({Log4NetExtensions.LogParam(paramName)})");

            var value = _restSApi.GetSiteParameter(paramName).Result;
            return value;
        }

        public SApiHelper.IDomainProject GetTemplateForProject(string domain, string project)
        {
            Log4NetExtensions.Trace(_logger, $"GetTemplateForProject::domain({Log4NetExtensions.LogParam(domain)})  project({Log4NetExtensions.LogParam(project)})");

            var templateInfo = _restSApi.GetTemplateForProject(domain, project).Result;
            return templateInfo;
        }

        public Dictionary<string, List<SApiHelper.IDomainProject>> GetTemplatesByDomain(bool activeOnly = false)
        {
            Log4NetExtensions.Trace(_logger, $"GetTemplatesByDomain::activeOnly({Log4NetExtensions.LogParam(activeOnly)})");

            var domainProjects = _restSApi.GetDomainProjectList(activeOnly).Result;
            // The Type filter ignores case, so "template" and "TEMPLATE" both qualify.
            var templates = domainProjects.Where(o => o.Type.Equals("Template", StringComparison.OrdinalIgnoreCase)).ToList();
            // Grouping uses the default string comparer, so domains differing only in case become
            // separate keys. Domains without templates do not appear in the dictionary.
            var templatesByDomain = templates
                .GroupBy(project => project.Domain)
                .ToDictionary(dp => dp.Key, dp => dp.ToList());

            return templatesByDomain;
        }

        public bool IsProjectActive(string domain, string project)
        {
            Log4NetExtensions.Trace(_logger, $"IsProjectActive::domain({Log4NetExtensions.LogParam(domain)})  project({Log4NetExtensions.LogParam(project)})");

            var isActive = _restSApi.IsProjectActive(domain, project).Result;
            return isActive;
        }

        public bool IsUserInProject(string domainName, string projectName, string userName)
        {
            Log4NetExtensions.Trace(_logger, $"IsUserInProject::domainName({Log4NetExtensions.LogParam(domainName)})  projectName({Log4NetExtensions.LogParam(projectName)})  userName({Log4NetExtensions.LogParam(userName)})");

            return _restSApi.IsUserInProject(domainName, projectName, userName).Result;
        }

        public void LinkProject(string templateDomain, string templateName, string projectDomain, string projectName)
        {
            Log4NetExtensions.Trace(_logger, $"LinkProject::templateDomain({Log4NetExtensions.LogParam(templateDomain)})  templateName({Log4NetExtensions.LogParam(templateName)})  projectDomain({Log4NetExtensions.LogParam(projectDomain)})  projectName({Log4NetExtensions.LogParam(projectName)})");

            var linkedProjects = _restSApi.GetLinkedProjects(templateDomain, templateName).Result;
            // Both domain and project are compared case-insensitively against the existing links
            // of the template.
            bool alreadyLinked = linkedProjects.Any(o => o.Domain.Equals(projectDomain, StringComparison.OrdinalIgnoreCase) && o.Project.Equals(projectName, StringComparison.OrdinalIgnoreCase));

            // Returning early keeps an existing link from being requested a second time.
            if (alreadyLinked)
                return;

            var ok = _restSApi.AddLinkedProject(templateDomain, templateName, projectDomain, projectName).Result;
        }

        public void RemoveUsersFromProject(string domainName, string projectName, string userNames)
        {
            Log4NetExtensions.Trace(_logger, $"RemoveUsersFromProject::domainName({Log4NetExtensions.LogParam(domainName)})  projectName({Log4NetExtensions.LogParam(projectName)})  userNames({Log4NetExtensions.LogParam(userNames)})");

            _ = _restSApi.RemoveUsers(domainName, projectName, userNames).Result;
        }

        /// <summary>
        /// Runs a direct SQL update that turns on history for active, non-virtual fields of a fixed
        /// list of step tables. It then toggles and restores the TEST.TS_TYPE history flag through
        /// the OTA customization.
        /// </summary>
        public void UpdateHistoryFlags(IAlmHelper targetHelper)
        {
            Log4NetExtensions.Trace(_logger, $"UpdateHistoryFlags::targetHelper({Log4NetExtensions.LogParam(targetHelper)})");

            // Only an AlmHelperCOM helper carries the OTA connection that is needed here, and any
            // other helper type throws InvalidCastException.
            TDConnection tdConn = ((AlmHelperCOM)targetHelper).otaTDConn;

            Command cmd = tdConn.Command;

            StringBuilder sql = new StringBuilder();
            sql.Append("Update SYSTEM_FIELD SET SF_IS_HISTORY = 'Y' WHERE SF_IS_ACTIVE = 'Y' AND SF_IS_VIRTUAL = 'N'");
            if (!"STEP,DESSTEPS,COMPONENT_STEP".Equals("*"))
            {
                string delimiter = "";
                // The IN list is built from the fixed table list. The first name has no comma in
                // front and every later one does, giving 'STEP','DESSTEPS','COMPONENT_STEP'.
                sql.Append("AND SF_TABLE_NAME IN (");

                string[] fieldGroups = "STEP,DESSTEPS,COMPONENT_STEP".Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string fieldGroup in fieldGroups)
                {
                    sql.Append(delimiter + "'" + fieldGroup + "'");
                    delimiter = ",";
                }
                sql.Append(")");
            }

            cmd.CommandText = sql.ToString();
            // The update runs as a raw command against SYSTEM_FIELD, outside the OTA customization
            // object.
            cmd.Execute();

            Customization customization = tdConn.Customization;
            customization.Load();
            CustomizationFields cFields = customization.Fields;
            CustomizationField field = cFields["TEST", "TS_TYPE"];
            // The original flag is saved so it can be restored after the first commit.
            bool isHistory = field.IsHistory;
            if (isHistory)
                field.IsHistory = false;
            else
                field.IsHistory = true;
            // The first commit stores the inverted flag. For example, an original true is
            // committed as false.
            customization.Commit();

            customization.Load();
            // The second commit writes the saved value back, so TS_TYPE ends as it started after
            // two customization commits.
            field.IsHistory = isHistory;
            customization.Commit();

            customization.Load();
        }


        public void VerifyCreds(string almUrl, string uid, string pwd)
        {
            Log4NetExtensions.Trace(_logger, $"VerifyCreds::almUrl({Log4NetExtensions.LogParam(almUrl)})  uid({Log4NetExtensions.LogParam(uid)})  pwd(***)");

            // Static call on RestSApi, so it needs no connected client.
            var verified = RestSApi.VerifyCreds(almUrl, uid, pwd).Result;
        }

        private static string AlmDecodePassword(string encodedPassword)
        {
            Log4NetExtensions.Trace(_logger, $"AlmDecodePassword::encodedPassword(***)");

            AlmEncodeDecode encDec = new AlmEncodeDecode();
            // The encoded value never reaches the log. Decoding is delegated entirely to
            // AlmEncodeDecode.
            return encDec.decodePwd(encodedPassword);
        }

        /// <summary>
        /// Tears down an OTA session as far as its state allows. A logged-in session is
        /// disconnected and logged out, and a connected one is released.
        /// </summary>
        private static void CleanupTDConnection(TDConnection tdc)
        {
            Log4NetExtensions.Trace(_logger, $"CleanupTDConnection::tdc({Log4NetExtensions.LogParam(tdc)})");

            try
            {
                // A connection that was created but never initialised reports neither state, so
                // nothing is called on it.
                if (tdc.LoggedIn)
                {
                    tdc.Disconnect();
                    tdc.Logout();
                }

                if (tdc.Connected)
                {
                    tdc.ReleaseConnection();
                }
            }
            catch(Exception e)
            {
            }
        }

        private void CopyRuleset(TDConnection sourceConnection, TDConnection targetConnection)
        {
            Log4NetExtensions.Trace(_logger, $"CopyRuleset::sourceConnection({Log4NetExtensions.LogParam(sourceConnection)})  targetConnection({Log4NetExtensions.LogParam(targetConnection)})");

            // Copies a single settings category, fixed by name, from source to target.
            CopyCommonSettingsCategory(sourceConnection, targetConnection, "BravoTia_AgiliProve_ALM_Config");
        }

        private void CopyCommonSettingsCategory(TDConnection sourceConnection, TDConnection targetConnection, string categoryName, bool force = true)
        {
            Log4NetExtensions.Trace(_logger, $"CopyCommonSettingsCategory::sourceConnection({Log4NetExtensions.LogParam(sourceConnection)})  targetConnection({Log4NetExtensions.LogParam(targetConnection)})  categoryName({Log4NetExtensions.LogParam(categoryName)})  force({Log4NetExtensions.LogParam(force)})");

            try
            {
                // Both connections' CommonSettings objects are opened on the same category name so
                // items can be compared name by name.
                Settings sourceSettings = sourceConnection.CommonSettings;
                Settings targetSettings = targetConnection.CommonSettings;

                sourceSettings.Open(categoryName);
                targetSettings.Open(categoryName);

                // Only items present in the source are visited. Target items with no source
                // counterpart are left untouched.
                foreach (string itemName in sourceSettings.EnumItems)
                {
                    // A null value on either side is read as an empty string, so a missing item
                    // and an empty one count as equal.
                    string sourceVal = sourceSettings[itemName] ?? "";
                    string targetVal = targetSettings[itemName] ?? "";

                    // The item is written only when it differs and force is set. With force false
                    // nothing is changed, and each changed item is posted straight away.
                    if (!targetVal.Equals(sourceVal) & force)
                    {
                        targetSettings[itemName] = sourceVal;
                        targetSettings.Post();
                    }
                }

                sourceSettings.Close();
                targetSettings.Close();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Rebuilds the target's TemplateParams from the source's ProjectParams. It then writes
        /// source values into the target's ProjectParams, either for every key or only for keys the
        /// target has left at their template value.
        /// </summary>
        private void CopyProjectParams(TDConnection sourceConnection, TDConnection targetConnection, bool forceProjectParams = true)
        {
            Log4NetExtensions.Trace(_logger, $"CopyProjectParams::sourceConnection({Log4NetExtensions.LogParam(sourceConnection)})  targetConnection({Log4NetExtensions.LogParam(targetConnection)})  forceProjectParams({Log4NetExtensions.LogParam(forceProjectParams)})");

            try
            {
                Settings sourceSettings = sourceConnection.CommonSettings;
                Settings targetSettings = targetConnection.CommonSettings;

                Dictionary<string, string> sourceProjectParams = GetAllSettings(sourceSettings, "ProjectParams");

                Dictionary<string, string> targetProjectParams = GetAllSettings(targetSettings, "ProjectParams");
                Dictionary<string, string> targetTemplateParams = GetAllSettings(targetSettings, "TemplateParams");
                Dictionary<string, string> newProjectParams = new Dictionary<string, string>();

                // All callers use the default of true, so every source parameter overwrites the
                // target's ProjectParams.
                if (forceProjectParams)
                {
                    foreach (var param in sourceProjectParams)
                    {
                        newProjectParams.Add(param.Key, param.Value);
                    }
                }
                else
                {
                    foreach (var param in sourceProjectParams)
                    {
                        // Missing keys read as empty strings. A key that exists in neither target
                        // category therefore counts as unchanged and is copied.
                        string existingProjectVal = targetProjectParams.ContainsKey(param.Key) ? targetProjectParams[param.Key] : "";
                        string existingTemplateVal = targetTemplateParams.ContainsKey(param.Key) ? targetTemplateParams[param.Key] : "";

                        // A target project value that still equals its template value counts as
                        // unmodified and is replaced. For key A with project "x" and template "x",
                        // the source value is written, while with project "y" and template "x",
                        // "y" is kept.
                        if (existingProjectVal.Equals(existingTemplateVal))
                        {
                            newProjectParams.Add(param.Key, param.Value);
                        }
                    }
                }

                // The old TemplateParams category is deleted and posted before being rebuilt, so
                // keys that no longer exist in the source do not survive.
                targetSettings.DeleteCategory("TemplateParams");
                targetSettings.Post();

                // The new TemplateParams holds every source ProjectParams entry, including those
                // skipped for ProjectParams when force is false.
                targetSettings.Open("TemplateParams");
                foreach (var param in sourceProjectParams)
                {
                    targetSettings[param.Key] = param.Value;
                }
                targetSettings.Post();
                targetSettings.Close();

                // Only the chosen keys are written into ProjectParams. Target keys absent from the
                // source keep their values.
                targetSettings.Open("ProjectParams");
                foreach (var param in newProjectParams)
                {
                    targetSettings[param.Key] = param.Value;
                }
                targetSettings.Post();

                sourceSettings.Close();
                targetSettings.Close();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The source is deactivated for the copy and reactivated afterwards only if it was active
        /// before, so an inactive source stays inactive. The reactivation also runs if creation
        /// throws.
        /// </summary>
        private void CreateProjectFromProject(string templateDomain, string templateName, string targetDomain, string projectName, SApiHelper.IAlmDBInfo almDb, string copyOptions, string oracleTableSpace = "", string oracleTempTableSpace = "")
        {
            Log4NetExtensions.Trace(_logger, $"CreateProjectFromProject::templateDomain({Log4NetExtensions.LogParam(templateDomain)})  templateName({Log4NetExtensions.LogParam(templateName)})  targetDomain({Log4NetExtensions.LogParam(targetDomain)})  projectName({Log4NetExtensions.LogParam(projectName)})  almDb({Log4NetExtensions.LogParam(almDb)})  copyOptions({Log4NetExtensions.LogParam(copyOptions)})  oracleTableSpace({Log4NetExtensions.LogParam(oracleTableSpace)})  oracleTempTableSpace({Log4NetExtensions.LogParam(oracleTempTableSpace)})");

            // Activation state is read before any change, so the finally block can restore exactly
            // what was there.
            bool wasTemplateActive = _restSApi.IsProjectActive(templateDomain, templateName).Result;
            if (wasTemplateActive)
            {
                _ = _restSApi.DeactivateProject(templateDomain, templateName).Result;
            }

            try
            {
                // copyOptions and the tablespaces go unchanged to the REST project copy.
                var createRet = _restSApi.CreateProjectFromProject(templateDomain, templateName, targetDomain, projectName, almDb, copyOptions, oracleTableSpace, oracleTempTableSpace).Result;
            }
            finally
            {
                if (wasTemplateActive) _ = _restSApi.ActivateProject(templateDomain, templateName).Result;
            }
        }

        /// <summary>
        /// Uses the same deactivate, create and conditional-reactivate pattern as
        /// CreateProjectFromProject. LinkToTemplate stays true for every caller in this class.
        /// </summary>
        private void CreateProjectFromTemplate(string templateDomain, string templateName, string targetDomain, string projectName, SApiHelper.IAlmDBInfo almDb, string oracleTableSpace = "", string oracleTempTableSpace = "", bool LinkToTemplate = true)
        {
            Log4NetExtensions.Trace(_logger, $"CreateProjectFromTemplate::templateDomain({Log4NetExtensions.LogParam(templateDomain)})  templateName({Log4NetExtensions.LogParam(templateName)})  targetDomain({Log4NetExtensions.LogParam(targetDomain)})  projectName({Log4NetExtensions.LogParam(projectName)})  almDb({Log4NetExtensions.LogParam(almDb)})  oracleTableSpace({Log4NetExtensions.LogParam(oracleTableSpace)})  oracleTempTableSpace({Log4NetExtensions.LogParam(oracleTempTableSpace)})  LinkToTemplate({Log4NetExtensions.LogParam(LinkToTemplate)})");

            // Remembers whether the template was active so only an active one is reactivated.
            bool wasTemplateActive = _restSApi.IsProjectActive(templateDomain, templateName).Result;
            if (wasTemplateActive)
            {
                _ = _restSApi.DeactivateProject(templateDomain, templateName).Result;
            }

            try
            {
                var createRet = _restSApi.CreateProjectFromTemplate(templateDomain, templateName, targetDomain, projectName, almDb, oracleTableSpace, oracleTempTableSpace, LinkToTemplate).Result;
            }
            finally
            {
                // Runs even when creation throws, so an active template is not left deactivated.
                if (wasTemplateActive) _ = _restSApi.ActivateProject(templateDomain, templateName).Result;
            }
        }

        /// <summary>
        /// Same pattern with the REST template-from-template call. The source is reactivated
        /// afterwards only if it was active before.
        /// </summary>
        private void CreateTemplateFromTemplate(string sourceDomain, string sourceTemplate, string targetDomain, string projectName, SApiHelper.IAlmDBInfo almDb, string oracleTableSpace = "", string oracleTempTableSpace = "")
        {
            Log4NetExtensions.Trace(_logger, $"CreateTemplateFromTemplate::sourceDomain({Log4NetExtensions.LogParam(sourceDomain)})  sourceTemplate({Log4NetExtensions.LogParam(sourceTemplate)})  targetDomain({Log4NetExtensions.LogParam(targetDomain)})  projectName({Log4NetExtensions.LogParam(projectName)})  almDb({Log4NetExtensions.LogParam(almDb)})  oracleTableSpace({Log4NetExtensions.LogParam(oracleTableSpace)})  oracleTempTableSpace({Log4NetExtensions.LogParam(oracleTempTableSpace)})");

            bool wasTemplateActive = _restSApi.IsProjectActive(sourceDomain, sourceTemplate).Result;
            if (wasTemplateActive)
            {
                _ = _restSApi.DeactivateProject(sourceDomain, sourceTemplate).Result;
            }

            try
            {
                var createRet = _restSApi.CreateTemplateFromTemplate(sourceDomain, sourceTemplate, targetDomain, projectName, almDb, oracleTableSpace, oracleTempTableSpace).Result;
            }
            finally
            {
                if (wasTemplateActive) _ = _restSApi.ActivateProject(sourceDomain, sourceTemplate).Result;
            }
        }

        /// <summary>
        /// Opens the category on the given settings object and copies every item into a new
        /// dictionary, leaving the category open for the caller.
        /// </summary>
        private Dictionary<string, string> GetAllSettings(Settings settings, string categoryName)
        {
            Log4NetExtensions.Trace(_logger, $"GetAllSettings::settings({Log4NetExtensions.LogParam(settings)})  categoryName({Log4NetExtensions.LogParam(categoryName)})");

            Dictionary<string, string> thisDictionary = new Dictionary<string, string>();
            settings.Open(categoryName);

            foreach (string itemName in settings.EnumItems)
            {
                // Null values are stored as empty strings, so lookups never return null.
                string itemValue = settings[itemName] ?? "";
                // Dictionary.Add throws on a duplicate item name.
                thisDictionary.Add(itemName, itemValue);
            }

            return thisDictionary;
        }

        /// <summary>
        /// Replaces the target root requirement's attachments with the source's. The files are
        /// downloaded to a local temp folder and uploaded again from there.
        /// </summary>
        private void CopyEngineFilesToProject(TDConnection sourceConn, TDConnection targetConn)
        {
            Log4NetExtensions.Trace(_logger, $"CopyEngineFilesToProject::sourceConn({Log4NetExtensions.LogParam(sourceConn)})  targetConn({Log4NetExtensions.LogParam(targetConn)})");

            Req reqTemplate = GetRootRequirementReference(sourceConn);
            var srcFilesList = GetRequirementAttachments(reqTemplate);
            // With no source attachments the method returns before touching the target, so the
            // target keeps whatever attachments it already had.
            if (srcFilesList.Count <= 0)
                return;

            // Restore the attachments from the root requirement of the template

            List<string> copiedPluginFileList = new List<string>();
            foreach (Attachment attach in srcFilesList)
            {
                // Original file names are collected first because DownloadFile renames each
                // download to this name, and the upload loop rebuilds the local paths from them.
                var pluginFileName = attach[(int)OTA_ATTACH_NAME_TYPE.ORIGINAL_NAME];
                copiedPluginFileList.Add(pluginFileName);
            }

            var localPath = GetExtendedLocalPath();
            var saveFilesRet = DownloadFilesFromRequirementsRootFolder(sourceConn, localPath);

            // Existing target attachments are removed before uploading, so the target ends with
            // exactly the source's file set.
            ClearRootRequirementAttachments(targetConn);
            foreach (var fileName in copiedPluginFileList)
            {
                // The folder path ends with a separator, so plain concatenation gives a valid file
                // path.
                UploadFileToRootRequirement(targetConn, localPath + fileName);
            }
        }

        private void DeleteLocalFileIfExists(string pluginFileSpec)
        {
            Log4NetExtensions.Trace(_logger, $"DeleteLocalFileIfExists::pluginFileSpec({Log4NetExtensions.LogParam(pluginFileSpec)})");

            // A missing file is not an error and needs no action.
            if (!File.Exists(pluginFileSpec))
            {
                return;
            }

            try
            {
                File.Delete(pluginFileSpec);
            }
            catch
            {
                throw;
            }
        }

        private void DownloadFile(Attachment otaAttachment, string filePath)
        {
            Log4NetExtensions.Trace(_logger, $"DownloadFile::otaAttachment({Log4NetExtensions.LogParam(otaAttachment)})  filePath({Log4NetExtensions.LogParam(filePath)})");

            ExtendedStorage attachStorage = otaAttachment.AttachmentStorage;
            // The storage downloads into this folder under the attachment's repository name.
            // filePath must end with a separator because names are appended to it directly.
            attachStorage.ClientPath = filePath;

            List saveFileOut;
            string refNum = (string)otaAttachment[(int)OTA_ATTACH_NAME_TYPE.REPOSITORY_NAME];
            bool isErrOccur = false;
            string filename = (string)otaAttachment[(int)OTA_ATTACH_NAME_TYPE.ORIGINAL_NAME];

            // The out flag reports an ALM-side error instead of an exception.
            string bgFilename = attachStorage.LoadEx(refNum, true, out saveFileOut, out isErrOccur);
            if (isErrOccur)
            {
                // The partial download is removed before throwing so no stray repository-named
                // file stays in the folder.
                if (File.Exists(filePath + refNum))
                    File.Delete(filePath + refNum);
                throw new InvalidOperationException("ALM reported an error occurred when downloading file: " + refNum);
            }
            // Renames the download to its original name. File.Move throws if that name already
            // exists, which is why the caller deletes the old local copy first.
            File.Move(filePath + refNum, filePath + filename);
        }

        private int DownloadFilesFromRequirementsRootFolder(TDConnection tdConn, string filePath)
        {
            Log4NetExtensions.Trace(_logger, $"DownloadFilesFromRequirementsRootFolder::tdConn({Log4NetExtensions.LogParam(tdConn)})  filePath({Log4NetExtensions.LogParam(filePath)})");

            // Re-reads the root requirement's attachment list on this connection and downloads
            // each one in turn.
            Req reqTemplate = GetRootRequirementReference(tdConn);
            var attachRes = GetRequirementAttachments(reqTemplate);

            foreach (Attachment attach in attachRes)
            {
                var reqFileName = attach[(int)OTA_ATTACH_NAME_TYPE.ORIGINAL_NAME];
                var reqLocalFileSpec = filePath + reqFileName;

                // Delete existing local file (squash)
                DeleteLocalFileIfExists(reqLocalFileSpec);

                // Download attachment
                DownloadFile(attach, filePath);
            }

            return 0;
        }

        private Req GetRootRequirementReference(TDConnection tdConn)
        {
            Log4NetExtensions.Trace(_logger, $"GetRootRequirementReference::tdConn({Log4NetExtensions.LogParam(tdConn)})");

            ReqFactory reqFactory = tdConn.ReqFactory;
            // Requirement id 0 is what every attachment step in this class treats as the root
            // requirement.
            Req req = reqFactory[0];
            return req;
        }

        private void ClearRootRequirementAttachments(TDConnection tdConn)
        {
            Log4NetExtensions.Trace(_logger, $"ClearRootRequirementAttachments::tdConn({Log4NetExtensions.LogParam(tdConn)})");

            Req req = GetRootRequirementReference(tdConn);
            AttachmentFactory attFactory = req.Attachments;
            // The list is taken before any removal, and each attachment is then removed through
            // the requirement's attachment factory.
            List attList = GetRequirementAttachments(req);
            foreach (Attachment att in attList)
            {
                attFactory.RemoveItem(att);
            }
        }

        private string GetExtendedLocalPath()
        {
            Log4NetExtensions.Trace(_logger, $"GetExtendedLocalPath::");

            // Path.GetTempPath ends with a separator, so this gives
            // %TEMP%\TD_AgiliProve\UploadPluginTmp\, itself ending in a backslash. Files stay
            // there between runs.
            string uploadTempDir = Path.GetTempPath() + @"TD_AgiliProve\";
            uploadTempDir += @"UploadPluginTmp\";
            if (!Directory.Exists(uploadTempDir))
            {
                try
                {
                    Directory.CreateDirectory(uploadTempDir);
                }
                catch (Exception e)
                {
                    // A creation failure is wrapped with the target path and the original
                    // exception as its inner exception.
                    throw new Exception("GetExtendedLocalPath unable to create directory:\n" + uploadTempDir, e);
                }
            }
            return uploadTempDir;
        }

        private static string GetProjectPUID(TDConnection otaTDConn)
        {
            Log4NetExtensions.Trace(_logger, $"GetProjectPUID::otaTDConn({Log4NetExtensions.LogParam(otaTDConn)})");

            // Resolves the PUID of the project this session is connected to.
            return GetProjectPUID(otaTDConn, otaTDConn.DomainName, otaTDConn.ProjectName);
        }

        private static string GetProjectPUID(TDConnection otaTDConn, string domain, string project)
        {
            Log4NetExtensions.Trace(_logger, $"GetProjectPUID::otaTDConn({Log4NetExtensions.LogParam(otaTDConn)})  domain({Log4NetExtensions.LogParam(domain)})  project({Log4NetExtensions.LogParam(project)})");

            List projList = otaTDConn.GetAllVisibleProjectDescriptors();
            string projectPUID = "";

            // Scans the projects visible to the logged-in user and takes the first
            // case-insensitive match on both domain and name.
            foreach (ProjectDescriptor projDesc in projList)
            {
                if (projDesc.DomainName.Equals(domain, StringComparison.OrdinalIgnoreCase) && projDesc.Name.Equals(project, StringComparison.OrdinalIgnoreCase))
                {
                    projectPUID = projDesc.UId;
                    break;
                }
            }

            // A project the user cannot see leaves the PUID empty and causes this exception, which
            // is why the creation workflows add the site admin to the target first.
            if (string.IsNullOrEmpty(projectPUID))
            {
                InvalidOperationException noKey = new InvalidOperationException("Could not retrieve PUID for " + domain + " / " + project + ".");
                throw noKey;
            }
            return projectPUID;
        }

        private string GetProjectPUID(string domain, string project)
        {
            Log4NetExtensions.Trace(_logger, $"GetProjectPUID::domain({Log4NetExtensions.LogParam(domain)})  project({Log4NetExtensions.LogParam(project)})");

            // REST lookup used where no OTA session is open, as in DoCreateTemplateFromQCP.
            var puid = _restSApi.GetPuid(domain, project).Result;
            return puid;
        }

        private List GetRequirementAttachments(Req otaReq)
        {
            Log4NetExtensions.Trace(_logger, $"GetRequirementAttachments::otaReq({Log4NetExtensions.LogParam(otaReq)})");

            AttachmentFactory attFactory = otaReq.Attachments;
            // An empty filter string is passed, so the list holds every attachment of the
            // requirement.
            List attList = attFactory.NewList("");
            return attList;
        }

        private int PerformCrossProjectCustomization(TDConnection templateConnection, string targetDomain, string targetProject)
        {
            Log4NetExtensions.Trace(_logger, $"PerformCrossProjectCustomization::templateConnection({Log4NetExtensions.LogParam(templateConnection)})  targetDomain({Log4NetExtensions.LogParam(targetDomain)})  targetProject({Log4NetExtensions.LogParam(targetProject)})");

            TemplateManager templateManager = templateConnection.TemplateManager;

            // The two-key indexer yields an integer status for the target project relative to this
            // template.
            int result = templateManager[targetDomain, targetProject];
            int enforcePolicy = 2;
            // Only statuses 0 and 1 lead to an enforce-policy lookup, and any other status returns
            // 2. A status of 5, for example, returns 2.
            if (result == 0 || result == 1)
            {
                enforcePolicy = templateManager.get_EnforcePolicy(targetDomain, targetProject);
            }
            return enforcePolicy;
        }

        private void UploadFileToRootRequirement(TDConnection tdConn, string fileName)
        {
            Log4NetExtensions.Trace(_logger, $"UploadFileToRootRequirement::tdConn({Log4NetExtensions.LogParam(tdConn)})  fileName({Log4NetExtensions.LogParam(fileName)})");

            Req reqTemplate = GetRootRequirementReference(tdConn);

            AttachmentFactory attachFactory = reqTemplate.Attachments;
            // AddItem with DBNull.Value creates a new, unsaved attachment on the root requirement.
            Attachment attach = attachFactory.AddItem(DBNull.Value);
            // fileName must be a full local path, because the file is read from there when the
            // attachment is posted.
            attach.FileName = fileName;
            attach.Type = (int)tagTDAPI_ATTACH_TYPE.TDATT_FILE;
            attach.Post();
        }

        private bool UseApiKey()
        {
            Log4NetExtensions.Trace(_logger, $"UseApiKey::");

            // A missing or empty setting means false. Otherwise only "Y" in any case counts as
            // true, so "y" is true and "yes" is false.
            var configVal = ConfigurationManager.AppSettings.Get("ALM.UseApiKey");
            if (string.IsNullOrEmpty(configVal))
                return false;
            return configVal.ToUpper().Equals("Y");
        }

        /// <summary>
        /// Cast to int as the attachment name-type index, so REPOSITORY_NAME is 0 and ORIGINAL_NAME
        /// is 1.
        /// </summary>
        private enum OTA_ATTACH_NAME_TYPE
        {
            REPOSITORY_NAME,
            ORIGINAL_NAME
        }


    }
}
