/*
 * Bridges an ALM client session, reached through the OTA TDConnection, to the AgiliProve ruleset
 * engine and the AgiliProve server. Initialize runs start-up in a fixed order: assembly
 * resolution, Connect (data helper, transaction locks and server link), a login license request,
 * then InitializeLicensed. InitializeLicensed loads plug-ins and the ruleset, checks the engine
 * version range, builds the per-module supports and engines, and runs the ContextCanLogin rules.
 * Ruleset code then calls back into this object for variables, signatures, email, user data and
 * dialogs. Rule outcomes travel as UIActionResponseException, which HandleUIActionResponse turns
 * into a dialog and a TRUE, FALSE or CONTINUE result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;
using log4net;
using Telsatra.AgiliProve.ALM.API.Helper;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service;
using Telsatra.AgiliProve.ALM.API.Models;
using Telsatra.AgiliProve.ALM.API.Models.License;
using Telsatra.AgiliProve.ALM.API.Ruleset;
using Telsatra.AgiliProve.ALM.API.ScriptParams;
using Telsatra.AgiliProve.ALM.Data;
using Telsatra.AgiliProve.ALM.Data.Enums;
using Telsatra.AgiliProve.ALM.Data.Model;
using Telsatra.AgiliProve.ALM.Integration.ClientDialog;
using Telsatra.AgiliProve.Core.API;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces.DAL;
using Telsatra.AgiliProve.Core.API.Interfaces.Models;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.UIControl;
using Telsatra.AgiliProve.Core.API.Interfaces.System;
using Telsatra.AgiliProve.Core.API.Interfaces.UI;
using Telsatra.AgiliProve.Core.Ruleset;
using Telsatra.Analyzer.Log;
using Microsoft.CodeAnalysis.Scripting;
using Mercury.TD.Client.Ota.QC9;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using AP_Global = Telsatra.AgiliProve.ALM.API.ScriptParams.AP_Global;
using IVirtualFieldSupport = Telsatra.AgiliProve.ALM.API.Interfaces.IVirtualFieldSupport;

namespace Telsatra.AgiliProve.ALM.Integration.Service
{
    /// <summary>
    /// Holds the per-session state that every member shares: the OTA connection, the AlmHelper
    /// built from it, the ruleset context, one system entity support per ALM module and one engine
    /// per ruleset entity. Most members need Initialize, or at least Connect, to have run first,
    /// because they read otaTDConn or the objects built in InitializeLicensed directly.
    /// </summary>
    [AnalyzeLogging]
    public class AlmContext : IAlmContext, IALMAgiliProveSupport
    {
        #region Fields
        /// <summary>
        /// Stored by Connect and given to the ruleset context as its QCScriptVersion once
        /// InitializeLicensed has built that context.
        /// </summary>
        String workflowScriptsVersion = "";
        /// <summary>
        /// Set from the host's connection object in Connect and cleared by Logout; nearly every ALM
        /// call in this class goes through it.
        /// </summary>
        public TDConnection otaTDConn { get; set; } = null;
        /// <summary>
        /// Built by AlmHelperFactory from otaTDConn in Connect; it supplies project data, users,
        /// lists, email and audit calls.
        /// </summary>
        public IAlmHelper AlmHelper { get; set; } = null;

        /// <summary>
        /// Created in InitializeLicensed from the loaded plug-ins and replaced by
        /// SetRulesetContext; the RulesetContext property reads this field.
        /// </summary>
        private IRulesetContext rulesetContext = null;

        /// <summary>
        /// One support per ALM module, all created in InitializeLicensed with this object as owner.
        /// GetSystemEntitySupport maps ruleset entity names onto the first seven, and the release
        /// support has no engine of its own.
        /// </summary>
        private RequirementSystemEntitySupport requirementSystemEntitySupport = null;
        private ResourceSystemEntitySupport resourceSystemEntitySupport = null;
        private TestSystemEntitySupport testSystemEntitySupport = null;
        private ComponentSystemEntitySupport componentSystemEntitySupport = null;
        private TestSetSystemEntitySupport testSetSystemEntitySupport = null;
        private RunSystemEntitySupport runSystemEntitySupport = null;
        private DefectSystemEntitySupport defectSystemEntitySupport = null;
        private ReleaseSystemEntitySupport releaseSystemEntitySupport = null;

        /// <summary>
        /// Engines that plug-ins reach through the Get...Engine methods. Each wraps one ruleset
        /// entity and also serves as that entity's virtual field support. They stay null until
        /// InitializeLicensed builds them.
        /// </summary>
        EntReq entReq = null;
        EntResource entResource = null;
        EntBusComp entBusComp = null;
        EntTestPlan entTestPlan = null;
        EntTestSet entTestSet = null;
        EntRun entRun = null;
        EntDefect entDefect = null;

        /// <summary>
        /// User and project values, rebuilt in InitializeLicensed and passed to SystemSetup as the
        /// ruleset's global values.
        /// </summary>
        private Dictionary<string, string> globalVariables = new Dictionary<string, string>();
        /// <summary>
        /// Filled by AlmHelper.GetUserInfo in InitializeLicensed and exposed through UserFullName.
        /// </summary>
        private string userFullName = "";
        /// <summary>
        /// Hash of the password that first passed VerifyAuthentication; while it is null, the next
        /// check logs in to ALM for real.
        /// </summary>
        private string passwordHash = null;

        /// <summary>
        /// Message filter added to the WinForms message loop at the end of InitializeLicensed.
        /// </summary>
        public TestMessageFilter _oTestMessageFilter = null;

        /// <summary>
        /// Client for the AgiliProve server, created lazily by InitializeAgiliProveIntegration.
        /// Most server calls below create it through VerifyAgiliProveConnection while it is still
        /// null.
        /// </summary>
        private AlmIntegrationToAgiliProve almIntegrationToAgiliProve = null;

        /// <summary>
        /// Logger named after the full name of the declaring type.
        /// </summary>
        private static log4net.ILog _logger =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);

        /// <summary>
        /// License record for this login. Initialize fills it and replaces it with the server's
        /// reply; Logout or CanLogout hands it back and then clears it.
        /// </summary>
        private AgiliProveLogonLicense licInfo;

        #endregion

        #region Actions

        /// <summary>
        /// Returns true only when the license request succeeds and InitializeLicensed returns true.
        /// A license failure shows an error box and returns false. A UIActionResponseException is
        /// handled through its dialog but still yields false, and any other exception is logged and
        /// rethrown. isTool is only passed on to InitializeLicensed.
        /// </summary>
        public bool Initialize(Object objTDConn, string workflowScriptsVersion, String plugInPath, bool isTool = false)
        {
            _logger.Trace($"Initialize::objTDConn({objTDConn.LogParam()})  workflowScriptsVersion({workflowScriptsVersion.LogParam()})  plugInPath({plugInPath.LogParam()})  isTool({isTool.LogParam()})");

            try
            {
                // Hooks assembly resolution first, so dependent assemblies can be found in the
                // engine's own folder before any later step needs them.
                initAssemblyResolve();


                // Must come before the license request: it sets otaTDConn, which the license
                // fields below read, and it creates the server client that GetLoginLicense is sent
                // through.
                Connect(objTDConn, workflowScriptsVersion);

                //Build out the license info object
                licInfo = new AgiliProveLogonLicense();
                licInfo.HostName = System.Net.Dns.GetHostName();
                licInfo.AlmUserId = otaTDConn.UserName;
                licInfo.AlmDomain = otaTDConn.DomainName;
                licInfo.AlmProject = otaTDConn.ProjectName;
                licInfo.AlmProjecteSessionId = otaTDConn.ProjectSessionId.ToString();



                try
                {
                    // The server returns a new license object, which replaces the local one; the
                    // warning flags tested below come from that reply.
                    licInfo = almIntegrationToAgiliProve.GetLoginLicense(licInfo);

                    if (licInfo.WarnCount || licInfo.WarnExpire)
                    {
                        // Joins the two warnings with a line break only when both flags are set:
                        // one flag gives a single line of text, and both flags give two lines.
                        string msg = (licInfo.WarnCount ? "License warning limit was reached." : "")
                            + ((licInfo.WarnCount && licInfo.WarnExpire) ? "\r\n" : "")
                            + (licInfo.WarnExpire ? "License expire warning was reached." : "");

                        // Warnings are shown to the user but do not stop start-up.
                        MessageBox.Show(msg, "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Couldn't get User License", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // A license failure ends start-up before any plug-in or ruleset is loaded.
                    return false;
                }

                return InitializeLicensed(plugInPath, isTool);
            }
            catch (UIActionResponseException uiActionResponseEx)
            {
                // A server connection problem raised in Connect arrives here as a
                // FailedShowMessage response. The user sees the details box, and Initialize
                // returns false.
                _logger.Warn("UIActionResponseExeption", uiActionResponseEx);
                // Every handled outcome ends start-up with false here; only an unknown result type
                // escapes as an exception.
                var handleResult = HandleUIActionResponse(uiActionResponseEx, "Req");
                switch (handleResult)
                {
                    case HandleUIActionResult.FALSE:
                    case HandleUIActionResult.TRUE:
                    case HandleUIActionResult.CONTINUE:
                        return false;
                    default:
                        throw new InvalidOperationException($"Bad UIActionResponseExceptionType ({uiActionResponseEx.UIActionResponse.Status.ToString()})", uiActionResponseEx);
                }
            }
            catch (Exception exc)
            {
                _logger.Error("General Exception", exc);
                throw;
            }
        }

        /// <summary>Sets up the data layer over the host's connection and the AgiliProve server connection.</summary>
        public void Connect(Object objTDConn, string workflowScriptsVersion)
        {
            //Save the incoming variables to local variables
            otaTDConn = (TDConnection) objTDConn;
            // The helper is chosen by the factory from the live connection, and it must exist
            // before the project PUID and the locks below are set up.
            AlmHelper = AlmHelperFactory.Get(otaTDConn);
            this.workflowScriptsVersion = workflowScriptsVersion;

            // Set before VerifyAgiliProveConnection runs, because InitializeAgiliProveIntegration
            // passes this value to the server client it creates.
            CurrentProjectPUID = AlmHelper.GetProjectPUID();

            // The locks are bound to the same helper; Logout clears them again.
            TransactionLocks = new TransactionLocks(AlmHelper);

            //If needed start up the connection
            VerifyAgiliProveConnection(false);
        }

        /// <summary>
        /// What follows a granted login licence: plug-ins, the ruleset, the engine version gate, the
        /// entity supports and engines, and the ContextCanLogin rules.
        /// </summary>
        public bool InitializeLicensed(String plugInPath, bool isTool = false)
        {
            _logger.Trace($"InitializeLicensed::plugInPath({plugInPath.LogParam()})  isTool({isTool.LogParam()})");

            try
            {
                // Takes the folder of the engine assembly by cutting its path at the last
                // backslash; log4net is then configured from log4net.config in that folder.
                var filepath = System.Reflection.Assembly.GetExecutingAssembly().Location.GetTextBeforeLast("\\");
                log4net.Config.XmlConfigurator.Configure(new FileInfo(filepath + "\\log4net.config"));
                // Written at Fatal level so the engine location is logged whatever lower level
                // threshold the configuration sets.
                _logger.Fatal($"Not Fatal: Current Engine files are located here: {filepath}");

                //load the plugin wrapper scripts
                
                var plugInMgr = new PlugInManager();
                // Plug-in files are loaded before the ruleset context is built, because
                // GetRulesetContext receives this manager.
                plugInMgr.PlugInPath = plugInPath;
                plugInMgr.LoadAllFiles();
                // The context is built from the helper and the plug-in manager, and it then
                // receives the workflow scripts version that Connect saved.
                rulesetContext = OtaHelper.GetRulesetContext(AlmHelper,plugInMgr);
                rulesetContext.QCScriptVersion = workflowScriptsVersion;

                //verify the engine meets minimum requirements
                var sEngineVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();


                // Compares the engine version with the ruleset's minimum part by part from the
                // left. A '*' part ends the check as allowed, a lower engine part fails, a higher
                // one passes, and an equal part moves on to the next. For example, engine parts
                // 5,3,1,0 against a minimum of 5,2,* pass at the second part; against 5,4,* they
                // fail there; against 5,3,* they pass when the '*' is reached.
                var engineVersionSplit = sEngineVersion.Split(".".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                var minimumEngineVersionSplit = RulesetContext.MinimumEngineVersion.Split(".".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                bool bAllow = true;
                for (int i = 0; i < minimumEngineVersionSplit.Length; i++)
                {
                    if (minimumEngineVersionSplit[i] != "*")
                    {
                        // int.Parse throws on a non-numeric part, and engineVersionSplit needs as
                        // many parts as the comparison reaches; either exception lands in the
                        // general catch below and is rethrown.
                        int iMinimumEngineVersionPart = int.Parse(minimumEngineVersionSplit[i]);
                        int iEngineVersionPart = int.Parse(engineVersionSplit[i]);

                        if (iEngineVersionPart < iMinimumEngineVersionPart)
                        {
                            bAllow = false;
                            break;
                        }
                        else if (iEngineVersionPart > iMinimumEngineVersionPart)
                        {
                            bAllow = true;
                            break;
                        }

                    }
                    else
                    {
                        break;
                    }
                }

                // Failing the minimum shows a message and returns false before any entity support
                // or engine is built.
                if (!bAllow)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine($"Ruleset Engine does not meet minimum requirements.");
                    sb.AppendLine($"    Minimum Required: {RulesetContext.MinimumEngineVersion}");
                    sb.AppendLine($"              Actual: {sEngineVersion}");
                    sb.AppendLine();
                    sb.AppendLine("You may need to completely shutdown the environment and try again");

                    MessageBox.Show(sb.ToString());



                    return false;
                }


                //verify the engine meets maximum requirements
                
                
                var maximumEngineVersionSplit = RulesetContext.MaximumEngineVersion.Split(".".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                // Mirrors the minimum check against the ruleset's maximum: a higher engine part
                // fails, a lower one passes, equal parts continue and a '*' stops. bAllow is
                // always true when this loop starts, so a limit equal to the engine version in
                // every part, or one that begins with '*', allows it. For example, engine 5,3,1,0
                // passes against a maximum of 5,3,* and fails against 5,2,*.
                for (int i = 0; i < maximumEngineVersionSplit.Length; i++)
                {
                    if (maximumEngineVersionSplit[i] != "*")
                    {
                        int iMaxEngineVersionPart = int.Parse(maximumEngineVersionSplit[i]);
                        int iEngineVersionPart = int.Parse(engineVersionSplit[i]);

                        if (iEngineVersionPart > iMaxEngineVersionPart)
                        {
                            bAllow = false;
                            break;
                        }
                        else if (iEngineVersionPart < iMaxEngineVersionPart)
                        {
                            bAllow = true;
                            break;
                        }

                    }
                    else
                    {
                        break;
                    }
                }

                if (!bAllow)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine($"Ruleset Engine does not meet maximum requirements.");
                    sb.AppendLine($"    Maximum Required: {RulesetContext.MaximumEngineVersion}");
                    sb.AppendLine($"              Actual: {sEngineVersion}");
                    sb.AppendLine();
                    sb.AppendLine("You may need to completely shutdown the environment and try again");

                    MessageBox.Show(sb.ToString());

               
                    return false;

                }


                // The user id and email stay local; the full name is kept in userFullName for the
                // UserFullName property.
                string userId, userEmail;
                AlmHelper.GetUserInfo(out userId, out userFullName, out userEmail);

                // A fresh dictionary each time, so a repeated start-up does not collide with keys
                // that Add put there the last time.
                globalVariables = new Dictionary<string, string>();
                globalVariables.Add("UserName", userId);
                globalVariables.Add("UserFullName", userFullName);
                globalVariables.Add("UserEmail", userEmail);
                globalVariables.Add("Domain", otaTDConn.DomainName);
                globalVariables.Add("Project", otaTDConn.ProjectName);
                globalVariables.Add("AlmUrl", otaTDConn.ServerURL);


                // Each support gets this object as its owner. Folder structure support is attached
                // only to the requirement, resource, test, component and test set supports.
                requirementSystemEntitySupport = new RequirementSystemEntitySupport(this);
                resourceSystemEntitySupport = new ResourceSystemEntitySupport(this);
                testSystemEntitySupport = new TestSystemEntitySupport(this);
                componentSystemEntitySupport = new ComponentSystemEntitySupport(this);
                testSetSystemEntitySupport = new TestSetSystemEntitySupport(this);
                runSystemEntitySupport = new RunSystemEntitySupport(this);
                defectSystemEntitySupport = new DefectSystemEntitySupport(this);
                releaseSystemEntitySupport = new ReleaseSystemEntitySupport(this);
                requirementSystemEntitySupport.FolderStructureSupport = new FolderStructureSupport(requirementSystemEntitySupport, otaTDConn);
                resourceSystemEntitySupport.FolderStructureSupport = new FolderStructureSupport(resourceSystemEntitySupport, otaTDConn);
                testSystemEntitySupport.FolderStructureSupport = new FolderStructureSupport(testSystemEntitySupport, otaTDConn);
                componentSystemEntitySupport.FolderStructureSupport = new FolderStructureSupport(componentSystemEntitySupport, otaTDConn);
                testSetSystemEntitySupport.FolderStructureSupport = new FolderStructureSupport(testSetSystemEntitySupport, otaTDConn);


                // Runs ruleset system setup with the global values above and an empty set of
                // transaction parameters; it needs both rulesetContext and globalVariables to be
                // filled first.
                SetupSystem(new Dictionary<string, string>());
                    

                AlmHelper.LoadProjectParameters(rulesetContext, typeof(AP_Global));

                // Each block below follows the same three steps. It builds the engine around the
                // ruleset entity of that name and registers the engine as virtual field support,
                // both on the entity's system support and on the matching AlmHelper data object.
                // It then gives the support's data object the ruleset context. The name passed to
                // GetRulesetEntity must match the type it is cast to, or the cast throws.
                entReq = new EntReq(this,(RequirementRulesetEntity)RulesetContext.GetRulesetEntity("Req"));
                ((IALMSystemEntitySupport)entReq.RequirementRulesetEntity.SystemEntitySupport).VirtualFieldSupport = entReq;
                AlmHelper.AlmReqData.VirtualFieldSupport = entReq;
                requirementSystemEntitySupport.AlmReqData.RulesetContext = rulesetContext;

                entResource = new EntResource(this,(ResourceRulesetEntity)RulesetContext.GetRulesetEntity("Resource"));
                ((IALMSystemEntitySupport)entResource.ResourceRulesetEntity.SystemEntitySupport).VirtualFieldSupport = entResource;
                AlmHelper.AlmResourceData.VirtualFieldSupport = entResource;
                resourceSystemEntitySupport.AlmResourceData.RulesetContext = rulesetContext;

                entTestPlan = new EntTestPlan(this,(TestRulesetEntity)RulesetContext.GetRulesetEntity("Test"));
                ((IALMSystemEntitySupport)entTestPlan.TestRulesetEntity.SystemEntitySupport).VirtualFieldSupport = entTestPlan;
                AlmHelper.AlmTestData.VirtualFieldSupport = entTestPlan;
                testSystemEntitySupport.AlmTestData.RulesetContext = rulesetContext;

                entBusComp = new EntBusComp(this,(ComponentRulesetEntity)RulesetContext.GetRulesetEntity("Component"));
                ((IALMSystemEntitySupport)entBusComp.ComponentRulesetEntity.SystemEntitySupport).VirtualFieldSupport = entBusComp;
                AlmHelper.AlmComponentData.VirtualFieldSupport = entBusComp;
                componentSystemEntitySupport.AlmComponentData.RulesetContext = rulesetContext;

                entTestSet = new EntTestSet(this,(TestSetRulesetEntity)RulesetContext.GetRulesetEntity("TestSet"));
                ((IALMSystemEntitySupport)entTestSet.TestSetRulesetEntity.SystemEntitySupport).VirtualFieldSupport = entTestSet;
                AlmHelper.AlmTestSetData.VirtualFieldSupport = entTestSet;
                testSetSystemEntitySupport.AlmTestSetData.RulesetContext = rulesetContext;

                entRun = new EntRun(this,(RunRulesetEntity)RulesetContext.GetRulesetEntity("Run"));
                ((IALMSystemEntitySupport)entRun.RunRulesetEntity.SystemEntitySupport).VirtualFieldSupport = entRun;
                AlmHelper.AlmRunData.VirtualFieldSupport = entRun;
                runSystemEntitySupport.AlmRunData.RulesetContext = rulesetContext;

                entDefect = new EntDefect(this,(DefectRulesetEntity)RulesetContext.GetRulesetEntity("Defect"));
                ((IALMSystemEntitySupport)entDefect.DefectRulesetEntity.SystemEntitySupport).VirtualFieldSupport = entDefect;
                AlmHelper.AlmDefectData.VirtualFieldSupport = entDefect;
                defectSystemEntitySupport.AlmDefectData.RulesetContext = rulesetContext;

                // Release data only receives the context; no release engine is built.
                releaseSystemEntitySupport.AlmReleaseData.RulesetContext = rulesetContext;

                //do a test login for the function that will show the login screens
                try
                {
                    // Tools skip the ContextCanLogin rules and any login dialogs those rules would
                    // show.
                    if (!isTool)
                    {
                        if (CanLogin() == false)
                        {
                            return false;
                        }
                    }
                }
                catch (Exception exc)
                {
                    // Errors from the login rules, other than handled UI responses, are reported
                    // to the user and end start-up with false instead of propagating.
                    AlmIntegrationHelper.HandleException(exc, "Unexpected Error", "Initialize failed");
                    return false;
                }

                //Add in a message filter to catch messages from tests
                _oTestMessageFilter = TestMessageFilter.GetInstance(this);
                // Removing the filter before adding it keeps it registered only once when start-up
                // runs again with the same filter instance.
                if (_oTestMessageFilter != null)
                {
                    Application.RemoveMessageFilter(_oTestMessageFilter);
                    Application.AddMessageFilter(_oTestMessageFilter);
                }
            }
            catch (UIActionResponseException uiActionResponseEx)
            {
                _logger.Warn("UIActionResponseExeption", uiActionResponseEx);
                // As in Initialize, a handled UI response still ends start-up with false.
                var handleResult = HandleUIActionResponse(uiActionResponseEx, "Req");
                switch (handleResult)
                {
                    case HandleUIActionResult.FALSE:
                    case HandleUIActionResult.TRUE:
                    case HandleUIActionResult.CONTINUE:
                        return false;
                    default:
                        throw new InvalidOperationException($"Bad UIActionResponseExceptionType ({uiActionResponseEx.UIActionResponse.Status.ToString()})", uiActionResponseEx);
                }
            }
            catch (Exception exc)
            {
                _logger.Error("General Exception", exc);
                throw;
            }

            // Reached only when both version checks pass and, for non-tools, the login rules allow
            // the login.
            return true;
        }

        /// <summary>
        /// Closes the ALM session in order: disconnect from the project, log out, release the
        /// connection, then drop the reference. The license is returned afterwards, and a failure
        /// there is only logged, so Logout does not throw for it. After this, members that read
        /// otaTDConn need a new Connect.
        /// </summary>
        public void Logout()
        {
            _logger.Trace($"Logout::");

            otaTDConn.Disconnect();
            otaTDConn.Logout();
            otaTDConn.ReleaseConnection();
            otaTDConn = null;

            TransactionLocks = null;

            try
            {
                almIntegrationToAgiliProve.ReturnLoginLicense(licInfo);
            }
            catch (Exception e)
            {
                _logger.Error($"Logout :: Error in almIntegrationToAgiliProve.ReturnLoginLicense", e);
            }

            licInfo = null;
        }


        /// <summary>
        /// Runs the ContextCanLogin verifications and then its consequences. When a rule raises a
        /// UI response, the dialog is shown and its result decides the outcome: TRUE or FALSE ends
        /// the call, while CONTINUE runs the rules again, which now see the values the dialog
        /// stored as transaction variables. Normal completion returns true.
        /// </summary>
        public bool CanLogin()
        {
            _logger.Trace($"CanLogin::");

            bool bRet = true;

            // Local variables are cleared once, before the first pass; repeat passes after
            // CONTINUE keep whatever the previous pass set.
            rulesetContext.ResetLocalVariables();
            while (true)
            {
                try
                {
                    var internalExec = rulesetContext.ContextEntity.GetExecutableSupport("ContextCanLogin");
                    internalExec.ExecuteVerifications();
                    internalExec.ExecuteConsequences();

                    break;
                }
                catch (UIActionResponseException uiActionResponseEx)
                {
                    // Login responses are handled for the Req module. This matters only for a
                    // Complete status, where that entity's DontRunALMDefaultBehavior flag is read.
                    var handleResult = HandleUIActionResponse(uiActionResponseEx, "Req");
                    switch (handleResult)
                    {
                        case HandleUIActionResult.TRUE:
                            return true;
                        case HandleUIActionResult.FALSE:
                            return false;
                        case HandleUIActionResult.CONTINUE:
                            continue;
                        default:
                            throw new InvalidOperationException($"Bad UIActionResponseExceptionType ({uiActionResponseEx.UIActionResponse.Status.ToString()})", uiActionResponseEx);
                    }
                }


            }
            return bRet;
        }


        /// <summary>
        /// Same loop as CanLogin, run over the ContextCanLogout rules. On success it also returns
        /// the login license and clears licInfo, so allowing the logout already gives the license
        /// back.
        /// </summary>
        public bool CanLogout()
        {
            _logger.Trace($"CanLogout::");

            bool bRet = true;

            rulesetContext.ResetLocalVariables();
            while (true)
            {
                try
                {
                    var internalExec = rulesetContext.ContextEntity.GetExecutableSupport("ContextCanLogout");
                    internalExec.ExecuteVerifications();
                    internalExec.ExecuteConsequences();

                    try
                    {
                        // A failed license return is logged and does not block the logout.
                        almIntegrationToAgiliProve.ReturnLoginLicense(licInfo);
                    }
                    catch (Exception e)
                    {
                         _logger.Error($"CanLogout :: Error in almIntegrationToAgiliProve.ReturnLoginLicense", e);
                    }

                    licInfo = null;

                    bRet = true;
                    break;
                }
                catch (UIActionResponseException uiActionResponseEx)
                {
                    var handleResult = HandleUIActionResponse(uiActionResponseEx, "Req");
                    switch (handleResult)
                    {
                        case HandleUIActionResult.TRUE:
                            return true;
                        case HandleUIActionResult.FALSE:
                            return false;
                        case HandleUIActionResult.CONTINUE:
                            continue;
                        default:
                            throw new InvalidOperationException($"Bad UIActionResponseExceptionType ({uiActionResponseEx.UIActionResponse.Status.ToString()})", uiActionResponseEx);
                    }
                }


            }
            return bRet;
        }

        public bool GenericCall(string callName, object parameters)
        {
            _logger.Trace($"GenericCall::callName({callName.LogParam()})  parameters(parameters-dynamic)");

            return true;
        }

        /// <summary>
        /// Reads without naming a scope, which leaves the choice of scope to the ruleset context;
        /// the methods below pin Global, Local or Transaction.
        /// </summary>
        public string GetVariable(string varName)
        {
            _logger.Trace($"GetVariable::varName({varName.LogParam()})");

            return rulesetContext.GetVariable(varName);
        }

        public string GetGlobalVariable(string varName)
        {
            _logger.Trace($"GetGlobalVariable::varName({varName.LogParam()})");

            return rulesetContext.GetVariable(varName, RulesetVarType.Global);
        }

        /// <summary>
        /// Global values set here go into the ruleset context, not into the GlobalVariables
        /// dictionary built at start-up.
        /// </summary>
        public void SetGlobalVariable(string varName, string varValue)
        {
            _logger.Trace($"SetGlobalVariable::varName({varName.LogParam()})  varValue({varValue.LogParam()})");
            rulesetContext.SetVariable(varName, varValue, RulesetVarType.Global);
        }

        public string GetLocalVariable(string varName)
        {
            _logger.Trace($"GetLocalVariable::varName({varName.LogParam()})");

            return rulesetContext.GetVariable(varName, RulesetVarType.Local);
        }

        public void SetLocalVariable(string varName, string varValue)
        {
            _logger.Trace($"SetLocalVariable::varName({varName.LogParam()})  varValue({varValue.LogParam()})");

            rulesetContext.SetVariable(varName, varValue, RulesetVarType.Local);
        }

        public string GetTransactionVariable(string varName)
        {
            _logger.Trace($"GetTransactionVariable::varName({varName.LogParam()})");

            return rulesetContext.GetVariable(varName, RulesetVarType.Transaction);
        }

        /// <summary>
        /// Transaction values are the ones that ShowUI and ShowCustomUI pull into dialog
        /// parameters, and that ShowUI writes back after a submit.
        /// </summary>
        public void SetTransactionVariable(string varName, string varValue)
        {
            _logger.Trace($"SetTransactionVariable::varName({varName.LogParam()})  varValue({varValue.LogParam()})");

            rulesetContext.SetVariable(varName, varValue, RulesetVarType.Transaction);
        }

        #endregion

        #region Methods used by plugins
        /// <summary>
        /// Each getter hands plug-ins the engine built in InitializeLicensed, or null before then.
        /// SetRulesetContext keeps the same engine objects and only swaps the ruleset entity inside
        /// them, so a reference taken here stays current.
        /// </summary>
        public IEntReq GetReqEngine()
        {
            _logger.Trace($"GetReqEngine::");
            return entReq;
        }


        public IEntBusComp GetBusCompEngine()
        {
            _logger.Trace($"GetBusCompEngine::");
            return entBusComp;
        }

        public IEntResource GetResourceEngine()
        {
            _logger.Trace($"GetResourceEngine::");
            return entResource;
        }

        public IEntTestPlan GetTestPlanEngine()
        {
            _logger.Trace($"GetTestPlanEngine::");
            return entTestPlan;
        }


        public IEntTestSet GetTestSetEngine()
        {
            _logger.Trace($"GetTestSetEngine::");
            return entTestSet;
        }


        public IEntRun GetRunEngine()
        {
            _logger.Trace($"GetRunEngine::");
            return entRun;
        }


        public IEntDefect GetDefectEngine()
        {
            _logger.Trace($"GetDefectEngine::");
            return entDefect;
        }


        #endregion

        #region ALM support

        /// <summary>
        /// Creates the server client directly when it is missing, without the connection test that
        /// VerifyAgiliProveConnection adds. Only a WebException is turned into a FailedShowMessage
        /// UI response; other exceptions pass through unchanged.
        /// </summary>
        public bool AuditProjectParams(Dictionary<string, string> projectParams)
        {
            _logger.Trace($"AuditProjectParams::projectParams({projectParams.LogParam()})");

            if (almIntegrationToAgiliProve == null)
            {
                InitializeAgiliProveIntegration();
            }
            try
            {
               return almIntegrationToAgiliProve.AuditProjectParam(projectParams);
            }
            catch (System.Net.WebException e)
            {
                // Without an inner exception, an empty string takes the place of the inner
                // message.
                var innerMsg = e.InnerException == null ? "" : e.InnerException.Message;
                var uiActionEx = UIActionResponseException.CreateFailedShowMessage(
                    "Problem with AgiliProve Server Connection", e.Message, innerMsg, e.ToString());
                _logger.Error(uiActionEx.Message, uiActionEx);
                throw uiActionEx;
            }
        }

        /// <summary>
        /// Same pattern as AuditProjectParams, sending the script details to the server's
        /// run-script audit.
        /// </summary>
        public bool AuditRunScript(Dictionary<string, string> scriptInfo)
        {
            _logger.Trace($"AuditRunScript::scriptInfo({scriptInfo.LogParam()})");

            if (almIntegrationToAgiliProve == null)
            {
                InitializeAgiliProveIntegration();
            }
            try
            {
                return almIntegrationToAgiliProve.AuditRunScript(scriptInfo);
            }
            catch (System.Net.WebException e)
            {
                var innerMsg = e.InnerException == null ? "" : e.InnerException.Message;
                var uiActionEx = UIActionResponseException.CreateFailedShowMessage(
                    "Problem with AgiliProve Server Connection", e.Message, innerMsg, e.ToString());
                _logger.Error(uiActionEx.Message, uiActionEx);
                throw uiActionEx;
            }
        }

        public Stream GetPlugInContentStream(string fileName)
        {
            _logger.Trace($"GetPlugInContentStream::fileName({fileName.LogParam()})");

            return null;
        }

        /// <summary>
        /// Identifies this context as the HP integration client type.
        /// </summary>
        public ALMClientType ClientType => ALMClientType.HPINTEGRATION;

        /// <summary>
        /// Creates the server client if needed, then asks it to test the connection, passing force
        /// through. An exception from the test is rewrapped as a FailedShowMessage UI response,
        /// which Initialize routes through HandleUIActionResponse; an exception from creating the
        /// client is not rewrapped.
        /// </summary>
        public void VerifyAgiliProveConnection(bool force = false)
        {
            _logger.Trace($"VerifyAgiliProveConnection::force({force.LogParam()})");

            if (almIntegrationToAgiliProve == null)
            {
                InitializeAgiliProveIntegration();
            }

            try
            {
                almIntegrationToAgiliProve.TestConnection(force);
            }
            catch (Exception e)
            {
                var innerMsg = e.InnerException == null ? "" : e.InnerException.Message;
                var uiActionEx = UIActionResponseException.CreateFailedShowMessage(
                    "Problem with AgiliProve Server Connection", e.Message, innerMsg, e.ToString());
                _logger.Error(uiActionEx.Message, uiActionEx);
                throw uiActionEx;
            }
        }

        /// <summary>
        /// Picks the server URL from two sources: the connection's AGILIPROVE_URL value, and the
        /// same key in the BravoTia_AgiliProve_ALM_Config common settings. It then creates the
        /// server client with that URL and the session details.
        /// </summary>
        private void InitializeAgiliProveIntegration()
        {
            _logger.Trace($"InitializeAgiliProveIntegration::");

            string urlToUse = string.Empty;

            string almUrl = otaTDConn["AGILIPROVE_URL"];
            string setuUrl = "";
            bool bForce = false;

            dynamic settings = otaTDConn.CommonSettings;
            Mercury.TD.Client.Ota.QC9.Settings oSettings = (Mercury.TD.Client.Ota.QC9.Settings) settings;
            // The settings category is opened before reading, and it is closed after both keys
            // have been read.
            oSettings.Open("BravoTia_AgiliProve_ALM_Config");
            string tdValue = oSettings["AGILIPROVE_URL"];
            if (!string.IsNullOrEmpty(tdValue))
            {
                setuUrl = tdValue;
            }
            
            string tdSettingForceOverwrite = oSettings["AGILIPROVE_URL_FORCE"];
            if (!string.IsNullOrEmpty(tdSettingForceOverwrite))
            {
                bForce = true;
            }
            
            oSettings.Close();

            // The settings value wins when AGILIPROVE_URL_FORCE holds any non-empty text or the
            // connection value is empty. For example, with a connection value set and the force
            // key empty, the connection value is used; with the force key set to 'N', the settings
            // value is used, since only emptiness is tested. If the chosen value is empty, the
            // localhost default follows.
            if (bForce || string.IsNullOrEmpty(almUrl))
            {
                urlToUse = setuUrl;
            }
            else
            {
                urlToUse = almUrl;
            }

            if (string.IsNullOrEmpty(urlToUse))
                urlToUse = "http://localhost:7075/api/";


            //if this setting is on, change the validation so it accepts 
            //all server certificates and doesn't verify the chain
            string skipCert = otaTDConn["AGILIPROVE_SKIP_CERT"];
            if (!string.IsNullOrEmpty(skipCert))
            {
                if (skipCert.Equals("Y"))
                {
                    System.Net.ServicePointManager.ServerCertificateValidationCallback +=
                        (object se, X509Certificate cert, X509Chain chain, System.Net.Security.SslPolicyErrors sslerror) => true;
                }
            }


            // The client receives the URL plus the ALM server, user, project PUID, domain, project
            // and both session ids; CurrentProjectPUID has to be set by Connect beforehand.
            almIntegrationToAgiliProve = new AlmIntegrationToAgiliProve(urlToUse, otaTDConn.ServerURL, otaTDConn.UserName, 
                CurrentProjectPUID, otaTDConn.DomainName, otaTDConn.ProjectName, otaTDConn.LoginSessionId.ToString(), otaTDConn.ProjectSessionId.ToString());
        }
        #endregion

        #region ALM Integration synchronous interfaces on ALM
        /// <summary>
        /// Live state of the OTA connection, read on every access.
        /// </summary>
        public bool Connected
        {
            get
            {
                return otaTDConn.Connected;
            }
        }
        public string ALM_URL
        {
            get
            {
                return otaTDConn.ServerURL;
            }
        }
        /// <summary>
        /// Returns the current context, which SetRulesetContext may have replaced since start-up;
        /// InitializeLicensed and SetRulesetContext also read it through this property.
        /// </summary>
        public IRulesetContext RulesetContext
        {
            get
            {
                return rulesetContext;
            }
        }
        /// <summary>
        /// Both the user list and the group list come from AlmHelper for the current project.
        /// </summary>
        public List<AlmUserInfo> GetProjectUsers()
        {
            _logger.Trace($"GetProjectUsers::");

            return AlmHelper.GetProjectUsers();
        }
        public List<string> GetProjectGroups()
        {
            _logger.Trace($"GetProjectGroups::");

            return AlmHelper.GetProjectGroups();
        }
        #endregion

        #region ALM Integration synchronous interfaces on Server
        /// <summary>
        /// Set by Connect from AlmHelper.GetProjectPUID and passed to the server client.
        /// </summary>
        public string CurrentProjectPUID { get; private set; }
        #endregion

        #region ALM Integration supported by both Server and Client
        public IRequirementSystemEntitySupport RequirementSystemEntitySupport
        {
            get
            {
                return requirementSystemEntitySupport;
            }
        }
        public IResourceSystemEntitySupport ResourceSystemEntitySupport
        {
            get
            {
                return resourceSystemEntitySupport;
            }
        }
        public ITestSystemEntitySupport TestSystemEntitySupport
        {
            get
            {
                return testSystemEntitySupport;
            }
        }
        public IComponentSystemEntitySupport ComponentSystemEntitySupport
        {
            get
            {
                return componentSystemEntitySupport;
            }
        }
        public ITestSetSystemEntitySupport TestSetSystemEntitySupport
        {
            get
            {
                return testSetSystemEntitySupport;
            }
        }
        public IRunSystemEntitySupport RunSystemEntitySupport
        {
            get
            {
                return runSystemEntitySupport;
            }
        }
        public IDefectSystemEntitySupport DefectSystemEntitySupport
        {
            get
            {
                return defectSystemEntitySupport;
            }
        }
        public IReleaseSystemEntitySupport ReleaseSystemEntitySupport
        {
            get
            {
                return releaseSystemEntitySupport;
            }
        }
        /// <summary>
        /// Returns the dictionary itself, not a copy, so a caller's changes show up in later
        /// SetupSystem calls, which pass this property on.
        /// </summary>
        public Dictionary<string, string> GlobalVariables
        {
            get
            {
                return globalVariables;
            }
        }
        /// <summary>
        /// Maps a UI response to what the caller does next. NeedsInfoUI shows the built-in dialog
        /// and gives CONTINUE on submit, otherwise FALSE. FailedShowMessage shows the details box
        /// and gives FALSE. Complete gives TRUE unless the module's ruleset entity asks to skip the
        /// default behaviour. CustomUI defers to ShowCustomUI, and FailedSilent gives FALSE without
        /// any UI. Any other status throws.
        /// </summary>
        public HandleUIActionResult HandleUIActionResponse(UIActionResponseException uiActionResponseException,
            string almModule)
        {
            _logger.Trace($"HandleUIActionResponse::uiActionResponseException({uiActionResponseException.LogParam()})  almModule({almModule.LogParam()})");

            switch (uiActionResponseException.UIActionResponse.Status)
            {
                case UIActionResponseType.NeedsInfoUI:
                    if (!ShowUI(uiActionResponseException.UIActionResponse)) return HandleUIActionResult.FALSE;
                    return HandleUIActionResult.CONTINUE;
                case UIActionResponseType.FailedShowMessage:
                    DetailsMessageBox.Show(uiActionResponseException.UIActionResponse);
                    return HandleUIActionResult.FALSE;
                case UIActionResponseType.Complete:
                    // The ruleset entity named by almModule is cast to IALMSystemEntitySupport so
                    // its flag can be read; FALSE here tells the caller not to go on.
                    if (((IALMSystemEntitySupport)(object)rulesetContext.GetRulesetEntity(almModule)).DontRunALMDefaultBehavior) return HandleUIActionResult.FALSE;
                    return HandleUIActionResult.TRUE;
                case UIActionResponseType.CustomUI:
                    return ShowCustomUI(uiActionResponseException.UIActionResponse, almModule);
                case UIActionResponseType.FailedSilent:
                    return HandleUIActionResult.FALSE;
                default:
                    throw new InvalidOperationException($"Bad UIActionResponseExceptionType ({uiActionResponseException.UIActionResponse.Status.ToString()})", uiActionResponseException);
            }
        }



        /// <summary>
        /// Builds the parameter set from the response and lets the ruleset context add transaction
        /// variables. It then creates the dialog type named in AddlInfo through its parameterless
        /// constructor and shows it. Success gives CONTINUE, so the caller runs its rules again;
        /// any other dialog result gives FALSE.
        /// </summary>
        private HandleUIActionResult ShowCustomUI(IUIActionResponse uiActionResponse, string almModule)
        {
            _logger.Trace($"ShowCustomUI::uiActionResponse({uiActionResponse.LogParam()})  almModule({almModule.LogParam()})");

            Dictionary<string, string> parameters = new Dictionary<string, string>();

            // A null parameter set leaves the dictionary empty instead of raising an error.
            if (uiActionResponse.Parameters != null)
            {
                foreach(string key in  uiActionResponse.Parameters.Keys)
                {
                    parameters[key] = uiActionResponse.Parameters[key];
                }
            }

            // The context returns the dictionary to use, and that dictionary replaces the local
            // copy.
            parameters = rulesetContext.PullTransactionVariables(
                  parameters);



            // AddlInfo must hold a name that Type.GetType can resolve, which means an
            // assembly-qualified name unless the type lives in the calling assembly or mscorlib.
            Type customUIType = Type.GetType(uiActionResponse.AddlInfo);
            var customUI = (ICustomUI)Activator.CreateInstance(customUIType);
            customUI.Setup(otaTDConn, rulesetContext, almModule, parameters);

            if (customUI.ShowDialog() == CustomDialogResult.Success)
            {
                return HandleUIActionResult.CONTINUE;
            }

            return HandleUIActionResult.FALSE;
        }

        /// <summary>
        /// Shows the dialog that AddlInfo describes in JSON, and returns true only when the user
        /// clicks the dialog's SubmitAction. In that case every dialog parameter is stored as a
        /// transaction variable for the rules to read on their next pass. Any other button, or
        /// none, returns false and stores nothing.
        /// </summary>
        private bool ShowUI(IUIActionResponse uiActionResponse)
        {
            _logger.Trace($"ShowUI::uiActionResponse({uiActionResponse.LogParam()})");

            Dictionary<string, string> parameters = new Dictionary<string, string>();

            if (uiActionResponse.Parameters != null)
            {
                foreach(string key in  uiActionResponse.Parameters.Keys)
                {
                    parameters[key] = uiActionResponse.Parameters[key];
                }
            }
            parameters = rulesetContext.PullTransactionVariables(
                  parameters);


            
            // Type names inside the JSON choose the control classes, so the binder limits them to
            // AgiliProve assemblies and to type names without brackets.
            var dialog = (IDialog)JsonConvert.DeserializeObject(uiActionResponse.AddlInfo, new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.Objects,
                SerializationBinder = new DialogSerializationBinder()
            });

            // Replace Tokens
            foreach (var control in dialog.Controls)
            {
                // Tokens are replaced only in text and memo inputs, and only when those start out
                // non-empty; every other control kind is shown exactly as it was sent.
                if (control is ITextInput)
                {
                    var tControl = ((ITextInput)control);

                    if (!String.IsNullOrEmpty(tControl.Text))
                        tControl.Text = rulesetContext.ParseTokens(tControl.Text);
                }
                else if (control is IMemoInput)
                {
                    var tControl = ((IMemoInput)control);
                    if (!String.IsNullOrEmpty(tControl.Text))
                        tControl.Text = rulesetContext.ParseTokens(tControl.Text);
                }
            }

            //Create UI
            Telsatra.AgiliProve.ALM.Integration.ClientDialog.Dialog dialogDialog = new Telsatra.AgiliProve.ALM.Integration.ClientDialog.Dialog(dialog, parameters);
            // The response's error message and details are shown together with the dialog.
            dialogDialog.ErrorMessage = uiActionResponse.ErrorMessage;
            dialogDialog.ErrorDetails = uiActionResponse.ErrorDetails;
            // Show returns the action the user clicked; a null result counts as a cancel.
            var sClicked = dialogDialog.Show();
            
            if (sClicked != null)

            {
                // The comparison is exact and case-sensitive, as string.Equals is by default.
                if (sClicked.Equals(dialog.SubmitAction))
                {
                    foreach (string key in dialogDialog.parameters.Keys)
                    {
                        rulesetContext.SetVariable(key, dialogDialog.parameters[key], RulesetVarType.Transaction);
                    }
                    return true;
                } //if
                return false;
            }
            else
            {
                return false;
            } //if

        }

        /// <summary>
        /// Rejects a type unless both names are present, the assembly name starts with
        /// 'Telsatra.AgiliProve' (ordinal, case-sensitive), and the type name has no '['. The
        /// bracket rule excludes generic types, whose arguments are written in brackets. A
        /// rejection throws JsonSerializationException, which ShowUI does not catch. Accepted names
        /// go to the default binder.
        /// </summary>
        private sealed class DialogSerializationBinder : DefaultSerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (assemblyName == null || typeName == null
                    || !assemblyName.StartsWith("Telsatra.AgiliProve", StringComparison.Ordinal)
                    || typeName.Contains("["))
                {
                    throw new JsonSerializationException($"Type not allowed in dialog data: {typeName}, {assemblyName}");
                }
                return base.BindToType(assemblyName, typeName);
            }
        }

        /// <summary>
        /// These identity values are read from the OTA connection on every access, except the full
        /// name, which was cached at start-up.
        /// </summary>
        public string SessionKey => otaTDConn.ProjectSessionId.ToString();

        public string UserId => otaTDConn.UserName;

        public string UserFullName => userFullName;

        /// <summary>
        /// Uses the ALM server's clock, not the local one, formatted with the given .NET format
        /// string.
        /// </summary>
        public string GetDTTM(string dttmFormat)
        {
            _logger.Trace($"GetDTTM::dttmFormat({dttmFormat.LogParam()})");

            return otaTDConn.ServerTime.ToString(dttmFormat);
        }

        /// <summary>
        /// Looks the user up in the project customization and collects the names of the groups that
        /// user belongs to.
        /// </summary>
        public List<string> GetUserGroups(string userId)
        {
            _logger.Trace($"GetUserGroups::userId({userId.LogParam()})");
            Customization oCustomization = otaTDConn.Customization;
            CustomizationUsers oCustUsers = oCustomization.Users;
            CustomizationUser oCustUser = oCustUsers[userId];
            List<string> lstUserGroups = new List<string>();
            var oUserGrouplist = oCustUser.GroupsList();

            // The OTA group list is indexed from 1, so the loop runs from 1 up to Count inclusive.
            for (int i = 1; i <= oUserGrouplist.Count; i++)
            {
                CustomizationUsersGroup oUserGroup = oUserGrouplist[i];
                lstUserGroups.Add(oUserGroup.Name);
            }

            return lstUserGroups;
        }

        /// <summary>
        /// Maps ruleset entity names to supports by exact, case-sensitive match; 'Release' and any
        /// other name give null, even though a release support exists.
        /// </summary>
        public ISystemEntitySupport GetSystemEntitySupport(string rulesetEntityType)
        {
            _logger.Trace($"GetSystemEntitySupport::rulesetEntityType({rulesetEntityType.LogParam()})");

            switch (rulesetEntityType)
            {
                case "Req":
                    return requirementSystemEntitySupport;

                case "Component":
                    return componentSystemEntitySupport;

                case "Resource":
                    return resourceSystemEntitySupport;

                case "Test":
                    return testSystemEntitySupport;

                case "TestSet":
                    return testSetSystemEntitySupport;

                case "Run":
                    return runSystemEntitySupport;

                case "Defect":
                    return defectSystemEntitySupport;
            }

            return null;
        }

        #endregion


        #region AgiliProve support
        /// <summary>
        /// Like the other server calls below, this makes sure the server client exists through
        /// VerifyAgiliProveConnection, which also tests the link, before forwarding the request.
        /// Once the client exists, no further test is made for each call.
        /// </summary>
        public bool HasSignature(string entityType, string entityId, string signingUser, bool active, string ignoreMeaning)
        {
            _logger.Trace($"HasSignature::entityType({entityType.LogParam()})  entityId({entityId.LogParam()})  signingUser({signingUser.LogParam()})  active({active.LogParam()})  ignoreMeaning({ignoreMeaning.LogParam()})");

            if (almIntegrationToAgiliProve == null)
            {
                VerifyAgiliProveConnection(false);
            }

            return almIntegrationToAgiliProve.HasSignature(entityType, entityId, signingUser, active, ignoreMeaning);
        }

        /// <summary>
        /// The server call takes the entity type before the id, the reverse of this method's own
        /// parameter order.
        /// </summary>
        public bool VerifyEntitySigHashAgainstALM(string entityId, string entityType, bool lastSigOnly, string excludeMeanings, string excludeFields, ISignatureEntity entity)
        {
            _logger.Trace($"VerifyEntitySigHashAgainstALM::entityId({entityId.LogParam()})  entityType({entityType.LogParam()})  lastSigOnly({lastSigOnly.LogParam()})  excludeMeanings({excludeMeanings.LogParam()})  excludeFields({excludeFields.LogParam()})  entity({entity.LogParam()})");

            if (almIntegrationToAgiliProve == null)
            {
                VerifyAgiliProveConnection(false);
            }

            return almIntegrationToAgiliProve.VerifyEntitySigHashAgainstALM(entityType, entityId, lastSigOnly, excludeMeanings, excludeFields, entity);
        }


        public List<ISignatureSimple> DeactivateSignatures(string entityType, string entityId, string userId, string ignoreMeaning)
        {
            _logger.Trace($"DeactivateSignatures::entityType({entityType.LogParam()})  entityId({entityId.LogParam()})  userId({userId.LogParam()})  ignoreMeaning({ignoreMeaning.LogParam()})");

            if (almIntegrationToAgiliProve == null)
            {
                VerifyAgiliProveConnection(false);
            }

            return almIntegrationToAgiliProve.DeactivateSignatures(entityType, entityId, ignoreMeaning);
        }


        public List<ISignatureSimple> DeactivateSignatures(string entityType, string entityId, string userId, string includeMeaning, string ignoreMeaning)
        {
            _logger.Trace($"DeactivateSignatures::entityType({entityType.LogParam()})  entityId({entityId.LogParam()})  userId({userId.LogParam()})  includeMeaning({includeMeaning.LogParam()})  ignoreMeaning({ignoreMeaning.LogParam()})");

            if (almIntegrationToAgiliProve == null)
            {
                VerifyAgiliProveConnection(false);
            }

            return almIntegrationToAgiliProve.DeactivateSignatures(entityType, entityId, includeMeaning, ignoreMeaning);
        }


        public List<ISignatureSimple> DeactivateSignature(string sigId)
        {
            _logger.Trace($"DeactivateSignature::sigId({sigId.LogParam()})");

            if (almIntegrationToAgiliProve == null)
            {
                VerifyAgiliProveConnection(false);
            }

            return almIntegrationToAgiliProve.DeactivateSignature(sigId);
        }

        /// <summary>
        /// Reports the failure to the server first, then runs only the consequences of the
        /// FAILED_SIG context rule, with no verification step.
        /// </summary>
        public void FailedSignatureAttempt(string entityType, string entityId, string userId)
        {
            _logger.Trace($"FailedSignatureAttempt::entityType({entityType.LogParam()})  entityId({entityId.LogParam()})  userId({userId.LogParam()})");

            if (almIntegrationToAgiliProve == null)
            {
                VerifyAgiliProveConnection(false);
            }

            almIntegrationToAgiliProve.FailedSignatureAttempt(entityType.ToString(), entityId);
            
            rulesetContext.ContextEntity.GetExecutableSupport("FAILED_SIG").ExecuteConsequences();

        }

        public List<ISignatureSimple> DoSignature(IDoSignatureData doSignatureData)
        {
            _logger.Trace($"DoSignature::doSignatureData({doSignatureData.LogParam()})");

            if (almIntegrationToAgiliProve == null)
            {
                VerifyAgiliProveConnection(false);
            }

            return almIntegrationToAgiliProve.DoSignature(doSignatureData);
        }

        public List<IEntityLifecycleItem> GetSignatureLifecycleItems(string almEntityType, string entityId)
        {
            _logger.Trace($"GetSignatureLifecycleItems::almEntityType({almEntityType.LogParam()})  entityId({entityId.LogParam()})");

            if (almIntegrationToAgiliProve == null)
            {
                VerifyAgiliProveConnection(false);
            }

            return almIntegrationToAgiliProve.GetSignatureLifecycleItems(almEntityType, entityId);
        }

        /// <summary>
        /// Locking goes through the server; the matching unlock is refused by this client.
        /// </summary>
        public void LockUser(string userId)
        {
            _logger.Trace($"LockUser::userId({userId.LogParam()})");

            if (almIntegrationToAgiliProve == null)
            {
                VerifyAgiliProveConnection(false);
            }

            almIntegrationToAgiliProve.LockUser(userId);
        }

        public void UnlockUser(string userId)
        {
            _logger.Trace($"UnlockUser::userId({userId.LogParam()})");

            // Always refused from this client, whatever the user id.
            throw new NotSupportedException("Cannot unlock user from ALM Integration client.");
        }

        /// <summary>
        /// Lock state, like admin status below, is answered by the server rather than by ALM.
        /// </summary>
        public bool IsUserLocked(string userId)
        {
            _logger.Trace($"IsUserLocked::userId({userId.LogParam()})");

            if (almIntegrationToAgiliProve == null)
            {
                VerifyAgiliProveConnection(false);
            }

            return almIntegrationToAgiliProve.IsUserLocked(userId);
        }

        public bool IsUserAgiliProveAdmin(string userId)
        {
            _logger.Trace($"IsUserAgiliProveAdmin::userId({userId.LogParam()})");

            if (almIntegrationToAgiliProve == null)
            {
                VerifyAgiliProveConnection(false);
            }

            return almIntegrationToAgiliProve.IsUserAgiliProveAdmin(userId);
        }

        /// <summary>
        /// Same as Logout: the ALM session is closed and the license returned.
        /// </summary>
        public void DisconnectUser()
        {
            _logger.Trace($"DisconnectUser::");

            Logout();
        }

        /// <summary>
        /// The first successful check logs in to ALM with a separate TDConnection and caches a hash
        /// of the password; later checks compare hashes without contacting ALM. Only the user
        /// already connected, compared case-insensitively, can pass. A login error returns false
        /// and leaves the cache empty, so the next call tries ALM again.
        /// </summary>
        [PasswordParameter("password")]
        public bool VerifyAuthentication(string userId, string password)
        {
            _logger.Trace($"VerifyAuthentication::userId({userId.LogParam()})  password({password.LogParamPassword()})");

            if (passwordHash == null)
            {
                var connection = new TDConnection();
                connection.InitConnectionEx(otaTDConn.ServerURL);
                try
                {
                    // A different user is refused before any login attempt is made.
                    if (String.Compare(userId, otaTDConn.UserName, true) == 0)
                    {
                        connection.Login(userId, password);
                        // The hash is stored only after Login returns without throwing; the logout
                        // and release that follow close the side connection.
                        passwordHash = Cryptography.ComputeHash(password);

                        connection.Logout();
                        connection.ReleaseConnection();
                        
                        // Assuming they didn't receive an error logging in then we're valid
                        return true;
                    }
                    else
                    {
                        _logger.Info("VerifyAuthentication :: Invalid user id   Expected(" + otaTDConn.UserName + ")  Sent(" + userId + ")");
                        return false;
                    }
                }
                catch (Exception e)
                {
                    _logger.Warn("VerifyAuthentication: Exception Authenticating user", e);
                    return false;
                }
            }

            // Cached path: the same user, compared case-insensitively, and a password whose hash
            // equals the cached one.
            return (string.Compare(userId, otaTDConn.UserName, true) == 0) && Cryptography.ComputeHash(password).Equals(passwordHash);
        }

        /// <summary>
        /// Folder structure names and their definitions both come from the server.
        /// </summary>
        public List<string> GetFolderStructureNames()
        {
            _logger.Trace($"GetFolderStructureNames::");

            if (almIntegrationToAgiliProve == null)
            {
                VerifyAgiliProveConnection(false);
            }

            return almIntegrationToAgiliProve.GetFolderStructureNames();
        }

        public IFolderStructure GetFolderStructure(string name)
        {
            _logger.Trace($"GetFolderStructure::name({name.LogParam()})");

            if (almIntegrationToAgiliProve == null)
            {
                VerifyAgiliProveConnection(false);
            }

            return almIntegrationToAgiliProve.GetFolderStructure(name);
        }

        /// <summary>
        /// Reruns ruleset system setup with the current global values and the given transaction
        /// parameters; InitializeLicensed calls it with an empty set.
        /// </summary>
        public void SetupSystem(Dictionary<string, string> transactionParameters)
        {
            _logger.Trace($"SetupSystem::transactionParameters({transactionParameters.LogParam()})");

            RulesetContext.SystemSetup(this, GlobalVariables, transactionParameters);
        }

        /// <summary>
        /// Field history flags and audit records go through AlmHelper to ALM, not to the server.
        /// </summary>
        public bool CheckFieldHistoryFlags(List<string> tableNames)
        {
            _logger.Trace($"CheckFieldHistoryFlags::tableNames({tableNames.LogParam()})");

            return AlmHelper.CheckFieldHistoryFlags(tableNames);
        }

        public void AddAlmAudit(string action, string entityId, string entityType, string description)
        {
            _logger.Trace($"AddAlmAudit::action({action.LogParam()})  entityId({entityId.LogParam()})  entityType({entityType.LogParam()})  description({description.LogParam()})");

            AlmHelper.AddAlmAudit(action, entityId, entityType, description);
        }

        /// <summary>
        /// With queue set, the email goes to the server queue through QueueEmail with empty entity
        /// fields, and groups and maxCount are not passed. Otherwise AlmHelper sends it at once
        /// with all the arguments.
        /// </summary>
        public void SendSimpleEmail(string subject, string comment, string users, string ccUsers, string groups, bool queue, int maxCount)
        {
            _logger.Trace($"SendSimpleEmail::subject({subject.LogParam()})  comment({comment.LogParam()})  users({users.LogParam()})  ccUsers({ccUsers.LogParam()})  groups({groups.LogParam()})  queue({queue.LogParam()})  maxCount({maxCount.LogParam()})");

            if (queue)
            {
                QueueEmail(users, ccUsers, subject, comment, "", "", "");              
            }
            else
                AlmHelper.SendSimpleEmail(subject, comment, users, ccUsers, groups, maxCount);
        }

        /// <summary>
        /// Builds the queue item from the connection (server, domain, project and sender) and from
        /// the arguments, stamped with the local clock. It then hands the item, with both recipient
        /// lists, to the server client, creating that client first if needed.
        /// </summary>
        public void QueueEmail(string users, string ccUsers, string subject, string comment, string entityType, string entityId, string entityName)
        {
            _logger.Trace($"QueueEmail::users({users.LogParam()})  ccUsers({ccUsers.LogParam()})  subject({subject.LogParam()})  comment({comment.LogParam()})  entityType({entityType.LogParam()})  entityId({entityId.LogParam()})  entityName({entityName.LogParam()})");

            EmailQueueItem item = new EmailQueueItem();
            item.QueueDate = DateTime.Now;
            item.AlmUrl = otaTDConn.ServerURL;
            item.Domain = otaTDConn.DomainName;
            item.Project = otaTDConn.ProjectName;
            item.From = otaTDConn.UserName;
            item.Title = subject;
            item.Message = comment;
            item.EntityType = entityType;
            item.EntityId = entityId;
            item.EntityName = entityName;

            if (almIntegrationToAgiliProve == null)
            {
                VerifyAgiliProveConnection(false);
            }

            almIntegrationToAgiliProve.QueueEmail(users, ccUsers, item);
        }

        /// <summary>
        /// Reads the value straight from the connection's indexer, the same lookup
        /// InitializeAgiliProveIntegration uses for AGILIPROVE_URL.
        /// </summary>
        public string GetSiteParamValue(string paramName)
        {
            _logger.Trace($"GetSiteParamValue::paramName({paramName.LogParam()})");

            return otaTDConn[paramName];
        }

        /// <summary>
        /// Runs a compiled Roslyn script with a new AP_Global over this context as its globals,
        /// blocking on the task's Result. A null result or a null return value gives an empty
        /// string; any other value gives its ToString text.
        /// </summary>
        public string RunScript(Script script, string varName)
        {
            _logger.Trace($"RunScript::script({script.LogParam()})  varName({varName.LogParam()})");

            AP_Global instanceP_Global = new AP_Global(this, false);

            var result = script.RunAsync(instanceP_Global).Result;
            if (result == null)
                return "";
            if (result.ReturnValue == null)
                return "";
            return result.ReturnValue.ToString();
        }

        /// <summary>
        /// Per-user preferences are read from, and written to, the server under the parameter name.
        /// </summary>
        public string GetUserProjectPreference(string paramName)
        {
            _logger.Trace($"GetUserProjectPreference::paramName({paramName.LogParam()})");

            if (almIntegrationToAgiliProve == null)
            {
                VerifyAgiliProveConnection(false);
            }

            return almIntegrationToAgiliProve.GetUserPreference(paramName);
        }

        public void SetUserProjectPreference(string paramName, string paramValue)
        {
            _logger.Trace($"SetUserProjectPreference::paramName({paramName.LogParam()})  paramValue({paramValue.LogParam()})");

            if (almIntegrationToAgiliProve == null)
            {
                VerifyAgiliProveConnection(false);
            }

            almIntegrationToAgiliProve.SetUserPreference(paramName, paramValue);
        }

        public bool RunAPProc(IProcExecution procExecution)
        {
            _logger.Trace($"RunAPProc::procExecution({procExecution.LogParam()})");

            if (almIntegrationToAgiliProve == null)
            {
                VerifyAgiliProveConnection(false);
            }

            return almIntegrationToAgiliProve.RunAPProc(procExecution);
        }

        /// <summary>
        /// Swaps in a new context and points each of the seven engines at the matching entity from
        /// it. The field is assigned first because the RulesetContext property, used for every
        /// lookup, reads that field. Each entity also gets the context set on it before its system
        /// support is reset. The engines must already exist from InitializeLicensed, and the
        /// release support is not refreshed here.
        /// </summary>
        public void SetRulesetContext(IRulesetContext rulesetContext)
        {
            _logger.Trace($"SetRulesetContext::rulesetContext({rulesetContext.LogParam()})");

            this.rulesetContext = rulesetContext;
            // The context is refreshed each transaction

            // The support systems need to reload their context too
            var tempReqEntity = (RequirementRulesetEntity)RulesetContext.GetRulesetEntity("Req");
            tempReqEntity.RulesetContext = rulesetContext;
            entReq.RequirementRulesetEntity = tempReqEntity;
            ((RequirementSystemEntitySupport)entReq.RequirementRulesetEntity.SystemEntitySupport).ResetRulesetEntity();

            var tempResourceEntity = (ResourceRulesetEntity)RulesetContext.GetRulesetEntity("Resource");
            tempResourceEntity.RulesetContext = rulesetContext;
            entResource.ResourceRulesetEntity = tempResourceEntity;
            ((ResourceSystemEntitySupport)entResource.ResourceRulesetEntity.SystemEntitySupport).ResetRulesetEntity();

            var tempTestEntity = (TestRulesetEntity)RulesetContext.GetRulesetEntity("Test");
            tempTestEntity.RulesetContext = rulesetContext;
            entTestPlan.TestRulesetEntity = tempTestEntity;
            ((TestSystemEntitySupport)entTestPlan.TestRulesetEntity.SystemEntitySupport).ResetRulesetEntity();

            var tempBusCompEntity = (ComponentRulesetEntity)RulesetContext.GetRulesetEntity("Component");
            tempBusCompEntity.RulesetContext = rulesetContext;
            entBusComp.ComponentRulesetEntity = tempBusCompEntity;
            ((ComponentSystemEntitySupport)entBusComp.ComponentRulesetEntity.SystemEntitySupport).ResetRulesetEntity();

            var tempTestSetEntity = (TestSetRulesetEntity)RulesetContext.GetRulesetEntity("TestSet");
            tempTestSetEntity.RulesetContext = rulesetContext;
            entTestSet.TestSetRulesetEntity = tempTestSetEntity;
            ((TestSetSystemEntitySupport)entTestSet.TestSetRulesetEntity.SystemEntitySupport).ResetRulesetEntity();

            var tempRunEntity = (RunRulesetEntity)RulesetContext.GetRulesetEntity("Run");
            tempRunEntity.RulesetContext = rulesetContext;
            entRun.RunRulesetEntity = tempRunEntity;
            ((RunSystemEntitySupport)entRun.RunRulesetEntity.SystemEntitySupport).ResetRulesetEntity();

            var tempDefectEntity = (DefectRulesetEntity)RulesetContext.GetRulesetEntity("Defect");
            tempDefectEntity.RulesetContext = rulesetContext;
            entDefect.DefectRulesetEntity = tempDefectEntity;
            ((DefectSystemEntitySupport)entDefect.DefectRulesetEntity.SystemEntitySupport).ResetRulesetEntity();
        }

        
        /// <summary>
        /// Built in Connect over the AlmHelper and cleared by Logout.
        /// </summary>
        public TransactionLocks TransactionLocks { get; private set; } = null;
        #endregion

        public List<string> GetListNames()
        {
            _logger.Trace($"GetListNames::");

            // Copies the helper's names into a new list, so callers can change the result freely.
            return new List<string>(AlmHelper.GetListNames());
        }

        /// <summary>
        /// The list name is passed through as given, and the values are copied into a new list as
        /// in GetListNames.
        /// </summary>
        public List<string> GetListValues(string listName)
        {
            _logger.Trace($"GetListValues::listName({listName.LogParam()})");

            return new List<string>(AlmHelper.GetListValues(listName));
        }

        #region DLL Initialization Info

        /// <summary>
        /// Process-wide flag, so the resolve handler is attached once per AppDomain however many
        /// contexts initialize.
        /// </summary>
        static bool _bReflectionSupport = false;
        /// <summary>
        /// Folder of the engine assembly with a trailing backslash; set the first time
        /// initAssemblyResolve runs.
        /// </summary>
        public static string LOCAL_DLL_DIRECTORY = "";


        /// <summary>
        /// Attaches MyResolveEventHandler to the current AppDomain and records the engine folder;
        /// later calls do nothing because of the static flag.
        /// </summary>
        static void initAssemblyResolve()
        {
            _logger.Trace($"initAssemblyResolve::");

            if (!_bReflectionSupport)
            {
                LOCAL_DLL_DIRECTORY = System.Reflection.Assembly.GetExecutingAssembly().Location.GetTextBeforeLast("\\") +
                                      "\\";
                AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(MyResolveEventHandler);
                _bReflectionSupport = true;
            }
        }

        /// <summary>
        /// Resolves a missing assembly in three steps. First it checks the engine itself by exact
        /// full name, then any loaded assembly with the same simple name whatever its version, then
        /// a DLL of that simple name in LOCAL_DLL_DIRECTORY. Returning null lets the runtime report
        /// the failure.
        /// </summary>
        static Assembly MyResolveEventHandler(object sender, ResolveEventArgs args)
        {
            _logger.Trace($"MyResolveEventHandler::sender({sender.LogParam()})  args({args.LogParam()})");

            Assembly MyAssembly = Assembly.GetExecutingAssembly();

            //Check to see if this is this engine
            if (MyAssembly.FullName.Equals(args.Name))
                return MyAssembly;


            foreach (var currentassembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                try
                {
                    // Cuts the requested display name at its first comma to get the simple name; a
                    // name without a comma is used whole.
                    string sName = args.Name;
                    if (sName.Contains(","))
                        sName = sName.Substring(0, sName.IndexOf(","));

                    // An exception while checking one loaded assembly is written to the console,
                    // and the search moves on to the next one.
                    if (currentassembly.FullName.Substring(0, currentassembly.FullName.IndexOf(",")) == sName)
                    {
                        return currentassembly;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Issue with " + currentassembly.FullName + " :: Exception: " + ex.ToString());
                }
            }

            //Not able to find it locally, try the directory this engine is installed in
            string filename = LOCAL_DLL_DIRECTORY;
            // AssemblyName parses the display name and Name gives its simple part, so a request
            // for 'Foo.Bar, Culture=neutral' looks for Foo.Bar.dll in the engine folder.
            string fullFilename = filename + new AssemblyName(args.Name).Name + ".dll";
            if (!File.Exists(fullFilename))
            {
                return null;
            }

            Assembly MyDll = Assembly.LoadFrom(fullFilename);

            return MyDll;
        }
        #endregion
    }


}
