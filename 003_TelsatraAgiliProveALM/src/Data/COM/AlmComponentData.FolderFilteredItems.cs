/*
 * Builds one level of a component tree under a given folder. Caller-supplied field filters apply
 * to components, and optionally to linked tests through a cross filter.
 * ComponentFolderFilteredItems fills the component filter, then narrows that same filter to each
 * child folder's path and keeps only the child folders that contain matching components. It
 * finally lists the parent's own components using the filter text saved before that narrowing.
 * CollectParentFolderFieldValues separately climbs from a folder through its ancestors, recording
 * chosen field values keyed by folder id.
 */
using Mercury.TD.Client.Ota.QC9;
using Telsatra.AgiliProve.ALM.API.Exceptions;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Models;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.Analyzer.Log;
using System;
using System.Collections.Generic;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmComponentData : IAlmComponentData, ISystemEntitySupportLockable
    {
        /// <summary>
        /// Adds the current folder's values, then recurses into its father until a father id of 0
        /// is read. For example, folder 12 with father 5, whose father is 0, yields keys "12" and
        /// "5". An id already present in retVal makes Add throw.
        /// </summary>
        private void CollectParentFolderFieldValues(Dictionary<string, Dictionary<string, string>> retVal, ComponentFolderFactory otaComponentFolderFactory, List<string> fieldNames, ComponentFolder otaParent)
        {
            _logger.Trace($"CollectParentFolderFieldValues::retVal({Log4NetExtensions.LogParam(retVal)})  otaComponentFolderFactory({Log4NetExtensions.LogParam(otaComponentFolderFactory)})  fieldNames({Log4NetExtensions.LogParam(fieldNames)})  otaParent({Log4NetExtensions.LogParam(otaParent)})");

            Dictionary<string, string> fieldValues = new Dictionary<string, string>();
            foreach (var fieldName in fieldNames)
            {
                // A field name listed twice makes this Add throw.
                fieldValues.Add(fieldName, _almHelper.GetFieldStringRepresentation(otaParent[fieldName]));
            }

            retVal.Add(otaParent.ID.ToString(), fieldValues);
            // int.Parse throws if the father id is not numeric; 0 ends the climb.
            var parentFcId = int.Parse(otaParent["FC_FATHER_ID"].ToString());
            if (parentFcId != 0)
            {
                var otaParentFolder = (ComponentFolder)otaComponentFolderFactory[parentFcId];
                // Refreshed before recursing so its fields and father id are read fresh.
                otaParentFolder.Refresh();

                CollectParentFolderFieldValues(retVal, otaComponentFolderFactory, fieldNames, otaParentFolder);
            }
        }

        private IComponentTreeItem ComponentFolderFilteredItems(Dictionary<string, string> filterDefinitions, int parentComponentFolderId)
        {
            _logger.Trace($"ComponentFolderFilteredItems::filterDefinitions({Log4NetExtensions.LogParam(filterDefinitions)})  parentComponentFolderId({Log4NetExtensions.LogParam(parentComponentFolderId)})");

            var otaTDConn = (TDConnection)_almHelper.otaTDConn;
            var retVal = new ComponentTreeItem();
            var otaComponentFolderFactory = (ComponentFolderFactory)otaTDConn.ComponentFolderFactory;
            var otaComponentFactory = (ComponentFactory)otaTDConn.ComponentFactory;
            var otaTestFactory = (TestFactory)otaTDConn.TestFactory;
            var otaTDComponentFilter = (TDFilter)otaComponentFactory.Filter;
            var otaTestTDFilter = (TDFilter)otaTestFactory.Filter;

            // Set only when a "BC-Test->" key appears; it decides whether the test filter is
            // attached as a cross filter.
            bool bIsTestCaseQuery = false;

            // COM auto-indexers don't accept strings - thus the explicit implementation of the underlying interfaces... ;)
            foreach (var kvFilterDef in filterDefinitions)
            {
                // Plain keys set component filter fields directly; a rejected field or value is
                // rethrown as AlmFilterException carrying the original message.
                if (!kvFilterDef.Key.Contains("->"))
                {
                    try
                    {
                        ((ITDFilter2)otaTDComponentFilter)[kvFilterDef.Key] = kvFilterDef.Value;
                    }
                    catch (Exception ex)
                    {
                        var e = new AlmFilterException(ex.Message);
                        throw e;
                    }
                }
                else
                {
                    // special case(lol) - querying test cases BC_Test_Filter0, .....
                    var queryObj = kvFilterDef.Key.GetTextBefore("->");
                    // "BC-Test->TS_NAME" splits into object "BC-Test" and key "TS_NAME"; keys
                    // naming any other object match no case and are ignored.
                    var queryKey = kvFilterDef.Key.GetTextAfter("->");
                    var queryValue = kvFilterDef.Value;

                    switch (queryObj)
                    {
                        case "BC-Test":
                            bIsTestCaseQuery = true;
                            ((ITDFilter2)otaTestTDFilter)[queryKey] = queryValue;
                            break;
                    }
                }
            }

            // Remembered so a caller's folder condition can be combined with each child folder's
            // path below.
            bool hasSubfolderFilterSet = filterDefinitions.ContainsKey("CO_FOLDER_ID");
            // bring in the TestCases...
            if (bIsTestCaseQuery)
                otaTDComponentFilter.SetXFilter("BC-Test", true, otaTestTDFilter.Text);

            // Captured before the loop rewrites CO_FOLDER_ID, so the final component list uses the
            // caller's conditions rather than the last child folder's path.
            var currentFilterText = otaTDComponentFilter.Text;
            var otaParentFolder = (ComponentFolder)otaComponentFolderFactory[parentComponentFolderId];
            var otaFolderList = ((ComponentFolderFactory)otaParentFolder.ComponentFolderFactory).NewList("");
            // Iterate the componentfolders (we are only interested in the componten assigned to the folder!)
            for (int iFolderCounter = 1; iFolderCounter <= otaFolderList.Count; iFolderCounter++)
            {
                // These lists are indexed from 1, hence the loop runs from 1 through Count
                // inclusive.
                var otaChildScriptFolder = (ComponentFolder)otaFolderList[iFolderCounter];
                // refresh filter from subfolder, since updates may have happened...                
                if (hasSubfolderFilterSet)
                    ((ITDFilter2)otaTDComponentFilter)["CO_FOLDER_ID"] = "(" + filterDefinitions["CO_FOLDER_ID"] + ") AND ^" + otaChildScriptFolder.Path + "^";
                else
                    ((ITDFilter2)otaTDComponentFilter)["CO_FOLDER_ID"] = "^" + otaChildScriptFolder.Path + "^";

                // With caller condition X and child path P, the filter becomes "(X) AND ^P^";
                // without X it is just "^P^". The child folder is kept only when this returns at
                // least one component.
                var otaScripts = (List)otaTDComponentFilter.NewList();
                if (otaScripts.Count > 0)
                {
                    var elem = new ComponentFolderItem();
                    elem.Name = otaChildScriptFolder.Name;
                    elem.Id = (int)otaChildScriptFolder.ID;
                    elem.ParentId = parentComponentFolderId;
                    var otaScriptFolderList = ((ComponentFolderFactory)otaChildScriptFolder.ComponentFolderFactory).NewList("[force_refresh]");
                    retVal.ComponentFolderItems.Add(elem);
                }
            }

            // Components sitting directly in the parent folder; each gets its Path and ParentId
            // from that parent.
            var otaComponentFillList = ((ComponentFactory)otaParentFolder.ComponentFactory).NewList(currentFilterText);
            for (int iComponentCounter = 1; iComponentCounter <= otaComponentFillList.Count; iComponentCounter++)
            {
                var otaComponentItem = (Component)otaComponentFillList[iComponentCounter];
                ComponentItem component = new ComponentItem();
                component.Id = (int)otaComponentItem.ID;
                component.Name = otaComponentItem.Name;
                component.Path = otaParentFolder.Path;
                component.ParentId = otaParentFolder.ID;
                component.TypeId = otaComponentItem.ScriptType;
                retVal.ComponentItems.Add(component);
            }

            // Holds one level only: matching child folders and the parent's own filtered
            // components, without deeper contents.
            return retVal;
        }
    }
}
