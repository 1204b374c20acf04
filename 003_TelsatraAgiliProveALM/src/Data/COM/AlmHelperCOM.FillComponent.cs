/*
 * Copies an ALM component, read through the OTA client, into a signature entity. The component's
 * own schema fields go straight onto the entity. Each component step and each component parameter
 * becomes a typed sub-entity carrying its own schema fields. Every value is turned into text by
 * GetFieldStringRepresentation, and only non-empty results become fields, so blank ALM values
 * leave no trace in the entity.
 */
using Mercury.TD.Client.Ota.QC9;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces.DAL;
using Telsatra.Analyzer.Log;
using log4net;
using System;
using System.Collections.Generic;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmHelperCOM : IAlmHelper, IDisposable
    {
        public void FillDBEntity_Component(ISignatureEntity entity, Component otaComponent, List<IALMSchemaField> componentSchemaFields, List<IALMSchemaField> componentStepSchemaFields, List<IALMSchemaField> componentParamSchemaFields)
        {
            _logger.Trace("FillDBEntity_Component::" + "entity(" + entity.LogParam() + ")  " +
                "otaComponent(" + otaComponent.LogParam() + ")  " +
                "componentSchemaFields(" + componentSchemaFields.LogParam() + ")  " +
                "componentStepSchemaFields(" + componentStepSchemaFields.LogParam() + ")  " +
                "componentParamSchemaFields(" + componentParamSchemaFields.LogParam() + ")");
            // The entity is relabelled and its field list emptied before refilling, so fields from
            // any earlier content do not mix with this component's values.
            entity.EntityType = "Component";
            entity.Fields.Clear();
            foreach (IALMSchemaField csf in componentSchemaFields)
            {
                // The value is read from the component by ALM field name through a dynamic
                // indexer, and is passed on without a null check.
                dynamic almFldValue = otaComponent[csf.ALMFldName];
                string fldValue = GetFieldStringRepresentation(almFldValue, csf);
                // An empty or null string representation means the field is left out entirely
                // rather than stored blank.
                if (!string.IsNullOrEmpty(fldValue))
                {
                    entity.AddField(csf.ALMFldName, csf.ALMUserLabel, fldValue);
                }
            }

            ComponentStepFactory otaComponentStepFactory = otaComponent.ComponentStepFactory;
            // The step factory yields the component's steps as an OTA List.
            List otaComponentStepList = otaComponentStepFactory.NewList("");
            if (otaComponentStepList.Count > 0)
            {
                // OTA lists are indexed from 1, so the counter runs from 1 to Count inclusive;
                // three steps are read at indices 1, 2 and 3.
                for (var componentStepCounter = 1; componentStepCounter <= otaComponentStepList.Count; componentStepCounter++)
                {
                    ComponentStep otaComponentStep = (ComponentStep)otaComponentStepList[componentStepCounter];
                    // The sub-entity is built from the parent but attached to SubEntities only
                    // after its fields are filled.
                    ISignatureEntity newComponentStepEntity = entity.NewSubEntity();
                    newComponentStepEntity.EntityType = "ComponentStep";
                    foreach (IALMSchemaField cssf in componentStepSchemaFields)
                    {
                        string fldValue = string.Empty;
                        object almFldValue = otaComponentStep[cssf.ALMFldName];
                        // A null step value keeps fldValue empty, so the field is skipped without
                        // calling the formatter.
                        if (almFldValue != null)
                            fldValue = GetFieldStringRepresentation(almFldValue, cssf);
                        if (!string.IsNullOrEmpty(fldValue))
                        {
                            newComponentStepEntity.AddField(cssf.ALMFldName, cssf.ALMUserLabel, fldValue);
                        }
                    }
                    entity.SubEntities.Add(newComponentStepEntity);
                }
            }

            // Parameters follow the same 1-based walk and null handling as steps, each becoming a
            // "ComponentParam" sub-entity.
            ComponentParamFactory otaComponentParamFactory = otaComponent.ComponentParamFactory;
            List otaComponentParamList = otaComponentParamFactory.NewList("");
            if (otaComponentParamList.Count > 0)
            {
                for (var componentParamCounter = 1; componentParamCounter <= otaComponentParamList.Count; componentParamCounter++)
                {
                    ComponentParam otaComponentParam = (ComponentParam)otaComponentParamList[componentParamCounter];
                    ISignatureEntity newComponentParamEntity = entity.NewSubEntity();
                    newComponentParamEntity.EntityType = "ComponentParam";
                    foreach (IALMSchemaField cpsf in componentParamSchemaFields)
                    {
                        object almFldValue = otaComponentParam[cpsf.ALMFldName];
                        string fldValue = string.Empty;
                        if (almFldValue != null)
                            fldValue = GetFieldStringRepresentation(almFldValue, cpsf);
                        if (!string.IsNullOrEmpty(fldValue))
                        {
                            newComponentParamEntity.AddField(cpsf.ALMFldName, cpsf.ALMUserLabel, fldValue);
                        }
                    }
                    // Steps are added first and parameters after them.
                    entity.SubEntities.Add(newComponentParamEntity);
                }
            }
        }
    }
}
