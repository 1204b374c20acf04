/*
 * Reads one field from an ALM run and returns it as a string formatted against the given schema
 * field, choosing the source entity by the field name's prefix. Run and step fields come straight
 * from the current OTA run and step objects. Test set, test instance, test and test configuration
 * fields are fetched through factories on the helper's connection, keyed by IDs held on the
 * current run. Every returning path formats the raw value with `GetFieldStringRepresentation`, and
 * names with no matching prefix raise `ArgumentException`.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using System;
using Mercury.TD.Client.Ota.QC9;
using System.Diagnostics;
using log4net;
using Telsatra.Analyzer.Log;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmRunData : IAlmRunData, ISystemEntitySupportLockable
    {
        public string GetFieldValue(string fieldName, IALMSchemaField schemaField)
        {
           _logger.Trace("GetFieldValue::fieldName(" + fieldName.LogParam() + ")  schemaField(" + schemaField.LogParam() + ")");
            // Run fields need a saved run, because the value is read from `otaRun` by name.
            if (fieldName.StartsWith("RN_"))
            {
                if (this.isNewRun)
                {
                    throw new ArgumentException("GetFieldValue with schema field for " + fieldName + " is not valid on new item");
                }
                else
                {
                    object fieldValueObject = this.otaRun[fieldName];
                    return _almHelper.GetFieldStringRepresentation(fieldValueObject, schemaField);
                }
            }
            else if (fieldName.StartsWith("ST_"))
            {
                // Step fields are gated on `isNewStep`, not `isNewRun`, so a saved run with a new
                // step still fails here.
                if (this.isNewStep)
                {
                    throw new ArgumentException("GetFieldValue with schema field for " + fieldName + " is not valid on new item");
                }
                else
                {
                    object fieldValueObject = this.otaStep[fieldName];
                    return _almHelper.GetFieldStringRepresentation(fieldValueObject, schemaField);
                }
            }
            else if (fieldName.StartsWith("CY_"))
            {
                // Unlike the run and step branches, this one logs the error before throwing it.
                if (this.isNewRun)
                {
                    var error = new ArgumentException("GetFieldValue : Field name " + fieldName + " not supported for new run.", "fieldName");
                    _logger.Error(error.Message, error);
                    throw error;
                }
                this.verifyEntitySelected("Run");
                // The run's `TestSetID` is the key into the `TestSetFactory`, so a `CY_` field
                // always belongs to the test set that owns this run.
                String testSetID = otaRun.TestSetID.ToString();
                TestSetFactory cyFac = _almHelper.otaTDConn.TestSetFactory;
                TestSet cyObj = cyFac[testSetID];
                object fieldValueObject = cyObj[fieldName];
                return _almHelper.GetFieldStringRepresentation(fieldValueObject, schemaField);
            }
            else if (fieldName.StartsWith("TSC_") || fieldName.StartsWith("TC_") || (fieldName.StartsWith("TS_") && !fieldName.StartsWith("TSC_")))
            {
                if (this.isNewRun)
                {
                    var error = new ArgumentException("GetFieldValue : Field name " + fieldName + " not supported for new run.", "fieldName");
                    _logger.Error(error.Message, error);
                    throw error;
                }
                this.verifyEntitySelected("Run");
                // `TestInstanceID` selects the test-set test that this run executes, and the
                // branches below read from it or from objects it links to.
                String TSTestID = otaRun.TestInstanceID.ToString();
                TSTestFactory tsTestFac = _almHelper.otaTDConn.TSTestFactory;
                TSTest tsTestObj = tsTestFac[TSTestID];
                if (fieldName.StartsWith("TC_"))
                {
                    object fieldValueObject = tsTestObj[fieldName];
                    return _almHelper.GetFieldStringRepresentation(fieldValueObject, schemaField);
                }
                else if (fieldName.StartsWith("TS_"))
                {
                    // `TS_` fields are read from the test behind the instance, not from the
                    // instance itself.
                    Mercury.TD.Client.Ota.QC9.Test testObj = (Mercury.TD.Client.Ota.QC9.Test)tsTestObj.Test;
                    object fieldValueObject = testObj[fieldName];
                    return _almHelper.GetFieldStringRepresentation(fieldValueObject, schemaField);
                }
                else if (fieldName.StartsWith("TSC_"))
                {
                    // `dynamic` defers the indexer lookup to runtime, so a missing or wrong member
                    // fails only when this line runs.
                    dynamic tsConfig = tsTestObj.TestConfiguration;
                    var fieldValue = tsConfig[fieldName];
                    return _almHelper.GetFieldStringRepresentation(fieldValue, schemaField);
                }
            }
            // Only reached when no prefix matched, since the three inner branches cover every name
            // the outer condition accepts.
            var ex = new ArgumentException("GetFieldValue : Invalid field name " + fieldName, "fieldName");
            throw ex;
        }
    }
}
