/*
 * Builds the application's test models from an ALM project through the OTA COM client.
 * GetTestEntity needs a live connection and calls AlmSetup before reading otaTest. It then copies
 * the test's identity, its non-empty schema fields, attachments, design steps, configurations,
 * parameters, covered requirements, defect links and asset dependencies into a new ITestEntity.
 * GetTestFields and GetTestFieldsForVersion look a test up by id in the connection's TestFactory.
 * They return requested field names mapped to string values, the second reading them from one
 * numbered version in the test's version control.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using log4net;
using Telsatra.AgiliProve.ALM.API.Exceptions;
using Telsatra.AgiliProve.ALM.API.Helper;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Models;
using Telsatra.AgiliProve.Core.API.Interfaces.Factories;
using Telsatra.Analyzer.Log;
using Mercury.TD.Client.Ota.QC9;
using Link = Telsatra.AgiliProve.ALM.API.Models.Link;
using Newtonsoft.Json;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmTestData : IAlmTestData, ISystemEntitySupportLockable
    {

        public ITestEntity GetTestEntity(string almId)
        {
            _logger.Trace($"GetTestEntity::almId({almId.LogParam()})");

            // Both connection checks run before AlmSetup, so a missing or disconnected connection
            // fails with InvalidOperationException before any ALM call is made.
            if (_almHelper.otaTDConn == null)
                throw new InvalidOperationException("No TDConnection for Service");
            if (!_almHelper.otaTDConn.Connected)
                throw new InvalidOperationException("Not connected to a project");

            // AlmSetup runs before anything reads otaTest, and the rest of the method reads
            // otaTest rather than looking almId up again.
            AlmSetup(almId);

            // The sorted "Test" schema decides which field names are read from otaTest below.
            var schemaFields = _almHelper.GetSortedSchema("Test", schemaFieldFactory);

            ITestEntity test;

            try
            {
                // Do a refresh so it will throw an exception if the test doesn't exist
                     otaTest.Refresh();
            }
            catch (Exception e)
            {
                // Any failure of Refresh is rethrown with almId as text and the original exception
                // as the inner exception.
                throw new AlmEntityNotAvailableException("Req", almId + "", e);
            }

            test = testEntityFactory.GetNew();
            test.Name = otaTest.Name;
            // Refresh has already succeeded here, but int.Parse still throws FormatException for a
            // non-numeric id such as "12a".
            test.AlmId = int.Parse(almId);
            test.Type = otaTest.Type;
            test.FolderAlmId = otaTest.FolderId;
            test.Fields = new List<IEntityField>();

            foreach (IALMSchemaField field in schemaFields)
            {
                // An exception from reading or formatting a field is swallowed by the outer catch,
                // so that field is skipped without logging; only failures while adding a field are
                // logged.
                try
                {
                    object fldValue = otaTest[field.ALMFldName];
                    string val = _almHelper.GetFieldStringRepresentation(fldValue, field.ALMType);
                    // Empty string representations are left out, so Fields holds only fields that
                    // have a value.
                    if (val.Length > 0)
                    {
                        try
                        {
                            test.Fields.Add(GetNewEntityField(field.ALMFldName, val));
                        }
                        catch (Exception ex)
                        {
                            _logger.WarnFormat("Problem adding field to TestEntity: FieldName({0}) Value ({1})", field.ALMFldName, val);
                            _logger.Warn("Exception", ex);
                        }
                    }
                }
                catch
                {
                }
            }

            AttachmentFactory attachments = (AttachmentFactory)otaTest.Attachments;
            List attachmentList = attachments.NewList("[force_refresh]");
            // OTA lists are indexed from 1, so the loop runs 1 to Count inclusive; an empty list
            // skips it.
            for (int i = 1; i <= attachmentList.Count; i++)
            {
                Attachment attach = (Attachment)attachmentList[i];
                IALMAttachment an = new ALMAttachment();
                // The attachment name is read from index 0 of the IAttachment3 view, and IsImage
                // is then judged from that name.
                an.Name = ((IAttachment3)attach)[0];
                an.Size = attach.FileSizeEx.ToString();
                an.Modified = attach.LastModified.ToString();
                an.IsImage = ImageHelper.IsImage(an.Name);
                test.Attachments.Add(an);
            }

            // These helpers receive both the model and the COM test, and fill steps,
            // configurations and parameters in turn.
            GetDesSteps(test, otaTest);
            GetTestConfigs(test, otaTest);
            GetTestParameters(test, otaTest);

            List coverList = otaTest.GetCoverList();
            for (int i = 1; i <= coverList.Count; i++)
            {
                Req req = (Req)coverList[i];
                // Each covering requirement becomes a Link holding its id as text, the type "REQ"
                // and its name.
                Link coverageLink = new Link(req.ID.ToString(), "REQ", req.Name);
                test.RequirementCoverage.Add(coverageLink);
            }

            LinkFactory defectLinkFactory = (LinkFactory)((ILinkable)otaTest).BugLinkFactory;
                // The helper appends defects from the test's bug link factory into
                // test.LinkedDefects.
                _almHelper.AddDefectLinks(defectLinkFactory, test.LinkedDefects);

            ISupportAssetRelations2 isupAssetRel = (ISupportAssetRelations2)otaTest;
            // One ISupportAssetRelations2 cast supplies both the Using and the UsedBy collections
            // to their own helpers.
            AddDepencenciesUsing(test, isupAssetRel.Using);

            AddDependenciesUsedBy(test, isupAssetRel.UsedBy);

            // The whole entity is serialized to JSON only when debug logging is on.
            if (_logger.IsDebugEnabled)
            {
                _logger.DebugFormat("Success :: Return\n{0}", JsonConvert.SerializeObject(test));
            }
            return test;

        }

        public Dictionary<string, string> GetTestFields(int testId, List<string> fieldNames)
        {
            _logger.Trace($"GetTestFields::testId({testId.LogParam()})  fieldNames({fieldNames.LogParam()})");

            // No connection check is made here, unlike GetTestEntity.
            var testFactory = (TestFactory)_almHelper.otaTDConn.TestFactory;
            var test = (Test)testFactory[testId];

            // A null lookup result is logged, then thrown as an ArgumentException naming testId.
            if (test == null)
            {
                ArgumentException ae = new ArgumentException(string.Format("Unable to find test ID <{0}>", testId), "testId");
                _logger.Error(ae.Message, ae);
                throw ae;
            }

            var fieldsWithValues = new Dictionary<string, string>();

            // Every requested name gets an entry, with "" for a null value. A name repeated in
            // fieldNames makes Dictionary.Add throw ArgumentException.
            foreach (string fieldName in fieldNames)
            {
                var testFieldValue = test[fieldName];

                if (testFieldValue != null)
                {
                    fieldsWithValues.Add(fieldName, _almHelper.GetFieldStringRepresentation(testFieldValue));
                }
                else
                {
                    fieldsWithValues.Add(fieldName, "");
                }
            }

            return fieldsWithValues;
        }

        public Dictionary<string, string> GetTestFieldsForVersion(int testId, int version, List<string> fieldNames)
        {
            _logger.Trace($"GetTestFieldsForVersion::testId({testId.LogParam()})  version({version.LogParam()})  fieldNames({fieldNames.LogParam()})");

            var testFactory = (TestFactory)_almHelper.otaTDConn.TestFactory;
            var test = (Test)testFactory[testId];

            if (test == null)
            {
                ArgumentException ae = new ArgumentException(string.Format("Unable to find test ID <{0}>", testId), "testId");
                _logger.Error(ae.Message, ae);
                throw ae;
            }

            VCS testVcs = test.VCS;
            if (testVcs == null)
            {
                ArgumentException ae = new ArgumentException(string.Format("Unable to get VCS for test ID <{0}>", testId), "testId");
                _logger.Error(ae.Message, ae);
                throw ae;
            }

            var fieldsWithValues = new Dictionary<string, string>();

            // All versions are fetched, and the first one whose VersionNumber equals version is
            // read and returned.
            List versions = testVcs.VersionsEx2();

            foreach (IVersionedEntity currVersion in versions)
            {
                if (currVersion.VersionNumber == version)
                {
                    // The versioned entity is cast to Test so fields are read as they stood in
                    // that version.
                    Test currTest = (Test)currVersion;
                    foreach (string fieldName in fieldNames)
                    {
                        var testFieldValue = currTest[fieldName];

                        if (testFieldValue != null)
                        {
                            fieldsWithValues.Add(fieldName, _almHelper.GetFieldStringRepresentation(testFieldValue));
                        }
                        else
                        {
                            fieldsWithValues.Add(fieldName, "");
                        }
                    }

                    return fieldsWithValues;
                }
            }

            // If no version matches, the dictionary comes back empty. A missing field instead
            // gives an entry holding "".
            return fieldsWithValues;
        }
    }
}
