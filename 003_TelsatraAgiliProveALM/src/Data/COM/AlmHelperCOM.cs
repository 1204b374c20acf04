/*
 * Wraps one OTA TDConnection to an ALM server and exposes connecting, logging in, choosing a
 * project, auditing, project settings and root-requirement file and version-control operations
 * through IAlmHelper. Both constructors build the per-entity data helpers and the additional
 * helper around this same instance, so they all work through the connection held in _otaTDConn.
 * Connect replaces that connection with a new one and runs init, login and project connect in that
 * order, and DisconnectServer tears it down and leaves it null. The copy methods cast the target
 * IAlmHelper back to AlmHelperCOM and read or write settings through both connections.
 */
using Mercury.TD.Client.Ota.QC9;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Models;
using Telsatra.AgiliProve.Core.API.Attributes;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Factories;
using Telsatra.AgiliProve.Core.API.Helpers;
using Telsatra.AgiliProve.Core.API.Interfaces.DAL;
using Telsatra.AgiliProve.Core.API.Interfaces.Factories;
using System;
using System.Configuration;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using TRecordSet = Mercury.TD.Client.Ota.QC9.Recordset;
using System.Runtime.InteropServices;
using Telsatra.AgiliProve.ALM.Data.COM;
using Telsatra.Analyzer.Log;
using log4net;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    [AnalyzeLogging]
    public partial class AlmHelperCOM : IAlmHelper, IDisposable
    {
        /// <summary>
        /// The single live OTA connection shared by this class and every helper created in the
        /// constructors; it is null after DisconnectServer until Connect assigns a new one.
        /// </summary>
        internal TDConnection _otaTDConn;
        /// <summary>
        /// Holds the password passed to the latest Connect call; it is assigned there and nowhere
        /// else.
        /// </summary>
        string _pass;

        /// <summary>
        /// Created once in each constructor around this instance and returned unchanged by
        /// AddlAlmHelpers.
        /// </summary>
        private IAddlAlmHelpers _addlAlmHelpers;

        /// <summary>
        /// These three version-control fields are cleared in Connect and in the connection
        /// constructor, so a result recorded for an earlier connection or project is not carried
        /// over to a new one.
        /// </summary>
        private bool _isVerCtrlChecked = false;
        private string _verCtrlCheckedProject = "";
        private bool _isVerCtrlEnabled = false;

        #region constructors
        
        /// <summary>
        /// default constructor
        /// </summary>
        public AlmHelperCOM(string almUrl = "")
        {
            _logger.Trace("<constructor>AlmHelperCOM::almUrl(" + almUrl.LogParam() + ")");
            // The connection made here is not initialised or logged in; Connect replaces it with a
            // fresh connection before any server call.
            otaTDConn = new TDConnection();
            // Each entity data helper receives this instance, so they all use whatever connection
            // otaTDConn holds at the time of the call, including one swapped in later by Connect.
            this.AlmReqData = new AlmReqData(this);
            this.AlmResourceData = new AlmResourceData(this);
            this.AlmComponentData = new AlmComponentData(this);
            this.AlmTestData = new AlmTestData(this);
            this.AlmTestSetData = new AlmTestSetData(this);
            this.AlmRunData = new AlmRunData(this);
            this.AlmDefectData = new AlmDefectData(this);
            this.AlmReleaseData = new AlmReleaseData(this);
            _addlAlmHelpers = new AddlAlmHelpersCOM(this);
        }

        /// <summary>
        /// constructor, given a TDConnection object
        /// </summary>
        public AlmHelperCOM(TDConnection otaTDConn)
        {
            // Adopts a connection made by the caller, in whatever state it is in, rather than
            // creating one.
            _logger.Trace("<constructor>AlmHelperCOM::otaTDConn(" + otaTDConn.LogParam() + ")");
            _isVerCtrlChecked = false;
            _verCtrlCheckedProject = "";
            _isVerCtrlEnabled = false;
            // The caller's connection is stored as is, so it stays shared with the caller and
            // later calls here act on the same session.
            this.otaTDConn = otaTDConn;
            this.AlmReqData = new AlmReqData(this);
            this.AlmResourceData = new AlmResourceData(this);
            this.AlmComponentData = new AlmComponentData(this);
            this.AlmTestData = new AlmTestData(this);
            this.AlmTestSetData = new AlmTestSetData(this);
            this.AlmRunData = new AlmRunData(this);
            this.AlmDefectData = new AlmDefectData(this);
            this.AlmReleaseData = new AlmReleaseData(this);
            _addlAlmHelpers = new AddlAlmHelpersCOM(this);
        }

        #endregion constructors

        #region properties

        /// <summary>
        /// Every member below reads through this property, so after DisconnectServer sets it to
        /// null they throw NullReferenceException until Connect runs again.
        /// </summary>
        public TDConnection otaTDConn
        {
            get { return _otaTDConn; }
            set { _otaTDConn = value; }
        }

        public string UserId
        {
            // Reads the backing field directly, which holds the same value as otaTDConn.
            get { return _otaTDConn.UserName; }
        }

        public string AlmUrl
        {
            get { return otaTDConn.ServerURL; }
        }

        public string DomainName
        {
            get { return otaTDConn.DomainName; }
        }

        public string ProjectName
        {
            get { return otaTDConn.ProjectName; }
        }

        public DateTime ServerTime
        {
            get { return otaTDConn.ServerTime; }
        }

        public string ProjectSessionId
        {
            // The session id is turned into a string so callers get it in text form.
            get { return otaTDConn.ProjectSessionId.ToString(); }
        }
        
        //The (one?) instance of the IAddlAlmHelpers interface
        public IAddlAlmHelpers AddlAlmHelpers
        {
            // Returns the helper built in the constructor; the same object is returned for the
            // life of this instance.
            get { return _addlAlmHelpers; }
        }

        #endregion properties

        #region methods
        /// <summary>
        /// Connect using the specified url, domain, project, user, and pass
        /// </summary>
        public void Connect(string domain, string project, string user, string pass)
        {
            _logger.Trace("Connect::domain(" + domain.LogParam() + ")  project(" + project.LogParam() + ")  user(" + user.LogParam() + ")  pass(***)");
            _isVerCtrlChecked = false;
            _verCtrlCheckedProject = "";
            _isVerCtrlEnabled = false;
            // The server address comes from the ALM.Url app setting and not from a parameter, so
            // every connection made here targets the configured server.
            string url = ConfigurationManager.AppSettings["ALM.Url"];
            _pass = pass;
            try
            {
                // A new connection replaces the current one and is not disconnected first, so the
                // order below must be init, then login, then project connect.
                otaTDConn = new TDConnection();
                otaTDConn.InitConnectionEx(url);
                otaTDConn.Login(user, pass);
                otaTDConn.Connect(domain, project);
            }
            catch (Exception)
            {
                // Any failure in init, login or connect is rethrown with its original stack, and
                // otaTDConn is left holding the partly set-up connection.
                throw;
            }
        }

        /// <summary>
        /// returns a boolean value indicating if connection to alm server was successfull
        /// </summary>
        public bool IsServerConnected()
        {
            _logger.Trace("IsServerConnected::");
            return otaTDConn.Connected;
        }


        /// <summary>
        /// Reconnect to alm server
        /// </summary>
        public void ConnectServer()
        {
            _logger.Trace("ConnectServer::");
            string url = ConfigurationManager.AppSettings["ALM.Url"];
            // Only initialises the server link again on the existing connection; login and project
            // connect are left to Login and SetProject.
            otaTDConn.InitConnectionEx(url);
        }


        /// <summary>
        /// Disconnect from alm server
        /// </summary>
        public void DisconnectServer()
        {
            _logger.Trace("DisconnectServer::");
            // A null connection means the helper is already torn down, which lets Dispose run more
            // than once without error.
            if (otaTDConn == null) return;

            // Each teardown step sits in its own try, so a failure in one, such as Disconnect when
            // no project is open, does not stop the Logout and ReleaseConnection that follow.
            try { otaTDConn.Disconnect(); } catch { }
            try { otaTDConn.Logout(); } catch { }
            try { otaTDConn.ReleaseConnection(); } catch { }

            // Clearing the reference makes later server calls fail until Connect builds a new
            // connection.
            otaTDConn = null;
        }


        /// <summary>
        /// Login to alm server using the specified user, and pass
        /// </summary>
        public void Login(string user, string pass)
        {
            _logger.Trace("Login::user(" + user.LogParam() + ")  pass(***)");
            otaTDConn.Login(user, pass);
        }


        /// <summary>
        /// returns boolean value indicating if user logged in to the alm server
        /// </summary>
        public bool IsLoggedIn()
        {
            _logger.Trace("IsLoggedIn::");
            return otaTDConn.LoggedIn;
        }

        /// <summary>
        /// Logout of alm server
        /// </summary>
        public void Logout()
        {
            _logger.Trace("Logout::");
            otaTDConn.Logout();
        }

        /// <summary>
        /// Set connection to the specified domain, and project
        /// </summary>
        public void SetProject(string domain, string project)
        {
            _logger.Trace("SetProject::domain(" + domain.LogParam() + ")  project(" + project.LogParam() + ")");
            // Closes any open project first so the connection switches to the requested domain and
            // project instead of opening a second one.
            if (otaTDConn.ProjectConnected) otaTDConn.Disconnect();
            otaTDConn.Connect(domain, project);
        }


        /// <summary>
        /// returns boolean value indicating if connection is connected to a domain, and project
        /// </summary>
        public bool IsProjectConnected()
        {
            _logger.Trace("IsProjectConnected::");
            return otaTDConn.ProjectConnected;
        }

        /// <summary>
        /// Disconnect from the Project
        /// </summary>
        public void DisconnectProject()
        {
            _logger.Trace("DisconnectProject::");
            otaTDConn.Disconnect();
        }


        /// <summary>
        /// Dispose of the connection, and free resources
        /// </summary>
        public void Dispose()
        {
            _logger.Trace("Dispose::");
            // Disposal is just a full server disconnect, so the steps and null-safety of
            // DisconnectServer apply here too.
            DisconnectServer();
        }
        
        /// <summary>
        /// Adds an entry in the Alm Audit Log
        /// </summary>
        public void AddAlmAudit(string action, string entityId, string entityType, string description)
        {
            _logger.Trace("AddAlmAudit::action(" + action.LogParam() + ")  entityId(" + entityId.LogParam() + ")  entityType(" + entityType.LogParam() + ")  description(" + description.LogParam() + ")");
            // The audit record factory is used through its IAuditRecordAdder interface to write
            // one entry built from the four arguments.
            IAuditRecordAdder auditRecordAdder = (IAuditRecordAdder)otaTDConn.AuditRecordFactory;
            AuditRecordData auditRecordData = new AuditRecordData();
            auditRecordData.Action = action;
            auditRecordData.EntityID = entityId;
            auditRecordData.EntityType = entityType;
            auditRecordData.Description = description;
            auditRecordAdder.AddAuditRecord(auditRecordData);
        }


        /// <summary>
        /// Applies Alm Project Parameters for the specific Domain / Project from the dictionary (to application)
        /// </summary>
        /// <param name="paramTable"></param>
        public void ApplyParams(Dictionary<string, string> paramTable)
        {
            _logger.Trace("ApplyParams::paramTable(" + paramTable.LogParam() + ")");
            // Settings are refreshed before opening, so values are written over the server's
            // current ProjectParams instead of a stale copy.
            Settings settings = (Settings)otaTDConn.CommonSettings;
            settings.Refresh("ProjectParams");
            settings.Open("ProjectParams");

            // Only keys present in the dictionary are written, so existing parameters missing from
            // it keep their values, and an empty dictionary posts no changes.
            foreach (KeyValuePair<string, string> kvp in paramTable)
            {
                settings[kvp.Key] = kvp.Value;
            }

            // Post sends the changes to the server, and Close follows it so the category is
            // released only after the write.
            settings.Post();
            settings.Close();
        }


        /// <summary>
        /// Checks SF_IS_HISTORY flag over all fields of the specified tables to determine if version control is enabled
        /// </summary>
        public bool CheckFieldHistoryFlags(List<string> tableNames)
        {
            _logger.Trace("CheckFieldHistoryFlags::tableNames(" + tableNames.LogParam() + ")");
            // Runs one SQL count through the connection's Command object and returns true only
            // when the count is 0, so a count of 3 gives false.
            Command Cmd = (Command)otaTDConn.Command;
            StringBuilder sqlCmd = new StringBuilder();

            // Counts active, non-virtual fields whose history flag is 'N'; any such field in the
            // selected tables means history is not on everywhere.
            sqlCmd.Append("SELECT COUNT(*) as cnt FROM SYSTEM_FIELD where SF_IS_HISTORY = 'N' AND SF_IS_ACTIVE = 'Y' AND SF_IS_VIRTUAL = 'N'");
            if (!otaTDConn.Equals("*"))
            {
                string d = "";
                sqlCmd.Append("AND SF_TABLE_NAME IN (");
                foreach (string tableName in tableNames)
                {
                    // Single quotes inside a table name are doubled so the name stays one SQL
                    // literal, and a null name becomes an empty literal; the delimiter d is empty
                    // for the first name only, so a list of A and B gives ('A','B').
                    sqlCmd.Append(d + "'" + (tableName ?? "").Replace("'", "''") + "'");
                    d = ",";
                }
                sqlCmd.Append(")");
            }
            Cmd.CommandText = sqlCmd.ToString();
            TRecordSet rs = (TRecordSet)Cmd.Execute();
            // The count comes back through the cnt alias given in the SELECT and is parsed from
            // its text form.
            int i = int.Parse(rs.FieldValue["cnt"].ToString());

            if (i > 0) return false;
            else return true;
        }


        /// <summary>
        /// copies the source to the target
        /// </summary>
        public void CopyEngineFilesTo(IAlmHelper targetConn)
        {
            _logger.Trace("CopyEngineFilesTo::targetConn(" + targetConn.LogParam() + ")");
            // The target must be an AlmHelperCOM; any other IAlmHelper makes this cast throw
            // InvalidCastException before anything is read or written.
            AlmHelperCOM targetHelper = (AlmHelperCOM)targetConn;
            Req reqReference = GetRootRequirementReference();
            List attachmentsList = GetRequirementAttachments(reqReference);

            // With no attachments on the source root requirement the method returns here, so the
            // target's attachments are left untouched.
            if (attachmentsList.Count <= 0) return;

            List<string> attachmentNames = new List<string>();
            foreach (Attachment attachment in attachmentsList)
            {
                // Substring(3) drops the first three characters of the enum name, so AttFileName
                // becomes the field key FileName.
                string attachmentName = attachment[AttachmentFieldEnum.AttFileName.ToString().Substring(3)];
                attachmentNames.Add(attachmentName);
            }

            string extendedLocalPath = GetExtendedLocalPath();

            // The files are downloaded to the local path before the target is cleared, so each
            // upload below reads a local copy of the same file.
            DownloadFilesFromRequirementsRootFolder(extendedLocalPath);

            targetHelper.ClearRootRequirementAttachments();

            foreach (string attName in attachmentNames)
            {
                // Each upload path joins the local folder and the stored attachment name, so it
                // relies on the download keeping those names.
                targetHelper.UploadFileToRootRequirement(extendedLocalPath + attName);
            }
        }


        /// <summary>
        /// copies the ruleset to the other connection
        /// </summary>
        public void CopyRulesetTo(IAlmHelper targetConnection)
        {
            _logger.Trace("CopyRulesetTo::targetConnection(" + targetConnection.LogParam() + ")");
            // The whole ruleset lives in one common-settings category, which is copied by name;
            // the true flag is passed on to CopyCommonSettingsCategory.
            CopyCommonSettingsCategory(targetConnection, "BravoTia_AgiliProve_ALM_Config", true);
        }


        /// <summary>
        /// copies the entire project params collection to the target
        /// </summary>
        public void CopyProjectParamsTo(IAlmHelper targetHelper)
        {
            _logger.Trace("CopyProjectParamsTo::targetHelper(" + targetHelper.LogParam() + ")");
            try
            {
                // Both connections are typed dynamic here, so CommonSettings is resolved at run
                // time before the cast to Settings.
                dynamic sourceConn = otaTDConn;
                dynamic targetConn = ((AlmHelperCOM)targetHelper).otaTDConn;

                Settings sourceSettings = (Settings)sourceConn.CommonSettings;
                Settings targetSettings = (Settings)targetConn.CommonSettings;
            
                // Copy the Project Params
                Dictionary<string, string> sourceProjectParams = GetAllSettings(sourceSettings, "ProjectParams");
                // The target category is deleted before it is reopened and refilled, so keys that
                // exist only in the target are removed and the target ends up with exactly the
                // source's ProjectParams.
                targetSettings.DeleteCategory("ProjectParams");
                targetSettings.Open("ProjectParams");
                foreach (KeyValuePair<string, string> kvp in sourceProjectParams)
                {
                    targetSettings[kvp.Key] = kvp.Value;
                }
                targetSettings.Post();
                targetSettings.Close();
            
                // Copy the Template Params
                Dictionary<string, string> sourceTemplateParams = GetAllSettings(sourceSettings, "TemplateParams");
                // TemplateParams is replaced the same way as ProjectParams above, through the same
                // targetSettings object.
                targetSettings.DeleteCategory("TemplateParams");
                targetSettings.Open("TemplateParams");
                foreach (KeyValuePair<string, string> kvp in sourceTemplateParams)
                {
                    targetSettings[kvp.Key] = kvp.Value;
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
        /// copies the entire project params collection to the target
        /// </summary>
        public void CopyProjectParamsTo(IAlmHelper targetConnectionHelper, bool forceProjectParams = true)
        {
            _logger.Trace("CopyProjectParamsTo::targetConnectionHelper(" + targetConnectionHelper.LogParam() + ")  forceProjectParams(" + forceProjectParams.LogParam() + ")");
            TDConnection sourceConn = otaTDConn;
            TDConnection targetConn = ((AlmHelperCOM)targetConnectionHelper).otaTDConn;

            try
            {
                Settings sourceSettings = (Settings)sourceConn.CommonSettings;
                Settings targetSettings = (Settings)targetConn.CommonSettings;
                Dictionary<string, string> sourceProjectParams = GetAllSettings(sourceSettings, "ProjectParams");
                Dictionary<string, string> targetProjectParams = GetAllSettings(targetSettings, "ProjectParams");
                Dictionary<string, string> targetTemplateParams = GetAllSettings(targetSettings, "TemplateParams");
                Dictionary<string, string> prmOutputParamTable = new Dictionary<string, string>();

                // With forceProjectParams true every source ProjectParams entry is copied, so
                // target values are overwritten.
                if (forceProjectParams)
                {
                    foreach (KeyValuePair<string, string> kvp in sourceProjectParams)
                    {
                        prmOutputParamTable.Add(kvp.Key, kvp.Value);
                    }
                }
                else
                {
                    foreach (KeyValuePair<string, string> kvp in sourceProjectParams)
                    {
                        // A key is copied only when the target's ProjectParams value equals its
                        // TemplateParams value, missing keys counting as empty text; for example a
                        // target holding X for both takes the source value, while a target holding
                        // Y over a template value of X keeps Y.
                        string srcProjParamVal = targetProjectParams.ContainsKey(kvp.Key) ? targetProjectParams[kvp.Key] : "";
                        string
                        srcTemplParamVal = targetTemplateParams.ContainsKey(kvp.Key) ? targetTemplateParams[kvp.Key] : "";
                        if (srcProjParamVal.Equals(srcTemplParamVal))
                        {
                            prmOutputParamTable.Add(kvp.Key, kvp.Value);
                        }
                    }
                }

                // The target's TemplateParams is deleted and rebuilt from the source's
                // ProjectParams, so later runs compare against the values copied now.
                targetSettings.DeleteCategory("TemplateParams");

                targetSettings.Post();
                targetSettings.Open("TemplateParams");
                foreach (KeyValuePair<string, string> kvp in sourceProjectParams)
                {
                    targetSettings[kvp.Key] = kvp.Value;
                }
                targetSettings.Post();
                targetSettings.Close();

                // Only the chosen keys are written to ProjectParams, and the category is not
                // deleted first, so target keys outside the chosen set keep their values.
                targetSettings.Open("ProjectParams");
                foreach (KeyValuePair<string, string> kvp in prmOutputParamTable)
                {
                    targetSettings[kvp.Key] = kvp.Value;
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
        /// Checks Out the Root Requirement
        /// </summary>
        public bool DoRootRequirementCheckout(string comment)
        {
            _logger.Trace("DoRootRequirementCheckout::comment(" + comment.LogParam() + ")");
            // Both the root lookup and the cast to IVersionedEntity sit outside the try, so
            // failures there are thrown to the caller instead of being turned into false.
            Req root = GetRootRequirementReference();
            VersionControl vc = ((IVersionedEntity)root).VC;

            try
            {
                // A failed check-out is logged and reported as false instead of being thrown.
                vc.CheckOut(comment);
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error("Error on Root Requirement Checkout", ex);
                return false;
            }
        }


        /// <summary>
        /// Checks In the Root Requirement
        /// </summary>
        public bool DoRootRequirementCheckin(string comment)
        {
            _logger.Trace("DoRootRequirementCheckin::comment(" + comment.LogParam() + ")");
            Req root = GetRootRequirementReference();
            VersionControl vc = ((IVersionedEntity)root).VC;
            try
            {
                // Mirrors the check-out: a failed check-in is logged and returned as false.
                vc.CheckIn(comment);
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error("Error on Root Requirement Checkin", ex);
                return false;
            }
        }

        //gets the data to build a collection (for a Component)
        public void FillDBEntity_Component(ISignatureEntity entity, string compId)
        {
            _logger.Trace("FillDBEntity_Component::entity(" + entity.LogParam() + ")  compId(" + compId.LogParam() + ")");
            // Looks the component up by id through the component factory, builds sorted schemas
            // for the component, component-step and component-param tables, and passes all four to
            // the overload that fills the entity.
            IModelFactory<IALMSchemaField> _modelFactory = new ModelFactory<ALMSchemaField>();
            // The component factory's indexer is used to fetch the component for the given id.
            Component comp = (Component)((ComponentFactory)_otaTDConn.ComponentFactory)[compId];
            // Each schema is found through GetAlmEntityTypeTableName from a logical entity name
            // instead of a fixed table name.
            List<IALMSchemaField> objCompSchema = GetSortedSchema(GetAlmEntityTypeTableName("Component"), _modelFactory);
            List<IALMSchemaField> objCompStepSchema = GetSortedSchema(GetAlmEntityTypeTableName("ComponentStep"), _modelFactory);
            List<IALMSchemaField> objCompParamSchema = GetSortedSchema(GetAlmEntityTypeTableName("ComponentParam"), _modelFactory);
            FillDBEntity_Component(entity, comp, objCompSchema, objCompStepSchema, objCompParamSchema);
        }//FillDBEntity_Component

        #endregion methods
    }

}
