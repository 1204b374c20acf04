/*
 * Reads the steps and parameters of an ALM component through the OTA COM factories and copies them
 * into the component entity's Steps and Params collections. It also holds the helpers around that
 * work: building entity fields, choosing a sorted field schema, building a component search
 * filter, getting version control and checking that an entity is selected. GetCompSteps and
 * GetCompParams work the same way. Each fetches the sorted schema for its ALM table, lists the
 * items from the component's factory, and turns each item into an entity with its id, its name and
 * one field for each schema column whose value is not empty. The members they share are
 * _almHelper, schemaFieldFactory, entityFieldFactory and otaComponent.
 */
using log4net;
using System.Reflection;

using System.Linq;
using System.Collections.Generic;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Models;
using Telsatra.Analyzer.Log;
using Mercury.TD.Client.Ota.QC9;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Exceptions;
using System;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Enums;
using Newtonsoft.Json;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmComponentData : IAlmComponentData, ISystemEntitySupportLockable
    {
        #region Variables

        // Create a Logger instance for this Class
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);
        #endregion

        #region Methods

        /// <summary>
        /// Appends one entity per OTA step to componentEntity.Steps, so Steps must already exist,
        /// and calling this twice adds every step twice.
        /// </summary>
        public void GetCompSteps(IComponentEntity componentEntity, Component otaComponent)
        {
            _logger.Trace("GetCompSteps::componentEntity(" + Log4NetExtensions.LogParam(componentEntity) + ")  otaComponent(" + Log4NetExtensions.LogParam(otaComponent) + ")");

            //
            // Get the standard list of fields to query
            //
            List<IALMSchemaField> lstItems = _almHelper.GetSortedSchema("COMPONENT_STEP", schemaFieldFactory);

            //
            // Execute the query based on the Command object
            //
            ComponentStepFactory otaCmpStepFactory = (ComponentStepFactory)otaComponent.ComponentStepFactory;

            List otaFldList = null;
            // The list is requested from the component's own step factory with the
            // "[force_refresh]" argument, so only this component's steps are read.
            otaFldList = otaCmpStepFactory.NewList("[force_refresh]");

            // The loop runs from 1 through Count, matching the 1-based indexing of the OTA list;
            // an empty list adds no steps.
            for (int i = 1; i <= otaFldList.Count; i++)
            {
                ComponentStep res = (ComponentStep)otaFldList[i];

                //
                // Entity has been found, add its values
                //
                IComponentStepEntity stepEntity = new ComponentStepEntity
                {
                    AlmId = res.ID,
                    Name = res.StepName,
                    Fields = new List<IEntityField>()
                };

                foreach (IALMSchemaField schemaField in lstItems)
                {
                    // Any exception while reading or converting a field is swallowed here, so a
                    // step keeps the fields that did succeed and the loop moves on to the next
                    // schema column.
                    try
                    {
                        string fieldName = schemaField.ALMFldName;

                        object value = res[fieldName];
                        string fValue = _almHelper.GetFieldStringRepresentation(value, schemaField.ALMType);

                        // When a value's string form is empty, no field is created, so entities
                        // hold only columns that have content.
                        if (fValue.Length > 0)
                        {
                            // A failure while building the field is logged as a warning and caught
                            // here, so it never reaches the outer catch and never stops the step.
                            try
                            {
                                stepEntity.Fields.Add(GetNewEntityField(fieldName, fValue));
                            }
                            catch (Exception ex)
                            {
                                _logger.WarnFormat("Problem adding field to ComponentStep: FieldName({0}) Value ({1})", fieldName, fValue);
                                _logger.Warn("Exception", ex);
                            }
                        }
                    }
                    catch
                    {
                        // Field not found in list, continue
                        continue;
                    }
                }

                //
                // Add this step info to be returned
                //
                componentEntity.Steps.Add(stepEntity);
            }


        }

        /// <summary>
        /// Mirrors GetCompSteps: it uses the FRAMEWORK_PARAM schema and the parameter factory,
        /// takes the name from res.Name, and appends to componentEntity.Params, which must already
        /// exist.
        /// </summary>
        public void GetCompParams(IComponentEntity componentEntity, Component otaComponent)
        {
            _logger.Trace("GetCompParams::componentEntity(" + Log4NetExtensions.LogParam(componentEntity) + ")  otaComponent(" + Log4NetExtensions.LogParam(otaComponent) + ")");

            //
            // Get the standard list of fields to query
            //
            List<IALMSchemaField> lstItems = _almHelper.GetSortedSchema("FRAMEWORK_PARAM", schemaFieldFactory);

            //
            // Execute the query based on the Command object
            //
            ComponentParamFactory otaCmpParamFactory = (ComponentParamFactory)otaComponent.ComponentParamFactory;

            List otaFldList = otaCmpParamFactory.NewList("[force_refresh]");

            // This loop uses the same 1-based indexing; a component with no parameters leaves
            // Params unchanged.
            for (int i = 1; i <= otaFldList.Count; i++)
            {
                ComponentParam res = (ComponentParam)otaFldList[i];

                //
                // Entity has been found, add its values
                //
                IComponentParamEntity propEntity = new ComponentParamEntity
                {
                    AlmId = res.ID,
                    Name = res.Name,
                    Fields = new List<IEntityField>()
                };

                foreach (IALMSchemaField schemaField in lstItems)
                {
                    try
                    {
                        string fieldName = schemaField.ALMFldName;

                        object value = res[fieldName];
                        string fValue = _almHelper.GetFieldStringRepresentation(value, schemaField.ALMType);

                        if (fValue.Length > 0)
                        {
                            try
                            {
                                propEntity.Fields.Add(GetNewEntityField(fieldName, fValue));
                            }
                            catch (Exception ex)
                            {
                                _logger.WarnFormat("Problem adding field to ComponentParameter: FieldName({0}) Value ({1})", fieldName, fValue);
                                _logger.Warn("Exception", ex);
                            }

                        }
                    }
                    catch
                    {
                        // Field not found in list, continue
                        continue;
                    }
                }

                //
                // Add this parameter info to be returned
                //
                componentEntity.Params.Add(propEntity);
            }
        }

        /// <summary>
        /// Returns null when no OTA component is held. Otherwise it casts the component to
        /// IVersionedEntity, which throws InvalidCastException if the object does not implement it.
        /// </summary>
        private VersionControl GetComponentVerCtrl()
        {
            _logger.Trace("GetComponentVerCtrl::");

            VersionControl camVC = null;
            if (otaComponent != null)
            {
                IVersionedEntity vEnt = (IVersionedEntity)otaComponent;
                camVC = vEnt.VC;
            }

            return camVC;
        }

        /// <summary>
        /// Each call gets a fresh field from entityFieldFactory, so no field object is shared
        /// between entities.
        /// </summary>
        private IEntityField GetNewEntityField(string name, String value)
        {
            _logger.Trace("GetNewEntityField::name(" + Log4NetExtensions.LogParam(name) + ")  value(" + Log4NetExtensions.LogParam(value) + ")");

            IEntityField res = entityFieldFactory.GetNew();
            res.Name = name;
            res.Value = value;

            return res;
        }


        /// <summary>
        /// Maps a caller-side type name to an ALM table and a global ruleset variable that lists
        /// that table's fields in order. For example, "ComponentStep" gives "COMPONENT_STEP" and
        /// the value of BUSCOMP_STEP_SORTED_FIELDS. Any other name throws ArgumentException.
        /// </summary>
        private List<IALMSchemaField> GetSchema(string entityType)
        {
            _logger.Trace("GetSchema::entityType(" + Log4NetExtensions.LogParam(entityType) + ")");

            string ALMEntityType = "";
            string sFldList = "";

            switch (entityType)
            {
                case "Component":
                    ALMEntityType = "COMPONENT";
                    sFldList = RulesetContext.GetVariable("BUSCOMP_SORTED_FIELDS", RulesetVarType.Global);
                    break;
                case "ComponentStep":
                    ALMEntityType = "COMPONENT_STEP";
                    sFldList = RulesetContext.GetVariable("BUSCOMP_STEP_SORTED_FIELDS", RulesetVarType.Global);
                    break;

                case "ComponentParam":
                    ALMEntityType = "FRAMEWORK_PARAM";
                    sFldList = RulesetContext.GetVariable("BUSCOMP_PARAM_SORTED_FIELDS", RulesetVarType.Global);
                    break;

                default:
                    throw new ArgumentException("Entity type " + entityType + " is invalid for Component");
            }
            // Split(',') does not trim, so "A, B" yields "A" and " B", and a trailing comma yields
            // an empty name.
            List<IALMSchemaField> lstItems = _almHelper.GetSortedSchema(ALMEntityType, schemaFieldFactory, sFldList.Split(',').ToList());

            // The schema is serialized only when debug logging is on, so the JSON cost is skipped
            // otherwise.
            if (_logger.IsDebugEnabled) _logger.DebugFormat("Success :: lstItems\n{0}", JsonConvert.SerializeObject(lstItems));
            return lstItems;
        }


        /// <summary>
        /// Builds a component filter from field/value pairs and orders it by CO_ID. A key written
        /// as "BC-Test-&gt;FIELD" goes into a test filter, which is then attached to the component
        /// filter as a cross filter. For example,
        /// {"CO_NAME":"Login","BC-Test-&gt;TS_STATUS":"Ready"} sets CO_NAME on the component filter
        /// and TS_STATUS on the test filter.
        /// </summary>
        private TDFilter GetTDFilter(Dictionary<string, string> FieldValues)
        {
            _logger.Trace("GetTDFilter::FieldValues(" + Log4NetExtensions.LogParam(FieldValues) + ")");

            //
            // build a list empty list for sorting any additional internal filters
            //
            List<IApproverViewEntityItem> pfItemList = new List<IApproverViewEntityItem>();

            //
            // build a new TD filter object for the user asset search
            //
            TDFilter pTDFilterUser = ((ComponentFactory)_almHelper.otaTDConn.ComponentFactory).Filter;
            // The test filter is cleared before use so that conditions left on it from an earlier
            // call do not carry into this search.
            TDFilter pTDFilterInternal = ((TestFactory)_almHelper.otaTDConn.TestFactory).Filter;

            bool hasInternalFilters = false;

            // clear internal variables.
            pTDFilterInternal.Clear();

            try
            {
                //
                // run through the key value pair and build a full search and user filter
                //

                foreach (KeyValuePair<string, string> filter in FieldValues)
                {
                    // Keys without "->" are plain component fields and are set directly; a later
                    // duplicate key overwrites the earlier value.
                    if (!filter.Key.Contains("->"))
                    {
                        string fieldValue = filter.Value;

                        //
                        // Add the user search filter to the TD filter
                        //
                        pTDFilterUser[filter.Key] = filter.Value;
                    }
                    else
                    {
                        //
                        // This is a field from another entity, so need to add it to the appropriate list
                        //
                        string realId = filter.Key.GetTextBefore("->");
                        string fName = filter.Key.GetTextAfter("->");
                        string fValue = filter.Value;

                        switch (realId)
                        {
                            // Only the "BC-Test" prefix is recognized; keys with any other prefix
                            // are dropped without error.
                            case "BC-Test":
                                hasInternalFilters = true;
                                pTDFilterInternal[fName] = fValue;
                                break;
                        }
                    }
                }

                //
                // Do the search to get a list of user assets
                //
                pTDFilterUser.set_Order("CO_ID", 1);

                // The cross filter is attached only when at least one test condition was set, so a
                // search with plain keys only stays a component-only filter.
                if (hasInternalFilters)
                    pTDFilterUser.SetXFilter("BC-Test", true, pTDFilterInternal.Text);

                string fltr = pTDFilterUser.Text;
            }
            catch (Exception e)
            {
                // Any failure while building the filter is rethrown as AlmFilterException, which
                // carries only the original message.
                throw new AlmFilterException(e.Message);
            }
            return pTDFilterUser;
        }


        /// <summary>
        /// Returns normally only when IsEntitySelected reports true for entType; otherwise it
        /// throws ArgumentException naming "entType" as the parameter.
        /// </summary>
        private void verifyEntitySelected(string entType)
        {
            _logger.Trace("verifyEntitySelected::entType(" + Log4NetExtensions.LogParam(entType) + ")");

            if (!IsEntitySelected(entType))
            {
                throw new ArgumentException("No " + entType.ToString() + " Selected", "entType");
            }
        }
        #endregion
    }
}
