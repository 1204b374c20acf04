using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using Telsatra.AgiliProve.Core.API;
using Telsatra.AgiliProve.Core.API.Extensions;
using Mercury.TD.Client.Ota.QC9;
using QC9 = Mercury.TD.Client.Ota.QC9;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.CoreReporting;


namespace Telsatra.AgiliProve.ALM.API.Ruleset.Reports
{
    partial class RunReport2Helper
    {
        #region METHODS...

        #region ********** GetLinkedByInfo **********
        private string GetLinkedByInfo(Link otaLink)
        {

            if (RunReport2Helper.CheckReqBugLink(otaLink))
            {
                QC9.Req otaReq = (QC9.Req)otaLink.LinkedByEntity;
                return String.Format("Linked by Req: {0}|{1}", otaReq.ID.ToString(), otaReq.Name);
            }
            else if (RunReport2Helper.CheckTestBugLink(otaLink))
            {
                QC9.Test otaTest = (QC9.Test)otaLink.LinkedByEntity;
                return String.Format("Linked by Test: {0}|{1}", otaTest.ID.ToString(), otaTest.Name);
            }
            else if (RunReport2Helper.CheckTestSetBugLink(otaLink))
            {
                QC9.TestSet otaTestSet = (QC9.TestSet)otaLink.LinkedByEntity;
                return String.Format("Linked by TestSet: {0}|{1}", otaTestSet.ID.ToString(), otaTestSet.Name);
            }
            else if (RunReport2Helper.CheckRunBugLink(otaLink))
            {
                QC9.Run otaRun = (QC9.Run)otaLink.LinkedByEntity;
                return String.Format("Linked by Run: {0}|{1}", otaRun.ID.ToString(), otaRun.Name);
            }
            else if (RunReport2Helper.CheckStepBugLink(otaLink))
            {
                QC9.Step otaStep = (QC9.Step)otaLink.LinkedByEntity;
                return String.Format("Linked by Run Step: {0}|{1}", otaStep.ID.ToString(), otaStep.Name);
            }
            else if (RunReport2Helper.CheckTestCyclBugLink(otaLink))
            {
                QC9.TSTest otaTestInstance = (QC9.TSTest)otaLink.LinkedByEntity;
                return String.Format("Linked by Test Instance: {0}|{1}", otaTestInstance.ID.ToString(), otaTestInstance.Name);
            }
            else if (RunReport2Helper.CheckBugBugLink(otaLink))
            {
                QC9.Bug otaBug = (QC9.Bug)otaLink.LinkedByEntity;
                return String.Format("Linked by Defect: {0}|{1}", otaBug.ID.ToString(), otaBug.Summary);
            }

            return "";

        }
        #endregion ********** GetLinkedByInfo **********

        #region ********** CheckReqBugLink **********
        internal static bool CheckReqBugLink(Link otaLink)
        {
            if (otaLink.LinkedByEntity is QC9.Req)
                return true;

            return false;
        }
        #endregion ********** CheckReqBugLink **********

        #region ********** CheckBugBugLink **********
        internal static bool CheckBugBugLink(Link otaLink)
        {

            if (otaLink.LinkedByEntity is QC9.Bug)
                return true;

            return false;
        }
        #endregion ********** CheckBugBugLink **********

        #region ********** CheckRunBugLink **********
        internal static bool CheckRunBugLink(Link otaLink)
        {

            if (otaLink.LinkedByEntity is QC9.Run)
                return true;
            return false;

        }
        #endregion ********** CheckRunBugLink **********

        #region ********** CheckStepBugLink **********
        internal static bool CheckStepBugLink(Link otaLink)
        {

            if (otaLink.LinkedByEntity is QC9.Step)
                return true;

            return false;
        }
        #endregion ********** CheckStepBugLink **********

        #region ********** CheckTestBugLink **********
        internal static bool CheckTestBugLink(Link otaLink)
        {

            if (otaLink.LinkedByEntity is QC9.Test)
                return true;

            return false;
        }
        #endregion ********** CheckTestBugLink **********

