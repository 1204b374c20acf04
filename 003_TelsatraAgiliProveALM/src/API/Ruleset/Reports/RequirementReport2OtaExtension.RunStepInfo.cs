/*
 * Renders one ALM run step into a report as a two-column table. Each pair of values sits under a
 * shaded header row, then come memo rows for description, expected and actual text, then one row
 * per configured extra field. The step's attachments and a blank paragraph follow the table.
 * Attachment paths are gathered before any row is written and passed to each memo row. The table
 * joins the report body only after every row is filled.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Models;
using Telsatra.AgiliProve.Core.API.Models.Ruleset;
using Telsatra.CoreReporting.Interfaces;
using Mercury.TD.Client.Ota.QC9;
using System;
using System.Collections.Generic;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Reports
{
    internal partial class RequirementReport2OtaExtension : IDataExtension
    {
        void DoRunStepInfo(IReport wordReport,
            ReqReportConfig reqReportConfig,
            Mercury.TD.Client.Ota.QC9.Step otaStep,
            int iStepNumber)
        {
            // Attachment paths are gathered under a prefix built from the step id, so step 42
            // gives "STEP_42_".
            var attachments = GetAttachPath((AttachmentFactory)otaStep.Attachments, "STEP_" + otaStep.ID.ToString() + "_");

            // The table is created with two rows, two columns and column widths of 2.0 and 3.5;
            // rowNum then walks past the second row as sections are added.
            ITable table = wordReport.CreateTable(2, 2, false, new List<float> { 2.0F, 3.5F });

            int rowNum = 0;
            //Info
            table.GetCell(rowNum, 0).SetText("Step Number [Id]");
            table.GetCell(rowNum, 1).SetText("Step Name");
            table.GetRow(rowNum).Shading(shadeColor);
            rowNum++;
            table.GetCell(rowNum, 0).SetText($"{iStepNumber} [{otaStep.ID}]");
            table.GetCell(rowNum, 1).SetText(otaStep.Name);
            rowNum++;

            //Status
            table.GetCell(rowNum, 0).SetText("Status");
            table.GetCell(rowNum, 1).SetText("Date/Time");
            table.GetRow(rowNum).Shading(shadeColor);
            rowNum++;

            table.GetCell(rowNum, 0).SetText(otaStep["ST_STATUS"]?.ToString() ?? "");
            // The date is cut at its first space and joined to the time with " : ". Because ??
            // binds looser than +, a null time leaves the text ending in " : ".
            table.GetCell(rowNum, 1).SetText(StringExtensions.GetTextBefore(otaStep["ST_EXECUTION_DATE"]?.ToString() ?? "", " ") + " : " + otaStep["ST_EXECUTION_TIME"]?.ToString() ?? "");
            rowNum++;

            // AddMemoToTable returns how many rows it used, so adding that to rowNum starts the
            // next section below it.
            rowNum = rowNum + AddMemoToTable(wordReport, table, "Description", otaStep["ST_DESCRIPTION"]?.ToString() ?? "", rowNum, true, attachments);
            rowNum = rowNum + AddMemoToTable(wordReport, table, "Expected", otaStep["ST_EXPECTED"]?.ToString() ?? "", rowNum, true, attachments);
            rowNum = rowNum + AddMemoToTable(wordReport, table, "Actual", otaStep["ST_ACTUAL"]?.ToString() ?? "", rowNum, true, attachments);

            // Each configured name is trimmed and looked up in the run step schema. An unknown
            // name still gets a row, holding a placeholder value.
            foreach (string sRunStepField in reqReportConfig.RunStepAddlFields)
            {
                string sFieldName = sRunStepField.Trim();
                IALMSchemaField field = GetSchemaField(_RunStepSchema, sFieldName);
                if (field == null)
                {
                    table.GetCell(rowNum, 0).SetText(sFieldName);
                    table.GetCell(rowNum, 0).Shading(shadeColor);
                    string FName = "<< Unknown Field >>";
                    table.GetCell(rowNum, 1).SetText(FName);
                }
                else
                {
                    string FName = field.ALMUserLabel;
                    table.GetCell(rowNum, 0).SetText(FName);
                    table.GetCell(rowNum, 0).Shading(shadeColor);
                    string FValue = GetFieldValue(field, otaStep);
                    table.GetCell(rowNum, 1).SetText(FValue);
                }
                rowNum++;
            }

            wordReport.AddBodyTable(table);

            AttachmentFactory otaList = (AttachmentFactory)otaStep.Attachments;
            // The list is fetched with the "[force_refresh]" filter, and the helper is called only
            // when it holds files.
            List otaFiles = otaList.NewList("[force_refresh]");
            if (otaFiles.Count > 0)
            {
                _attchmentHelper.AddAttachments(wordReport, otaFiles, shadeColor);
            }
            // The blank paragraph separates this step from what follows.
            wordReport.AddParagraph();
        }
    }
}
