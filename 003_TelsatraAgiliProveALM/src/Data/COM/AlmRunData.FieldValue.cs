/*
 * Reads one field value for the current run, choosing the owning ALM object by the field name's
 * prefix: the run, its step, its test set, its test instance, the test behind that instance, or
 * the instance's test configuration. When the run or step is still new, run and step fields come
 * from VirtualFieldSupport, while test-set and test-instance fields are rejected. Existing objects
 * are read through the OTA connection, and the raw value is turned into text by
 * _almHelper.GetFieldStringRepresentation. A name that matches no prefix throws ArgumentException.
 */
using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.Data;
using Telsatra.AgiliProve.ALM.Data.COM;
using log4net;
using Mercury.TD.Client.Ota.QC9;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmRunData : IAlmRunData, ISystemEntitySupportLockable
    {
        #region implement IAlmRunData

        public string GetFieldValue(string fieldName)
        {
            _logger.Trace("GetFieldValue::fieldName(" + fieldName.LogParam() + ")");
            // Prefix matching is case-sensitive, so "rn_status" matches nothing and ends in the
            // invalid-name exception.
            if (fieldName.StartsWith("RN_"))
            {
                // A new run has no OTA record yet, so its values are served from the virtual field
                // store.
                if (isNewRun)
                {
                    return VirtualFieldSupport.GetFieldValue(fieldName);
                }
                else
                {
                    // RN_ASSIGN_RCYC goes through the Run schema entry and the two-argument
                    // overload instead of the raw OTA value; if no schema field has that name,
                    // FirstOrDefault passes null on.
                    if (fieldName.Equals("RN_ASSIGN_RCYC"))
                    {
                        List<IALMSchemaField> schema = GetSchema("Run");
                        IALMSchemaField almSchemaField = schema.FirstOrDefault(o => o.ALMFldName.Equals(fieldName));
                        return GetFieldValue(fieldName, almSchemaField);
                    }
                    else
                    {
                        dynamic fields = otaRun[fieldName];
                        return _almHelper.GetFieldStringRepresentation(fields);
                    }
                }
            }
            else if (fieldName.StartsWith("ST_"))
            {
                // Step fields depend on isNewStep alone, so an existing run may still have a new
                // step.
                if (isNewStep)
                {
                    return VirtualFieldSupport.GetFieldValue(fieldName);
                }
                else
                {
                    dynamic fields = otaStep[fieldName];
                    return _almHelper.GetFieldStringRepresentation(fields);
                }
            }
            else if (fieldName.StartsWith("CY_"))
            {
                // A new run has no test set ID to follow, so cycle fields cannot be resolved.
                if (isNewRun)
                {
                    ArgumentException argex = new ArgumentException("GetFieldValue : Field name " + fieldName + " not supported for new run.", "fieldName");
                    _logger.Error(argex.Message, argex);
                    throw argex;
                }
                // The run must be selected before otaRun is dereferenced for its TestSetID.
                this.verifyEntitySelected("Run");
                string slctTestSetId = otaRun.TestSetID.ToString();
                TestSetFactory tsFactory = _almHelper.otaTDConn.TestSetFactory;
                // The test set is fetched from the factory by the run's TestSetID turned into a
                // string.
                TestSet testSet = tsFactory[slctTestSetId];
                dynamic fields = testSet[fieldName];
                return _almHelper.GetFieldStringRepresentation(fields);
            }
            else if (fieldName.StartsWith("TC_") || fieldName.StartsWith("TS_") || fieldName.StartsWith("TSC_"))
            {
                // the field to be retrieved belongs to the TestInstance
                if (isNewRun)
                {
                    ArgumentException argex = new ArgumentException("GetFieldValue : Field name " + fieldName + " not supported for new run.", "fieldName");
                    _logger.Error(argex.Message, argex);
                    throw argex;
                }

                // Same selection check as the cycle branch; otaRun.TestInstanceID is needed next.
                this.verifyEntitySelected("Run");

                //retrieve the test instancfe id the run is associated with
                string slctTestInstanceID = otaRun.TestInstanceID.ToString();
                TSTestFactory testFact = _almHelper.otaTDConn.TSTestFactory;
                TSTest testInstance = testFact[slctTestInstanceID];
                if (fieldName.StartsWith("TC_"))
                {
                    // TC_ fields are read from the test instance itself.
                    dynamic fields = testInstance[fieldName];
                    return _almHelper.GetFieldStringRepresentation(fields);
                }
                if (fieldName.StartsWith("TS_"))
                {
                    // TS_ fields belong to the test that the instance is based on.
                    Test test = (Test)testInstance.Test;
                    dynamic fields = test[fieldName];
                    return _almHelper.GetFieldStringRepresentation(fields);
                }
                if (fieldName.StartsWith("TSC_"))
                {
                    // The configuration is reached dynamically, so a missing member fails only at
                    // run time.
                    dynamic testConfiguration = testInstance.TestConfiguration;
                    dynamic fields = testConfiguration[fieldName];
                    return _almHelper.GetFieldStringRepresentation(fields);
                }
            }

            // At this point the field name doesn't start proper
            ArgumentException aex = new System.ArgumentException("GetFieldValue : Invalid field name " + fieldName, "fieldName");
            // Only reached when no prefix matched, since each instance sub-branch returns; unlike
            // the new-run errors, this one is not logged.
            throw aex;
        }

        #endregion implement IAlmRunData

    }
}
