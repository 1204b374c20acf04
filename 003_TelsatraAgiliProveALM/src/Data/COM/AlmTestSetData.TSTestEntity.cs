/*
 * Reads test-instance data from an ALM project through late-bound COM calls on the connection held
 * by _almHelper. It can download one named attachment of a test instance, build a TSTestEntity
 * from schema fields and attachment details, or tabulate chosen fields for every test instance in
 * the test set held in otaTestSet. The first two methods throw InvalidOperationException unless
 * the connection exists and is connected, while GetTSTestFields only requires otaTestSet to be
 * set. Field values become strings through _almHelper.GetFieldStringRepresentation.
 */
using System;
using System.Collections.Generic;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Models;
using Telsatra.AgiliProve.ALM.API.Helper;
using log4net;
using BaseClasses = Telsatra.AgiliProve.ALM.Data.COM;
using COM = Telsatra.AgiliProve.ALM.Data.COM;
using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmTestSetData : IAlmTestSetData, ISystemEntitySupportLockable
    {

        #region Methods

        /// <summary>
        /// Finds the test set, then the test instance inside it, and downloads the first attachment
        /// whose name matches. If none matches, folderPath is never filled, so the empty string it
        /// started with is returned.
        /// </summary>
        public string GetTSTestAttachment(int testSetId, int tsTestId, string attachmentName)
        {
            _logger.Trace("GetTSTestAttachment::testSetId(" +
                                                    testSetId.LogParam() + ")  tsTestId(" + tsTestId.LogParam() + ")  attachmentName(" + attachmentName.LogParam() + ")");

            if (_almHelper.otaTDConn == null)
                throw new InvalidOperationException("No TDConnection for Service");

            if (!_almHelper.otaTDConn.Connected)
                throw new InvalidOperationException("Not connected to a project");

            dynamic testSetFactory = _almHelper.otaTDConn.TestSetFactory;
            dynamic testset = testSetFactory[testSetId];
            dynamic tsTestFactory = testset.TSTestFactory;
            dynamic tsTest = tsTestFactory[tsTestId];

            dynamic attachmentFactory = tsTest.Attachments;
            // The list is requested with the filter string "[force_refresh]", whereas
            // GetTSTestEntity passes an empty string.
            dynamic attachmentList = attachmentFactory.NewList("[force_refresh]");
            string folderPath = "";

            // The COM list is indexed from 1, so the loop runs from 1 through Count inclusive.
            for (int i = 1; i <= attachmentList.Count; i++)
            {
                dynamic attachment = attachmentList[i];

                // attachment[0] is read as the attachment name, and within each attachment the
                // plain name is checked before the prefixed form.
                if ((string)attachment[0] == attachmentName)
                {
                    // Load fills folderPath through the ref argument, and the returned path joins
                    // that folder and the file name with a backslash.
                    attachment.Load(true, ref folderPath);
                    return folderPath + "\\" + attachmentName;
                }

                // The prefixed form also counts as a match; for tsTestId 7 and "log.txt" the
                // stored name "TSTESTS_7_log.txt" matches.
                if ((string)attachment[0] == string.Format("TSTESTS_{0}_{1}", tsTestId, attachmentName))
                {
                    attachment.Load(true, ref folderPath);
                    return folderPath + string.Format("\\TSTESTS_{0}_{1}", tsTestId, attachmentName);
                }
            }

            return folderPath;
        }


        /// <summary>
        /// Looks the test instance up through the connection-wide TSTestFactory, so it needs no
        /// test set id and does not use otaTestSet.
        /// </summary>
        public ITSTestEntity GetTSTestEntity(int tsTestId)
        {
            _logger.Trace("GetTSTestEntity::tsTestId(" + tsTestId.LogParam() + ")");

            if (_almHelper.otaTDConn == null)
                throw new InvalidOperationException("No TDConnection for Service");

            if (!_almHelper.otaTDConn.Connected)
                throw new InvalidOperationException("Not connected to a project");

            dynamic tsTestFactory = _almHelper.otaTDConn.TSTestFactory;
            dynamic tsTest = tsTestFactory[tsTestId];
            var entityItem = new TSTestEntity();
            // The ID is parsed with int.Parse, so a non-numeric value throws.
            entityItem.AlmId = int.Parse(tsTest.ID);
            entityItem.Name = tsTest.Name;
            entityItem.Fields = new List<IEntityField>();            

            List<IALMSchemaField> schema = GetSchema("TSTest");

            // Schema fields with an empty string form are skipped. A failure while reading a field
            // is swallowed by the outer catch, so one bad field does not stop the rest. A failure
            // while adding a field is logged as a warning.
            foreach (IALMSchemaField fld in schema)
            {
                try
                {
                    object fldValue = tsTest[fld.ALMFldName];

                    string strRepresentation = _almHelper.GetFieldStringRepresentation(fldValue, fld.ALMType);

                    if (strRepresentation.Length > 0)
                    {
                        try
                        {
                            entityItem.Fields.Add(this.GetNewEntityField(fld.ALMFldName, strRepresentation));
                        }
                        catch (Exception ex)
                        {
                            _logger.WarnFormat("Problem adding field to TSTest: FieldName({0}) Value ({1})", fld.ALMFldName, strRepresentation);
                            _logger.Warn("Exception", ex);
                        }
                    }
                }
                catch
                {
                }
            }

            dynamic attachmentFactory = tsTest.Attachments;
            dynamic attachmentList = attachmentFactory.NewList("");
                      
            // Only metadata is copied here and no file is downloaded. IsImage is decided from the
            // attachment name alone.
            for (int i = 1; i <= attachmentList.Count; i++)
            {
                dynamic attachment = attachmentList[i];
                IALMAttachment entityAttachment = new ALMAttachment();
                entityAttachment.Name = attachment[0];
                entityAttachment.Size = attachment.FileSizeEx.ToString();
                entityAttachment.Modified = attachment.LastModified.ToString();
                entityAttachment.IsImage = Telsatra.AgiliProve.ALM.API.Helper.ImageHelper.IsImage(entityAttachment.Name);
                entityItem.Attachments.Add(entityAttachment);
            }

            return entityItem;
        }

        /// <summary>
        /// Returns a map keyed by each test instance ID, where each entry maps every requested
        /// field name to its string value. A repeated name in fieldNames makes Dictionary.Add
        /// throw.
        /// </summary>
        public Dictionary<string, Dictionary<String, String>> GetTSTestFields(List<string> fieldNames)
        {
            _logger.Trace("GetTSTestFields::fieldNames(" +
                                                    fieldNames.LogParam() + ")");

            if (otaTestSet == null)
                throw new InvalidOperationException("There is not an active Test Set");

            Dictionary<string, Dictionary<String, String>> ret = new Dictionary<string, Dictionary<String,String>>();

            dynamic tsTestFactory = otaTestSet.TSTestFactory;
            dynamic tsTestList = tsTestFactory.NewList("");

            for (int i = 1; i <= tsTestList.Count; i++)
            {
                dynamic item = tsTestList[i];
                Dictionary<string, string> recFields = new Dictionary<string, string>();

                foreach (string fieldName in fieldNames)
                {
                    dynamic recField = item[fieldName];
                    // A null field value is stored as an empty string, so every requested name is
                    // present in the result.
                    if (recField != null)
                        recFields.Add(fieldName, _almHelper.GetFieldStringRepresentation(recField));
                    else
                        recFields.Add(fieldName, "");
                }
                // The ID is converted with ToString to form the outer key.
                ret.Add(item.ID.ToString(), recFields);
            }

            return ret;
        }

        #endregion // Methods

    }
}
