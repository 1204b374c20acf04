/*
 * Stores a ruleset context and project parameters in the ALM project's common settings, sends mail
 * through the OTA connection, writes string values into OTA fields and turns on history tracking
 * for system fields. Each settings writer opens a category on the connection's CommonSettings,
 * assigns keys and calls Post to store them. The ProjectParams writers also call Refresh before
 * Open and Close when they are done. SendSimpleEmail turns users and groups into a recipient list
 * and sends it in batches of at most maxCount. UpdateHistoryFlags runs a direct SQL update and
 * then commits the customization twice around a temporary change to one field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;
using som=System.Runtime.InteropServices;

using Telsatra.Analyzer.Log;

using DAL = Telsatra.AgiliProve.Core.API.Interfaces.DAL;
using Ruleset_API = Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using ALM_API = Telsatra.AgiliProve.ALM.API.Interfaces;

using OTA = Mercury.TD.Client.Ota.QC9;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmHelperCOM : IAlmHelper, IDisposable
    {
        #region Public Methods ...

        /// <summary>
        /// Writes publish metadata, the root context, the context entity and one entry per entity
        /// key into the "BravoTia_AgiliProve_ALM_Config" settings category. Returns true when every
        /// post completes; any exception is written to the console and turns into false, so earlier
        /// posts stay stored.
        /// </summary>
        public bool SaveRulesetToProject(Ruleset_API.IRulesetContext rulesetContext)
        {
            _logger.Trace("SaveRulesetToProject::rulesetContext(" + rulesetContext.LogParam() + ")");

            try
            {
                OTA.Settings settings = (OTA.Settings)_otaTDConn.CommonSettings;
                OTA.Settings hostSettings = null;
                bool isWebAccessHosted = false;

                if (isWebAccessHosted)
                {
                    hostSettings = (OTA.Settings)_otaTDConn.CommonSettings;
                }

                // Open selects the category. Every key assigned below lands in it, and each Post
                // stores what has been assigned so far.
                settings.Open("BravoTia_AgiliProve_ALM_Config");

                // Uses local time formatted with the current culture, so the stored text depends
                // on the machine running the save.
                settings["publishDate"] = DateTime.Now.ToString();
                settings["configVersion"] = rulesetContext.ConfigVersion;
                settings["configName"] = rulesetContext.ConfigName;

                settings.Post();

                StringBuilder sb = new StringBuilder();

                // The writer buffers its output, so the builder holds the complete XML only after
                // the writer is closed.
                System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(sb);

                // A "system" root element carrying version and system name wraps whatever
                // DoSaveContext writes.
                writer.WriteStartElement("system");
                writer.WriteAttributeString("version", rulesetContext.ConfigVersion);
                writer.WriteAttributeString("systemName", rulesetContext.SystemName);

                rulesetContext.DoSaveContext(writer, false);

                writer.WriteEndElement();

                writer.Close();

                settings["Context"] = sb.ToString();

                settings.Post();

                if (isWebAccessHosted)
                {
                    hostSettings["Context"] = sb.ToString();
                    hostSettings.Post();
                }
                // A new builder and writer are needed for each value because the previous writer
                // is closed and every settings key gets its own XML document.
                sb = new StringBuilder();
                writer = System.Xml.XmlWriter.Create(sb);

                rulesetContext.DoSaveEntity(writer, rulesetContext.ContextEntity, false);

                writer.Close();

                settings["CONTEXT_RULESET_ENTITY"] = sb.ToString();
                settings.Post();

                if (isWebAccessHosted)
                {
                    hostSettings["CONTEXT_RULESET_ENTITY"] = sb.ToString();
                    hostSettings.Post();
                }

                // Each of these seven names is used twice: to look up the ruleset entity and as
                // the settings key its XML is stored under.
                List<string> EntityList = new List<string>(new string[] {
                    "Req",
                    "Component",
                    "Resource",
                    "Test",
                    "TestSet",
                    "Run",
                    "Defect"
                });

                foreach (string entityKey in EntityList)
                {
                    sb = new StringBuilder();
                    writer = System.Xml.XmlWriter.Create(sb);

                    rulesetContext.DoSaveEntity(writer, rulesetContext.GetRulesetEntity(entityKey), false);

                    writer.Close();

                    settings[entityKey] = sb.ToString();
                    // Posting after every entity means a failure on a later key leaves the earlier
                    // entities already stored.
                    settings.Post();

                    if (isWebAccessHosted)
                    {
                        hostSettings[entityKey] = sb.ToString();
                        hostSettings.Post();
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                // The exception goes only to the console, not to _logger, so callers see nothing
                // but the false result.
                Console.WriteLine(e.ToString());
                return false;
            }
        }

        public void SaveScript(string varName, string script)
        {
            _logger.Trace("SaveScript::varName(" + varName.LogParam() + ")  script(" + script.LogParam() + ")");
            OTA.Settings settings = (OTA.Settings)_otaTDConn.CommonSettings;

            // Refresh reloads the category from the server before Open, so the write starts from
            // the project's current parameters.
            settings.Refresh("ProjectParams");
            settings.Open("ProjectParams");

            settings[varName] = "";
            settings[varName] = script;

            // Post stores the new script, and Close releases the category after it.
            settings.Post();

            settings.Close();
        }

        public void SendFramedMail(string sendTo, string sendFrom, string subject, string message)
        {
            _logger.Trace("SendFramedMail::sendTo(" + sendTo.LogParam() + ")  sendFrom(" + sendFrom.LogParam() + ")  subject(" + subject.LogParam() + ")  message(" + message.LogParam() + ")");

            _otaTDConn.SendFramedMail(sendTo, sendFrom, subject, message, Type.Missing);
        }

        public void SendSimpleEmail(string subject, string comment, string users,
                                    string ccUsers, string groups, int maxCount)

        {
            _logger.Trace("SendSimpleEmail::subject(" + subject.LogParam() + ")  comment(" + comment.LogParam() + ")  users(" + users.LogParam() + 
                                            ")  ccUsers(" + ccUsers.LogParam() + ")  groups(" + groups.LogParam() + ")  maxCount(" + maxCount.LogParam() + ")");
            // The customization object is what GetUserListForEmail uses to turn the users and
            // groups strings into the list iterated below.
            OTA.Customization customization = otaTDConn.Customization;
            List<string> userList = GetUserListForEmail(customization, users,
                groups, false);

            // emailCount holds the recipients not yet sent, and addedCount holds those in the
            // current batch.
            int emailCount = userList.Count;
            int addedCount = 0;
            StringBuilder recipient = new StringBuilder();
            string delimeter = String.Empty;
            foreach (string user in userList)
            {
                recipient.Append(delimeter + user);
                delimeter = ";";
                addedCount += 1;
                // A batch is sent when it reaches maxCount or takes in the last remaining user.
                // For example, with 5 users and maxCount 2, mails go out after users 2 and 4
                // (emailCount drops 5→3→1), then user 5 is sent alone because addedCount 1 equals
                // emailCount 1. An empty list sends nothing.
                if (addedCount >= maxCount || addedCount == emailCount)
                {
                    try
                    {
                        emailCount -= addedCount;
                        addedCount = 0;
                        delimeter = String.Empty;

                        // ccUsers is cleared after the first send, so only the first batch carries
                        // the CC recipients.
                        otaTDConn.SendFramedMail(recipient.ToString(), ccUsers,
                                                 subject, comment, Type.Missing);
                        recipient.Clear();
                        ccUsers = String.Empty;
                    }

                    catch (System.Runtime.InteropServices.COMException ex)
                    {
                        // These three COM error codes are reported as a missing email address. Any
                        // other code is rethrown with its number and message, and batches sent
                        // before the failure stay sent.
                        switch (ex.ErrorCode)
                        {
                            case -2147220457:
                            case -2147220455:
                            case -2147220094:
                                throw new InvalidOperationException("The email wasn't" +
                                                                    " sent because the selected user doesn't have an email" +
                                                                    " address configured.");
                            default:
                                throw new InvalidOperationException("Error sending email\nCode: " +
                                                                    ex.ErrorCode + "\nMessage:" + ex.Message);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Sets value to the COM object with transforming of value to string representation.
        /// Helpfull when we know the value only in string representation. E.g. from xml wizard settings file
        /// </summary>
        /// <param name="passedOtaObj">Object to set value</param>
        /// <param name="value">Value in string representation</param>
        /// <param name="almSchemaField">Field descriptor</param>
        public void SetFieldStringRepresentation(object passedOtaObj, string value, ALM_API.IALMSchemaField almSchemaField)
        {
            _logger.Trace("SetFieldStringRepresentation::passedOtaObj(" + passedOtaObj.LogParam() + ")  value(" + value.LogParam() + ")  almSchemaField(" + almSchemaField.LogParam() + ")");
            // A null target is ignored without error, while a non-field object throws.
            if (passedOtaObj == null)
            {
                return;
            }

            if (!(passedOtaObj is OTA.IBaseField))
            {
                throw new ArgumentException("Passed otaObj is not IBaseField", "otaObj");
            }
            OTA.IBaseField otaObj = (OTA.IBaseField)passedOtaObj;
            // Release and cycle field types cannot take the raw string, so the string is first
            // resolved to the matching object or list through the release or cycle factory.
            switch (almSchemaField.ALMType)
            {
                case OTA.FieldTypes.Release:
                    object releaseValue = GetReleaseByString(otaTDConn.ReleaseFactory, value);
                    otaObj[almSchemaField.ALMFldName] = releaseValue;

                    break;
                case OTA.FieldTypes.ReleaseList:
                    object releaseListValue = GetReleaseListByString(otaTDConn.ReleaseFactory, value);
                    otaObj[almSchemaField.ALMFldName] = releaseListValue;

                    break;
                case OTA.FieldTypes.ReleaseCycle:
                    object releaseCycleValue = GetReleaseCycleByString(otaTDConn.CycleFactory, value);
                    otaObj[almSchemaField.ALMFldName] = releaseCycleValue;

                    break;
                case OTA.FieldTypes.ReleaseCycleList:
                    object releaseCycleListValue = GetReleaseCycleListByString(otaTDConn.CycleFactory, value);
                    otaObj[almSchemaField.ALMFldName] = releaseCycleListValue;

                    break;

                default:
                    // Every other field type receives the string unchanged.
                    otaObj[almSchemaField.ALMFldName] = value;
                    break;
            }
        }

        public void SetProjectParameters(Ruleset_API.IProjectParamList projParamList, Dictionary<string, string> parameters)
        {
            OTA.Settings settings = (OTA.Settings)otaTDConn.CommonSettings;

            settings.Refresh("ProjectParams");
            settings.Open("ProjectParams");
            // Only parameters declared in projParamList are written. Dictionary keys with no
            // matching VarName are ignored, and declared parameters missing from the dictionary
            // keep their current value.
            foreach (Ruleset_API.IProjectParamRuleset projParam in projParamList.ParamList)
            {
                if (parameters.ContainsKey(projParam.VarName))
                {
                    string projValue = parameters[projParam.VarName];
                    settings[projParam.VarName] = "";
                    settings[projParam.VarName] = projValue;

                }
            }

            // A single Post stores every assigned parameter together.
            settings.Post();

            settings.Close();

        }

        public void UpdateHistoryFlags()
        {
            _logger.Trace("UpdateHistoryFlags::");
            OTA.Command cmd = otaTDConn.Command;

            StringBuilder stateCode = new StringBuilder();

            // The base statement marks every active, non-virtual system field as history-tracked.
            stateCode.Append("Update SYSTEM_FIELD SET SF_IS_HISTORY = 'Y' WHERE SF_IS_ACTIVE = 'Y' AND SF_IS_VIRTUAL = 'N'");
            if (!String.Equals("STEP,DESSTEPS,COMPONENT_STEP", "*"))
            {
                string temp = "";
                stateCode.Append("AND SF_TABLE_NAME IN (");

                // The comma list yields three names, so the clause becomes IN
                // ('STEP','DESSTEPS','COMPONENT_STEP'), with the temp separator added before every
                // name but the first.
                string[] tableNameArray = "STEP,DESSTEPS,COMPONENT_STEP".Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);

                foreach (string tableName in tableNameArray)
                {
                    stateCode.Append(temp + "'" + tableName + "'");
                    temp = ",";
                }
                stateCode.Append(")");

            }

            cmd.CommandText = stateCode.ToString();

            // The update goes directly to the SYSTEM_FIELD table, bypassing the customization API
            // used below.
            cmd.Execute();

            OTA.Customization customization = otaTDConn.Customization;

            customization.Load();

            OTA.CustomizationFields eCustomizationFields = customization.Fields;

            // The TEST table's TS_TYPE field is flipped temporarily, only so that a customization
            // commit happens.
            OTA.CustomizationField cTestTypeField = eCustomizationFields["TEST", "TS_TYPE"];

            bool testTypeIsHistory = cTestTypeField.IsHistory;

            // Flipping the value gives the first Commit a real change to store, whichever state
            // the field was in.
            if (testTypeIsHistory == true)
            {
                cTestTypeField.IsHistory = false;

            }
            else
            {
                cTestTypeField.IsHistory = true;
            }
            customization.Commit();
            customization.Load();

            // The original value is restored and committed, so TS_TYPE ends as it started after
            // two commits have gone through.
            cTestTypeField.IsHistory = testTypeIsHistory;

            customization.Commit();

            // The final Load leaves the customization matching what the server stored.
            customization.Load();
        }

        #endregion
    }
}
