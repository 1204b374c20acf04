/*
 * Reads test-plan data from ALM through the OTA COM API into dictionaries and entity models, and
 * builds a test filter from field/value pairs. CollectChildTestValues walks down a folder tree and
 * CollectParentFolderFieldValues walks up one, and both fill a caller-supplied dictionary keyed by
 * entity ID that maps each field name to its string value. GetDesSteps appends a test's design
 * steps, with their fields and attachment details, to a test entity. GetTDFilter turns field/value
 * pairs into conditions on the test filter, plus a requirement cross-filter when a key targets
 * "Test-REQ". OTA lists here are read from index 1 through Count.
 */
using Telsatra.AgiliProve.ALM.API.Helper;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Models;
using Mercury.TD.Client.Ota.QC9;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Telsatra.Analyzer.Log;
using log4net;
using Telsatra.AgiliProve.Core.API.Interfaces.Factories;
using Telsatra.AgiliProve.ALM.API.Exceptions;
using System.Diagnostics;
using Telsatra.AgiliProve.Core.API.Extensions;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmTestData
    {
        /// <summary>
        /// Records the tests directly under baseTestFolder, then recurses into subfolders with
        /// depth reduced by one. Depth 0 reads only this folder, and depth 2 reads this folder plus
        /// two levels below it. A negative depth never reaches zero by decrementing, so it covers
        /// the whole subtree. retVal.Add throws if a test ID is already a key.
        /// </summary>
        private void CollectChildTestValues(Dictionary<string, Dictionary<string, string>> retVal, TestFolder baseTestFolder, List<string> fieldNames, int depth = 0)
        {
            _logger.Trace("CollectChildTestValues::retVal(" + retVal.LogParam() + ")  baseTestFolder(" + baseTestFolder.LogParam() + ")  fieldNames(" + fieldNames.LogParam() + ")  depth(" + depth.LogParam() + ")");
            TestFactory otaTestFactory = (TestFactory)baseTestFolder.TestFactory;
            List otaTestList = otaTestFactory.NewList("");
            foreach (Test aTest in otaTestList)
            {
                // The test is refreshed before its fields are read.
                aTest.Refresh();
                Dictionary<string, string> dictFieldValues = new Dictionary<string, string>();
                foreach (string fieldName in fieldNames)
                {
                    // A repeated name in fieldNames makes this Add throw.
                    dictFieldValues.Add(fieldName, _almHelper.GetFieldStringRepresentation(aTest[fieldName]));
                }
                retVal.Add(aTest.ID.ToString(), dictFieldValues);
            }

            // Same as depth != 0, which is why negative depths keep descending.
            if (depth > 0 || depth < 0)
            {
                TestFolderFactory otaTestFolderFactory = (TestFolderFactory)baseTestFolder.TestFolderFactory;
                List otaTestFolderList = otaTestFolderFactory.NewList("");
                for (int i = 1; i <= otaTestFolderList.Count; i++)
                {
                    TestFolder otaTestFolder = (TestFolder)otaTestFolderList[i];
                    CollectChildTestValues(retVal, otaTestFolder, fieldNames, depth - 1);
                }
            }
        }

        /// <summary>
        /// Records this folder's field values, then recurses into its father folder. The walk stops
        /// only after the folder with ID 2 has been recorded, so a chain that never reaches it
        /// keeps recursing. A folder ID already present in retVal makes Add throw.
        /// </summary>
        private void CollectParentFolderFieldValues(Dictionary<string, Dictionary<string, string>> retVal, TestFolderFactory otaTestFolderFactory, List<string> fieldNames, int parentFolderId)
        {
            _logger.Trace("CollectParentFolderFieldValues::retVal(" + retVal.LogParam() + ")  otaTestFolderFactory(" + otaTestFolderFactory.LogParam() + ")  fieldNames(" + fieldNames.LogParam() + ")  parentFolderId(" + parentFolderId.LogParam() + ")");
            TestFolder otaTestFolder = (TestFolder)otaTestFolderFactory[parentFolderId];
            otaTestFolder.Refresh();
            Dictionary<string, string> dictFieldValues = new Dictionary<string, string>();
            foreach (string fieldName in fieldNames)
            {
                dictFieldValues.Add(fieldName, _almHelper.GetFieldStringRepresentation(otaTestFolder[fieldName]));
            }
            retVal.Add(otaTestFolder.ID.ToString(), dictFieldValues);
            if (parentFolderId != 2)
            {
                // The folder is read as a tree node so that its father's node ID can become the
                // next parentFolderId.
                int fatherNodeId = ((SysTreeNode)otaTestFolder).Father.NodeID;
                CollectParentFolderFieldValues(retVal, otaTestFolderFactory, fieldNames, fatherNodeId);
            }
        }

        /// <summary>
        /// Builds one TestStepEntity per design step of otaTest, in list order, and appends each to
        /// testEntity.Steps. Fields are read in the order of the sorted DESSTEPS schema, and fields
        /// whose string form is empty are not added.
        /// </summary>
        private void GetDesSteps(ITestEntity testEntity, Test otaTest)
        {
            _logger.Trace("GetDesSteps::testEntity(" + testEntity.LogParam() + ")  otaTest(" + otaTest.LogParam() + ")");

            //Using defult client cache settings to get sorted schemaFields from getALMSchema
            var testPlanStepFields = _almHelper.GetSortedSchema("DESSTEPS", schemaFieldFactory, null); //for field set display name order
            
            DesignStepFactory otaStepFactory = otaTest.DesignStepFactory;
            List otaStepList = otaStepFactory.NewList("[force_refresh]");
            for (int i = 1; i <= otaStepList.Count; i++)
            {
                DesignStep otaStep = (DesignStep)otaStepList[i];
                ITestStepEntity step = new TestStepEntity();
                step.AlmId = otaStep.ID;
                step.Name = otaStep.StepName;
                step.Fields = new List<IEntityField>();
                foreach (IALMSchemaField planStepField in testPlanStepFields)
                {
                    // A failure while reading or converting a field is swallowed and the field is
                    // left out, while failures in GetNewEntityField are logged as warnings.
                    try
                    {
                        object planStepFieldValue = otaStep[planStepField.ALMFldName];

                        string fieldForDisplayString = _almHelper.GetFieldStringRepresentation(planStepFieldValue, planStepField.ALMType);

                        if (fieldForDisplayString.Length > 0)
                        {
                            try
                            {
                                step.Fields.Add(GetNewEntityField(planStepField.ALMFldName, fieldForDisplayString));
                            }
                            catch (Exception e)
                            {
                                _logger.WarnFormat("Problem adding field to TestPlanStep: FieldName({0}) Value ({1})", planStepField.ALMFldName, fieldForDisplayString);
                                _logger.Warn("Exception", e);
                            }
                        }
                    }
                    catch
                    {
                    }
                }

                AttachmentFactory otaAttachmentFactory = otaStep.Attachments;
                List otaAttachmentList = otaAttachmentFactory.NewList("");
                for (int s = 1; s <= otaAttachmentList.Count; s++)
                {
                    Attachment otaAttachment = (Attachment)otaAttachmentList[s];
                    IALMAttachment alAttachment = new ALMAttachment();
                    // Size and last-modified values are kept as strings, and IsImage is decided
                    // from the name alone.
                    alAttachment.Name = otaAttachment.Name[0];
                    alAttachment.Size = otaAttachment.FileSizeEx.ToString();
                    alAttachment.Modified = otaAttachment.LastModified.ToString();

                    alAttachment.IsImage = ImageHelper.IsImage(alAttachment.Name);

                    // This relies on the new TestStepEntity already having a non-null Attachments
                    // collection, since none is created here.
                    step.Attachments.Add(alAttachment);
                }
                testEntity.Steps.Add(step);
            }
        }

        /// <summary>
        /// A key without "-&gt;" becomes a condition on the test filter. A key "Test-REQ-&gt;FIELD"
        /// becomes a condition on the requirement filter, and any other prefix before "-&gt;" is
        /// ignored. For example, {"TS_STATUS":"Ready", "Test-REQ-&gt;RQ_REQ_PRIORITY":"High"} sets
        /// testFilter["TS_STATUS"]="Ready", sets reqFilter["RQ_REQ_PRIORITY"]="High", and then
        /// links the two.
        /// </summary>
        private TDFilter GetTDFilter(Dictionary<string, string> FieldValues)
        {
            _logger.Trace("GetTDFilter::FieldValues(" + FieldValues.LogParam() + ")");
            List<IApproverViewEntityItem> children = new List<IApproverViewEntityItem>();


            TestFactory otaTestFactory = (TestFactory)this._almHelper.otaTDConn.TestFactory;
            ReqFactory otaReqFactory = (ReqFactory)this._almHelper.otaTDConn.ReqFactory;
            TestFolderFactory testFolderFactory = (TestFolderFactory)_almHelper.otaTDConn.TestFolderFactory;

            // Both filters come from the connection's factories.
            TDFilter testFilter = otaTestFactory.Filter;
            TDFilter reqFilter = otaReqFactory.Filter;


            bool isReqSpecified = false;

            try
            {
                foreach (KeyValuePair<string, string> fieldSet in FieldValues)
                {

                    if (!fieldSet.Key.Contains("->"))
                    {
                        string columnFieldValue = fieldSet.Value;
                        switch (fieldSet.Key)
                        {
                            default:
                                testFilter[fieldSet.Key] = fieldSet.Value;
                                break;
                        }
                    }
                    else
                    {
                        // The part before "->" names the linked entity, and the part after names
                        // the field on that entity.
                        string linkedTab = fieldSet.Key.GetTextBefore("->");
                        string columnFieldName = fieldSet.Key.GetTextAfter("->");
                        string columnFieldValue = fieldSet.Value;

                        switch (linkedTab)
                        {
                            case "Test-REQ":
                                isReqSpecified = true;

                                switch (columnFieldName)
                                {
                                    default:
                                        reqFilter[columnFieldName] = columnFieldValue;
                                        break;
                                }
                                break;
                            default:
                                break;
                        }
                    }

                }
                // Orders the results by TS_TEST_ID.
                testFilter.set_Order("TS_TEST_ID", 1);

                // Requirement conditions reach the result only through this cross-filter, which
                // narrows the tests to those linked to requirements matching reqFilter.
                if (isReqSpecified)
                    testFilter.SetXFilter("Test-REQ", true, reqFilter.Text);
                var query = testFilter.Text;
            }
            catch (Exception ex)
            {
                // Only the message is carried into AlmFilterException, and the inner exception and
                // its stack trace are not kept.
                throw new AlmFilterException(ex.Message);
            }
            return testFilter;
        }
    }
}
