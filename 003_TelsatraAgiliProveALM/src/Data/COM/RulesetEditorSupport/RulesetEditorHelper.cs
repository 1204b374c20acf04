/*
 * Writes a ruleset configuration into an ALM project's common settings and manages the file
 * attachments on the project's root requirement through the OTA client types. SaveRulesetToProject
 * opens one named settings category and posts metadata there. It then serializes the ruleset
 * context and each listed entity kind to XML strings, posting after each key.
 * DoUploadFilesToProject checks out the root requirement when version control is on, optionally
 * removes its attachments, attaches each selected file and checks the requirement back in. Each
 * attachment helper fetches the root requirement again through GetRootRequirementReference.
 */
using log4net;
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Text;
using Mercury.TD.Client.Ota.QC9;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.Analyzer.Log;
using System.Reflection;

namespace Telsatra.AgiliProve.ALM.Data.COM.RulesetEditorSupport
{
    internal class RulesetEditorHelper
    {
        /// <summary>
        /// Static and set on each DoUploadFilesToProject call, so it holds the helper for the
        /// connection used most recently.
        /// </summary>
        private static IAlmHelper _almHelper;

        private static ILog _logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
        #region SAVE
        internal static bool SaveRulesetToProject(IRulesetContext rulesetContext, TDConnection tdConn)
        {
            _logger.Trace("SaveRulesetToProject::rulesetContext(" + rulesetContext.LogParam() + ")  tdConn(" + tdConn.LogParam() + ")");

            try
            {
                #region SAVE IN CONFIGURATION ENTITY
                // Each key is posted as soon as it is written, so a failure later in the method
                // leaves the earlier posts already sent even though false is returned.
                Settings tdConfig = (Settings)tdConn.CommonSettings;
                bool betaSettingsToBeSaved = false;

                Settings tdConfigBeta = null;
                if (betaSettingsToBeSaved)
                {
                    tdConfigBeta = (Settings)tdConn.CommonSettings;
                }

                tdConfig.Open("BravoTia_AgiliProve_ALM_Config");
                tdConfig["publishDate"] = DateTime.Now.ToString();
                tdConfig["configVersion"] = rulesetContext.ConfigVersion;
                tdConfig["configName"] = rulesetContext.ConfigName;
                tdConfig.Post();

                StringBuilder strBuilder = new StringBuilder();
                // XmlWriter buffers its output; Close flushes it into strBuilder, so the builder
                // is read only after Close.
                XmlWriter xw = XmlWriter.Create(strBuilder);

                // The root element carries the version and system name, and DoSaveContext writes
                // the context body inside it.
                xw.WriteStartElement("system");
                xw.WriteAttributeString("version", rulesetContext.ConfigVersion);
                xw.WriteAttributeString("systemName", rulesetContext.SystemName);
                rulesetContext.DoSaveContext(xw, false);
                xw.WriteEndElement();
                xw.Close();

                tdConfig["Context"] = strBuilder.ToString();
                tdConfig.Post();

                if (betaSettingsToBeSaved)
                {
                    tdConfigBeta["Context"] = strBuilder.ToString();
                    tdConfigBeta.Post();
                }

                strBuilder = new StringBuilder();
                xw = XmlWriter.Create(strBuilder);
                rulesetContext.DoSaveEntity(xw, rulesetContext.ContextEntity, false);
                xw.Close();

                tdConfig["CONTEXT_RULESET_ENTITY"] = strBuilder.ToString();
                tdConfig.Post();

                if (betaSettingsToBeSaved)
                {
                    tdConfigBeta["CONTEXT_RULESET_ENTITY"] = strBuilder.ToString();
                    tdConfigBeta.Post();
                }

                // One settings key per entity kind, named after the kind, each holding that
                // entity's ruleset serialized by its own fresh writer.
                foreach (string key in new string[] { "Req", "Component", "Resource", "Test", "TestSet", "Run", "Defect" })
                {
                    strBuilder = new StringBuilder();
                    xw = XmlWriter.Create(strBuilder);
                    rulesetContext.DoSaveEntity(xw, rulesetContext.GetRulesetEntity(key), false);
                    xw.Close();

                    tdConfig[key] = strBuilder.ToString();
                    tdConfig.Post();

                    if (betaSettingsToBeSaved)
                    {
                        tdConfigBeta[key] = strBuilder.ToString();
                        tdConfigBeta.Post();
                    }
                }
                #endregion

                return true;
            }
            catch (Exception ex)
            {
                // Any failure is printed and reported to the caller only as false.
                Console.WriteLine(ex.ToString());
                return false;
            }
        }
        #endregion

