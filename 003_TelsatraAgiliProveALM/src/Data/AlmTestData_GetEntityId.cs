/*
 * Reads data from the ALM connection about the entities this partial class currently has selected:
 * the test sets linked to the selected test configuration, the requirements covering the selected
 * test, the defect links of that test, and the IDs of selected sub-entities. The two field readers
 * return an outer dictionary keyed by entity ID, whose values map each requested field name to its
 * string form from _almHelper.GetFieldStringRepresentation. Every method here only reads the
 * selection fields (otaTest, otaTestConfig and the others). When the needed selection is missing,
 * a method throws, returns -1 or returns null.
 */
using System;
using System.Collections.Generic;
using Mercury.TD.Client.Ota.QC9;
using Telsatra.Analyzer.Log;

namespace Telsatra.AgiliProve.ALM.Data
{
    namespace COM
    {
        public partial class AlmTestData : IAlmTestData, Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset.ISystemEntitySupportLockable
        {
            /// <summary>
            /// Retrieve the "Test Set" entity fields matching the specified Test associated with the selected Test Configuration
            /// </summary>
            /// <param name="fieldName"></param>
            /// <returns></returns>
            [CLSCompliant(false)]
            public Dictionary<string, Dictionary<string, string>> GetContainingTestSetFields_ByConfig(List<string> fieldNames)
            {
                #region PreCondition(s)

                _logger.Trace("GetContainingTestSetFields_ByConfig::fieldNames(" + Log4NetExtensions.LogParam(fieldNames)+ ")");
                // Without a selected configuration there is no TSC_ID for the cross filter below,
                // so the call stops before any query is made.
                if (otaTestConfig == null)
                {
                    throw new System.ArgumentException("A test config entity has not currently been selected.");
                }

                #endregion

                Dictionary<string, Dictionary<string, string>> fieldNameTable = new Dictionary<string, Dictionary<string, string>>();

                try
                {
                    TestSetFactory testSetFactory = (TestSetFactory)_almHelper.otaTDConn.TestSetFactory;

                    TDFilter filter = testSetFactory.Filter;

                    // A test configuration filter limited to the selected configuration's ID is
                    // built only for its Text. That text is passed to SetXFilter so the test set
                    // list holds only test sets linked to that configuration.
                    ITDFilter2 tdFilter2 = (ITDFilter2)_almHelper.otaTDConn.TestConfigFactory.Filter;
                    tdFilter2["TSC_ID"] = otaTestConfig.ID.ToString();
                    filter.SetXFilter("TESTSET-test-config", true, tdFilter2.Text);

                    List testSetlist = filter.NewList();

                    // OTA lists are 1-based, so the loop runs from 1 to Count inclusive. No
                    // matching test sets gives an empty outer dictionary.
                    for (int jFR = 1; jFR <= testSetlist.Count; jFR++)
                    {
                        TestSet otaTestSet = (TestSet)testSetlist[jFR];
                        Dictionary<string, string> table = new Dictionary<string, string>();
                        foreach (string fN in fieldNames)
                        {
                            // Field values are passed to the formatter even when null, unlike
                            // GetCoveredRequirementFields. Dictionary.Add throws if fieldNames
                            // repeats a name.
                            table.Add(fN, _almHelper.GetFieldStringRepresentation(otaTestSet[fN]));
                        }

                        // Outer keys are test set IDs as strings, for example "12".
                        fieldNameTable.Add(otaTestSet.ID.ToString(), table);
                    }

                    return fieldNameTable;
                }
                catch (Exception)
                {
                    throw;
                }
            }

            /// <summary>
            /// Retrieve the "Coverage" entity fields for the currently selected test
            /// </summary>
            /// <param name="fieldName"></param>
            /// <returns></returns>
            [CLSCompliant(false)]
            public Dictionary<string, Dictionary<string, string>> GetCoveredRequirementFields(List<string> fieldNames)
            {
                #region PreCondition(s)

                _logger.Trace("GetCoveredRequirementFields::fieldNames(" + Log4NetExtensions.LogParam(fieldNames) + ")");
                if (otaTest == null)
                    throw new System.ArgumentException("There is not a currently selected test");

                #endregion

                Dictionary<string, Dictionary<string, string>> fieldNameTable = new Dictionary<string, Dictionary<string, string>>();

                try
                {
                    // The cover list holds the requirements covering the selected test, so the
                    // outer keys are requirement IDs.
                    List otaReqList = otaTest.GetCoverList();

                    for (int count = 1; count <= otaReqList.Count; count++)
                    {
                        Req otaReq = (Req)otaReqList[count];
                        Dictionary<string, string> table = new Dictionary<string, string>();
                        foreach (String fN in fieldNames)
                        {
                            // The field is read once so the null check and the formatting use the
                            // same value.
                            object fieldValue = otaReq[fN];
                            if (fieldValue != null)
                            {
                                table.Add(fN, _almHelper.GetFieldStringRepresentation(fieldValue));
                            }
                            else
                            {
                                // A null field becomes the literal "#NULL#". This means every
                                // requested name still gets an entry and the formatter never
                                // receives null.
                                table.Add(fN, "#NULL#");
                            }
                        }

                        fieldNameTable.Add(otaReq.ID.ToString(), table);
                    }
                }
                catch (Exception)
                {
                    throw;
                }

                return fieldNameTable;
            }

            /// <summary>
            /// Only "Test" is handled, and the match is case-sensitive. Any other entityType, or
            /// "Test" with no selected test, returns -1, so callers must treat negative results as
            /// "no count".
            /// </summary>
            public int GetDefectCount(string entityType)
            {
                #region PreCondition(s)

                _logger.Trace("GetDefectCount::entityType(" + Log4NetExtensions.LogParam(entityType) + ")");

                #endregion

                switch (entityType)
                {
                    case "Test":
                        if (otaTest != null)
                        {
                            // The selected test is cast to ILinkable to reach its bug link
                            // factory, and the count is taken from the list that factory builds.
                            ILinkFactory bugLinks = (ILinkFactory)((ILinkable)otaTest).BugLinkFactory;
                            List bugLink = bugLinks.NewList("[force_refresh]");
                            return bugLink.Count;
                        }
                        break;
                }

                return -1;
            }

            public string GetEntityId(String subEntityType)
            {
                #region PreCondition(s)

                _logger.Trace("GetEntityId::subEntityType(" + Log4NetExtensions.LogParam(subEntityType) + ")");

                #endregion

                // Matching is exact and case-sensitive. The design step case is spelled
                // "DesginStep", so callers must pass that exact string.
                switch (subEntityType)
                {
                    case "Test":
                        // "Test" returns this.Id directly, without checking that otaTest is
                        // selected.
                        return this.Id;

                    case "DesginStep":
                        if (otaDesignStep != null)
                            return otaDesignStep.ID.ToString();
                        break;

                    case "TestConfiguration":
                        if (otaTestConfig != null)
                            return otaTestConfig.ID.ToString();
                        break;

                    case "TestParam":
                        if (otaTestParameter != null)
                            return otaTestParameter.ID.ToString();
                        break;


                    case "TestFolder":
                        if (otaTestFolder != null)
                            return otaTestFolder.ID.ToString();
                        break;

                    // An unknown type throws. A known type whose entity is not selected breaks out
                    // of the switch and reaches the null return instead.
                    default:
                        System.ArgumentException ex = new ArgumentException("Invalid Entity Type : entType<" + subEntityType + ">", "entType");
                        throw ex;
                }

                // Only reached for a known sub-entity type with nothing selected, so null means
                // "none selected" rather than "bad type".
                return null;

            }


        }

    }
}
