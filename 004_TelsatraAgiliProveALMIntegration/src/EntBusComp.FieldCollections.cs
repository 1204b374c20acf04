/*
 * Refreshes the UI field collections for component entities from the shared ComponentRulesetEntity
 * and reads single field values out of those collections. GetFieldValue picks one of the four
 * collections by the prefix of the field name and asks AlmIntegrationHelper for the value.
 * UpdateComponentFieldsCollections picks which collections to refresh by entity type. Both methods
 * depend on the class's field collections, the ruleset entity, addlHideFields and the logger.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service;
using Telsatra.AgiliProve.ALM.API.Ruleset;
using Telsatra.AgiliProve.ALM.Integration;
using Telsatra.Analyzer.Log;
using Newtonsoft.Json;
using log4net;
using System;
using System.Diagnostics;

namespace Telsatra.AgiliProve.ALM.Integration.Service {
    /// <summary>
    /// Entity Business Component Class
    /// </summary>
    public partial class EntBusComp : IEntBusComp, IVirtualFieldSupport {

        #region Public methods


        #region IEntBusComp callbacks

        #region ALM UDF support

        /// <summary>
        /// Internal method to update the UI fields collections
        /// </summary>
        /// <param name="entityType">
        ///  String containing Component or ComponentStep or ComponentParam or ComponentFolder.
        /// </param>
        private void UpdateComponentFieldsCollections(string entityType) {
            _logger.Trace($"UpdateComponentFieldsCollections::entityType({entityType.LogParam()})");

            // Each case refreshes the named entity's collection plus its related ones. For
            // example, "Component" refreshes the component, step and parameter collections, while
            // "ComponentFolder" refreshes only the folder collection. Only the component and step
            // collections are passed addlHideFields.
            switch (entityType) {
                case "ComponentFolder":
                AlmIntegrationHelper.
                        UpdateUI_FieldsCollection(ComponentRulesetEntity, ComponentFolder_Fields);
                    break;
                case "Component":
                    AlmIntegrationHelper.
                        UpdateUI_FieldsCollection(ComponentRulesetEntity, Component_Fields, addlHideFields);
                    AlmIntegrationHelper.
                        UpdateUI_FieldsCollection(ComponentRulesetEntity, ComponentStep_Fields, addlHideFields);
                    AlmIntegrationHelper.
                        UpdateUI_FieldsCollection(ComponentRulesetEntity, ComponentParam_Fields);
                    break;
                case "ComponentStep":
                    AlmIntegrationHelper.
                        UpdateUI_FieldsCollection(ComponentRulesetEntity, Component_Fields, addlHideFields);
                    AlmIntegrationHelper.
                        UpdateUI_FieldsCollection(ComponentRulesetEntity, ComponentStep_Fields, addlHideFields);
                    break;
                case "ComponentParam":
                    AlmIntegrationHelper.
                        UpdateUI_FieldsCollection(ComponentRulesetEntity, Component_Fields, addlHideFields);
                    AlmIntegrationHelper.
                        UpdateUI_FieldsCollection(ComponentRulesetEntity, ComponentParam_Fields);
                    break;
                // An unknown entity type is only logged as a warning and nothing is refreshed.
                // Unlike GetFieldValue, it does not throw, so callers get no signal beyond the
                // log.
                default:
                    _logger.Warn("Invalid entity type for UpdateComponentFieldsCollections:" + entityType.LogParam());
                    break;
            }
        }

        /// <summary>
        /// Returns the value held for fieldName in the collection chosen by its prefix. The prefix
        /// match is case-sensitive, so "CS_NAME" is read from ComponentStep_Fields but "cs_NAME"
        /// falls through to the exception.
        /// </summary>
        public string GetFieldValue(string fieldName) {
            _logger.Trace($"GetFieldValue::fieldName({fieldName.LogParam()})");

            if (fieldName.StartsWith(("CO_"))) {
                return AlmIntegrationHelper.GetCollectionFieldValue(Component_Fields, fieldName, "");
            }
            else if (fieldName.StartsWith(("CS_"))) {
                return AlmIntegrationHelper.GetCollectionFieldValue(ComponentStep_Fields, fieldName, "");
            }
            else if (fieldName.StartsWith(("FP_"))) {
                return AlmIntegrationHelper.GetCollectionFieldValue(ComponentParam_Fields, fieldName, "");
            }
            else if (fieldName.StartsWith(("FC_"))) {
                return AlmIntegrationHelper.GetCollectionFieldValue(ComponentFolder_Fields, fieldName, "");
            }
            else {
                // Any other prefix is logged as an error with the exception and then rethrown, so
                // callers must pass one of the four known prefixes or handle ArgumentException.
                ArgumentException e = new ArgumentException($"Fieldname({fieldName}) is invalid.", nameof(fieldName));
                _logger.Error(e.Message, e);
                throw e;
            }
        }
        #endregion ALM UDF support


        #endregion      

        #endregion
    }
}
