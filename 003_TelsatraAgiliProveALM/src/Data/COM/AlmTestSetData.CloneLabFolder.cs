/*
 * Clones the selected test lab folder through the OTA copy/paste interface and gathers field
 * values from folder subtrees. CloneTestLabFolder needs otaTestLabFolder to be set, pastes a copy
 * under the same parent, then finds the copy by querying the parent's folder factory and returns
 * its ID as a string. CollectChildFolderFieldValues walks child folders recursively and fills a
 * caller-supplied map, keyed by folder ID, with the requested fields as strings.
 */
using System;
using System.Collections.Generic;
using Mercury.TD.Client.Ota.QC9;
using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.Data;
using System.Runtime.InteropServices;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmTestSetData : IAlmTestSetData, ISystemEntitySupportLockable
    {
        private string CloneTestLabFolder()
        {
            Log4NetExtensions.Trace(_logger, "CloneTestLabFolder::");
            if (otaTestLabFolder == null)
            {
                var ex = new InvalidOperationException("No test set folder selected for clone.");
                _logger.Warn(ex.Message, ex);
                throw ex;
            }

            var tslFolder = (ISysTreeNode2)otaTestLabFolder;
            string folderID = otaTestLabFolder.ID.ToString();
            var folderName = tslFolder.Name;
            var folderFather = (TestLabFolder)tslFolder.Father;
            var tslFF = (TestLabFolderFactory)folderFather.TestLabFolderFactory;
            var copyPasteExt = (ISupportCopyPaste)tslFF;

            // The context string returned by the copy is what the paste consumes, so the copy must
            // come first.
            string context = copyPasteExt.CopyToClipBoard(folderID, 0, "");

            try
            {
                copyPasteExt.PasteFromClipBoard(context, folderFather.ID.ToString(), 0, -1);
            }
            catch (COMException ex)
            {
                // One specific COM error code is swallowed and the lookup still runs; any other
                // COM error is wrapped, logged and rethrown.
                if (ex.ErrorCode != unchecked((int)0x80040BEF))
                {
                    var ex1 = new InvalidOperationException("Error creating test set folder clone.", ex);
                    _logger.Error(ex1.Message, ex1);
                    throw ex1;
                }
            }

            // The paste does not hand back the new folder, so it is located by a name filter on
            // the original name followed by a wildcard, ordered by CF_ITEM_ID.
            var tslFilter = (TDFilter)tslFF.Filter;
            ((ITDFilter2)tslFilter)["CF_ITEM_NAME"] = "\"" + folderName + "*\"";
            tslFilter.set_Order("CF_ITEM_ID", (short)1);
            tslFilter.set_OrderDirection("CF_ITEM_ID", (short)1);

            var folderList = tslFilter.NewList();

            try
            {
                // OTA lists are 1-based, so index 1 is the first match. An empty list, a failed
                // cast or the ID check below all surface as the same wrapped exception.
                TestLabFolder allTestSetEntities = (TestLabFolder)folderList[1];
                if (allTestSetEntities.ID.ToString() == folderID)
                    throw new InvalidOperationException("Only the original test set folder was found.");
                return allTestSetEntities.ID.ToString();
            }
            catch (Exception ex)
            {
                var ex1 = new InvalidOperationException("Could not find cloned test set folder.", ex);
                _logger.Error(ex1.Message, ex1);
                throw ex1;
            }
        }

        /// <summary>
        /// With depth 0 only the direct children are collected, depth 1 adds grandchildren, and a
        /// negative depth recurses with no limit. A duplicate folder ID makes retVal.Add throw.
        /// </summary>
        private void CollectChildFolderFieldValues(Dictionary<string, Dictionary<string, string>> retVal, TestLabFolder baseTestSetFolder, List<string> fieldNames, int depth = 0)
        {
            Log4NetExtensions.Trace(_logger, "CollectChildFolderFieldValues::retVal(" + Log4NetExtensions.LogParam(retVal) + ")  baseTestSetFolder(" + Log4NetExtensions.LogParam(baseTestSetFolder) + ")  fieldNames(" + Log4NetExtensions.LogParam(fieldNames) + ")  depth(" + Log4NetExtensions.LogParam(depth) + ")");

            TestLabFolderFactory tslFF = (TestLabFolderFactory)baseTestSetFolder.TestLabFolderFactory;
            var folderList = tslFF.NewList("");
            for (int ix = 1, folderCount = folderList.Count; ix <= folderCount; ix++)
            {
                TestLabFolder folder = (TestLabFolder)folderList[ix];
                // Refresh runs before the fields are read so the values come from the server
                // rather than a cached copy.
                folder.Refresh();

                var fieldValues = new Dictionary<string, string>();
                foreach(string fieldName in fieldNames)
                    fieldValues.Add(fieldName, _almHelper.GetFieldStringRepresentation(folder[fieldName]));

                retVal.Add(folder.ID.ToString(), fieldValues);

                if (depth > 0)
                    CollectChildFolderFieldValues(retVal, folder, fieldNames, (depth - 1));
                else if (depth < 0 && folderList != null)
                    CollectChildFolderFieldValues(retVal, folder, fieldNames, depth);
            }
        }
    }
}
