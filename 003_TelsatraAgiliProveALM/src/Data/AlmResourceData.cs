/*
 * Lists one level of a resource tree below a given folder through the OTA connection held in
 * _almHelper. A child folder is listed only when the caller's filter, narrowed to that folder's
 * path, matches at least one resource. The folder's own resources are then listed with the filter
 * text as it stood before that narrowing. A separate guard throws when no entity of a given type
 * is selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API;
using Telsatra.AgiliProve.ALM.API.Exceptions;
using Telsatra.AgiliProve.ALM.API.Models;
using log4net;
using System.Reflection;
using Mercury.TD.Client.Ota.QC9;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using System.Diagnostics;
using System.IO;
using Path = System.IO.Path;
using static System.String;
using static Telsatra.AgiliProve.ALM.Data.COM.AlmTestData;
using Telsatra.Analyzer.Log;

namespace Telsatra.AgiliProve.ALM.Data
{
    namespace COM
    {
        public partial class AlmResourceData 
             : IAlmResourceData, ISystemEntitySupportLockable
        {
            /// <summary>
            /// The logger is named after the declaring type's full name, so its trace lines can be
            /// told apart by class.
            /// </summary>
            private static ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);


            #region SubEntity List Methods

            private IResourceTreeItems ResourceFolderFilteredItems(Dictionary<string, string> filterDefinitions, int parentResourceFolderId)
            {
                _logger.Trace("ResourceFolderFilteredItems::filterDefinitions(" + filterDefinitions.LogParam() + ")  parentResourceFolderId(" + parentResourceFolderId.LogParam() + ")");

                IResourceTreeItems ret = new ResourceTreeItems();

                QCResourceFolderFactory resourceFolderFactory = _almHelper.otaTDConn.QCResourceFolderFactory;
                QCResourceFactory resourceFactory = _almHelper.otaTDConn.QCResourceFactory;
                TDFilter resourceFilter = resourceFactory.Filter;

                foreach (var item in filterDefinitions)
                {
                    // Keys containing "->" are not set on the resource filter; only plain field
                    // names are applied.
                    if (!item.Key.Contains("->"))
                    {
                        try
                        {
                            resourceFilter[item.Key] = item.Value;
                        }
                        catch (Exception filterException)
                        {
                            // Any failure while setting a filter field is rethrown as
                            // AlmFilterException carrying only the original message.
                            AlmFilterException ex = new AlmFilterException(filterException.Message);
                            throw ex;
                        }
                    }
                    else
                    {
                    }
                }

                // This is checked so that a caller-given folder-name condition is combined with
                // each folder's path rather than overwritten by it.
                bool isExistResourceFolderNameFilter = filterDefinitions.ContainsKey("RSC_FOLDER_NAME");

                // save default Filter
                string filterdefinition = resourceFilter.Text;

                QCResourceFolder parentFolder = resourceFolderFactory[parentResourceFolderId];

                // The empty string passed to NewList fetches the child folders without a filter.
                List resources = parentFolder.QCResourceFolderFactory.NewList("");

                
                // OTA lists are indexed from 1, so the loop runs from 1 to Count inclusive.
                for (int i=1; i <= resources.Count; i++)
                {
                    ISysTreeNode2 folder = resources[i];
                    if (isExistResourceFolderNameFilter)
                        resourceFilter["RSC_FOLDER_NAME"] = "(" + filterDefinitions["RSC_FOLDER_NAME"] + ") AND ^" + folder.Path + "^";
                    else
                        resourceFilter["RSC_FOLDER_NAME"] = "^" + folder.Path + "^";
                    // A folder whose narrowed query returns no resources is left out of the
                    // result.
                    List myResources = resourceFilter.NewList();
                    if (myResources.Count > 0)
                    {
                        IResourceFolderItem aResourceFolder = new ResourceFolderItem();

                        aResourceFolder.Name = folder.Name;
                        aResourceFolder.Id = folder.NodeID;
                        aResourceFolder.ParentId = parentResourceFolderId;
                        ret.ResourceFolderItems.Add(aResourceFolder);

                    }
                }

                // The saved filterdefinition text is used here, so the per-folder RSC_FOLDER_NAME
                // values set in the loop do not limit this listing.
                QCResourceFactory resourceFactorySub = parentFolder.QCResourceFactory;
                List subResources = resourceFactorySub.NewList(filterdefinition);
                for (int j = 1; j <= subResources.Count; j++)
                {
                    QCResource resource = subResources[j];
                    IResourceItem aResource = new ResourceItem();
                    aResource.Id = resource.ID;
                    aResource.Name = resource.Name;
                    aResource.Path = ((ISysTreeNode2)resource).Path;

                    aResource.ParentId = resource.ParentId;

                    ret.ResourceItems.Add(aResource);
                }

                return ret;
            }

            #endregion SubEntity Methods

            private void verifyEntitySelected(string entType)
            {
                _logger.Trace("verifyEntitySelected::entType(" + entType.LogParam() + ")");

                if (!IsEntitySelected(entType))
                {
                    // The exception's message uses the entity type, and its parameter name is
                    // fixed as "entType".
                    throw new ArgumentException("No " + entType.ToString() + " Selected", "entType");
                }
            }

        }
    }
}
