/*
 * Returns one ALM field value as text, choosing the source object by the field name's prefix: TS_
 * for the test, DS_ for the design step, TSC_ for the test configuration, TP_ for the test
 * parameter and AL_ for the test folder. If that object is flagged as new, the one-argument
 * overload reads from VirtualFieldSupport, while the schema-aware overload throws. Both overloads
 * throw ArgumentException for any other prefix, and both depend on the new flags and OTA objects
 * held elsewhere in this partial class.
 */
using System;
using System.Data;
using Mercury.TD.Client.Ota.QC9;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using log4net;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using System.Linq.Expressions;
using Telsatra.Analyzer.Log;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmTestData : IAlmTestData, ISystemEntitySupportLockable
    {
        #region Data Management Utility Methods

        /// <summary>
        /// Get field value and we are expecting a string return
        /// </summary>
        public string GetFieldValue(string fieldName)
        {
            _logger.Trace("GetFieldValue::fieldName(" + fieldName.LogParam() + ")");

            // Prefix checks are case-sensitive. A name such as TSC_NAME does not match TS_ because
            // its third character is C, so it falls through to the TSC_ branch.
            if (fieldName.StartsWith("TS_"))
            {
                // When the test is flagged as new, its value comes from the virtual field store
                // instead of otaTest. The same choice repeats for each prefix below.
                if (isNewTest)
                {
                    return VirtualFieldSupport.GetFieldValue(fieldName);
                }
                else
                {
                    // The OTA field is indexed by name and turned into text by the helper with no
                    // schema type hint.
                    return _almHelper.GetFieldStringRepresentation(otaTest[fieldName]);
                }
            }
            else if (fieldName.StartsWith("DS_"))
            {
                if (isNewDesignStep)
                {
                    return VirtualFieldSupport.GetFieldValue(fieldName);
                }
                else
                {
                    return _almHelper.GetFieldStringRepresentation(otaDesignStep[fieldName]);
                }
            }
            else if (fieldName.StartsWith("TSC_"))
            {
                if (isNewTestConfig)
                {
                    return VirtualFieldSupport.GetFieldValue(fieldName);
                }
                else
                {
                    return _almHelper.GetFieldStringRepresentation(otaTestConfig[fieldName]);
                }
            }
            else if (fieldName.StartsWith("TP_"))
            {
                if (isNewTestParam)
                {
                    return VirtualFieldSupport.GetFieldValue(fieldName);
                }
                else
                {
                    return _almHelper.GetFieldStringRepresentation(otaTestParameter[fieldName]);
                }
            }
            else if (fieldName.StartsWith("AL_"))
            {
                if (isNewTestFolder)
                {
                    return VirtualFieldSupport.GetFieldValue(fieldName);
                }
                else
                {
                    return _almHelper.GetFieldStringRepresentation(otaTestFolder[fieldName]);
                }
            }
            else
            {
                // Names without one of the five prefixes end here, and the exception carries
                // fieldName as the parameter name.
                ArgumentException a = new ArgumentException("GetFieldValue : Invalid field name " + fieldName, "fieldName");
                throw a;
            }
        }

        /// <summary>
        /// Get field value given the schema as a parameter.
        /// </summary>
        public string GetFieldValue(string fieldName, IALMSchemaField schemaField)
        {
            // This overload uses the same prefix dispatch as the one above, but it passes
            // schemaField.ALMType to the helper so the text conversion can follow the field's
            // declared ALM type.
            _logger.Trace("GetFieldValue::fieldName(" + fieldName.LogParam() + ")  schemaField(" + schemaField.LogParam() + ")");
            if (fieldName.StartsWith("TS_"))
            {
                if (isNewTest)
                {
                    // Unlike the one-argument overload, this one has no virtual-store fallback.
                    // Callers must not request a schema-typed value for a new object, and each
                    // prefix below enforces this for its own object.
                    throw new ArgumentException("GetFieldValue with schema field for " + fieldName + " is not valid on new item");
                }
                return _almHelper.GetFieldStringRepresentation(otaTest[fieldName], schemaField.ALMType);
            }
            else if (fieldName.StartsWith("DS_"))
            {
                if (isNewDesignStep)
                {
                    throw new ArgumentException("GetFieldValue with schema field for " + fieldName + " is not valid on new item");
                }
                return _almHelper.GetFieldStringRepresentation(otaDesignStep[fieldName], schemaField.ALMType);
            }
            else if (fieldName.StartsWith("TSC_"))
            {
                if (isNewTestConfig)
                {
                    throw new ArgumentException("GetFieldValue with schema field for " + fieldName + " is not valid on new item");
                }
                return _almHelper.GetFieldStringRepresentation(otaTestConfig[fieldName], schemaField.ALMType);
            }
            else if (fieldName.StartsWith("TP_"))
            {
                if (isNewTestParam)
                {
                    throw new ArgumentException("GetFieldValue with schema field for " + fieldName + " is not valid on new item");
                }
                return _almHelper.GetFieldStringRepresentation(otaTestParameter[fieldName], schemaField.ALMType);
            }
            else if (fieldName.StartsWith("AL_"))
            {
                if (isNewTestFolder)
                {
                    throw new ArgumentException("GetFieldValue with schema field for " + fieldName + " is not valid on new item");
                }
                return _almHelper.GetFieldStringRepresentation(otaTestFolder[fieldName], schemaField.ALMType);
            }
            else
            {
                // Unknown prefixes are rejected before schemaField.ALMType is read.
                ArgumentException a = new ArgumentException("GetFieldValue : Invalid field name " + fieldName, "fieldName");
                throw a;
            }
        }
#endregion
    }
}