        #region ********** CheckTestCyclBugLink **********
        internal static bool CheckTestCyclBugLink(Link otaLink)
        {

            if (otaLink.LinkedByEntity is QC9.TSTest)
                return true;

            return false;
        }
        #endregion ********** CheckTestCyclBugLink **********

        #region ********** CheckTestSetBugLink **********
        internal static bool CheckTestSetBugLink(Link otaLink)
        {

            if (otaLink.LinkedByEntity is QC9.TestSet)
                return true;

            return false;
        }
        #endregion ********** CheckTestSetBugLink **********

        #region *********** GetSchemaField ***********
        private IALMSchemaField GetSchemaField(List<IALMSchemaField> schemaFields, string fldName)
        {

            IALMSchemaField _fld = null;
            _fld = schemaFields.FirstOrDefault(o => o.ALMFldName.Equals(fldName, StringComparison.InvariantCultureIgnoreCase));
            if (_fld != null)
            {
                return _fld;
            }
            else
            {
                _fld = schemaFields.FirstOrDefault(o => o.ALMUserLabel.Equals(fldName, StringComparison.InvariantCultureIgnoreCase));
                return _fld;
            }
        }
        #endregion *********** GetSchemaField ***********

        #region *********** GetFieldValue ***********
        private string GetFieldValue(IALMSchemaField schemaField, QC9.Run otaRun)
        {

            dynamic _fVal = otaRun.FieldValue[schemaField.ALMFldName];
            return ((Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset.IALMSystemEntitySupport)this._RRO.almRunSystemEntitySupport).ALMSystemSupport.AlmHelper.GetFieldStringRepresentation(_fVal, schemaField);


        }

        #endregion *********** GetFieldValue ***********

        #region *********** GetFieldValue ***********

        private string GetFieldValue(IALMSchemaField schemaField, QC9.Step otaStep)
        {

            dynamic _fVal = otaStep.FieldValue[schemaField.ALMFldName];
            return ((Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset.IALMSystemEntitySupport)this._RRO.almRunSystemEntitySupport).ALMSystemSupport.AlmHelper.GetFieldStringRepresentation(_fVal, schemaField);
        }

        #endregion *********** GetFieldValue ***********

        #region *********** GetFieldValue ***********

        private string GetFieldValue(IALMSchemaField schemaField, QC9.Req otaReq)
        {

            dynamic _fVal = otaReq.FieldValue[schemaField.ALMFldName];
            return ((Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset.IALMSystemEntitySupport)this._RRO.almRunSystemEntitySupport).ALMSystemSupport.AlmHelper.GetFieldStringRepresentation(_fVal, schemaField);


        }

        #endregion *********** GetFieldValue ***********

        #region *********** GetFieldValue ***********

        private string GetFieldValue(IALMSchemaField schemaField, QC9.Bug otaBug)
        {

            dynamic _fVal = otaBug.FieldValue[schemaField.ALMFldName];
            return ((Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset.IALMSystemEntitySupport)this._RRO.almRunSystemEntitySupport).ALMSystemSupport.AlmHelper.GetFieldStringRepresentation(_fVal, schemaField);


        }

        #endregion *********** GetFieldValue ***********

        #region *********** GetAttachInfo ***********
        private string GetAttachPath(AttachmentFactory otaAttachments, string addString = "")
        {
            string _attachPath = "";
            for (int i = 1; i <= otaAttachments.NewList("[force_refresh]").Count; i++)
            {
                var _otaAttach = (QC9.Attachment)otaAttachments.NewList("[force_refresh]")[i];
                if (((IAttachment3)_otaAttach)[0].Contains("RichContentImage", StringComparison.OrdinalIgnoreCase))
                {
                    _otaAttach.Load(true, ref _attachPath);
                }
            }

            if (_attachPath.Length > 0)
            {
                _attachPath = "/" + _attachPath.Replace(System.IO.Path.DirectorySeparatorChar, '/') + "/" + addString;
            }

            return _attachPath;
        }
        #endregion *********** GetAttachDescript ***********



        #endregion METHODS...




    }
}
