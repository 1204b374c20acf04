/*
 * Reads one field of the current test set, test instance, test lab folder, linked test or test
 * configuration as a string, choosing the source by the field-name prefix. For entities flagged as
 * new, the value comes from VirtualFieldSupport instead of an OTA object. Otherwise the OTA object
 * is indexed by field name and the raw value is turned into text by
 * _almHelper.GetFieldStringRepresentation. CY_ASSIGN_RCYC is read through the TestSet schema and
 * the two-argument overload instead.
 */
using Mercury.TD.Client.Ota.QC9;
using System;
using System.Collections.Generic;
using System.Linq;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.Analyzer.Log;
using log4net;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmTestSetData : IAlmTestSetData, ISystemEntitySupportLockable
    {
        /// <summary>
        /// public string GetFieldValue
        /// Effettua il retrieve del campo</summary>
        public string GetFieldValue(string fieldName)
        {
            _logger.Trace("GetFieldValue::fieldName(" + Log4NetExtensions.LogParam(fieldName) + ")");

            // Prefixes are matched case-sensitively, so a lower-case "cy_..." name falls through
            // to the invalid-name error at the end.
            if (fieldName.StartsWith("CY_"))
            {
                if (isNewTestSet)
                {
                    return VirtualFieldSupport.GetFieldValue(fieldName);
                }
                else
                {
                    if (fieldName.Equals("CY_ASSIGN_RCYC"))
                    {
                        List<IALMSchemaField> schema = GetSchema("TestSet");
                        // If the schema has no entry with this name, FirstOrDefault yields null
                        // and that null is passed to the overload.
                        IALMSchemaField field = schema.FirstOrDefault(o => o.ALMFldName.Equals(fieldName));
                        return GetFieldValue(fieldName, field);
                    }
                    else
                    {
                        dynamic rawvalue = otaTestSet[fieldName];
                        return _almHelper.GetFieldStringRepresentation(rawvalue);
                    }
                }
            }
            else if (fieldName.StartsWith("TC_"))
            {
                if (isNewTSTest)
                {
                    return VirtualFieldSupport.GetFieldValue(fieldName);
                }
                else
                {
                    dynamic rawvalue = otaTSTest[fieldName];
                    return _almHelper.GetFieldStringRepresentation(rawvalue);
                }
            }
            else if (fieldName.StartsWith("CF_"))
            {
                if (isNewTestLabFolder)
                {
                    return VirtualFieldSupport.GetFieldValue(fieldName);
                }
                else if (otaTestLabFolder.ID == -2)
                {                
                    if (fieldName.Equals("CF_ITEM_ID"))
                        return otaTestLabFolder.ID.ToString();
                    else if (fieldName.Equals("CF_ITEM_NAME"))
                        return "Unattached";
                    else
                        return "";
                }
                else
                {
                    dynamic rawvalue = otaTestLabFolder[fieldName];
                    return _almHelper.GetFieldStringRepresentation(rawvalue);
                }
            }
            else
            {
                if (fieldName.StartsWith("TS_") || fieldName.StartsWith("TSC_"))
                {
                    // New test instances are rejected for TS_ and TSC_ fields before any OTA
                    // access, and this error is logged before it is thrown.
                    if (isNewTSTest)
                    {
                        ArgumentException ex = new ArgumentException($"GetFieldValue : Field name {fieldName} not supported for new test instances.", "fieldName");
                        _logger.Error(ex.Message, ex);
                        throw ex;
                    }
                    // Runs before otaTSTest is dereferenced for its Test or TestConfiguration.
                    verifyEntitySelected("TSTest");
                    if (fieldName.StartsWith("TS_"))
                    {
                        // The explicit cast throws InvalidCastException if the linked object is
                        // not a Test.
                        Test t = (Test)otaTSTest.Test;
                        dynamic rawvalue = t[fieldName];
                        return _almHelper.GetFieldStringRepresentation(rawvalue);
                    }
                    if (fieldName.StartsWith("TSC_"))
                    {
                        TestConfig c = (TestConfig)otaTSTest.TestConfiguration;
                        dynamic rawvalue = c[fieldName];
                        return _almHelper.GetFieldStringRepresentation(rawvalue);
                    }
                }
                // Reached for any unknown prefix; unlike the new-instance error, this one is
                // thrown without being logged.
                ArgumentException e = new ArgumentException($"GetFieldValue : Invalid field name {fieldName}", "fieldName");
                throw e;
            }
        }
    }
}
