/*
 * Reads one field value as a string for a component, component step, component parameter or
 * component folder, choosing the target from the prefix of the field name. Items flagged as new
 * are served from VirtualFieldSupport. Existing items are served by indexing the matching OTA
 * object and converting the result through _almHelper. The two overloads share this dispatch, but
 * only the second passes schema information to the conversion, and it works only on existing
 * items.
 */
using System;
using Telsatra.Analyzer.Log;

using log4net;
using Mercury.TD.Client.Ota.QC9;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;

namespace Telsatra.AgiliProve.ALM.Data.COM {
    public partial class AlmComponentData : IAlmComponentData, ISystemEntitySupportLockable {

        #region Public implementation
        /// <summary>
        /// Dispatches on the prefix, for example "CO_NAME" goes to the component and "FC_NAME" to
        /// the folder. Each prefix checks its own new-item flag, so a new step can sit under an
        /// existing component.
        /// </summary>
        public string GetFieldValue(string fieldName) {

            // The try makes sure any failure is logged before it propagates: a bad prefix, a null
            // name or an indexer rejecting an unknown column.
            try {
                _logger.Trace($"GetFieldValue::fieldName({fieldName.LogParam()})");

                if (fieldName.StartsWith("CO_")) {
                    // A new component has no OTA object behind it yet, so its values come from the
                    // virtual field store instead.
                    if (isNewComponent) {
                        return VirtualFieldSupport.GetFieldValue(fieldName);
                    } else {
                        // Component
                        // Verifico se il nome del campo è valido
                        dynamic fieldVal = otaComponent[fieldName];

                        // The indexer result is dynamic, so its type is only known at run time,
                        // and the helper turns it into its string form.
                        return _almHelper.GetFieldStringRepresentation(fieldVal);
                    }
                } else if (fieldName.StartsWith("CS_")) {
                    if (isNewComponentStep) {
                        return VirtualFieldSupport.GetFieldValue(fieldName);
                    } else {
                        // Step
                        // Verifico se il nome del campo è valido
                        dynamic fieldVal = otaComponentStep[fieldName];

                        return _almHelper.GetFieldStringRepresentation(fieldVal);

                    }

                } else if (fieldName.StartsWith("FP_")) {
                    if (isNewComponentParam) {

                        return VirtualFieldSupport.GetFieldValue(fieldName);
                    } else {
                        // Param
                        // Verifico se il nome del campo è valido
                        dynamic fieldVal = otaComponentParam[fieldName];

                        return _almHelper.GetFieldStringRepresentation(fieldVal);
                    }

                } else if (fieldName.StartsWith("FC_")) {
                    if (isNewComponentFolder) {
                        return VirtualFieldSupport.GetFieldValue(fieldName);
                    } else {
                        // Folder
                        // Verifico se il nome del campo è valido

                        dynamic fieldVal = otaComponentFolder[fieldName];

                        return _almHelper.GetFieldStringRepresentation(fieldVal);
                    }
                } else {
                    // Any other prefix ends here. Because StartsWith is case-sensitive, a
                    // lowercase "co_" also ends here.
                    ArgumentException ae;

                    ae = new ArgumentException($"GetFieldValue : Invalid field name {fieldName}", "fieldName");
                    throw ae;
                }
            } catch (Exception ex) {
                _logger.Error(ex);
                // A bare throw keeps the original stack trace after the error has been logged.
                throw;
            }

        }

        /// <summary>
        /// Same prefix dispatch as the overload above, but the schema field is handed to the helper
        /// for formatting. Unlike the first overload there is no try/catch, so failures propagate
        /// without being logged here.
        /// </summary>
        public string GetFieldValue(string fieldName, IALMSchemaField schemaField) {
            _logger.Trace($"GetFieldValue::fieldName({fieldName.LogParam()})"
                    + $"  schemaField({schemaField.LogParam()})");
            if (fieldName.StartsWith("CO_")) {
                if (isNewComponent) {
                    // This overload has no virtual-field fallback, so a new item cannot be read
                    // through it and is rejected.
                    throw new ArgumentException($"GetFieldValue with schema field for {fieldName} is not valid on new item");
                }
                // Component
                // Verifico se il nome del campo è valido
                dynamic fieldVal = otaComponent[fieldName];

                return _almHelper.GetFieldStringRepresentation(fieldVal, schemaField);
            } else if (fieldName.StartsWith("CS_")) {
                if (isNewComponentStep) {
                    throw new ArgumentException($"GetFieldValue with schema field for {fieldName} is not valid on new item");
                }
                // Step
                // Verifico se il nome del campo è valido
                dynamic fieldVal = otaComponentStep[fieldName];

                return _almHelper.GetFieldStringRepresentation(fieldVal, schemaField);

            } else if (fieldName.StartsWith("FP_")) {
                if (isNewComponentParam) {
                    throw new ArgumentException($"GetFieldValue with schema field for {fieldName} is not valid on new item");
                }
                // Param
                // Verifico se il nome del campo è valido
                dynamic fieldVal = otaComponentParam[fieldName];

                return _almHelper.GetFieldStringRepresentation(fieldVal, schemaField);
            } else if (fieldName.StartsWith("FC_")) {
                if (isNewComponentFolder) {
                    throw new ArgumentException($"GetFieldValue with schema field for {fieldName} is not valid on new item");
                }
                // Folder
                // Verifico se il nome del campo è valido
                dynamic fieldVal = otaComponentFolder[fieldName];

                return _almHelper.GetFieldStringRepresentation(fieldVal, schemaField);

            } else {
                // An unrecognized prefix gives the same ArgumentException as the overload without
                // a schema field.
                ArgumentException ae;

                ae = new ArgumentException($"GetFieldValue : Invalid field name {fieldName}", "fieldName");
                throw ae;
            }
        }

        #endregion
    }

}
