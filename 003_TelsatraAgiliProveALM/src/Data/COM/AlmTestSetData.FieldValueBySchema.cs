/*
 * Reads one named field as a string, picking the source object by the field name's prefix: the
 * test set, its test instance, the test lab folder, or the test and test configuration linked to
 * the instance. Each value goes through the helper together with the schema field to become a
 * string. Each prefix branch throws ArgumentException when its source item is still new, and so
 * does any name matching no prefix.
 */
using System;
using System.Windows.Forms;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Mercury.TD.Client.Ota.QC9;
using Telsatra.Analyzer.Log;
using log4net;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmTestSetData : IAlmTestSetData, ISystemEntitySupportLockable {
        public string GetFieldValue(string fieldName, IALMSchemaField schemaField)
        {
            _logger.Trace("GetFieldValue::fieldName(" + fieldName.LogParam() + ")  schemaField(" + schemaField.LogParam() + ")");

            // CY_ fields read the test set itself, while TC_ fields read the test instance within
            // it.
            if (fieldName.StartsWith("CY_")) {
                if (isNewTestSet) {
                    throw new ArgumentException("GetFieldValue with schema field for " + fieldName + " is not valid on new item");
                }

                dynamic obj = otaTestSet[fieldName];
                return _almHelper.GetFieldStringRepresentation(obj, schemaField);
            }
            if (fieldName.StartsWith("TC_")) {
                if (isNewTSTest) {
                    throw new ArgumentException("GetFieldValue with schema field for " + fieldName + " is not valid on new item");
                }
                dynamic obj = otaTSTest[fieldName];

                return _almHelper.GetFieldStringRepresentation(obj, schemaField);
            }
            if (fieldName.StartsWith("CF_")) {
                if (isNewTestLabFolder) {
                    throw new ArgumentException("GetFieldValue with schema field for " + fieldName + " is not valid on new item");
                }

                // The parent folder for the test set is Unattached
                if (otaTestLabFolder.ID == -2) {
                    // Only the ID and name are produced for this folder; every other CF_ field
                    // returns an empty string without touching the folder object.
                    if (fieldName.Equals("CF_ITEM_ID"))
                        return otaTestLabFolder.ID.ToString();
                    else if (fieldName.Equals("CF_ITEM_NAME"))
                        return "Unattached";

                    return "";
                }
                else {
                    dynamic obj = otaTestLabFolder[fieldName];
                    return _almHelper.GetFieldStringRepresentation(obj, schemaField);
                }
            }

            // Unlike the other branches, this one logs the error before throwing, then calls
            // verifyEntitySelected for TSTest before reaching through the instance.
            if (fieldName.StartsWith("TS_") || fieldName.StartsWith("TSC_"))
            {
                if (isNewTSTest)
                {
                    ArgumentException exn = new ArgumentException("GetFieldValue : Field name " + fieldName + " not supported for new test instances.", "fieldName");
                    _logger.Error(exn.Message, exn);
                    throw exn;
                }

                verifyEntitySelected("TSTest");

                // A name such as TSC_NAME fails this check because its third character is C, so it
                // falls through to the test configuration branch.
                if (fieldName.StartsWith("TS_")) {
                    Test test = (Test)otaTSTest.Test;
                    dynamic obj = test[fieldName];
                    return _almHelper.GetFieldStringRepresentation(obj, schemaField);
                }
                if (fieldName.StartsWith("TSC_")) {
                    TestConfig testConfig = (TestConfig)otaTSTest.TestConfiguration;
                    dynamic obj = testConfig[fieldName];
                    return _almHelper.GetFieldStringRepresentation(obj, schemaField);
                }
            }

            // Any other prefix ends here, and this error is thrown without being logged.
            ArgumentException ex = new ArgumentException("GetFieldValue : Invalid field name " + fieldName, "fieldName");
            throw ex;

        }
    }
}
