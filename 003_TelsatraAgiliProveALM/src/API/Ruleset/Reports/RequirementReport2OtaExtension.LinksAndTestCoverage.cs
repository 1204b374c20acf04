/*
 * Writes the tests covering a requirement into a Word report and builds a label for the entity a
 * link was created from. GetLinkedByInfo tests the link's LinkedByEntity against seven entity
 * types through the Check helpers, in a fixed order, and formats that entity's ID and name.
 * DoTestCoverage reads the requirement's coverage list. For each covering test it writes a heading
 * and a two-column table of ID, name, type and configured extra fields, then calls AddDesSteps
 * and, when _doLastRun is set, DoLastRun. Extra fields are looked up in _TestSchema, and memo
 * fields go through AddMemoToTable, which reports how many rows it used.
 */
using System.Collections.Generic;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Models;
using Telsatra.AgiliProve.Core.API.Factories;
using Telsatra.AgiliProve.Core.API.Models.Ruleset;
using Telsatra.CoreReporting.Interfaces;
using Mercury.TD.Client.Ota.QC9;
using Link = Mercury.TD.Client.Ota.QC9.Link;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Reports
{
    partial class RequirementReport2OtaExtension : IDataExtension
    {
        /// <summary>
        /// The first matching check decides the label, and an empty string is returned when no type
        /// matches. For example, a link made from a step gives "Linked by Run Step: Run Id[7] Step
        /// Id[12] | name" for step 12 of run 7.
        /// </summary>
        private string GetLinkedByInfo(Link otaLink)
        {
            if (CheckReqBugLink(otaLink))
            {
                Req linkedRequirement = (Req)otaLink.LinkedByEntity;
                return string.Format("Linked by Req: {0}|{1}", linkedRequirement.ID.ToString(), linkedRequirement.Name);
            }
            else if (CheckTestBugLink(otaLink))
            {
                Test linkedTest = (Test)otaLink.LinkedByEntity;
                return string.Format("Linked by Test: {0}|{1}", linkedTest.ID.ToString(), linkedTest.Name);
            }
            else if (CheckTestSetBugLink(otaLink))
            {
                TestSet linkedTestSet = (TestSet)otaLink.LinkedByEntity;
                return string.Format("Linked by TestSet: {0}|{1}", linkedTestSet.ID.ToString(), linkedTestSet.Name);
            }
            else if (CheckRunBugLink(otaLink))
            {
                Run linkedRun = (Run)otaLink.LinkedByEntity;
                return string.Format("Linked by Run: {0}|{1}", linkedRun.ID.ToString(), linkedRun.Name);
            }
            else if (CheckStepBugLink(otaLink))
            {
                Step linkedStep = (Step)otaLink.LinkedByEntity;
                // A step's label also carries the ID of its parent run, read by casting the step's
                // Run property to Run.
                return string.Format("Linked by Run Step: Run Id[{0}] Step Id[{1}] | {2}", ((Run)linkedStep.Run).ID.ToString(), linkedStep.ID.ToString(), linkedStep.Name);
            }
            else if (CheckTestCyclBugLink(otaLink))
            {
                TSTest linkedTestInstance = (TSTest)otaLink.LinkedByEntity;
                return string.Format("Linked by Test Instance: {0}|{1}", linkedTestInstance.ID.ToString(), linkedTestInstance.Name);
            }
            else if (CheckBugBugLink(otaLink))
            {
                Bug linkedBug = (Bug)otaLink.LinkedByEntity;
                // Defects are labelled with their Summary instead of a Name.
                return string.Format("Linked by Defect: {0}|{1}", linkedBug.ID.ToString(), linkedBug.Summary);
            }
            else
                return "";
        }

        /// <summary>
        /// Each Check helper is a plain type test on LinkedByEntity, so a null entity makes every
        /// helper return false.
        /// </summary>
        internal static bool CheckReqBugLink(Link otaLink)
        {
            return (otaLink.LinkedByEntity is Req);
        }

        internal static bool CheckBugBugLink(Link otaLink)
        {
            return (otaLink.LinkedByEntity is Bug);
        }

        internal static bool CheckRunBugLink(Link otaLink)
        {
            return (otaLink.LinkedByEntity is Run);
        }

        internal static bool CheckStepBugLink(Link otaLink)
        {
            return (otaLink.LinkedByEntity is Step);
        }

        internal static bool CheckTestBugLink(Link otaLink)
        {
            return (otaLink.LinkedByEntity is Test);
        }

        internal static bool CheckTestCyclBugLink(Link otaLink)
        {
            return (otaLink.LinkedByEntity is TSTest);
        }

        internal static bool CheckTestSetBugLink(Link otaLink)
        {
            return (otaLink.LinkedByEntity is TestSet);
        }

        public void DoTestCoverage(IReport wordReport, ReqReportConfig reqReportConfig, Req otaReq)
        {
            List covList = ((IReq3)otaReq).GetCoverList(false);
            // When no test covers the requirement, nothing is written, not even the heading.
            if (covList.Count > 0)
            {
                wordReport.AddParagraph("Test Coverage", Format_Heading);

                ModelFactory<ALMSchemaField> mf = new ModelFactory<ALMSchemaField>();
                
                // The coverage list is indexed from 1, so the loop runs from 1 through Count
                // inclusive.
                for (int j = 1; j <= covList.Count; j++)
                {
                    Test otaTest = (Test)covList[j];
                    wordReport.AddParagraph(string.Format("Test Coverage [{0}] {1}", otaTest.ID, otaTest.Name), Format_Heading);

                    // row is the index of the next table row to write. After the three fixed rows
                    // it is 3, and the extra fields continue from there.
                    int row = 0;

                    ITable tbl = wordReport.CreateTable(1, 2, false, new List<float> { 2f, 3.5f });
                    tbl.GetCell(row, 0).SetText("Test ID");
                    tbl.GetCell(row, 0).Shading(shadeColor);
                    tbl.GetCell(row, 1).SetText(string.Format("{0}", otaTest.ID));
                    row++;

                    tbl.GetCell(row, 0).SetText("Name");
                    tbl.GetCell(row, 0).Shading(shadeColor);
                    tbl.GetCell(row, 1).SetText(otaTest.Name ?? "");
                    row++;

                    tbl.GetCell(row, 0).SetText("Type");
                    tbl.GetCell(row, 0).Shading(shadeColor);
                    tbl.GetCell(row, 1).SetText(otaTest.Type ?? "");
                    row++;

                    string path = "";

                    // The attachment path is only needed when extra fields are configured, because
                    // only memo fields in the loop below use it. For test 42 the prefix passed is
                    // "TEST_42_".
                    if (reqReportConfig.TestAddlFields.Count > 0)
                    {
                        path = (GetAttachPath((AttachmentFactory)otaTest.Attachments, @"TEST_" + otaTest.ID.ToString() + @"_"));
                    }

                    foreach (string fld in reqReportConfig.TestAddlFields)
                    {
                        var fieldName = fld.Trim();
                        var schemaField = GetSchemaField(this._TestSchema, fieldName);
                        // A field name that is not in the schema still gets a row with a
                        // placeholder value, so the misconfigured name shows up in the report.
                        if (schemaField == null)
                        {
                            tbl.GetCell(row, 0).SetText(fieldName);
                            tbl.GetCell(row, 0).Shading(shadeColor);
                            tbl.GetCell(row, 1).SetText("<< Unknown Field >>");
                            row++;
                        } else { 
                            var lbl = schemaField.ALMUserLabel;
                            var value = GetFieldValue(schemaField, otaTest);
                            if (schemaField.ALMType == Constants.TDFIELD_TYPE.TDTYPE_MEMO) { 
                                // AddMemoToTable returns the number of rows it filled, so row
                                // moves forward by that count and not by one.
                                row += AddMemoToTable(wordReport, tbl, lbl, value, row, true, path);
                            } else { 
                                tbl.GetCell(row, 0).SetText(lbl);
                                tbl.GetCell(row, 0).Shading(shadeColor);
                                tbl.GetCell(row, 1).SetText(value);
                                row++;
                            }
                        }
                    }

                    // The table is added to the body only after all its rows are filled, and an
                    // empty paragraph follows it as a separator.
                    wordReport.AddBodyTable(tbl);
                    wordReport.AddParagraph();

                    // Each test's steps, and its last run when enabled, are written right after
                    // that test's table and before the next test's heading.
                    AddDesSteps(wordReport, reqReportConfig, otaTest);

                    if (this._doLastRun)
                    {
                        DoLastRun(wordReport, reqReportConfig, otaTest);
                    }
                }
            }
        }
    }
}
