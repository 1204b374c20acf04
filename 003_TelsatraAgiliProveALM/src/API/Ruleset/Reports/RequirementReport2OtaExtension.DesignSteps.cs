/*
 * Writes the design steps of an ALM test into a report: a heading, then one two-column table per
 * step, followed by that step's attachments. AddDesSteps walks the test's step list and passes
 * each step with its position to DoDesStepInfo. DoDesStepInfo fills the table with the step number
 * and name, the description and expected-result memos, and any extra step fields chosen in the
 * config. A test with no steps gets a single tabbed placeholder line instead.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Models.Ruleset;
using Telsatra.CoreReporting.Interfaces;
using Mercury.TD.Client.Ota.QC9;
using System;
using System.Collections.Generic;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Reports
{
    partial class RequirementReport2OtaExtension : IDataExtension
    {
        public void AddDesSteps(IReport wordReport, ReqReportConfig reqReportConfig, Test otaTest)
        {
            wordReport.AddParagraph("Step Information", Format_Heading);
            DesignStepFactory dsf = (DesignStepFactory)otaTest.DesignStepFactory;
            List desSteps = dsf.NewList("");
            if (desSteps.Count > 0)
            {
                // The loop runs from 1 to Count, so i is also the step number printed in each
                // table; a test with 3 steps gives tables numbered 1, 2 and 3.
                for (int i = 1; i <= desSteps.Count; i++)
                {
                    DesignStep otaDesStep = (DesignStep)desSteps[i];
                    DoDesStepInfo(wordReport, reqReportConfig, otaDesStep, i);
                }
            }
            else
            {
                wordReport.AddParagraph().AddRun().AddTab().AddText("<< No Steps >>");
            }
        }

        private void DoDesStepInfo(IReport wordReport, ReqReportConfig reqReportConfig, DesignStep otaDesStep, int iStepNumber)
        {
            // This path, built with a prefix that includes the step ID, is passed to both memo
            // rows below.
            string dirPath = GetAttachPath((AttachmentFactory)otaDesStep.Attachments, "DESSTEPS_" + otaDesStep.ID.ToString() + "_");

            ITable table = wordReport.CreateTable(2, 2, false, new List<float> { 2, 2.5f });

            //Add Standard Step Information
            table.GetCell(0, 0).SetText("Step Number");
            table.GetCell(0, 1).SetText("Step Name");
            table.GetRow(0).Shading(shadeColor);
            table.GetCell(1, 0).SetText(iStepNumber.ToString());
            table.GetCell(1, 1).SetText(otaDesStep.StepName);

            //Start at row 2 since 0 is header and 1 is standard info
            int rowCount = 2;

            //Add description field
            string cellValue = (string)otaDesStep.StepDescription;
            // AddMemoToTable returns how many rows it used; adding that to rowCount keeps later
            // rows from overwriting earlier ones.
            rowCount += AddMemoToTable(wordReport, table, "Description", cellValue, rowCount, true, dirPath);

            //Add expected field
            cellValue = (string)otaDesStep.StepExpectedResult;
            rowCount += AddMemoToTable(wordReport, table, "Expected", cellValue, rowCount, true, dirPath);

            //Add Additional (dynamic) Test Fiels if any are selected
            foreach (string field in reqReportConfig.TestStepAddlFields)
            {
                string fieldName = (string)field.Trim();
                IALMSchemaField alF = GetSchemaField(_DesStepSchema, fieldName.Trim());

                // A configured field that is not in the design-step schema still gets a row, with
                // the configured name as its label and a placeholder as its value.
                if (alF == null)
                {
                    table.GetCell(rowCount, 0).SetText(fieldName);
                    table.GetCell(rowCount, 0).Shading(shadeColor);
                    string cellData = "<< Unknown Field >>";
                    table.GetCell(rowCount, 1).SetText(cellData);
                }
                else
                {
                    string upperLabel = alF.ALMUserLabel;
                    table.GetCell(rowCount, 0).SetText(upperLabel);
                    table.GetCell(rowCount, 0).Shading(shadeColor);

                    string cellData = GetFieldValue(alF, otaDesStep);
                    table.GetCell(rowCount, 1).SetText(cellData);
                }
                rowCount++;
            }
            wordReport.AddBodyTable(table);

            AttachmentFactory atfObj = (AttachmentFactory)otaDesStep.Attachments;
            List atfList = atfObj.NewList("[force_refresh]");
            // Attachments are added only when the step has at least one.
            if (atfList.Count > 0)
            {
                _attchmentHelper.AddAttachments(wordReport, atfList, shadeColor);
            }
            // The empty paragraph separates this step's block from the next step.
            wordReport.AddParagraph();
        }
    }
}