        #region UPLOAD_FILES
        /// <summary>
        /// Returns true or throws: a failed check-out or check-in raises AccessViolationException,
        /// and errors from the clearing and upload helpers are not caught here.
        /// </summary>
        internal static bool DoUploadFilesToProject(TDConnection tdConn, List<string> selectedFiles, bool clearRootRequirementFiles)
        {
            _logger.Trace("DoUploadFilesToProject::tdConn(" + tdConn.LogParam() + ")  selectedFiles(" + selectedFiles.LogParam() + ")  clearRootRequirementFiles(" + clearRootRequirementFiles.LogParam() + ")");

            _almHelper = AlmHelperFactory.Get(tdConn);
            bool isVCEnabled = _almHelper.IsVersionControlEnabled();

            if (isVCEnabled)
            {
                // Check out the root requirement
                if (!DoRootRequirementCheckout(tdConn, ""))
                {
                    throw (new AccessViolationException("Couldn't Check Out the root requriement"));
                }
            }

            // Clearing runs before uploading, so files attached in this call are never among the
            // removed ones.
            if (clearRootRequirementFiles)
                ClearRootRequirementAttachments(tdConn);


            foreach (var path in selectedFiles)
            {
                UploadFileToRootRequirement(tdConn, path);
            }

            if (isVCEnabled)
            {
                // Check in the root requirement
                if (!DoRootRequirementCheckin(tdConn, ""))
                {
                    throw (new AccessViolationException("Couldn't Check In the root requriement"));
                }
            }

            return (true);
        }

        /// <summary>
        /// Returns false and logs when CheckOut throws; fetching the requirement and casting it to
        /// IVersionedEntity sit outside the try, so errors there propagate.
        /// </summary>
        private static bool DoRootRequirementCheckout(TDConnection tdConn, string comment)
        {
            _logger.Trace("DoRootRequirementCheckout::tdConn(" + tdConn.LogParam() + ")  comment(" + comment.LogParam() + ")");

            Req _tdReq = GetRootRequirementReference(tdConn);
            VersionControl _vc = ((IVersionedEntity)_tdReq).VC;

            try
            {
                _vc.CheckOut(comment);
                return (true);
            }
            catch (Exception e)
            {
                _logger.Error("Error on Root Requirement Checkout", e);
                return (false);
            }
        }

        /// <summary>
        /// Same pattern as the check-out helper, calling CheckIn instead.
        /// </summary>
        private static bool DoRootRequirementCheckin(TDConnection tdConn, string comment)
        {
            _logger.Trace("DoRootRequirementCheckin::tdConn(" + tdConn.LogParam() + ")  comment(" + comment.LogParam() + ")");

            Req _tdReq = GetRootRequirementReference(tdConn);
            VersionControl _vc = ((IVersionedEntity)_tdReq).VC;

            try
            {
                _vc.CheckIn(comment);
                return (true);
            }
            catch (Exception e)
            {
                _logger.Error("Error on Root Requirement Checkin", e);
                return (false);
            }
        }

        public static Req GetRootRequirementReference(TDConnection tdConn)
        {
            _logger.Trace("GetRootRequirementReference::tdConn(" + tdConn.LogParam() + ")");

            ReqFactory _tdReqFactory;
            Req _tdReq;

            _tdReqFactory = (ReqFactory)tdConn.ReqFactory;

            // The item at index 0 of the requirement factory is taken as the root requirement.
            _tdReq = (Req)_tdReqFactory[0];
            return (_tdReq);
        }

        public static void ClearRootRequirementAttachments(TDConnection tdConn)
        {
            _logger.Trace("ClearRootRequirementAttachments::tdConn(" + tdConn.LogParam() + ")");

            Req tdReq = GetRootRequirementReference(tdConn);
            AttachmentFactory _tdAttachmentFactory = (AttachmentFactory)tdReq.Attachments;
            // Removals go through the factory while the loop iterates this separately built list.
            List _tdAttachmentFactoryAttList = GetRequirementAttachments(tdReq);
            foreach (Attachment _tdAttachment in _tdAttachmentFactoryAttList)
            {
                _tdAttachmentFactory.RemoveItem(_tdAttachment);
            }
        }

        private static List GetRequirementAttachments(Req otaReq)
        {
            _logger.Trace("GetRequirementAttachments::otaReq(" + otaReq.LogParam() + ")");

            AttachmentFactory _tdAttachmentFactory;
            List _tdAttachmentFactoryAttList;

            _tdAttachmentFactory = (AttachmentFactory)otaReq.Attachments;
            _tdAttachmentFactoryAttList = _tdAttachmentFactory.NewList("");

            return (_tdAttachmentFactoryAttList);
        }

        public static void UploadFileToRootRequirement(TDConnection tdConn, string fileName)
        {
            _logger.Trace("UploadFileToRootRequirement::tdConn(" + tdConn.LogParam() + ")  fileName(" + fileName.LogParam() + ")");

            Req tdReq = GetRootRequirementReference(tdConn);
            AttachmentFactory _tdAttachmentFactory = (AttachmentFactory)tdReq.Attachments;
            // A new attachment is created with DBNull and only sent by Post after its file path
            // and file type are set.
            Attachment _tdAttachment = (Attachment)_tdAttachmentFactory.AddItem(DBNull.Value);

            _tdAttachment.FileName = fileName;

            _tdAttachment.Type = (int)tagTDAPI_ATTACH_TYPE.TDATT_FILE;
            _tdAttachment.Post();
        }
        #endregion
    }
}
