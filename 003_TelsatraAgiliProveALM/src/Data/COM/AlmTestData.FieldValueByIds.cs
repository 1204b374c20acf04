/*
 * Reads one field value as a string from an ALM test or from one of its design steps,
 * configurations or parameters, choosing the record by the field name's prefix and reaching it
 * through the OTA connection's factory indexers. It also returns the path of the selected test
 * folder or test, using the shared selection state held in other parts of this class.
 */
using System;
using System.IO;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.Analyzer.Log;
using log4net;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmTestData : IAlmTestData, ISystemEntitySupportLockable
    {
        public string GetFieldValue(string fieldName, int testId, int? designStepId, int? configId, int? paramId)
        {
            _logger.Trace($"{nameof(GetFieldValue)}::{nameof(fieldName)}({fieldName.LogParam()})  {nameof(testId)}({testId.LogParam()})  {nameof(designStepId)}({designStepId.LogParam()})  {nameof(configId)}({configId.LogParam()})  {nameof(paramId)}({paramId.LogParam()})");

            Mercury.TD.Client.Ota.QC9.TestFactory testFactory = (dynamic) _almHelper.otaTDConn.TestFactory;
            // The test is looked up by ID through the factory indexer; a null result is turned
            // into a logged ArgumentException before the try block, so a missing test is the one
            // failure the caller sees as an exception.
            Mercury.TD.Client.Ota.QC9.Test test = (dynamic) testFactory[testId];

            if (test == null)
            {
                ArgumentException ex =
                    new ArgumentException($@"Unable to find test ID <{testId}>",
                        "testId");
                _logger.Error(ex.Message, ex);
                throw ex;
            }

            try
            {
                // Prefixes do not overlap: "TSC_" differs from "TS_" at its third character, so a
                // configuration field never matches the test branch.
                if (fieldName.StartsWith("TS_"))
                {
                    return (test[fieldName] != null) ? test[fieldName].ToString() : "";
                }
                else if (fieldName.StartsWith("DS_"))
                {
                    // Without a design step ID, control falls through to the empty-string return
                    // below.
                    if (designStepId.HasValue)
                    {
                        Mercury.TD.Client.Ota.QC9.DesignStepFactory designStepFactory =
                            (dynamic) test.DesignStepFactory;
                        Mercury.TD.Client.Ota.QC9.DesignStep designStep =
                            (dynamic) designStepFactory[designStepId];

                        return (designStep[fieldName] != null) ? designStep[fieldName].ToString() : "";
                    }

                }
                else if (fieldName.StartsWith("TSC_"))
                {
                    if (configId.HasValue)
                    {
                        Mercury.TD.Client.Ota.QC9.TestConfigFactory testConfigFactory =
                            (dynamic) test.TestConfigFactory;
                        Mercury.TD.Client.Ota.QC9.TestConfig testConfig =
                            (dynamic) testConfigFactory[configId];

                        return (testConfig[fieldName] != null) ? testConfig[fieldName].ToString() : "";
                    }
                }
                else if (fieldName.StartsWith("TP_"))
                {
                    if (paramId.HasValue)
                    {
                        // The parameter factory comes from casting the test to
                        // ISupportTestParameters rather than through a dynamic cast.
                        Mercury.TD.Client.Ota.QC9.TestParameterFactory testParameterFactory =
                            (Mercury.TD.Client.Ota.QC9.TestParameterFactory) ((Mercury.TD.Client.Ota.QC9.ISupportTestParameters) test).TestParameterFactory;
                        Mercury.TD.Client.Ota.QC9.TestParameter testParam =
                            (dynamic) testParameterFactory[paramId];

                        return (testParam[fieldName] != null) ? testParam[fieldName].ToString() : "";
                    }
                }

                // Reached for an unknown prefix or when the matching child ID is null.
                return "";
            }
            catch
            {
                // Any error while reading a child record or field yields an empty string instead
                // of an exception.
                return "";
            }
        }

        public string GetPath()
        {
            _logger.Trace($"GetPath::");

            string path = null;

            // A selected test folder takes priority over the selected test when the path is
            // chosen.
            if (IsEntitySelected("TestFolder"))
            {
                path = ((Mercury.TD.Client.Ota.QC9.ISysTreeNode2) otaTestFolder).Path;
            }
            else
            {
                path = otaTest.FullPath;
            }

            return path;
        }
    }
}
