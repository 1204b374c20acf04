/*
 * Writes the part of a requirement report that describes a test's most recent run. A test with no
 * run gets only a "No Runs" heading. Otherwise the run's test set and test instance are looked up
 * through factories on the class's ALM connection. A two-column table is filled with fixed rows,
 * then with the run fields named in the report configuration. The table is then added to the
 * report, followed by the run's steps.
 */
using System;
using System.Collections.Generic;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Models.Ruleset;
using Telsatra.CoreReporting.Interfaces;
using Newtonsoft.Json.Linq;
using Mercury.TD.Client.Ota.QC9;
using Telsatra.AgiliProve.Core.API.Models;
using Telsatra.AgiliProve.ALM.API.Models;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Extensions;
using Newtonsoft.Json;
using Telsatra.AgiliProve.Core.API.Factories;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Reports
{
    internal partial class RequirementReport2OtaExtension : IDataExtension
    {
        #region DoLastRun
        /// <summary>
        /// Run values are read by ALM column name (RN_TESTER_NAME, RN_STATUS and so on), and ?? ""
        /// turns absent values into empty cells.
        /// </summary>
        public void DoLastRun(IReport wordReport, ReqReportConfig reqReportConfig, Test otaTest)
        {
            if (otaTest.LastRun == null)
            {
                wordReport.AddParagraph("No Runs", Format_Heading);
            }
            else
            {
                ModelFactory<ALMSchemaField> schFieldFactory = new ModelFactory<ALMSchemaField>();

                Run lastRun = otaTest.LastRun;

                TestSetFactory otaTSetFact = otaTDConn.TestSetFactory;
                TestSet otaTestSet = otaTSetFact[lastRun.TestSetID];
                TSTestFactory otaRunsFact = otaTDConn.TSTestFactory;

                wordReport.AddParagraph(string.Format("Last Run : {0} : {1}", lastRun.ID.ToString(), lastRun.Name), Format_Heading);
                // The two columns have equal width. Single values span both columns, while paired
                // values sit side by side.
                ITable tbl = wordReport.CreateTable(5, 2, false, new List<float>() { 3f, 3f });

                // i is the next row to write, and every block below advances it. The fixed rows
                // use indices 0 to 9, so the first configured field lands at row 10.
                int i = 0;
                tbl.GetCell(i, 0).SetText("Test Set Name");
                // Header rows are shaded and merged across both columns. The value row under each
                // of the first three headers is merged the same way.
                tbl.GetRow(i).Shading(shadeColor).CellColSpan(0, 2);
                i++;
                tbl.GetCell(i, 0).SetText(string.Format("{0} : {1}", otaTestSet.ID.ToString(), otaTestSet.Name));
                tbl.GetRow(i).CellColSpan(0, 2);
                i++;
                tbl.GetCell(i, 0).SetText("Test Instance Name");
                tbl.GetRow(i).Shading(shadeColor).CellColSpan(0, 2);
                i++;

                TSTest otaTSTest = otaRunsFact[lastRun.TestInstanceID];
                tbl.GetCell(i, 0).SetText(otaTSTest.Name ?? "");
                tbl.GetRow(i).CellColSpan(0, 2);
                i++;
                tbl.GetCell(i, 0).SetText("Run Name");
                tbl.GetRow(i).Shading(shadeColor).CellColSpan(0, 2);
                i++;
                tbl.GetCell(i, 0).SetText(lastRun.Name);
                tbl.GetRow(i).CellColSpan(0, 2);
                i++;
                // From here, two labels share one shaded row and their values fill the row
                // beneath, e.g. Run Id and Tester at row 6, their values at row 7.
                tbl.GetCell(i, 0).SetText("Run Id");
                tbl.GetCell(i, 1).SetText("Tester");
                tbl.GetRow(i).Shading(shadeColor);

                i++;
                tbl.GetCell(i, 0).SetText(lastRun.ID.ToString());
                tbl.GetCell(i, 1).SetText(lastRun["RN_TESTER_NAME"]?.ToString() ?? "");
                i++;
                tbl.GetCell(i, 0).SetText("Execution Date/Time");
                tbl.GetCell(i, 1).SetText("Execution Status");
                tbl.GetRow(i).Shading(shadeColor);
                i++;

                string datestr = lastRun["RN_EXECUTION_DATE"]?.ToString() ?? "";
                // The date is cut with GetTextBefore at a space and joined to the separate time
                // column by " : ".
                tbl.GetCell(i, 0).SetText((datestr.GetTextBefore(" ") + " : " + lastRun["RN_EXECUTION_TIME"]?.ToString()) ?? "");
                tbl.GetCell(i, 1).SetText(lastRun["RN_STATUS"]?.ToString() ?? "");
                i++;

                // The attachments are gathered once, with a "RUN_<id>_" prefix, and passed to
                // every memo field rendered below.
                dynamic runAttachments = GetAttachPath((AttachmentFactory)lastRun.Attachments, "RUN_" + lastRun.ID.ToString() + "_");

                foreach (string runField in reqReportConfig.RunAddlFields)
                {
                    // Trimming lets configuration entries with stray spaces still match schema
                    // field names.
                    string fld = runField.Trim();

                    IALMSchemaField schemaField = GetSchemaField(_RunSchema, fld);
                    // An unrecognised field name still gets a row with a placeholder value, so a
                    // bad entry shows in the report.
                    if (schemaField == null)
                    {
                        tbl.GetCell(i, 0).SetText(fld);
                        tbl.GetCell(i, 0).Shading(shadeColor);
                        tbl.GetCell(i, 1).SetText("<< Unknown Field >>");
                        i++;
                    }
                    else
                    {
                        switch (schemaField.ALMType)
                        {
                            case Constants.TDFIELD_TYPE.TDTYPE_MEMO:
                                string attachmentText = GetFieldValue(schemaField, lastRun);
                                // A memo can take more than one row. AddMemoToTable returns the
                                // number of rows it used, and i moves past all of them.
                                i += AddMemoToTable(wordReport, tbl, schemaField.ALMUserLabel, attachmentText, i, true, runAttachments);
                                break;
                            default:
                                string label = schemaField.ALMUserLabel;
                                tbl.GetCell(i, 0).SetText(label);
                                tbl.GetCell(i, 0).Shading(shadeColor);
                                string val = GetFieldValue(schemaField, lastRun);
                                tbl.GetCell(i, 1).SetText(val);
                                i++;
                                break;
                        }
                    }
                }
                // The table is added only after every row is written. The blank paragraph
                // separates it from the steps section.
                wordReport.AddBodyTable(tbl);
                wordReport.AddParagraph(" ");

                AddRunSteps(wordReport, reqReportConfig, lastRun);
            }
        }
        #endregion

    }
}
