/*
 * Wraps one ALM OTA resource or resource folder as the current selection and lets the rest of the
 * program query, copy, clone or delete it. The setup methods load the object by id through the
 * factories on the helper's connection, and each clears the other kind, so at most one of the two
 * is loaded. An empty id marks a new, unsaved entity instead of loading anything. FillDBEntity,
 * FolderHasContents and DeleteCurrentEntity act on whatever the last setup call left in place, so
 * a setup call has to come first.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Models;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Factories;
using Telsatra.AgiliProve.Core.API.Interfaces.Factories;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.Analyzer.Log;
using log4net;
using Mercury.TD.Client.Ota.QC9;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using static Telsatra.Analyzer.Log.Log4NetExtensions;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    [AnalyzeLogging]
    public partial class AlmResourceData : IAlmResourceData, ISystemEntitySupportLockable
    {
        public IRulesetContext RulesetContext
        {
            // Assigning the context also caches its "Resource" ruleset entity, so the context must
            // be non-null because GetRulesetEntity is called on it at once.
            set
            {
                _rulesetContext = value;
                resourceRulesetEntity = value.GetRulesetEntity("Resource");
            }
            get { return _rulesetContext; }
        }

        public QCResource GetOtaResource()
        {
            _logger.Trace("GetOtaResource::");

            return otaResource;
        }

        public QCResourceFolder GetOtaResourceFolder()
        {
            _logger.Trace("GetOtaResourceFolder::");

            return otaResourceFolder;
        }

        public bool IsResourceSelected()
        {
            _logger.Trace("IsResourceSelected::");

            // False both for a new resource (empty id) and after a folder setup, because both
            // paths leave otaResource null.
            return otaResource != null;
        }

        public IVirtualFieldSupport VirtualFieldSupport { get; set; }

        public string EntityType
        {
            get { return "Resource"; }
        }

        private AlmHelperCOM _almHelper = null;

        private IRulesetContext _rulesetContext = null;
        private IRulesetEntity resourceRulesetEntity = null;

        private QCResource otaResource = null;
        private bool isNewResource = false;
        private bool Stash_isNewResource;

        private QCResourceFolder otaResourceFolder = null;
        private bool isNewResourceFolder = false;
        private bool Stash_isNewResourceFolder;
        private Mercury.TD.Client.Ota.QC9.QCResource Stash_otaResource;
        private Mercury.TD.Client.Ota.QC9.QCResourceFolder Stash_otaResourceFolder;

        /// <summary>
        /// Model factories are created once in the constructor; the schema factory is handed to the
        /// helper so that it can build IALMSchemaField items for the sorted schema.
        /// </summary>
        private IModelFactory<IResourceTreeItems> resourceTreeItemFactory = null;
        private IModelFactory<IALMSchemaField> schemaFieldFactory = null;
        private IModelFactory<IResourceEntity> resourceEntityFactory = null;
        private IModelFactory<IEntityField> entityFieldFactory = null;
        private IModelFactory<IResourceFolderItem> resourceFolderItemFactory = null;

        public AlmResourceData(AlmHelperCOM almHelper)
        {
            _logger.Trace($"<constructor>AlmResourceData::almHelper({LogParam(almHelper)})");

            _almHelper = almHelper;

            resourceTreeItemFactory = new ModelFactory<ResourceTreeItems>();
            schemaFieldFactory = new ModelFactory<ALMSchemaField>();
            resourceEntityFactory = new ModelFactory<ResourceEntity>();
            entityFieldFactory = new ModelFactory<EntityField>();
            resourceFolderItemFactory = new ModelFactory<ResourceFolderItem>();
        }

        public bool AlmEntityExists(string id)
        {
            _logger.Trace($"AlmEntityExists::id({LogParam(id)})");

            // The connection is reached through the helper given to the constructor; a non-numeric
            // id makes long.Parse throw here, outside the try.
            QCResourceFactory resourceFactory = (QCResourceFactory)_almHelper.otaTDConn.QCResourceFactory;
            QCResource resource = (QCResource)resourceFactory[long.Parse(id)];

            // Existence is judged by whether reading Name succeeds, and any exception from that
            // read is taken to mean the resource does not exist.
            bool entityExists = true;
            try
            {
                var tmp = resource.Name;
            }
            catch
            {
                entityExists = false;
            }

            return entityExists;
        }

        public void AlmSetup(string resourceId, bool doRefresh = false)
        {
            _logger.Trace($"AlmSetup::resourceId({LogParam(resourceId)})  doRefresh({LogParam(doRefresh)})");

            // delete ota folder object
            otaResourceFolder = null;
            isNewResourceFolder = false;

            // check if it's a new or existing ota object
            if (String.IsNullOrEmpty(resourceId))
            {
                isNewResource = true;

                // delete ota object
                otaResource = null;
            }
            else
            {
                isNewResource = false;

                // load ota object for its id
                if (otaResource == null || !otaResource.ID.ToString().Equals(resourceId))
                {
                    QCResourceFactory resourceFactory = _almHelper.otaTDConn.QCResourceFactory;
                    otaResource = resourceFactory[resourceId];
                }

                if (doRefresh) otaResource.Refresh();
            }
        }

        public void AlmResourceFolderSetup(string resourceFolderId, bool doRefresh = false)
        {
            _logger.Trace($"AlmResourceFolderSetup::resourceFolderId({LogParam(resourceFolderId)})  doRefresh({LogParam(doRefresh)})");
            
            try
            {
                // delete ota object
                otaResource = null;
                isNewResource = false;
    
                // check if it's a new or existing ota folder object
                if (String.IsNullOrEmpty(resourceFolderId))
                {
                    isNewResourceFolder = true;
    
                    // delete ota object
                    otaResourceFolder = null;
                }
                else
                {
                    isNewResourceFolder = false;
                    // Unlike AlmSetup, the folder is fetched from the factory on every call with a
                    // non-empty id, even if the same folder is already loaded.
                    QCResourceFolderFactory resourceFolderFactory = _almHelper.otaTDConn.QCResourceFolderFactory;
                    otaResourceFolder = (QCResourceFolder)resourceFolderFactory[resourceFolderId];
    
                    if (doRefresh) otaResourceFolder.Refresh();
                }
            }
            catch (UIActionResponseException)
            {
                throw;
            }
        }

        public string Clone(string entType)
        {
            _logger.Trace($"Clone::entType({LogParam(entType)})");

            // Dispatches on the entity type name; any other value, including null, is logged and
            // rejected with an ArgumentException.
            switch (entType)
            {
                case "Resource":
                    return CloneResource();
                case "ResourceFolder":
                    return CloneResourceFolder();
                default:
                    var ex = new ArgumentException("Invalid entity type for clone: " + entType + ".", "entType");
                    _logger.Error(ex.Message, ex);
                    throw ex;
            }
        }

        public void DeleteCurrentEntity(string subEntityType = null)
        {
            _logger.Trace($"DeleteCurrentEntity::subEntityType({LogParam(subEntityType)})");

            // Only "Resource" removes anything. The default null argument reaches the default
            // branch and throws an ArgumentException, and "ResourceFolder" throws
            // NotImplementedException.
            switch (subEntityType)
            {
                case "Resource":
                    QCResourceFactory resourceFactory = (QCResourceFactory)_almHelper.otaTDConn.QCResourceFactory;
                    // The item is removed by the Id property through the connection's resource
                    // factory, not through the cached otaResource object.
                    resourceFactory.RemoveItem(Id);
                    break;
                case "ResourceFolder":
                    throw (new NotImplementedException($"DeleteCurrentEntity not implemented for subEntityType <{subEntityType}>"));
                default:
                    throw (new ArgumentException($"Entity Type <{subEntityType}> is not valid for DeleteCurrentEntity in TestSystemEntitySupport"));
            }
        }

        public void FillDBEntity(Core.API.Interfaces.DAL.ISignatureEntity entity)
        {
            _logger.Trace($"FillDBEntity::entity({LogParam(entity)})");

            // Gets the RESOURCES schema as a sorted list, and the helper then copies the loaded
            // resource's field values into the signature entity in that order.
            List<IALMSchemaField> sortedSchema = _almHelper.GetSortedSchema("RESOURCES", schemaFieldFactory, null);
            _almHelper.FillDBEntity_Resource(entity, otaResource, sortedSchema);
        }

        public bool FolderHasContents()
        {
            _logger.Trace($"FolderHasContents::");

            // With no folder loaded, after a resource setup or a setup with an empty folder id,
            // the answer is false without any server query.
            if (otaResourceFolder == null) return false;

            QCResourceFactory resourceFac = (QCResourceFactory)otaResourceFolder.QCResourceFactory;
            // Child resources are checked first. The folder list is only requested when there are
            // none, so a folder holding resources needs one list query and an empty folder needs
            // two.
            List resourceList = resourceFac.NewList("[force_refresh]");

            if (resourceList.Count > 0)
            {
                return true;
            }

            QCResourceFolderFactory resourceFolderFac = (QCResourceFolderFactory)otaResourceFolder.QCResourceFolderFactory;
            List resourceFolderList = resourceFolderFac.NewList("[force_refresh]");

            if (resourceFolderList.Count > 0)
            {
                return true;
            }

            return false;
        }

        public List<IApproverViewEntityItem> GetApproverList(string approvalPendingFieldName, string approvalStatusFieldName, Dictionary<string, string> FieldValues, int limit, string firstKey, string lastKey, int direction, string uiActionName)
        {
            _logger.Trace($"GetApproverList::approvalPendingFieldName({LogParam(approvalPendingFieldName)})  approvalStatusFieldName({LogParam(approvalStatusFieldName)})  FieldValues({LogParam(FieldValues)})  limit({LogParam(limit)})  firstKey({LogParam(firstKey)})  lastKey({LogParam(lastKey)})  direction({LogParam(direction)})  uiActionName({LogParam(uiActionName)})");

            // Throws on every call, whatever the arguments are.
            throw new NotImplementedException("First GetApproverList is not implemented");
        }
    }
}
