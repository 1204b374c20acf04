/*
 * Copies the selected ALM test or test folder through the OTA copy-paste interface and returns the
 * ID of the copy, and gathers field values across a folder subtree. Both clone methods serialize
 * the source to clipboard XML with its factory and paste it back, into the same folder or the
 * parent. They then query that factory's filter to find the copy, since the new ID is not taken
 * from the paste call. They need otaTest or otaTestFolder to be set first, and they log each
 * failure and rethrow it as InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Helpers;
using log4net;
using Microsoft.CSharp.RuntimeBinder;
using Mercury.TD.Client.Ota.QC9;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmTestData : IAlmTestData, ISystemEntitySupportLockable
    {
        /// <summary>
        /// Returns the ID of a new copy of otaTest, placed in the test's own subject folder.
        /// </summary>
        private string CloneTest()
        {
            _logger.Trace("CloneTest::");
            if (otaTest == null)
            {
                InvalidOperationException invalidOperationException = new InvalidOperationException("No test selected for clone.");
                _logger.Warn(invalidOperationException.Message, invalidOperationException);
                throw invalidOperationException;
            }
            string testName = otaTest.Name;
            string sourceCloneName = "";
            // The test's factory is reached through its subject folder, so both the paste target
            // and the later name lookup use that folder.
            SubjectNode testFolder = (SubjectNode)otaTest["TS_SUBJECT"];
            TestFactory otaCloneTestFactory = (TestFactory)testFolder.TestFactory;
            ISupportCopyPaste testSupportFactory = (ISupportCopyPaste)otaCloneTestFactory;
            string testXML = testSupportFactory.CopyToClipBoard(otaTest.ID.ToString(), 0, "");
            try
            {
                testSupportFactory.PasteFromClipBoard(testXML, testFolder.NodeID.ToString(), 8, -1);
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                // Only this error code is accepted as a paste outcome, and the copy's name is read
                // from the message text after its first line feed; any other COM error aborts the
                // clone.
                if (ex.ErrorCode == -2147220449)
                {
                    int firstLinefeed = ex.Message.IndexOf('\n');
                    sourceCloneName = ex.Message.Substring(firstLinefeed + 1);
                }
                else
                {
                    InvalidOperationException invalidOperationException = new InvalidOperationException("Error creating test clone.", ex);
                    _logger.Error(invalidOperationException.Message, invalidOperationException);
                    throw invalidOperationException;
                }
            }
            // If the reported name does not start with the test's name, the name is rebuilt from
            // the test's name and the text from the last "_Copy" onward. For example, with test
            // "Login" and reported "Log_Copy_1", position is 3 and the result is "Login_Copy_1".
            if (!sourceCloneName.StartsWith(testName))
            {
                int position = sourceCloneName.LastIndexOf("_Copy");
                if (position < 0)
                {
                    InvalidOperationException invalidOperationException = new InvalidOperationException("Could not find cloned test.");
                    _logger.Error(invalidOperationException.Message, invalidOperationException);
                    throw invalidOperationException;
                }
                sourceCloneName = testName + sourceCloneName.Substring(position);
            }
            TDFilter filter = (TDFilter)otaCloneTestFactory.Filter;
            // The name is wrapped in double quotes so it is matched as one literal value by the
            // filter.
            filter["TS_NAME"] = "\"" + sourceCloneName + "\"";
            List allClones = filter.NewList();
            try
            {
                // OTA lists are 1-based, so index 1 is the first match; an empty list or a failed
                // cast lands in the catch below.
                Mercury.TD.Client.Ota.QC9.Test clone = (Mercury.TD.Client.Ota.QC9.Test)allClones[1];
                return clone.ID.ToString();
            }
            catch (Exception ex)
            {
                InvalidOperationException invalidOperationException = new InvalidOperationException("Could not find cloned test.", ex);
                _logger.Error(invalidOperationException.Message, invalidOperationException);
                throw invalidOperationException;
            }
        }

        /// <summary>
        /// Returns the ID of a new copy of otaTestFolder, pasted under the folder's parent.
        /// </summary>
        private string CloneTestFolder()
        {
            _logger.Trace("CloneTestFolder::");
            if (otaTestFolder == null)
            {
                InvalidOperationException invalidOperationException = new InvalidOperationException("No test folder selected for clone.");
                _logger.Warn(invalidOperationException.Message, invalidOperationException);
                throw invalidOperationException;
            }
            ISysTreeNode2 otaTreeTestFolder = (ISysTreeNode2)otaTestFolder;
            string testFolderId = otaTestFolder.ID.ToString();
            string testFolderName = otaTreeTestFolder.Name;
            TestFolder testFolderParent = (TestFolder)otaTreeTestFolder.Father;
            TestFolderFactory otaCloneTestFolderFactory = (TestFolderFactory)testFolderParent.TestFolderFactory;
            ISupportCopyPaste testFolderSupportFactory = (ISupportCopyPaste)otaCloneTestFolderFactory;
            string testFolderXML = testFolderSupportFactory.CopyToClipBoard(testFolderId, 0, "");
            try
            {
                testFolderSupportFactory.PasteFromClipBoard(testFolderXML, testFolderParent.ID.ToString(), 0, -1);
            }
            catch (System.Runtime.InteropServices.COMException ex1)
            {
                // This one error code is tolerated and the lookup still runs; every other COM
                // error is wrapped and thrown.
                if (ex1.ErrorCode != -2147219843)
                {
                    InvalidOperationException invalidOperationException = new InvalidOperationException("Error creating test folder clone.", ex1);
                    _logger.Error(invalidOperationException.Message, invalidOperationException);
                    throw invalidOperationException;
                }
            }
            TDFilter filter = (TDFilter)otaCloneTestFolderFactory.Filter;
            // Matches AL_DESCRIPTION against the folder name followed by a "*" wildcard, with
            // results sorted on AL_ITEM_ID so that one fixed entry comes first.
            filter["AL_DESCRIPTION"] = "\"" + testFolderName + "*\"";
            filter.set_Order("AL_ITEM_ID", 1);
            filter.set_OrderDirection("AL_ITEM_ID", 1);
            List allClones = filter.NewList();
            try
            {
                TestFolder clone = (TestFolder)allClones[1];
                // If the first match is the source folder itself, no copy was found; this
                // exception is caught just below and rethrown as "Could not find cloned test
                // folder."
                if (clone.ID.ToString() == testFolderId)
                    throw new InvalidOperationException("Only the original test folder was found.");
                return clone.ID.ToString();
            }
            catch (Exception ex1)
            {
                InvalidOperationException invalidOperationException = new InvalidOperationException("Could not find cloned test folder.", ex1);
                _logger.Error(invalidOperationException.Message, invalidOperationException);
                throw invalidOperationException;
            }
        }

        /// <summary>
        /// Fills retVal with one entry per descendant folder, keyed by folder ID, each mapping the
        /// requested field names to string values. depth 0 reads only direct children, a positive
        /// depth goes that many levels deeper (depth 1 adds grandchildren), and a negative depth
        /// recurses through the whole subtree.
        /// </summary>
        private void CollectChildFolderFieldValues(Dictionary<string, Dictionary<string, string>> retVal, TestFolder baseTestFolder, List<string> fieldNames, int depth = 0)
        {
            _logger.Trace("CollectChildFolderFieldValues::retVal(" + retVal.LogParam() + ")  baseTestFolder(" + baseTestFolder.LogParam() + ")  fieldNames(" + fieldNames.LogParam() + ")  depth(" + depth.LogParam() + ")");
            TestFolderFactory qcTestFolderFactory = (TestFolderFactory)baseTestFolder.TestFolderFactory;
            List qcTestFolders = qcTestFolderFactory.NewList("");
            // The count is read once, and items are indexed from 1 to match the OTA list.
            for (int i = qcTestFolders.Count, j = 1; j <= i; j++)
            {
                TestFolder qcTestFolder = (TestFolder)qcTestFolders[j];
                // Refresh is called before the fields are read so the values come from the current
                // server state.
                qcTestFolder.Refresh();
                Dictionary<string, string> folderFields = new Dictionary<string, string>();
                foreach (string fieldName in fieldNames)
                {
                    // Dictionary.Add throws if fieldNames holds the same name twice.
                    folderFields.Add(fieldName, _almHelper.GetFieldStringRepresentation(qcTestFolder[fieldName]));
                }
                // Add also throws if a folder ID is already in retVal, for example when the
                // caller's dictionary already holds entries from an earlier call.
                retVal.Add(qcTestFolder.ID.ToString(), folderFields);
                if (depth > 0)
                {
                    CollectChildFolderFieldValues(retVal, qcTestFolder, fieldNames, depth - 1);
                }
                else if (depth < 0 && qcTestFolders != null)
                {
                    CollectChildFolderFieldValues(retVal, qcTestFolder, fieldNames, depth);
                }
            }
        }
    }
}
