/*
 * Navigates the ALM component tree through the shared OTA connection held by _almHelper.
 * GetComponentBreadcrumb can first check that a component passes a caller's field filter. It then
 * climbs from the component's folder through FC_FATHER_ID links and returns the folder ids ordered
 * from the top down. GetComponentChildren lists the subfolders and components directly under a
 * folder, or returns only the root folder when given -1. GetComponentChildrenFilter turns -1 into
 * the root folder's id and passes the filtered listing to ComponentFolderFilteredItems. All three
 * methods check that the connection exists and is connected before using any factory, and throw
 * InvalidOperationException otherwise.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Telsatra.Analyzer.Log;

using Telsatra.AgiliProve.ALM.API;
using Telsatra.AgiliProve.ALM.API.Exceptions;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Models;

using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Interfaces.Factories;

using Mercury.TD.Client.Ota.QC9;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
	/// <summary>
	/// System level Entity handler for ALM
	/// </summary>
	public partial class AlmComponentData : IAlmComponentData, ISystemEntitySupportLockable
    {
        /// <summary>
        /// GetComponentBreadcrumb used by our SPAs. So we can create their path accordingly.
        /// </summary>
        /// <param name="componentId">component id</param>
        /// <param name="filter">Optional filter the component must match</param>
        /// <returns>List of folder ids on the path to the component</returns>
        /// <exception cref="NotFoundException"></exception>
        /// <exception cref="AlmFilterException"></exception>
        public List<string> GetComponentBreadcrumb(string componentId, Dictionary<string, string> filter)
        {
            _logger.Trace("GetComponentBreadcrumb::componentId(" + componentId.LogParam() + ")  filter(" + filter.LogParam() + ")");

            if (_almHelper.otaTDConn == null)
                throw new InvalidOperationException("No TDConnection for Service");

            if (!_almHelper.otaTDConn.Connected)
                throw new InvalidOperationException("Not connected to a project");

            // Ids are inserted at the front, so the finished list runs from the highest folder
            // down to the component's own folder.
            List<string> compBreadcrumb = new List<string>();

            ComponentFactory otaComponentFac;
            ComponentFolderFactory otaCompFolderFac;
            Mercury.TD.Client.Ota.QC9.Component otaComp;

            // The lookup and the read of Folder sit inside this try, so any failure to resolve the
            // id surfaces as NotFoundException rather than a raw COM error.
            try
            {
                otaComponentFac = _almHelper.otaTDConn.ComponentFactory;
                otaCompFolderFac = _almHelper.otaTDConn.ComponentFolderFactory;

                otaComp = otaComponentFac[componentId];

                var fid = otaComp.Folder;
            }
            catch (Exception ex)
            {
                string msg = $"Couldn't find Component ID {componentId}.";
                throw new NotFoundException(msg, ex);
            }

            try
            {
                //Apply filter
                if (filter != null)
                {
                    // Each filter pair becomes a field condition on the component factory's
                    // filter, and CO_ID is then narrowed to this component so the resulting list
                    // can only hold it or nothing.
                    TDFilter otaListFilter = otaComponentFac.Filter;
                    string tempDefectId = "";

                    foreach (KeyValuePair<string, string> pair in filter)
                    {
                        otaListFilter[pair.Key] = pair.Value;

                        if (pair.Key.Equals("CO_ID"))
                        {
                            tempDefectId = pair.Value;
                        }
                    }

                    // If the caller already constrains CO_ID, the component id is ANDed onto that
                    // expression. For example, a filter value "> 100" with componentId "42" gives
                    // "(> 100) AND 42". Otherwise CO_ID is set to the component id alone.
                    if (!string.IsNullOrEmpty(tempDefectId))
                    {
                        otaListFilter["CO_ID"] = $"({tempDefectId}) AND {componentId}";
                    }
                    else
                    {
                        otaListFilter["CO_ID"] = $"{componentId}";
                    }

                    List filteredList = otaListFilter.NewList();

                    // An empty list means the component does not satisfy the filter, so no
                    // breadcrumb is built.
                    if (filteredList.Count == 0)
                    {
                        string msg = $"Component ID ({componentId}) is excluded by the current filter.";
                        throw new AlmFilterException(msg);
                    }
                }

                var otaCompFolder = otaComp.Folder;

                // The component's own folder goes in first, and each parent is then pushed in
                // front of it. For example, a folder 7 whose father is 3, whose father is "0",
                // yields [3] then [3, 7], and the loop stops at "0".
                compBreadcrumb.Insert(0, otaCompFolder.ID.ToString());
                var folderId = otaCompFolder["FC_FATHER_ID"].ToString();

                // A father id of "0" marks the top of the hierarchy and ends the walk.
                while (folderId != "0")
                {
                    compBreadcrumb.Insert(0, folderId);
                    otaCompFolder = otaCompFolderFac[folderId];
                    folderId = otaCompFolder["FC_FATHER_ID"].ToString();
                }

                return compBreadcrumb;
            }
            catch (Exception ex) when (ex is NotFoundException || ex is AlmFilterException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure during filtering or the folder walk is logged with the
                // component id and then rethrown as is.
                _logger.Error($"Error in GetBreadcrumb for reqId({componentId})", ex);
                throw;
            }
        }

        /// <summary>
        /// GetComponentChildren used by our SPAs.
        /// </summary>
        /// <param name="parentAlmId">component folder id</param>
        /// <returns>Component folders and items in respective folder.</returns>
        public IComponentTreeItem GetComponentChildren(long? parentAlmId)
        {
            _logger.Trace("GetComponentChildren::parentAlmId(" + parentAlmId.LogParam() + ")");

            if (_almHelper.otaTDConn == null)
                throw new InvalidOperationException("No TDConnection for Service");

            if (!_almHelper.otaTDConn.Connected)
                throw new InvalidOperationException("Not connected to a project");


            // The value -1 asks for the top of the tree, so only the root folder is returned and
            // no components are listed.
            if (parentAlmId == -1)
            {
                IComponentTreeItem dataTree = new ComponentTreeItem();

                var cmpFolderFac = _almHelper.otaTDConn.ComponentFolderFactory;
                var root = cmpFolderFac.Root();

                var rootFolderItem = componentFolderItemFactory.GetNew();
                rootFolderItem.Name = root.Name;
                rootFolderItem.Id = root.ID;
                rootFolderItem.ParentId = -1; //override
                rootFolderItem.Path = root.Path;

                dataTree.ComponentFolderItems.Add(rootFolderItem);

                return dataTree;
            }
            else
            {
                ComponentTreeItem dataTree = new ComponentTreeItem();

                // create "Component Folder" List
                var cmpFolderFac = _almHelper.otaTDConn.ComponentFolderFactory;
                var cmpFolder = cmpFolderFac[parentAlmId];

                // The folder's own ComponentFolderFactory supplies only its direct subfolders, so
                // this is a single level and not a recursive listing.
                List cmpFolderList = cmpFolder.ComponentFolderFactory.NewList("[force_refresh]");

                // Indexes run from 1 to Count inclusive, matching the 1-based indexing of the OTA
                // List collection.
                for (int index = 1; index <= cmpFolderList.Count; index++)
                {
                    var tempCmpFdr = componentFolderItemFactory.GetNew();

                    Mercury.TD.Client.Ota.QC9.ComponentFolder tempOTAFolder = cmpFolderList[index];

                    tempCmpFdr.Name = tempOTAFolder.Name;
                    tempCmpFdr.Id = tempOTAFolder.ID;
                    tempCmpFdr.ParentId = (int)parentAlmId.Value;
                    // Each child folder records the parent folder's Path and not a path of its
                    // own.
                    tempCmpFdr.Path = cmpFolder.Path;

                    dataTree.ComponentFolderItems.Add(tempCmpFdr);
                }

                // create "Component" list
                var cmpFactory = cmpFolder.ComponentFactory;

                // The components come from the parent folder's own ComponentFactory, so only
                // components placed directly in that folder are listed.
                List cmpList = cmpFactory.NewList("[force_refresh]");

                for (int index = 1; index <= cmpList.Count; index++)
                {
                    Mercury.TD.Client.Ota.QC9.Component tempOTAcmp = cmpList[index];

                    IComponentItem tempCmp = new ComponentItem
                    {
                        Id = tempOTAcmp.ID,
                        Name = tempOTAcmp.Name,
                        Path = cmpFolder.Path
                    };
                    // ParentId is taken from the folder's reported ID rather than from the
                    // parentAlmId argument.
                    tempCmp.ParentId = cmpFolder.ID;

                    dataTree.ComponentItems.Add(tempCmp);
                }

                return dataTree;
            }
        }

        /// <summary>
        /// GetComponentChildrenFilter used by our SPAs.
        /// </summary>
        /// <param name="parentAlmId">component folder id</param>
        /// <param name="filter">Filter applied to the folder contents</param>
        /// <returns>Component folders and items in respective folder.</returns>
        public IComponentTreeItem GetComponentChildrenFilter(long? parentAlmId, Dictionary<string, string> filter)
        {
            _logger.Trace("GetComponentChildrenFilter::parentAlmId(" + parentAlmId.LogParam() + ")  filter(" + filter.LogParam() + ")");

            if (_almHelper.otaTDConn == null)
                throw new InvalidOperationException("No TDConnection for Service");

            if (!_almHelper.otaTDConn.Connected)
                throw new InvalidOperationException("Not connected to a project");


            // The value -1 is resolved to the real root folder id, so ComponentFolderFilteredItems
            // always receives a concrete folder id.
            if (parentAlmId == -1)
            {
                var cmpFolderFac = _almHelper.otaTDConn.ComponentFolderFactory;
                var root = cmpFolderFac.Root();

                var filteredModelItem = this.ComponentFolderFilteredItems(filter, root.ID);

                return filteredModelItem;
            }
            else
            {
                // A null parentAlmId reaches Value here and throws InvalidOperationException,
                // because only -1 is handled specially.
                var filteredModelItem = this.ComponentFolderFilteredItems(filter, (int)parentAlmId.Value);

                return filteredModelItem;
            } 
        }
    }
}
