/*
 * Reads component data from a project over the OTA COM client and turns it into entities and
 * string dictionaries. GetComponentEntity checks the connection, calls AlmSetup and refreshes
 * otaComponent, then adds schema fields with values, steps, parameters and Using/UsedBy relations.
 * GetComponentFields and GetComponentFieldsForVersion instead look a component up by numeric ID
 * and return the requested fields as strings. GetDefectCount and GetEntityId read the shared
 * otaComponent, otaComponentFolder, otaComponentParam and otaComponentStep fields, so their
 * results depend on which objects are currently set on this instance.
 */
using log4net;
using Mercury.TD.Client.Ota.QC9;
using Telsatra.AgiliProve.ALM.API;
using Telsatra.AgiliProve.ALM.API.Exceptions;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces.Factories;
using Telsatra.Analyzer.Log;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmComponentData : IAlmComponentData, ISystemEntitySupportLockable
    {
        public IComponentEntity GetComponentEntity(string almId)
        {
            _logger.Trace($"GetComponentEntity::almId({almId.LogParam()})");

            // A missing connection object and a connection that is not attached to a project raise
            // different messages; both are checked before AlmSetup touches the OTA objects.
            if (_almHelper.otaTDConn == null)
                throw new InvalidOperationException("No TDConnection for Service");
            if (!_almHelper.otaTDConn.Connected)
                throw new InvalidOperationException("Not connected to a project");

            AlmSetup(almId, false);
            // The sorted schema sets the order in which fields are added to the entity.
            var schemaFields = _almHelper.GetSortedSchema("COMPONENT", schemaFieldFactory);

            try
            {
                // Refresh reloads the component from the server; any failure is rethrown as
                // AlmEntityNotAvailableException carrying the ID, with an empty string when almId
                // is null.
                otaComponent.Refresh();
            }
            catch (Exception e)
            {
                throw new AlmEntityNotAvailableException("Component", almId == null? "" : almId.ToString(), e);
            }
            IComponentEntity selCompEntity = componentEntityFactory.GetNew();
            // Int32.Parse throws a FormatException for a non-numeric ID, so "42" works but "C42"
            // fails here, after the refresh has already succeeded.
            selCompEntity.AlmId = Int32.Parse(almId);
            selCompEntity.Fields = new List<IEntityField>();
            foreach (var schemaField in schemaFields)
            {
                try
                {
                    // Any exception from reading or converting a field is swallowed by the outer
                    // empty catch, so that field is left out and the loop carries on with the next
                    // one.
                    var otaFldValue = otaComponent[schemaField.ALMFldName];
                    var value = _almHelper.GetFieldStringRepresentation(otaFldValue, schemaField.ALMType);
                    // Only if there is a field value do we store it.  Fields with no value are not needed in the graph.
                    if (value.Length > 0)
                    {
                        try
                        {
                            // A failure while building the field is logged with the field name and
                            // value, and the field is skipped rather than aborting the entity.
                            selCompEntity.Fields.Add(GetNewEntityField(schemaField.ALMFldName, value));
                        }
                        catch(Exception ex)
                        {
                            _logger.WarnFormat("Problem adding field to ComponentEntity: FieldName({0}) Value ({1})", schemaField.ALMFldName, value);
                            _logger.Warn("Exception", ex);
                        }
                    }
                }
                catch
                { }
            }
            GetCompSteps(selCompEntity, otaComponent);
            GetCompParams(selCompEntity, otaComponent);
            // The cast throws InvalidCastException if the COM object does not expose asset
            // relations; the Using and UsedBy lists are read only after steps and parameters have
            // been added.
            ISupportAssetRelations2 asrr = (ISupportAssetRelations2)otaComponent;
            AddDependenciesUsing(selCompEntity, asrr.Using);
            AddDependenciesUsedBy(selCompEntity, asrr.UsedBy);
            if (_logger.IsDebugEnabled)
            {
                // Serialization runs only when debug logging is on, so the full entity is not
                // converted to JSON on every call.
                _logger.DebugFormat("Success :: Return\n{0}", JsonConvert.SerializeObject(selCompEntity));
            }
            return selCompEntity;
        }

        public Dictionary<string, string> GetComponentFields(int componentId, List<string> fieldNames)
        {
            _logger.Trace($"GetComponentFields::componentId({componentId.LogParam()})  fieldNames({fieldNames.LogParam()})");

            ComponentFactory tdComponentFactory = (ComponentFactory)_almHelper.otaTDConn.ComponentFactory;
            // This lookup does not check the connection first, unlike GetComponentEntity.
            Component component = (Component)tdComponentFactory[componentId];

            if (component == null)
            {
                var ex = new ArgumentException($"Unable to find component ID <{componentId}>", nameof(componentId));
                _logger.Error(ex.Message, ex);
                throw ex; 
            }

            var fieldsAndValues = new Dictionary<string, string>();

            foreach (var fieldName in fieldNames)
            {
                // A null value becomes an empty string. Dictionary.Add throws if fieldNames
                // contains a name twice, for example ["A", "A"].
                var otaFldValue = component[fieldName];
                if (otaFldValue != null)
                {
                    fieldsAndValues.Add(fieldName, _almHelper.GetFieldStringRepresentation(otaFldValue));
                }
                else
                {
                    fieldsAndValues.Add(fieldName, "");
                }
            }

            return fieldsAndValues;
        }

        public Dictionary<string, string> GetComponentFieldsForVersion(int componentId, int version, List<string> fieldNames)
        {
            _logger.Trace($"GetComponentFieldsForVersion::componentId({componentId.LogParam()})  version({version.LogParam()})  fieldNames({fieldNames.LogParam()})");

            ComponentFactory tdComponentFactory = (ComponentFactory)_almHelper.otaTDConn.ComponentFactory;
            Component component = (Component)tdComponentFactory[componentId];

            if (component == null)
            {
                var ex = new ArgumentException($"Unable to find component ID <{componentId}>", nameof(componentId));
                _logger.Error(ex.Message, ex);
                throw ex;
            }

            // A direct cast throws InvalidCastException rather than yielding null, so the null
            // check below only covers a null component.
            IVersionedEntity versionedEntity = (IVersionedEntity)component;

            if (versionedEntity == null)
            {
                var ex = new ArgumentException($"Unable to get VersionedEntity for resource ID <{componentId}>", nameof(componentId));
                _logger.Error(ex.Message, ex);
                throw ex;
            }

            var fieldsAndValues = new Dictionary<string, string>();

            VersionControl vc = (VersionControl)versionedEntity.VC;
            List versions = vc.Versions();

            // Loop through the versions looking for the one we want
            foreach(IVersionedEntity v in versions)
            {
                // Every version is scanned. If no version matches, the method returns an empty
                // dictionary instead of throwing; fields are read from that version's object, not
                // the current one.
                if (v.VersionNumber == version) // Found it
                {
                    var componentV = (Component)v;
                    foreach (var fieldName in fieldNames)
                    {
                        var otaFldValue = componentV[fieldName];
                        if (otaFldValue != null)
                        {
                            fieldsAndValues.Add(fieldName, _almHelper.GetFieldStringRepresentation(otaFldValue));
                        }
                        else
                        {
                            fieldsAndValues.Add(fieldName, "");
                        }
                    }
                }
            }
            return fieldsAndValues;
        }

        public int GetDefectCount(string entityType)
        {
            _logger.Trace("GetDefectCount::entityType(" + entityType.LogParam() + ")");
            // Only "Component" is handled; any other type, or an unset otaComponent, returns -1.
            switch (entityType)
            {
                case "Component":
                    if (otaComponent != null)
                    {
                        ILinkFactory testLinkFactory = (ILinkFactory)((ILinkable)otaComponent).BugLinkFactory;
                        List linkedList = testLinkFactory.NewList("[force_refresh]");
                        // The count is the size of the defect link list built from the component's
                        // BugLinkFactory.
                        return linkedList.Count;
                    }
                    break;
            }
            return -1;
        }

        public string GetEntityId(string subEntityType)
        {
            _logger.Trace("GetEntityId::subEntityType(" + subEntityType.LogParam() + ")");

            // "Component" returns Id directly. Folder, parameter and step return null when their
            // OTA object is unset, and any other type throws.
            switch (subEntityType)
            {
                case "Component":
                    return Id;
                case "ComponentFolder":
                    if (otaComponentFolder != null)
                        return otaComponentFolder.ID.ToString();
                    break;
                case "ComponentParam":
                    if (otaComponentParam != null)
                        return otaComponentParam.ID.ToString();
                    break;
                case "ComponentStep":
                    if (otaComponentStep != null)
                        return otaComponentStep.ID.ToString();
                    break;
                default:
                    throw new ArgumentException("Invalid Entity Type : entType<" + subEntityType + ">", "entType");
            }
            return null;
        }
    }
}
