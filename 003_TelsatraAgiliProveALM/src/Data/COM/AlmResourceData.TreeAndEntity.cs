/*
 * Reads the resource part of an ALM project through the OTA COM client: folder-tree listings, one
 * resource as a full entity with schema fields and asset dependencies, and chosen raw field
 * values. The first three methods check the shared `_almHelper.otaTDConn` connection before use.
 * The folder methods turn OTA tree nodes into `IResourceFolderItem` objects and resources into
 * `ResourceItem` objects, collected in a `ResourceTreeItems`. `GetResourceEntity` calls `AlmSetup`
 * and then reads the class-level `otaResource` field, so the order of those steps matters.
 */
using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.ALM.API.Exceptions;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Models;
using Telsatra.AgiliProve.Core.API.Interfaces.Factories;
using Mercury.TD.Client.Ota.QC9;
using ILink = Telsatra.AgiliProve.ALM.API.Interfaces.ILink;
using System.Collections.Generic;

using Newtonsoft.Json;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmResourceData : IAlmResourceData, ISystemEntitySupportLockable
    {
        #region IAlmResourceData Members

        /// <summary>
        /// A `parentAlmId` of -1 returns only the root folder itself. Any other value, including
        /// null, goes to the factory indexer and returns that folder's child folders followed by
        /// its resources.
        /// </summary>
        public IResourceTreeItems GetResourceChildren(long? parentAlmId)
        {
            _logger.Trace("GetResourceChildren::parentAlmId(" + parentAlmId.LogParam() + ")");

            if (_almHelper.otaTDConn == null) throw new System.InvalidOperationException("No TDConnection for Service");
            if (!_almHelper.otaTDConn.Connected) throw new System.InvalidOperationException("Not connected to a project");

            // -1 is the root sentinel here. The result holds just the root folder, with ParentId
            // -1 and the collection Id left unset, so callers must ask again with the root's
            // NodeID to get its contents.
            if (parentAlmId == -1) // Root Folder
            {
                IResourceTreeItems returnItems = new ResourceTreeItems();

                QCResourceFolderFactory qcResFolderFact = (QCResourceFolderFactory)_almHelper.otaTDConn.QCResourceFolderFactory;
                QCResourceFolder otaResFolder = qcResFolderFact.Root;

                ISysTreeNode2 otaResRootFolder = otaResFolder as ISysTreeNode2;

                IResourceFolderItem item = resourceFolderItemFactory.GetNew();
                item.Name = otaResRootFolder.Name;
                item.Id = otaResRootFolder.NodeID;
                item.ParentId = -1;
                item.Path = otaResRootFolder.Path;
                returnItems.ResourceFolderItems.Add(item);

                return returnItems;
            }

            ResourceTreeItems otaResult = new ResourceTreeItems();

            QCResourceFolderFactory otaResourceFolderFactory = (QCResourceFolderFactory)_almHelper.otaTDConn.QCResourceFolderFactory;

            QCResourceFolder otaResourceFolder = otaResourceFolderFactory[parentAlmId];

            otaResult.Id = otaResourceFolder.ID;

            // Child folders come from the parent folder's own folder factory, not the
            // connection's. OTA lists are 1-based, so the loop runs from 1 to Count inclusive.
            List otaResourceFolders = ((QCResourceFolderFactory)otaResourceFolder.QCResourceFolderFactory).NewList("[force_refresh]");
            for (int i = 1; i <= otaResourceFolders.Count; i++)
            {
                ISysTreeNode2 o = (ISysTreeNode2)otaResourceFolders[i];

                IResourceFolderItem item = resourceFolderItemFactory.GetNew();
                item.Name = o.Name;
                item.Id = o.NodeID;
                item.ParentId = o.Father.NodeID;
                item.Path = o.Path;

                otaResult.ResourceFolderItems.Add(item);
            }

            QCResourceFactory otaResourceFactory = otaResourceFolder.QCResourceFactory;
            List otaResources = otaResourceFactory.NewList("[force_refresh]");
            for (int i = 1; i <= otaResources.Count; i++)
            {
                QCResource otaRes = (QCResource)otaResources[i];
                IResourceItem item = new ResourceItem();
                item.Id = otaRes.ID;
                item.Name = otaRes.Name;
                // Each resource gets the path of the folder that holds it, not a path of its own.
                item.Path = ((ISysTreeNode2)otaResourceFolder).Path;
                item.ParentId = otaRes.ParentId;
                otaResult.ResourceItems.Add(item);
            }

            return otaResult;
        }
        /// <summary>
        /// The root sentinel here is 1, not -1 as in `GetResourceChildren`. The root's real ID is
        /// looked up and passed on. Both branches hand the work to `ResourceFolderFilteredItems`.
        /// </summary>
        public IResourceTreeItems GetResourceChildrenFilter(long? parentAlmId, Dictionary<string, string> filter)
        {
            _logger.Trace("GetResourceChildrenFilter::parentAlmId(" + parentAlmId.LogParam() + ")  filter(" + filter.LogParam() + ")");

            if (_almHelper.otaTDConn == null) throw new System.InvalidOperationException("No TDConnection for Service");
            if (!_almHelper.otaTDConn.Connected) throw new System.InvalidOperationException("Not connected to a project");

            if (parentAlmId == 1) // Root Folder
            {
                QCResourceFolderFactory qcResFolderFact = (QCResourceFolderFactory)_almHelper.otaTDConn.QCResourceFolderFactory;
                QCResourceFolder otaResFolder = qcResFolderFact.Root;

                IResourceTreeItems list = ResourceFolderFilteredItems(filter, otaResFolder.ID);
                return list;
            }

            // Casting a null `long?` to int throws `InvalidOperationException`, and values outside
            // the int range are truncated.
            IResourceTreeItems otaResult = ResourceFolderFilteredItems(filter, (int)parentAlmId);
            return otaResult;
        }

        public IResourceEntity GetResourceEntity(string almId)
        {
            _logger.Trace("GetResourceEntity::almId(" + almId.LogParam() +")");

            if (_almHelper.otaTDConn == null) throw new System.InvalidOperationException("No TDConnection for Service");
            if (!_almHelper.otaTDConn.Connected) throw new System.InvalidOperationException("Not connected to a project");

            // Runs before the refresh and field reads below, which all use the shared
            // `otaResource` field.
            AlmSetup(almId, false);

            List<IALMSchemaField> schemaFields = _almHelper.GetSortedSchema("RESOURCES", schemaFieldFactory, null);

            IResourceEntity resourceEntity;

            // A refresh failure is rethrown as `AlmEntityNotAvailableException`, carrying `almId`
            // (or "" when it is null) and the original exception.
            try
            {
                otaResource.Refresh();
            }
            catch (System.Exception ex) 
            {
                throw new AlmEntityNotAvailableException("Req", (almId==null)?"":almId.ToString(), ex);
            }

            resourceEntity = resourceEntityFactory.GetNew();
            
            resourceEntity.Name = otaResource.Name;
            // `int.Parse` throws `FormatException` for a non-numeric `almId`, even though the
            // refresh has already succeeded.
            resourceEntity.AlmId = int.Parse(almId);
            resourceEntity.Type = otaResource.ResourceType;            
            
            resourceEntity.FolderAlmId = otaResource.ParentId;

            resourceEntity.DependenciesUsedBy = new List<ILink>();
            resourceEntity.DependenciesUsing = new List<ILink>();
            resourceEntity.Fields = new List<IEntityField>();

            // Fields follow the sorted RESOURCES schema order. Values whose string form is empty
            // are left out. A failed read is swallowed by the bare catch. A failed add is logged
            // as a warning, and the loop always goes on.
            foreach (IALMSchemaField schemaField in schemaFields)
            {
                try
                {
                    object objVal = otaResource[schemaField.ALMFldName];
                    string resVal = _almHelper.GetFieldStringRepresentation(objVal, schemaField.ALMType);

                    if (resVal.Length > 0)
                    {
                        try
                        {
                            resourceEntity.Fields.Add(GetNewEntityField(schemaField.ALMFldName, resVal));
                        }
                        catch (System.Exception ex)
                        {
                            _logger.WarnFormat("Problem adding field to TestEntity: FieldName({0}) Value ({1})", schemaField.ALMFldName, resVal);
                            _logger.Warn("Exception", ex);
                        }
                    }
                }
                catch { }
            }

            // The cast throws `InvalidCastException` if the resource does not support asset
            // relations. The helpers add to the two lists set to empty above: `Using` fills
            // `DependenciesUsing` and `UsedBy` fills `DependenciesUsedBy`.
            ISupportAssetRelations2 otaResourceSupportAssetRels = (ISupportAssetRelations2)otaResource;
            AddDepencenciesUsing(resourceEntity, otaResourceSupportAssetRels.Using);
            AddDependenciesUsedBy(resourceEntity, otaResourceSupportAssetRels.UsedBy);

            // The JSON serialization is done only when debug logging is on, so its cost is paid
            // only then.
            if (_logger.IsDebugEnabled)
            {
                _logger.DebugFormat("Success :: Return\n{0}", JsonConvert.SerializeObject(resourceEntity));
            }

            return resourceEntity;
        }

        /// <summary>
        /// Returns one entry for each name in `fieldNames`, with "" for null values. A repeated
        /// name makes `Dictionary.Add` throw `ArgumentException`. For example, names ["A","A"] fail
        /// on the second "A". The local `otaResource` hides the class field.
        /// </summary>
        public Dictionary<string, string> GetResourceFields(int resourceId, List<string> fieldNames)
        {
            _logger.Trace("GetResourceFields::resourceId(" + resourceId.LogParam() + ")  fieldNames(" +fieldNames.LogParam()+")");

            var otaRF = _almHelper.otaTDConn.QCResourceFactory as QCResourceFactory;
            var otaResource = otaRF[resourceId] as QCResource;

            // A missing resource, or an object that is not a `QCResource`, is logged and then
            // thrown as `ArgumentException` naming `resourceId`.
            if (otaResource == null)
            {
                var ex = new System.ArgumentException(string.Format("Unable to find resource ID <{0}>", resourceId), "resourceId");

                _logger.Error(ex.Message, ex);
                throw ex;
            }

            var result = new Dictionary<string, string>();

            foreach (var fieldName in fieldNames)
            {
                var colValue = otaResource[fieldName];

                if (colValue != null)
                {
                    // Uses the one-argument `GetFieldStringRepresentation`, with no schema type,
                    // unlike `GetResourceEntity`.
                    result.Add(fieldName, _almHelper.GetFieldStringRepresentation(colValue));
                }
                else
                {
                    result.Add(fieldName, "");
                }
            }

            return result;
        }

        #endregion
    }
}
