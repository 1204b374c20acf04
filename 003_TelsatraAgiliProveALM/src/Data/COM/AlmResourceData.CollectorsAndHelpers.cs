/*
 * Gathers field values from an ALM resource tree through the OTA client, and builds the schema
 * list, entity fields, version control handle and search filter for resources. The three
 * collectors fill a dictionary the caller passes in, keyed by entity ID, where each entry maps
 * every requested field name to the string from _almHelper.GetFieldStringRepresentation. The child
 * collectors recurse down the tree as depth allows, and the parent collector climbs through Father
 * links. Because entries are added with Add, an ID met twice or a repeated field name throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Telsatra.Analyzer.Log;
using Newtonsoft.Json;
using Telsatra.AgiliProve.ALM.API.Exceptions;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.Factories;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Enums;
using Mercury.TD.Client.Ota.QC9;


namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmResourceData : IAlmResourceData, ISystemEntitySupportLockable
    {
        // Private methods
        private void CollectChildFolderFieldValues(Dictionary<string, Dictionary<string, string>> retVal, QCResourceFolder baseResourceFolder, List<string> fieldNames, int depth = 0)
        {
            _logger.Trace($"CollectChildFolderFieldValues::retVal({retVal.LogParam()})  baseResourceFolder({baseResourceFolder.LogParam()})  fieldNames({fieldNames.LogParam()})  depth({depth.LogParam()})");

            QCResourceFolderFactory resourceFolderFactory = (QCResourceFolderFactory)baseResourceFolder.QCResourceFolderFactory;

            // Lists the base folder's direct subfolders through its own folder factory, with an
            // empty filter string.
            List otaChildFolders = resourceFolderFactory.NewList("");

            // OTA lists are indexed from 1, so i runs from 1 up to and including Count, which is
            // read once into j.
            for (int j = otaChildFolders.Count, i = 1; i <= j; i++)
            {
                QCResourceFolder otaChildFolder = (QCResourceFolder)otaChildFolders[i];
                // Reloads the folder before its fields are read below.
                otaChildFolder.Refresh();

                // Store data
                Dictionary<string, string> listValues = new Dictionary<string, string>();
                foreach (string fieldName in fieldNames)
                {
                    listValues.Add(fieldName, _almHelper.GetFieldStringRepresentation(otaChildFolder[fieldName]));
                }
                retVal.Add(otaChildFolder.ID.ToString(), listValues);

                // A positive depth counts down the levels still to visit, zero stops after this
                // level, and a negative depth is passed on unchanged so the walk has no limit. For
                // example, depth 1 collects the children and grandchildren, and the
                // grandchildren's call gets 0 and goes no further.
                if (depth > 0)
                {
                    CollectChildFolderFieldValues(retVal, otaChildFolder, fieldNames, depth - 1);
                }
                else if (depth < 0)
                {
                    CollectChildFolderFieldValues(retVal, otaChildFolder, fieldNames, depth);
                }
            }
        }


        private void CollectChildResourceValues(Dictionary<string, Dictionary<string, string>> retVal, QCResourceFolder baseResourceFolder, List<string> fieldNames, int depth = 0)
        {
            _logger.Trace($"CollectChildResourceValues::retVal({retVal.LogParam()})  baseResourceFolder({baseResourceFolder.LogParam()})  fieldNames({fieldNames.LogParam()})  depth({depth.LogParam()})");

            QCResourceFactory resourceFactory = (QCResourceFactory)baseResourceFolder.QCResourceFactory;

            List otaChildResources = resourceFactory.NewList("");

            for (int j = otaChildResources.Count, i = 1; i <= j; i++)
            {
                QCResource otaChildResource = (QCResource)otaChildResources[i];
                otaChildResource.Refresh();

                // Store data
                Dictionary<string, string> listValues = new Dictionary<string, string>();
                foreach (string fieldName in fieldNames)
                {
                    listValues.Add(fieldName, _almHelper.GetFieldStringRepresentation(otaChildResource[fieldName]));
                }
                retVal.Add(otaChildResource.ID.ToString(), listValues);
            }

            // The base folder's own resources are always collected. Subfolders are visited
            // whenever depth is not zero, and even a negative depth is decremented, so it never
            // reaches zero and the walk has no limit. For example, depth 1 gathers resources here
            // and in each direct subfolder, whose calls get 0.
            if ((depth > 0) || (depth < 0))
            {
                QCResourceFolderFactory resourceFolderFactory = (QCResourceFolderFactory)baseResourceFolder.QCResourceFolderFactory;

                List otaChildFolders = resourceFolderFactory.NewList("");

                for (int j = otaChildFolders.Count, i = 1; i <= j; i++)
                {
                    // Subfolders are not refreshed here, because only their factories are used.
                    QCResourceFolder otaChildFolder = (QCResourceFolder)otaChildFolders[i];

                    CollectChildResourceValues(retVal, otaChildFolder, fieldNames, depth - 1);
                }
            }
        }


        /// <summary>
        /// Records otaParent itself first, cast to a resource folder and keyed by NodeID, then
        /// repeats for each ancestor until a node with no Father ends the climb.
        /// </summary>
        private void CollectParentFolderFieldValues(Dictionary<string, Dictionary<string, string>> retVal, QCResourceFolderFactory otaComponentFolderFactory, List<string> fieldNames, ISysTreeNode otaParent)
        {
            _logger.Trace($"CollectParentFolderFieldValues::retVal({retVal.LogParam()})  otaComponentFolderFactory({otaComponentFolderFactory.LogParam()})  fieldNames({fieldNames.LogParam()})  otaParent({otaParent.LogParam()})");

            // Store data
            Dictionary<string, string> listValues = new Dictionary<string, string>();
            foreach (string fieldName in fieldNames)
            {
                listValues.Add(fieldName, _almHelper.GetFieldStringRepresentation(((QCResourceFolder)otaParent)[fieldName]));
            }
            retVal.Add(otaParent.NodeID.ToString(), listValues);

            ISysTreeNode otaFather = otaParent.Father;
            if (otaFather != null)
            {
                // The father is reloaded before the next call reads its fields.
                otaFather.Refresh();

                CollectParentFolderFieldValues(retVal, otaComponentFolderFactory, fieldNames, otaFather);
            }
        }


        private IEntityField GetNewEntityField(string name, string value)
        {
            _logger.Trace($"GetNewEntityField::name({name.LogParam()})  value({value.LogParam()})");

            // Builds a fresh field object from the entity field factory and fills in only its name
            // and value.
            IEntityField retVal = entityFieldFactory.GetNew();
            retVal.Name = name;
            retVal.Value = value;

            return retVal;
        }


        private VersionControl GetResourceVerCtrl()
        {
            _logger.Trace($"GetResourceVerCtrl::");

            // Returns null when no resource is loaded, and otherwise the VC of the resource seen
            // as a versioned entity.
            VersionControl otaVC = null;
            if (otaResource != null)
                otaVC = ((IVersionedEntity)otaResource).VC;
            return otaVC;
        }


        private List<IALMSchemaField> GetSchema(string entityType)
        {
            _logger.Trace($"GetSchema::entityType({entityType.LogParam()})");

            string adfm_name = "";
            string ruleset_param = "";

            // Only "Resource" is accepted. It maps to the RESOURCES table and takes its field
            // order from the global ruleset variable RES_SORTED_FIELDS, and any other type throws
            // ArgumentException.
            switch (entityType)
            {
                case "Resource":
                    adfm_name = "RESOURCES";
                    ruleset_param = (string)RulesetContext.GetVariable("RES_SORTED_FIELDS", RulesetVarType.Global);
                    break;
                default:
                    throw new ArgumentException("Entity type " + entityType + " is invalid for Test");
            }

            // The ruleset value is a comma-separated list, so "A,B" becomes ["A","B"] and gives
            // the order of the sorted schema.
            List<IALMSchemaField> lstItems = _almHelper.GetSortedSchema(adfm_name, schemaFieldFactory, ruleset_param.Split(',').ToList());

            // Serialising the list to JSON is done only when debug logging is on.
            if (_logger.IsDebugEnabled)
            {
                _logger.Debug($"Success :: lstItems\n{JsonConvert.SerializeObject(lstItems)}");
            }

            return lstItems;
        }


        private TDFilter GetTDFilter(Dictionary<string, string> FieldValues)
        {
            _logger.Trace($"GetTDFilter::FieldValues({FieldValues.LogParam()})");

            QCResourceFactory resourceFactory = (QCResourceFactory)_almHelper.otaTDConn.QCResourceFactory;
            TDFilter otaFilter = (TDFilter)resourceFactory.Filter;
            try
            {
                // Each field value becomes a filter condition, except keys that contain "->",
                // which are skipped.
                foreach (string key in FieldValues.Keys)
                {
                    if (!key.Contains("->"))
                    {
                        otaFilter[key] = FieldValues[key];
                    }
                }

                // Sets RSC_ID as the filter's order field with value 1.
                otaFilter.Order["RSC_ID"] = 1;

                return otaFilter;
            }
            catch (Exception ex)
            {
                // Any failure while the filter is being built is rethrown as AlmFilterException,
                // carrying only the original message.
                throw new AlmFilterException(ex.Message);
            }
        }
    }
}
