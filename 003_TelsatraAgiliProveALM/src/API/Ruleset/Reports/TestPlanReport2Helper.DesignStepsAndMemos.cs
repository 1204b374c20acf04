/*
 * Writes the step section of a test plan report: each design step of an ALM test becomes a
 * two-column table with its number, name, description, expected result and configured extra
 * fields, followed by the step's attachments. Memo text goes through AddMemoToTable, which writes
 * a shaded label row and a content row and reports how many rows it used, so callers can advance
 * their own row index. AddMemo writes the same layout as a standalone one-column table. The
 * helpers share shadeColor, _TRO and _DesStepSortedSchema with the rest of the partial class.
 */
using System;
using System.Collections.Generic;
using Mercury.TD.Client.Ota.QC9;
using Telsatra.CoreReporting.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Reports
{
    internal partial class TestPlanReport2Helper
    {

        public void AddDesSteps(IReport wordReport, Test otaTest)
        {
            wordReport.AddParagraph("Step Information", Format_Heading);
            DesignStepFactory otaDSFactory = (DesignStepFactory)otaTest.DesignStepFactory;
            List otaDSList = otaDSFactory.NewList("");
            if (otaDSList.Count > 0)
            {
                // The loop runs from 1 to Count, and the same value indexes the list and is
                // printed as the step number.
                for (int iStep = 1; iStep <= otaDSList.Count; iStep++)
                {
                    DesignStep otaDesStep = (DesignStep)otaDSList[iStep];

                    {
                        DoDesStepInfo(wordReport, otaDesStep, iStep);
                    }

                }
            }
            else
            {
                // A tabbed placeholder paragraph stands in for the step tables when the test has
                // no design steps.
                wordReport.AddParagraph().AddRun().AddTab().AddText("<< No Steps >>");
            }
        }


        private void DoDesStepInfo(IReport wordReport, DesignStep otaDesStep, int iStepNumber)
        {
            AttachmentFactory otaDSAttFactory = (AttachmentFactory)otaDesStep.Attachments;
            // The prefix is built from the step ID, so step 42 gives "DESSTEPS_42_". Both memos
            // below use the result to resolve their embedded image paths.
            var attachPath = GetAttachPath(otaDSAttFactory, "DESSTEPS_" + otaDesStep.ID.ToString() + "_");

            // Row 0 holds the headers and row 1 the values; memo and field rows follow from index
            // 2.
            ITable tbl = wordReport.CreateTable(2, 2, false, new List<float>() { 2f, 2.5f });
            tbl.GetCell(0, 0).SetText("Step Number");
            tbl.GetCell(0, 1).SetText("Step Name");
            tbl.GetRow(0).Shading(shadeColor);
            tbl.GetCell(1, 0).SetText(iStepNumber.ToString());
            tbl.GetCell(1, 1).SetText(otaDesStep.StepName);

            // iRow is the next free row, and every memo and extra field advances it.
            int iRow = 2;

            {

                string DES_STEP_DESC = otaDesStep.StepDescription;
                // force is true, so a step with an empty description still gets its label and an
                // empty content row.
                iRow = iRow + AddMemoToTable(wordReport, tbl, "Description", DES_STEP_DESC, iRow, true, attachPath);
            }

            {
                string DES_EXPECTED = otaDesStep.StepExpectedResult;
                // With both memos forced, iRow goes from 2 to 4 and then to 6, so the first extra
                // field lands on row 6.
                iRow = iRow +
                     AddMemoToTable(wordReport, tbl, "Expected", DES_EXPECTED, iRow, true, attachPath);
            }

            //Additional User Fields
            foreach (string almFieldName in _TRO.testReportConfig.TestStepAddlFields)
            {
                string strFieldName = _TRO.rulesetEntity.GetFieldName(almFieldName);
                IALMSchemaField fld = GetSchemaField(_DesStepSortedSchema, strFieldName.Trim());
                // A configured name missing from the step schema still takes a row, with a
                // placeholder value instead of data.
                if (fld == null)
                {
                    tbl.GetCell(iRow, 0).SetText(strFieldName);
                    tbl.GetCell(iRow, 0).Shading(shadeColor);
                    string strValue = "<< Unknown Field >>";
                    tbl.GetCell(iRow, 1).SetText(strValue);
                }
                else
                {
                    string label = fld.ALMUserLabel;
                    tbl.GetCell(iRow, 0).SetText(label);
                    tbl.GetCell(iRow, 0).Shading(shadeColor);

                    string strValue = GetFieldValue(fld, otaDesStep);
                    tbl.GetCell(iRow, 1).SetText(strValue);
                }
                iRow++;
            }

            // The table is added to the body only after all rows are filled.
            wordReport.AddBodyTable(tbl);

            AttachmentFactory otaAttFactory = (AttachmentFactory)otaDesStep.Attachments;
            List otaAttList = otaAttFactory.NewList("[force_refresh]");
            // The attachments block is written only when the refreshed list holds at least one
            // item.
            if (otaAttList.Count > 0)
            {
                _TRO.attachmentHelper.AddAttachments(
                    wordReport,
                    otaAttList,
                    shadeColor);
            }

            // The empty paragraph separates one step's table from the next.
            wordReport.AddParagraph();
        }


        private void AddMemo(IReport wordReport,
                       string label,
                       string text,
                       bool force = false, float widthInches = 6.5f)
        {
            // Text is skipped when it is empty, unless force is set.
            if (text.Length > 0 | force)
            {
                ITable tbl = wordReport.CreateTable(2, 1, false, new List<float>() { widthInches });
                tbl.GetCell(0, 0).SetText(label);
                tbl.GetRow(0).Shading(shadeColor);
                // The prefix test ignores case. Div tags become paragraphs before the HTML is
                // appended.
                if (text.ToUpper().StartsWith("<HTML"))
                {
                    string html = text.Replace("<div>","<p>").Replace("</div>","</p>");
                    tbl.GetCell(1, 0).AppendHtml(wordReport, html);
                }
                else
                {
                    // The split is on CRLF only, so a lone LF stays inside a line, and empty text
                    // gives one empty paragraph.
                    string[] textLines = text.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                    foreach (string strLine in textLines)
                    {
                        IParagraph para1 = tbl.GetCell(1, 0).AddParagraph(strLine);
                        para1.SetLineSpacing(0);
                    }
                }
                wordReport.AddBodyTable(tbl);
                wordReport.AddParagraph();
            }
        }




        private int AddMemoToTable(IReport wordReport,
                                   ITable tbl,
                                   string label,
                                   string passText,
                                   int row,
                                   bool force = false,
                                   string attachPath = "")
        {
            string text = passText;
            // The image placeholder is replaced only when an attachment path was supplied.
            if (attachPath.Length > 0)
            {
                text = text.Replace("[IMAGE_BASE_PATH_PLACEHOLDER]", attachPath);
            }

            if (text.Length > 0 | force)
            {
                tbl.GetCell(row, 0).SetText(label);
                // In multi-column tables, the label row and the content row each span every
                // column, so the memo uses the full width.
                if (tbl.ColCount > 1)
                    tbl.GetRow(row).CellColSpan(0, tbl.ColCount);
                tbl.GetRow(row).Shading(shadeColor);

                if (tbl.ColCount > 1)
                    tbl.GetRow(row + 1).CellColSpan(0, tbl.ColCount);
                ITableCell memoCell = tbl.GetCell(row+1, 0);
                if (text.ToUpper().StartsWith("<HTML"))
                {
                    string html = text.Replace("<div>", "<p>").Replace("</div>", "</p>");
                    memoCell.AppendHtml(wordReport, html);
                }
                else
                {
                    string[] textLines = text.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                    foreach (string strLine in textLines)
                    {
                        IParagraph para1 = memoCell.AddParagraph(strLine);
                        para1.SetLineSpacing(0);
                    }
                }
                // The return value is the number of rows used: 2 when written and 0 when skipped,
                // and the caller adds it to its row index.
                return 2;
            }
            else
            {
                return 0;
            }
        }

        private void AddPageInfo(IRun run)
        {
            // PAGE and NUMPAGES are Word fields that Word fills in when it renders, producing for
            // example "Page 3 of 10".
            run.AddText("Page ").AddSimpleField("PAGE").AddText(" of ").AddSimpleField("NUMPAGES");
        }

        private string getTestFolder(Test oTest)
        {
            TreeManager oTreeManager = _TRO.otaTDConn.TreeManager;
            // The test's TS_SUBJECT value is used as the tree path to look up its subject node,
            // and that node's Path is returned.
            SubjectNode root = oTreeManager.NodeByPath[oTest["TS_SUBJECT"]];
            return root.Path;
        }
    }
}
