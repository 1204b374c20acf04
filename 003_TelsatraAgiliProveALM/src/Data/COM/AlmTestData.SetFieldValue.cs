/*
 * Writes one named field value onto whichever ALM entity the field's prefix names: test, design
 * step, test configuration, test parameter or test folder. For each entity, a value for a new,
 * unsaved entity goes into VirtualFieldSupport. For an existing entity, the value goes into
 * VirtualFieldSupport when that store holds the same entity, matched by its ID field. Otherwise it
 * is written straight onto the OTA object's indexer. Any other prefix is logged as an error and
 * rejected with an ArgumentException.
 */
using log4net;
using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using System;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    /// <summary>
    /// COM Implementation of IAlmTestData
    /// </summary>
    public partial class AlmTestData : IAlmTestData
    {

        #region IVirtualFieldSupport Members

        /// <summary>
        /// Routes by prefix only, so the text after the prefix is passed through unchanged as the
        /// field name.
        /// </summary>
        public void SetFieldValue(string fieldName, string value)
        {
            _logger.Trace("SetFieldValue::fieldName(" + fieldName.LogParam() + ")  value(" + value.LogParam() +  ")");
            // Prefix checks are case-sensitive, so "ts_name" falls through to the exception.
            // "TSC_NAME" does not match "TS_", because its third character is 'C', so it reaches
            // the TSC_ branch.
            if (fieldName.StartsWith("TS_"))
            {
                // A new test has no OTA object to write to yet, so the value is held in the
                // virtual field store.
                if (isNewTest)
                {
                    VirtualFieldSupport.SetFieldValue(fieldName, value);
                }
                else
                {
                    verifyEntitySelected("Test");
                    // The store is used only when it is present and its TS_TEST_ID text equals the
                    // selected test's ID, for example "42" equals "42". This keeps the value from
                    // landing in a store that belongs to another test.
                    if (VirtualFieldSupport != null && otaTest.ID.ToString().Equals(VirtualFieldSupport.GetFieldValue("TS_TEST_ID")))
                    {
                        VirtualFieldSupport.SetFieldValue(fieldName, value);
                    }
                    else
                    {
                        // If no matching store holds the test, the value is written directly to
                        // the existing OTA test.
                        otaTest[fieldName] = value;
                    }
                }
            }
            else if (fieldName.StartsWith("DS_"))
            {
                if (isNewDesignStep)
                {
                    VirtualFieldSupport.SetFieldValue(fieldName, value);
                }
                else
                {
                    verifyEntitySelected("Test");
                    // The same ID check as for tests, keyed on DS_ID.
                    if (VirtualFieldSupport != null && otaDesignStep.ID.ToString().Equals(VirtualFieldSupport.GetFieldValue("DS_ID")))
                    {
                        VirtualFieldSupport.SetFieldValue(fieldName, value);
                    }
                    else
                    {
                        otaDesignStep[fieldName] = value;
                    }
                }
            }
            else if (fieldName.StartsWith("TSC_"))
            {
                if (isNewTestConfig)
                {
                    VirtualFieldSupport.SetFieldValue(fieldName, value);
                }
                else
                {
                    verifyEntitySelected("TestConfiguration");
                    if (VirtualFieldSupport != null && otaTestConfig.ID.ToString().Equals(VirtualFieldSupport.GetFieldValue("TSC_ID")))
                    {
                        VirtualFieldSupport.SetFieldValue(fieldName, value);
                    }
                    else
                    {
                        otaTestConfig[fieldName] = value;
                    }
                }
            }
            else if (fieldName.StartsWith("TP_"))
            {
                if (isNewTestParam)
                {
                    VirtualFieldSupport.SetFieldValue(fieldName, value);
                }
                else
                {
                    verifyEntitySelected("TestParam");
                    // The same ID check, keyed on TP_ID for the selected test parameter.
                    if (VirtualFieldSupport != null && otaTestParameter.ID.ToString().Equals(VirtualFieldSupport.GetFieldValue("TP_ID")))
                    {
                        VirtualFieldSupport.SetFieldValue(fieldName, value);
                    }
                    else
                    {
                        otaTestParameter[fieldName] = value;
                    }
                }
            }
            else if (fieldName.StartsWith("AL_"))
            {
                if (isNewTestFolder)
                {
                    VirtualFieldSupport.SetFieldValue(fieldName, value);
                }
                else
                {
                    verifyEntitySelected("TestFolder");
                    // Folders are matched on AL_ITEM_ID rather than an AL_ID field.
                    if (VirtualFieldSupport != null && otaTestFolder.ID.ToString().Equals(VirtualFieldSupport.GetFieldValue("AL_ITEM_ID")))
                    {
                        VirtualFieldSupport.SetFieldValue(fieldName, value);
                    }
                    else
                    {
                        otaTestFolder[fieldName] = value;
                    }
                }
            }
            else
            {
                // The error is logged before it is thrown, so the rejected field name is recorded
                // even if a caller catches the exception.
                var ex = new ArgumentException("SetFieldValue : Invalid field name " + fieldName, "fieldName");
                _logger.Error(ex.Message, ex);
                throw ex;
            }

        }
        #endregion IVirtualFieldSupport Members
    }
}
