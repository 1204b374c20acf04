/*
 * Writes one test step into the report as a two-column table, followed by the step's attachments.
 * The table holds the step number and ID, the name, the status, the execution date and time, the
 * Description, Expected and Actual memos, and each configured additional field. A running row
 * index decides where each row lands, and each memo call adds its return value to that index. The
 * shading colour, the run report options and the step schema come from the rest of the partial
 * class.
 */
using System.Collections.Generic;
using System.Windows.Forms;

using log4net;

using Newtonsoft.Json;

using Telsatra.AgiliProve.Core.API;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.Ruleset;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Ruleset;
using Telsatra.CoreReporting;
using Telsatra.CoreReporting.Interfaces;
using Mercury.TD.Client.Ota.QC9;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Reports
{
    partial class RunReport2Helper
    {
        private void DoStepInfo(IReport wordReport, Step otaStep, int iStepNumber)
        {
            #region write attachment directory                
            // ********************
            // write attachment directory
            // ********************
            AttachmentFactory otaStepAttachments = (AttachmentFactory)otaStep.Attachments;
            // The prefix is built from the step ID, so step 42 gives "STEP_42_". The resulting
            // path is passed to each memo row below.
            var stepRelativeAttachPath = GetAttachPath(otaStepAttachments, "STEP_" + otaStep.ID.ToString() + "_");
            #endregion

            // The table starts with two rows and two columns, and the column widths are 2.0 and
            // 3.5.
            ITable tblStep = wordReport.CreateTable(2, 2, false, new List<float>() { 2.0F, 3.5F });
          
            // This is the index of the next row to fill. A shaded heading row is followed by its
            // value row.
            int iCurrRow = 0;

            // header row
            tblStep.GetCell(0, 0).SetText("Step Number [Id]");
            tblStep.GetCell(0, 1).SetText("Step Name");
            tblStep.GetRow(0).Shading(shadeColor);                        
            iCurrRow++;

            tblStep.GetCell(iCurrRow, 0).SetText(string.Format("{0} [{1}]", iStepNumber.ToString(), otaStep.ID.ToString()));
            tblStep.GetCell(iCurrRow, 1).SetText(otaStep.Name);
            iCurrRow++;

            tblStep.GetCell(iCurrRow, 0).SetText("Status");
            tblStep.GetCell(iCurrRow, 1).SetText("Date/Time");
            tblStep.GetRow(iCurrRow).Shading(shadeColor);
            iCurrRow++;            
            
            tblStep.GetCell(iCurrRow, 0).SetText(getObjectText(otaStep["ST_STATUS"]));
            // Only the text before the first space of the execution date is kept, so "A B" becomes
            // "A". The execution time is then appended after " : ".
            tblStep.GetCell(iCurrRow, 1).SetText(StringExtensions.GetTextBefore(getObjectText(otaStep["ST_EXECUTION_DATE"]), " ") + " : " + getObjectText(otaStep["ST_EXECUTION_TIME"]));  
            iCurrRow++;

            // The row index grows by what each memo call returns, so the next memo starts below
            // the rows already written.
            iCurrRow += AddMemoToTable(wordReport, tblStep, "Description", getObjectText(otaStep["ST_DESCRIPTION"]), iCurrRow, true, stepRelativeAttachPath);
            iCurrRow += AddMemoToTable(wordReport, tblStep, "Expected", getObjectText(otaStep["ST_EXPECTED"]), iCurrRow, true, stepRelativeAttachPath);
            iCurrRow += AddMemoToTable(wordReport, tblStep, "Actual", getObjectText(otaStep["ST_ACTUAL"]), iCurrRow, true, stepRelativeAttachPath);
            
            //IRun Additional Fields
            foreach (string almFieldName in _RRO.runReportConfig.StepAddlFields)
            {
                // The configured name is mapped to a field name before the schema lookup. A field
                // missing from the schema still gets a row, labelled with that name and "<<
                // Unknown Field >>".
                string runFieldName = _RRO.rulesetEntity.GetFieldName(almFieldName);
                IALMSchemaField almSchemaField = GetSchemaField(_StepSortedSchema, runFieldName);

                // ********************
                // add Additional Field
                // ********************
                if (almSchemaField == null)
                {
                    tblStep.GetCell(iCurrRow, 0).SetText(runFieldName);
                    tblStep.GetCell(iCurrRow, 0).Shading(shadeColor);

                    string fldHeading = "<< Unknown Field >>";
                    tblStep.GetCell(iCurrRow, 1).SetText(fldHeading);
                }
                else
                {
                    // Field Label ...
                    string fldHeading = almSchemaField.ALMUserLabel;
                    tblStep.GetCell(iCurrRow, 0).SetText(fldHeading);
                    tblStep.GetCell(iCurrRow, 0).Shading(shadeColor);

                    // Field Value ...
                    string fldValue = GetFieldValue(almSchemaField, otaStep);
                    tblStep.GetCell(iCurrRow, 1).SetText(fldValue);
                }

                // The row advances once per configured field in either branch.
                iCurrRow++;
            }

            // The table is added to the body only after every row is filled.
            wordReport.AddBodyTable(tblStep);

            // steps can have attachments too!
            AttachmentFactory stepAttachFactory = (AttachmentFactory)otaStep.Attachments;
            // The attachment list is fetched with the "[force_refresh]" filter. The attachment
            // helper is called only when the list has entries.
            List stepAttachList = stepAttachFactory.NewList("[force_refresh]");
            if (stepAttachList.Count > 0)
            {
                _RRO.attachmentHelper.AddAttachments(wordReport, stepAttachList, shadeColor);
            }

            // somehow this section lost its paragraph padding!
            wordReport.AddParagraph();
        }

    }
}
