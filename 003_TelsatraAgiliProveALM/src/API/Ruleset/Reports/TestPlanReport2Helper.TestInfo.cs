/*
 * Writes one test's details into a report: a heading, a two-column table of fixed fields, optional
 * approval, memo and configured extra-field rows, then the test's attachments. Rows are filled top
 * to bottom through the running index xRow. Plain rows add one to it, and memo rows add the count
 * that AddMemoToTable returns. The code uses the class's shadeColor, _TRO and _StateMachine
 * members.
 */
using System;
using System.Collections.Generic;

using Mercury.TD.Client.Ota.QC9;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.CoreReporting.Interfaces;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Reports
{
    partial class TestPlanReport2Helper
    {
        /// <summary>
        /// headingLevel is appended to "Heading" to choose the paragraph style, so a level of 2
        /// gives "Heading2".
        /// </summary>
        public void DoTestInfo(IReport wordReport, Mercury.TD.Client.Ota.QC9.Test otaTest, int headingLevel)
        {
            // Add Test info

            wordReport.AddParagraphWithStyle(String.Format("Test : {0} : {1}", otaTest.ID, otaTest.Name), "Heading" + headingLevel.ToString());

            // Two columns with equal relative widths of 3 and 3.
            ITable tab = wordReport.CreateTable(5, 2, false, new List<float> { 3, 3 });
            int xRow = 0;

            tab.GetCell(xRow, 0).SetText("Test Path");
            // Label rows are shaded and their first cell spans both columns; the value row below
            // is spanned the same way but left unshaded.
            tab.GetRow(xRow).Shading(shadeColor).CellColSpan(0, 2);
            xRow++;

            tab.GetCell(xRow, 0).SetText(this.getTestFolder(otaTest));
            tab.GetRow(xRow).CellColSpan(0, 2);
            xRow++;

            tab.GetCell(xRow, 0).SetText("Test Name");
            tab.GetRow(xRow).Shading(shadeColor).CellColSpan(0, 2);
            xRow++;

            tab.GetCell(xRow, 0).SetText(otaTest.Name);
            tab.GetRow(xRow).CellColSpan(0, 2);
            xRow++;

            // The ID is cast to object so that ToString works on whatever the COM property
            // returns.
            string xId = ((object)otaTest.ID).ToString();
            // A null responsible field becomes an empty cell instead of throwing.
            string xDesgID = ((object)otaTest["TS_RESPONSIBLE"])?.ToString() ?? "";

            tab.GetCell(xRow, 0).SetText("Test Id");
            tab.GetCell(xRow, 1).SetText("Designer");
            tab.GetRow(xRow).Shading(shadeColor);
            xRow++;

            tab.GetCell(xRow, 0).SetText(xId);
            tab.GetCell(xRow, 1).SetText(xDesgID);
            xRow++;

            tab.GetCell(xRow, 0).SetText("Creation Date");
            tab.GetCell(xRow, 1).SetText("Approval Status");
            tab.GetRow(xRow).Shading(shadeColor);
            xRow++;

            tab.GetCell(xRow, 0).SetText(((object)otaTest["TS_CREATION_DATE"])?.ToString() ?? "");
            tab.GetCell(xRow, 1).SetText(((object)otaTest[_TRO.rulesetEntity.GetFieldName(_StateMachine.StatusField)])?.ToString() ?? "");
            xRow++;

            // The name prefix is built from the test ID, so ID 42 gives "TEST_42_". The resulting
            // path is handed to the memo rows below.
            var xAttachPath = this.GetAttachPath((AttachmentFactory)otaTest.Attachments, "TEST_" + otaTest.ID.ToString() + "_");

            // Concatenating with "" turns a null field into an empty string, so the Length checks
            // below are always safe.
            var xPending = "" + ((object)otaTest[_TRO.rulesetEntity.GetFieldName(_StateMachine.ParallelPendingField)])?.ToString() ?? "";
            var xApplied = "" + ((object)otaTest[_TRO.rulesetEntity.GetFieldName(_StateMachine.ParallelAppliedField)])?.ToString() ?? "";

            // Both approval rows are added only when at least one parallel approval field holds
            // text.
            if(xPending.Length > 0 || xApplied.Length > 0)
            {
                tab.GetCell(xRow, 0).SetText("Approval Pending");
                tab.GetCell(xRow, 1).SetText("Approval Applied");
                tab.GetRow(xRow).Shading(shadeColor);
                xRow++;

                tab.GetCell(xRow, 0).SetText(xPending);
                tab.GetCell(xRow, 1).SetText(xApplied);
                xRow++;
            }

            var xDescription = "" + ((object)otaTest["TS_DESCRIPTION"])?.ToString() ?? "";
            // AddMemoToTable fills rows starting at xRow and returns how many rows it used, which
            // keeps xRow pointing at the next free row.
            xRow += this.AddMemoToTable(wordReport, tab, "Description", xDescription, xRow, true, xAttachPath);

            var xComments = "" + ((object)otaTest["TS_DEV_COMMENTS"])?.ToString() ?? "";
            xRow += this.AddMemoToTable(wordReport, tab, "Comments", xComments, xRow, true, xAttachPath);

            var xRejection = "" + ((object)otaTest[_TRO.rulesetEntity.GetFieldName("REJECTION_REASON")])?.ToString() ?? "";
            // Rejection and signature memos appear only when they are non-empty, and they get no
            // attachment path.
            if (!String.IsNullOrEmpty(xRejection))
                xRow += this.AddMemoToTable(wordReport, tab, "Rejection Reason", xRejection, xRow, true, "");

            var xSignatures = ((object)otaTest[_TRO.rulesetEntity.GetFieldName("SIGNATURES")])?.ToString() ?? "";
            if (!String.IsNullOrEmpty(xSignatures))
                xRow += this.AddMemoToTable(wordReport, tab, "Signatures", xSignatures, xRow, true, "");

            // Each configured extra field is mapped to its real field name through rulesetEntity
            // and then looked up in the test schema.
            foreach (var xField in _TRO.testReportConfig.TestAddlFields)
            {
                var xFieldname = _TRO.rulesetEntity.GetFieldName(xField);
                IALMSchemaField xSchField = this.GetSchemaField(_TestSortedSchema, xFieldname.Trim());

                // A name missing from the schema still gets a row, showing the name with a
                // placeholder value, so one bad config entry does not stop the report.
                if (xSchField == null)
                {
                    tab.GetCell(xRow, 0).SetText(xFieldname);
                    tab.GetCell(xRow, 0).Shading(shadeColor);
                    tab.GetCell(xRow, 1).SetText("<< Unknown Field >>");
                    xRow++;
                    continue;
                }

                switch (xSchField.ALMType)
                {
                    // TDTYPE_MEMO fields go through the memo path, which may use several rows. All
                    // other types take exactly one label and value row.
                    case Constants.TDFIELD_TYPE.TDTYPE_MEMO:
                        xRow += this.AddMemoToTable(wordReport, tab, xSchField.ALMUserLabel, GetFieldValue(xSchField, otaTest), xRow, true, xAttachPath);
                        break;
                    default:
                        var xLabel = xSchField.ALMUserLabel;
                        tab.GetCell(xRow, 0).SetText(xLabel);
                        tab.GetCell(xRow, 0).Shading(shadeColor);
                        var xVal = GetFieldValue(xSchField, otaTest);
                        tab.GetCell(xRow, 1).SetText(xVal);
                        xRow++;
                        break;
                }
            }

            // The table is added to the body only after every row is filled, and a blank paragraph
            // separates it from the attachments.
            wordReport.AddBodyTable(tab);
            wordReport.AddParagraph(" ");

            AttachmentFactory factory = otaTest.Attachments as AttachmentFactory;
            // Attachments are sent to the attachment helper only when the refreshed list contains
            // at least one entry.
            List attList = factory.NewList("[force_refresh]");
            if (attList.Count > 0)
            {
                _TRO.attachmentHelper.AddAttachments(wordReport, attList, shadeColor);
            }
        }
    }
}
