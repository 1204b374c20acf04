/*
 * Builds an ALM run query filter from a map of field names to filter text, and guards that an
 * entity of a given type is selected. Filters come from the run and test factories of the shared
 * _almHelper connection. A key such as "RUN-Test->TS_NAME" constrains TS_NAME on the linked test,
 * while a plain key constrains the run field directly.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Extensions;
using System;
using System.Collections.Generic;
using System.Reflection;

using Mercury.TD.Client.Ota.QC9;

using log4net;
using Telsatra.Analyzer.Log;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmRunData : IAlmRunData, ISystemEntitySupportLockable
    {
        #region VARIABILI PRIVATE
        private static ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);

        #endregion VARIABILI PRIVATE

        #region PRIVATE

        #region GET RUN
        private TDFilter GetTDFilter(Dictionary<string, string> FieldValues)
        {
            _logger.Trace($"GetTDFilter::FieldValues({FieldValues.LogParam()})");
            RunFactory runFactory = (RunFactory)_almHelper.otaTDConn.RunFactory;
            TestFactory testFactory = (TestFactory)_almHelper.otaTDConn.TestFactory;
            TDFilter runFilter = runFactory.Filter;
            TDFilter testFilter = testFactory.Filter;
            try
            {
                // Keys without "->" go straight to the run filter. Prefixed keys are split, and
                // only the "RUN-Test" prefix is applied, to the test filter.
                foreach (string fieldName in FieldValues.Keys)
                {
                    if (!fieldName.Contains("->"))
                    {
                        string textFilter = FieldValues[fieldName];
                        runFilter[fieldName] = FieldValues[fieldName];
                        continue;
                    }
                    string entityName = fieldName.GetTextBefore("->");
                    string justFieldName = fieldName.GetTextAfter("->");
                    string textFilter2 = FieldValues[fieldName];
                    switch (entityName)
                    {
                        case "RUN-Test":
                            testFilter[justFieldName] = textFilter2;
                            break;
                    }
                }
                runFilter.Order["RN_RUN_ID"] = 1;
                // The test filter is attached as a cross filter only when it holds fields, so runs
                // are not limited by an empty test condition.
                if (testFilter.Fields.Count > 0)
                {
                    runFilter.SetXFilter("RUN-Test", true, testFilter.Text);
                }
                return runFilter;
            }
            catch (Exception ex)
            {
                // Any failure while setting fields or the cross filter is rethrown as
                // AlmFilterException with only the original message.
                throw new AlmFilterException(ex.Message);
            }
        }
        #endregion GET RUN

        private void verifyEntitySelected(string entType)
        {
            _logger.Trace($"verifyEntitySelected::entType({entType.LogParam()})");
            // Throws ArgumentException naming entType when IsEntitySelected reports no selection
            // of that type.
            if (!IsEntitySelected(entType))
            {
                throw new ArgumentException("No " + entType.ToString() + " Selected", "entType");
            }
        }
        #endregion PRIVATE
    }
}
