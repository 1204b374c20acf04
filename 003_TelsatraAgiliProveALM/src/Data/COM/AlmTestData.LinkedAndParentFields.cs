using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows.Forms;

using log4net;
using Telsatra.Analyzer.Log;

using Mercury.TD.Client.Ota.QC9;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmTestData : IAlmTestData, ISystemEntitySupportLockable
    {
        ///<summary>This method is intended to gather on a test the defect fields defined on defects linked to this test</summary>
        ///<param name="fieldNames">List of required field names</param>
        ///<param name="directOnly">Whether the method should collect only fields on defect linked directly or even field on defects linked to child tests</param>
        ///<returns>A dictionary of dictionaries of fields for each defect ID</returns>
        public Dictionary<string, Dictionary<string, string>> GetLinkedDefectFields(List<string> fieldNames, bool directOnly)
        {
            _logger.Trace("GetLinkedDefectFields::fieldNames(" + fieldNames.LogParam() + ")  directOnly(" + directOnly.LogParam() + ")");

            Dictionary<string, Dictionary<string, string>> returnData = new Dictionary<string, Dictionary<string, string>>();

            ILinkFactory linkFactory = (ILinkFactory)otaTest.BugLinkFactory;

            dynamic linkList = linkFactory.NewList("[force_refresh]");

            // OTA lists are 1-based, so the index runs from 1 up to and including Count.
            for (int j = 1; j <= linkList.Count; j++)
            {
                Link currentLink = (Link)linkList[j];

                // With directOnly, only links made by another test are skipped; links whose
                // linking entity is not a Test are kept.
                if (directOnly && ((currentLink.LinkedByEntity as Test) != null) && (currentLink.LinkedByEntity as Test).ID != otaTest.ID)
                    continue;

                Bug bugObject = (Bug)currentLink.TargetEntity;

                string bugID = bugObject.ID.ToString();

                // A defect reached through several links is read once, with the fields of the
                // first link that reaches it.
                if (!returnData.ContainsKey(bugID))
                {
                    Dictionary<string, string> bugFieldValues = new Dictionary<string, string>();

                    foreach (string fieldName in fieldNames)
                    {
                        // Field names must be distinct, since adding a repeated key to the
                        // dictionary throws.
                        bugFieldValues.Add(fieldName, bugObject[fieldName]?.ToString() ?? "");
                    }

                    returnData.Add(bugID, bugFieldValues);
                }
            }

            return returnData;
        }



        ///<summary>This function is intended to retrieve field values from the folder(s) in which the target test, or each of the target test set tests, is located.</summary>
        ///<param name="fieldNames">List of required field names</param>
        ///<returns>A dictionary of dictionaries of fields for target test or test set tests (keyed by test ID)</returns>
        public Dictionary<string, Dictionary<string, string>> GetParentFolderFields(List<string> fieldNames)
        {
            _logger.Trace("GetParentFolderFields::fieldNames(" + fieldNames.LogParam() + ")");

            Dictionary<string, Dictionary<string, string>> returnValues = new Dictionary<string, Dictionary<string, string>>();

            TestFolderFactory OtaTestFolderFactory = (TestFolderFactory)_almHelper.otaTDConn.TestFolderFactory;

            // A test takes precedence over a folder; with neither set, an empty dictionary is
            // returned.
            if (otaTest != null)
                CollectParentFolderFieldValues(returnValues, OtaTestFolderFactory, fieldNames, otaTest.FolderId);
            else if (otaTestFolder != null)
            {
                int otaTestFolderNodeId = otaTestFolder.NodeID;

                if (otaTestFolderNodeId != 2)  // Here we want to exclude the Unattached folder (node ID 2)
                    CollectParentFolderFieldValues(returnValues, OtaTestFolderFactory, fieldNames, otaTestFolderNodeId);
            }

            return returnValues;
        }



        ///<summary>This method is intended to gather types and internal IDs of current BP test steps</summary>
        ///<returns>A list of tuples with type (component/flow) and internal ID</returns>
        public List<(string type, string id)> GetComponentStepIds()
        {
            _logger.Trace("GetComponentStepIds::");

            // Only business process tests have component steps; any other test type throws
            // ArgumentException.
            if (otaTest is BusinessProcess)
            {
                List<(string type, string id)> returnList = new List<(string type, string id)>();

                BusinessProcess bizproc = (BusinessProcess)otaTest;

                List compList = ((BPComponentFactory)bizproc.BPComponentFactory).NewList("");

                // 1-based OTA list, as with the defect links.
                for (int j = 1; j <= compList.Count; j++)
                {
                    BPComponent currentComponent = (BPComponent)compList[j];

                    Component compObj = currentComponent.Component;

                    // A value in this field marks the component as a flow, and that value is
                    // reported in place of the component ID.
                    dynamic internalIdValue = compObj["CO_BPTA_FLOW_TEST_ID"];

                    if (internalIdValue != null)  // Flow component
                        returnList.Add(("FLOW", (string)internalIdValue.ToString()));
                    else
                        returnList.Add(("COMP", (string)compObj.ID.ToString()));
                }

                return returnList;
            }
            else
                throw new ArgumentException("Current Test is not a Business Process test");
        }
    }
}
