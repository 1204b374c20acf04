/*
 * Reads and writes test set fields by name, using the name's prefix to pick the field collection:
 * CY_ goes to TestSet_Fields, TC_ to TSTest_Fields and CF_ to TestLabFolder_Fields. Both methods
 * use the same prefix table, and a name with any other prefix is logged and rejected with an
 * ArgumentException.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service;
using Telsatra.Analyzer.Log;
using System;

namespace Telsatra.AgiliProve.ALM.Integration.Service
{
    partial class EntTestSet : IEntTestSet, IVirtualFieldSupport
    {
        public string GetFieldValue(string fieldName)
        {
            _logger.Trace("GetFieldValue::fieldName(" + fieldName.LogParam() + ")");
            // The prefix check is case-sensitive, so "CY_STATUS" goes to TestSet_Fields while
            // "cy_status" falls through to the exception. No prefix starts another, so the order
            // of the checks does not change the result.
            if (fieldName.StartsWith("CY_")) 
            {
                // Use TestSet_Fields collection to get field value.
                return AlmIntegrationHelper.GetCollectionFieldValue(TestSet_Fields, fieldName, "");
            }
            else if (fieldName.StartsWith("TC_"))
            {
                // Use TSTest_Fields collection to get field value.
                return AlmIntegrationHelper.GetCollectionFieldValue(TSTest_Fields, fieldName, "");
            }
            else if (fieldName.StartsWith("CF_"))
            {
                // Use TestLabFolder_Fields collection to get field value.
                return AlmIntegrationHelper.GetCollectionFieldValue(TestLabFolder_Fields, fieldName, "");
            }

            // Reached only when no prefix matched. The error is logged before the throw, and its
            // parameter name is "fieldName".
            var e = new ArgumentException("Fieldname(" + fieldName + ") is invalid.", "fieldName");
            _logger.Error(e.Message, e);
            throw e;

        }

        /// <summary>
        /// Keep these prefixes in step with GetFieldValue, so that a field written here is read
        /// back from the same collection.
        /// </summary>
        public void SetFieldValue(string fieldName, string fieldValue)
        {
            _logger.Trace("SetFieldValue::fieldName(" + fieldName.LogParam() + ")  fieldValue(" + fieldValue.LogParam() + ")");
            if (fieldName.StartsWith("CY_"))
            {
                // Use TestSet_Fields collection to set field value.
                AlmIntegrationHelper.SetCollectionFieldValue(TestSet_Fields, fieldName, fieldValue);
            }
            else if (fieldName.StartsWith("TC_"))
            {
                // Use TSTest_Fields collection to set field value.
                AlmIntegrationHelper.SetCollectionFieldValue(TSTest_Fields, fieldName, fieldValue);
            }
            else if (fieldName.StartsWith("CF_"))
            {
                // Use TestLabFolder_Fields collection to set field value.
                AlmIntegrationHelper.SetCollectionFieldValue(TestLabFolder_Fields, fieldName, fieldValue);
            }
            else
            {
                // Same error path as in GetFieldValue, and it runs before any collection is
                // touched.
                var e = new ArgumentException("Fieldname(" + fieldName + ") is invalid.", "fieldName");
                _logger.Error(e.Message, e);
                throw e;
            }
        }
    }
}
