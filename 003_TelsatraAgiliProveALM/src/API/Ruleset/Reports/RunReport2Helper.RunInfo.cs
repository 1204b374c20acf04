/*
 * Writes one run's section into a report: a heading naming the run and its test, then a two-column
 * table followed by the run's attachments. The table holds the test set, test, instance and run
 * names, the run id and tester, the execution date/time and status, memo blocks, and the
 * configured extra run fields. Values come from the OTA objects passed in and from
 * _RRO.rulesetEntity. Memo rows are appended through AddMemoToTable, whose returned row count
 * keeps the shared row counter in step. Attachment paths for the run and the test are resolved
 * once and handed to each memo block.
 */
using System;
using Telsatra.CoreReporting.Interfaces;
using Mercury.TD.Client.Ota.QC9;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Extensions;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Reports
{
    partial class RunReport2Helper
    {

        /// <summary>
        /// headingLevel is appended to "Heading" to pick the paragraph style, so a level of 2 gives
        /// the style "Heading2".
        /// </summary>
        public void DoRunInfo(IReport wordReport, Run otaRun, TestSet otaTestSet, Test otaTest, int headingLevel)
        {
            // Run-level memo blocks below (rejection reason, signatures, memo-type extra fields)
            // receive this path built with the "RUN_<id>_" prefix.
            var runPath =  GetAttachPath((AttachmentFactory)otaRun.Attachments, "RUN_" + otaRun.ID.ToString() + "_");
            TSTestFactory ta = (TSTestFactory)_RRO.otaTDConn.TSTestFactory;

            wordReport.AddParagraphWithStyle(
                    string.Format("Run Information : {0}:{1} - {2}", otaRun.ID, otaRun.Name, otaTest.Name), "Heading" + headingLevel.ToString());

            // The table has two equal-width columns of 3f each.
            ITable table = wordReport.CreateTable(5, 2, false, new System.Collections.Generic.List<float>() { 3f, 3f });

            // rowCntr is the index of the next row to fill; every block advances it, so the blocks
            // must be written in this order.
            int rowCntr = 0;

            table.GetCell(rowCntr, 0).SetText("Test Set Name");
            // Label rows are shaded and spanned across both columns, while the value rows under
            // them are only spanned.
            table.GetRow(rowCntr).Shading(shadeColor).CellColSpan(0, 2);
            rowCntr++; table.GetCell(rowCntr, 0).SetText(otaTestSet.Name);
            table.GetRow(rowCntr).CellColSpan(0, 2);
            rowCntr++; table.GetCell(rowCntr, 0).SetText("Test Name");
            table.GetRow(rowCntr).Shading(shadeColor).CellColSpan(0, 2);
            rowCntr++; table.GetCell(rowCntr, 0).SetText(otaTest.Name);
            table.GetRow(rowCntr).CellColSpan(0, 2);
            rowCntr++; table.GetCell(rowCntr, 0).SetText("Test Instance Name");
            table.GetRow(rowCntr).Shading(shadeColor).CellColSpan(0, 2);
            rowCntr++;
            // The instance name is looked up through the TSTestFactory by the run's
            // TestInstanceID.
            TSTest tSTest = (TSTest)ta[otaRun.TestInstanceID];
            table.GetCell(rowCntr, 0).SetText(tSTest.Name, null);
            table.GetRow(rowCntr).CellColSpan(0, 2);
            rowCntr++;
            table.GetCell(rowCntr, 0).SetText("Run Name");
            table.GetRow(rowCntr).Shading(shadeColor).CellColSpan(0, 2);
            rowCntr++;
            table.GetCell(rowCntr, 0).SetText(otaRun.Name);
            table.GetRow(rowCntr).CellColSpan(0, 2);
            rowCntr++;
            table.GetCell(rowCntr, 0).SetText("Run Id");
            table.GetCell(rowCntr, 1).SetText("Tester");
            table.GetRow(rowCntr).Shading(shadeColor);
            rowCntr++;
            table.GetCell(rowCntr, 0).SetText(otaRun.ID.ToString());
            table.GetCell(rowCntr, 1).SetText(_RRO.rulesetEntity.GetFieldValue("RN_TESTER_NAME"));
            rowCntr++;

            table.GetCell(rowCntr, 0).SetText("Execution Date/Time");
            table.GetCell(rowCntr, 1).SetText("Execution Status");
            table.GetRow(rowCntr).Shading(shadeColor);
            rowCntr++;

            // Only the text before the first space of the execution date is kept, so a value such
            // as "<date> 00:00:00" is reduced to its date part before " : " and the time are
            // appended.
            table.GetCell(rowCntr, 0).SetText(_RRO.rulesetEntity.GetFieldValue("RN_EXECUTION_DATE").GetTextBefore(" ")
                                                   + " : " + _RRO.rulesetEntity.GetFieldValue("RN_EXECUTION_TIME"));
            table.GetCell(rowCntr, 1).SetText(_RRO.rulesetEntity.GetFieldValue("RN_STATUS"));
            rowCntr++;

            var testPath = GetAttachPath((AttachmentFactory)otaTest.Attachments, "TEST_" + otaTest.ID.ToString() + "_"); 

            string testDescription = getObjectText(otaTest["TS_DESCRIPTION"]);

            // AddMemoToTable returns the number of rows it used, and adding it moves rowCntr past
            // the memo block; test memos use the test's attachment path.
            rowCntr += AddMemoToTable(wordReport, table, "Test Description", testDescription, rowCntr, true, testPath);

            var reason = _RRO.rulesetEntity.GetFieldValue("REJECTION_REASON");
            rowCntr += AddMemoToTable(wordReport, table, "Rejection Reason", reason, rowCntr, false, runPath);

            var signatures = _RRO.rulesetEntity.GetFieldValue("SIGNATURES");
            rowCntr += AddMemoToTable(wordReport, table, "Signatures", signatures, rowCntr, false, runPath);

            string testComments = getObjectText(otaTest["TS_DEV_COMMENTS"]);

            rowCntr += AddMemoToTable(wordReport, table, "Test Comments", testComments, rowCntr, false, testPath);

            foreach (String field in _RRO.runReportConfig.RunAddlFields)
            {
                // Each configured field is mapped to its ruleset name and then looked up in the
                // sorted run schema.
                string rulesetName = _RRO.rulesetEntity.GetFieldName(field);

                IALMSchemaField schemaField = GetSchemaField(_RunSortedSchema, rulesetName);
                // A field missing from the schema still gets a shaded label row with a placeholder
                // value, so the configured name stays visible in the report.
                if (schemaField == null)
                {
                    table.GetCell(rowCntr, 0).SetText(rulesetName);
                    table.GetCell(rowCntr, 0).Shading(shadeColor);

                    string strValue = "<< Unknown Field >>";
                    table.GetCell(rowCntr, 1).SetText(strValue);
                    rowCntr++;
                    continue;
                }
                switch (schemaField.ALMType)
                {
                    // Memo-type fields get their own block, and continue skips the plain
                    // label/value row written below.
                    case (int)Mercury.TD.Client.Ota.QC9.TDOlePropertyTypes.ptMEMO:

                        var addlFldValue = _RRO.rulesetEntity.GetFieldValue(schemaField.ALMFldName);
                        rowCntr += AddMemoToTable(wordReport, table, schemaField.ALMUserLabel, addlFldValue, rowCntr, true, runPath);
                        continue;
                }

                string label = schemaField.ALMUserLabel;
                table.GetCell(rowCntr, 0).SetText(label);
                table.GetCell(rowCntr, 0).Shading(shadeColor);
                string strValueA;
                // Non-memo fields are formatted from otaRun by GetFieldValue rather than read from
                // rulesetEntity.
                strValueA = GetFieldValue(schemaField, otaRun);
                table.GetCell(rowCntr, 1).SetText(strValueA);
                rowCntr++;

            }
            // The table is added only after all rows are filled, and the blank paragraph separates
            // it from the attachments.
            wordReport.AddBodyTable(table);
            wordReport.AddParagraph(" ");

            AttachmentFactory fa =   (AttachmentFactory) otaRun.Attachments;

            // The attachment section is added only when this list, fetched with the
            // "[force_refresh]" filter, is not empty.
            List attachments = fa.NewList("[force_refresh]");

            if (attachments.Count >0)
            {
                _RRO.attachmentHelper.
                    AddAttachments(wordReport, attachments, shadeColor);
            }
        }
    }
}
