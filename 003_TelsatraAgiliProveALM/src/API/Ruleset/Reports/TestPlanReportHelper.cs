/*
 * Builds test plan report content from ALM OTA test objects through the IReport abstraction:
 * header and footer lines with token substitution and page numbering, a summary table for each
 * test, labelled memo blocks, one table per design step, and attachment listings. The constructor
 * caches the report options, a heading format, the test and design-step schemas and the "Test"
 * ruleset entity with its first state machine, and the later methods read these fields. DoTestInfo
 * and DoStepInfo share the memo helpers, which turn text starting with "<HTML" into HTML cell
 * content and other text into one paragraph per CRLF-separated line. AddSteps walks a test's
 * design steps and hands each to DoStepInfo.
 */
using System;
using System.Collections.Generic;

using System.Windows.Forms;
using System.Drawing;

using Mercury.TD.Client.Ota.QC9;

using log4net;
using Telsatra.AgiliProve.Core.Ruleset;
using Newtonsoft.Json.Linq;
using Telsatra.AgiliProve.ALM.API.Interfaces;

using Telsatra.CoreReporting.Interfaces;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Reports
{
    class TestPlanReportHelper
    {
        /// <summary>
        /// Report options supplying header and footer lines, extra field lists, the OTA connection,
        /// the ruleset entity used for field-name lookups and the attachment helper.
        /// </summary>
        TestReportOptions _TRO = null;

        IFormatInfo Format_Heading = null;

        /// <summary>
        /// Background shading for label rows and label cells in every table this class builds.
        /// </summary>
        Color shadeColor = Color.LightGray;

        /// <summary>
        /// Test fields and design-step fields, taken from the first and second lists returned by
        /// GetTestSchemas. Extra field names are matched against them to get user labels.
        /// </summary>
        List<IALMSchemaField> _TestSortedSchema = null;
        List<IALMSchemaField> _DesStepSortedSchema = null;

        AbstractRulesetEntity _RulesetEntity = null;
        /// <summary>
        /// State machine whose status and parallel approval fields fill the approval cells in
        /// DoTestInfo.
        /// </summary>
        Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.IStateMachine _StateMachine = null;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="tro"></param>
        /// <param name="report"></param>
        public TestPlanReportHelper(TestReportOptions tro, IReport report)
        {
            _TRO = tro;

            Format_Heading = report.CreateFormatInfo("Calibri", 16, false, Color.RoyalBlue, HighlightColorValues.None);

            // GetTestSchemas must return at least two lists; index 0 is read as the test schema
            // and index 1 as the design-step schema.
            List<List<IALMSchemaField>> schemas = _TRO.almTestSystemEntitySupport.GetTestSchemas();
            _TestSortedSchema = schemas[0];
            _DesStepSortedSchema = schemas[1];

            // The "Test" entity must be an AbstractRulesetEntity, or this cast throws. Only the
            // first of its state machine names is used.
            _RulesetEntity = (AbstractRulesetEntity)_TRO.almTestSystemEntitySupport.RulesetContext.GetRulesetEntity("Test");
            _StateMachine = _RulesetEntity.GetStateMachine(_RulesetEntity.GetStateMachineNames()[0]);
        }

        /// <summary>
        /// DoHeaderFooter
        /// </summary>
        /// <param name="wordReport"></param>
        public void DoHeaderFooter(IReport wordReport)
        {
            List<CHeaderFooterLine> lstHeaderLines = _TRO.lstHeaderLines;
            List<CHeaderFooterLine> lstFooterLines = _TRO.lstFooterLines;
            bool watermark = _TRO.watermark;

            // add header
            wordReport.InitializeHeader(watermark, watermark);

            // Each header line becomes one paragraph with a center tab stop at 3.25 and a right
            // tab stop at 6.5. The two AddTab calls then place the left, center and right texts in
            // three aligned columns.
            foreach (CHeaderFooterLine hdrLine in lstHeaderLines)
            {
                IParagraph paragraph = wordReport.AddHeaderParagraph();
                paragraph.AddTabStop(3.25f, enumTabStopValues.Center);
                paragraph.AddTabStop(6.5f, enumTabStopValues.Right);
                IRun run = paragraph.AddRun();

                // Only an exact, case-sensitive "#PAGE_INFO#" is replaced by the page counter. Any
                // other text goes through the ruleset entity's ParseTokens.
                if (hdrLine._sLeft.Equals("#PAGE_INFO#")) AddPageInfo(run);
                else run.AddText(_RulesetEntity.ParseTokens(hdrLine._sLeft));

                run.AddTab();

                if (hdrLine._sCenter.Equals("#PAGE_INFO#")) AddPageInfo(run);
                else run.AddText(_RulesetEntity.ParseTokens(hdrLine._sCenter));

                run.AddTab();

                if (hdrLine._sRight.Equals("#PAGE_INFO#")) AddPageInfo(run);
                else run.AddText(_RulesetEntity.ParseTokens(hdrLine._sRight));
            }

            // add footer
            wordReport.InitializeFooter();

            // Footer lines are laid out the same way as header lines, with the same tab stops and
            // the same "#PAGE_INFO#" handling.
            foreach (CHeaderFooterLine ftrLine in lstFooterLines)
            {
                IParagraph paragraph = wordReport.AddFooterParagraph();
                paragraph.AddTabStop(3.25f, enumTabStopValues.Center);
                paragraph.AddTabStop(6.5f, enumTabStopValues.Right);
                IRun run = paragraph.AddRun();

                if (ftrLine._sLeft.Equals("#PAGE_INFO#")) AddPageInfo(run);
                else run.AddText(_RulesetEntity.ParseTokens(ftrLine._sLeft));

                run.AddTab();

                if (ftrLine._sCenter.Equals("#PAGE_INFO#")) AddPageInfo(run);
                else run.AddText(_RulesetEntity.ParseTokens(ftrLine._sCenter));

                run.AddTab();

                if (ftrLine._sRight.Equals("#PAGE_INFO#")) AddPageInfo(run);
                else run.AddText(_RulesetEntity.ParseTokens(ftrLine._sRight));
            }
        }

        /// <summary>
        /// DoTestInfo
        /// </summary>
        /// <param name="wordReport"></param>
        /// <param name="otaTest"></param>
        /// <param name="headingLevel"></param>
        public void DoTestInfo(IReport wordReport, Test otaTest, int headingLevel)
        {
            // The style name is built from the level, so headingLevel 2 gives the style
            // "Heading2".
            wordReport.AddParagraphWithStyle($"Test : {otaTest.ID} : {otaTest.Name}", "Heading" + headingLevel.ToString());

            ITable tbl = wordReport.CreateTable(5, 2, false, new List<float> { 3, 3 });

            // iRow holds the row being filled and is advanced before each block. Path uses rows
            // 0–1, name rows 2–3, id and designer rows 4–5, creation date and approval status rows
            // 6–7, and the optional pending and applied pair rows 8–9.
            int iRow = 0;

            // test path
            tbl.GetCell(iRow, 0).SetText("Test Path");
            // Label rows are shaded. For path and name, both the label row and the value row span
            // the two columns.
            tbl.GetRow(iRow).Shading(shadeColor).CellColSpan(0, 2);
            iRow++;
            tbl.GetCell(iRow, 0).SetText(getTestFolder(otaTest));
            tbl.GetRow(iRow).CellColSpan(0, 2);

            // test name
            iRow++;
            tbl.GetCell(iRow, 0).SetText("Test Name");
            tbl.GetRow(iRow).Shading(shadeColor).CellColSpan(0, 2);
            iRow++;
            tbl.GetCell(iRow, 0).SetText(otaTest.Name);
            tbl.GetRow(iRow).CellColSpan(0, 2);

            // test id
            string testID = ((object)otaTest.ID).ToString();
            string responsible = getFieldValue(otaTest, "TS_RESPONSIBLE");

            iRow++;
            tbl.GetCell(iRow, 0).SetText("Test Id");
            tbl.GetCell(iRow, 1).SetText($"Designer");
            tbl.GetRow(iRow).Shading(shadeColor);

            iRow++;
            tbl.GetCell(iRow, 0).SetText(testID);
            tbl.GetCell(iRow, 1).SetText(responsible);

            iRow++;
            tbl.GetCell(iRow, 0).SetText($"Creation Date");
            tbl.GetCell(iRow, 1).SetText($"Approval Status");
            tbl.GetRow(iRow).Shading(shadeColor);

            iRow++;
            tbl.GetCell(iRow, 0).SetText(getFieldValue(otaTest, "TS_CREATION_DATE"));
            // The status field name comes from the state machine and is mapped to an ALM field
            // name through the options' ruleset entity.
            tbl.GetCell(iRow, 1).SetText(getFieldValue(otaTest, _TRO.rulesetEntity.GetFieldName(_StateMachine.StatusField)));

            string pending = getFieldValue(otaTest, _TRO.rulesetEntity.GetFieldName(_StateMachine.ParallelPendingField));
            string applied = getFieldValue(otaTest, _TRO.rulesetEntity.GetFieldName(_StateMachine.ParallelAppliedField));
            // The pending and applied rows appear only when at least one of the two values is
            // non-empty.
            if (pending.Length > 0 || applied.Length > 0)
            {
                iRow++;
                tbl.GetCell(iRow, 0).SetText("Approval Pending");
                tbl.GetCell(iRow, 1).SetText("Approval Applied");
                tbl.GetRow(iRow).Shading(shadeColor);

                iRow++;
                tbl.GetCell(iRow, 0).SetText(pending);
                tbl.GetCell(iRow, 1).SetText(applied);
            }

            foreach (String fld in _TRO.lstAddlTestFields)
            {
                iRow++;

                string fldName = _TRO.rulesetEntity.GetFieldName(fld);
                // Each configured extra field must have a matching entry in the test schema.
                // Otherwise Find returns null and reading ALMUserLabel throws.
                string userLabel = _TestSortedSchema.Find(m => m.ALMFldName.Equals(fldName)).ALMUserLabel;
                tbl.GetCell(iRow, 0).SetText(userLabel);
                tbl.GetCell(iRow, 0).Shading(shadeColor);
                tbl.GetCell(iRow, 1).SetText(getFieldValue(otaTest, fldName));
            }

            wordReport.AddBodyTable(tbl);
            wordReport.AddParagraph(" ");

            // rejection rationale
            String strRejectionRationale = getFieldValue(otaTest, _RulesetEntity.GetFieldName("REJECTION_REASON"));
            AddMemo(wordReport, "Rejection Reason", strRejectionRationale);

            // signature explanation
            String strSignatures = getFieldValue(otaTest, _RulesetEntity.GetFieldName("SIGNATURES"));
            AddMemo(wordReport, "Signatures", strSignatures);

            // description
            String strDescription = getFieldValue(otaTest, "TS_DESCRIPTION");
            AddMemo(wordReport, "Description", strDescription);

            // comments
            String strComments = getFieldValue(otaTest, "TS_DEV_COMMENTS");
            AddMemo(wordReport, "Comments", strComments);

            AttachmentFactory atts = (AttachmentFactory)otaTest.Attachments;
            // The "[force_refresh]" filter is passed to NewList. Attachments are added only when
            // the list is not empty.
            List attlist = atts.NewList("[force_refresh]");
            if (attlist.Count > 0)
            {
                _TRO.attachmentHelper.AddAttachments(wordReport, attlist, shadeColor);
            }
        }

        /// <summary>
        /// AddSteps
        /// </summary>
        /// <param name="wordReport"></param>
        /// <param name="otaTest"></param>
        public void AddSteps(IReport wordReport, Test otaTest)
        {
            wordReport.AddParagraph();
            wordReport.AddParagraph("Step Information", Format_Heading);

            DesignStepFactory dsf = (DesignStepFactory)otaTest.DesignStepFactory;
            // The list is read with indexes 1 through Count, and the loop position is printed as
            // the step number.
            Mercury.TD.Client.Ota.QC9.List lstSteps = dsf.NewList("");
            if (lstSteps.Count > 0)
            {
                for (int iStep = 1; iStep <= lstSteps.Count; iStep++)
                {
                    DesignStep otaDesStep = (DesignStep)lstSteps[iStep];
                    DoStepInfo(wordReport, otaDesStep, iStep);
                }
            }
            else
            {
                // A test with no design steps gets a single tabbed placeholder line instead of
                // step tables.
                wordReport.AddParagraph().AddRun().AddTab().AddText("<< No Steps >>");
            }
        }

        /// <summary>
        /// DoStepInfo
        /// </summary>
        /// <param name="wordReport"></param>
        /// <param name="otaDesStep"></param>
        /// <param name="iStepNumber"></param>
        void DoStepInfo(IReport wordReport, DesignStep otaDesStep, int iStepNumber)
        {

            // Row 0 holds the number and name labels and row 1 their values. Extra fields start at
            // row 2.
            ITable tbl = wordReport.CreateTable(2, 2, false, new List<float> { 2, 2.5f });

            tbl.GetCell(0, 0).SetText("Step Number");
            tbl.GetCell(0, 1).SetText("Step Name");
            tbl.GetRow(0).Shading(shadeColor);

            tbl.GetCell(1, 0).SetText(iStepNumber.ToString());
            tbl.GetCell(1, 1).SetText(otaDesStep.StepName);

            // specific step fields
            int iRow = 1;
            foreach (string fld in _TRO.lstAddlStepFields)
            {
                iRow++;
                string fldName = _RulesetEntity.GetFieldName(fld);

                // As in DoTestInfo, every extra step field must exist in the design-step schema,
                // or reading ALMUserLabel throws.
                string userLabel = _DesStepSortedSchema.Find(m => m.ALMFldName.Equals(fldName)).ALMUserLabel;
                tbl.GetCell(iRow, 0).SetText(userLabel);
                tbl.GetCell(iRow, 0).Shading(shadeColor);

                dynamic vlu = otaDesStep[fldName];
                // A null field value becomes an empty string, so SetText always receives text.
                vlu = (vlu == null) ? "" : vlu.ToString();
                tbl.GetCell(iRow, 1).SetText(vlu);
            }

            // description and expected results
            iRow++;
            string strDescription = otaDesStep.StepDescription;
            // force is true, so the Description and Expected labels appear even when the text is
            // empty. The returned row count moves iRow past both rows.
            iRow += AddMemoToTable(wordReport, tbl, "Description", strDescription, iRow, true);

            String strExpected = otaDesStep.StepExpectedResult;
            iRow += AddMemoToTable(wordReport, tbl, "Expected", strExpected, iRow, true);

            wordReport.AddBodyTable(tbl);

            // add attachments
            AttachmentFactory atts = (AttachmentFactory)otaDesStep.Attachments;
            Mercury.TD.Client.Ota.QC9.List attlist = atts.NewList("[force_refresh]");
            if (attlist.Count > 0)
            {
                _TRO.attachmentHelper.AddAttachments(wordReport, attlist, shadeColor);
            }

            wordReport.AddParagraph();
        }


        /// <summary>
        /// AddMemo
        /// </summary>
        /// <param name="wordReport"></param>
        /// <param name="label"></param>
        /// <param name="text"></param>
        void AddMemo(IReport wordReport, string label, string text, bool force = false, float widthInches = 6.5f)
        {
            // The non-short-circuit | evaluates both operands, so text must not be null even when
            // force is true. An empty text with force still produces a table.
            if (text.Length > 0 | force)
            {
                ITable tbl = wordReport.CreateTable(2, 1, false, new List<float> { widthInches });

                tbl.GetCell(0, 0).SetText(label);
                tbl.GetRow(0).Shading(shadeColor);

                // handle HTML content
                if (text.ToUpper().StartsWith("<HTML"))
                {
                    string html = text.Replace("<div>", "<p>").Replace("</div>","</p>");
                    tbl.GetCell(1, 0).AppendHtml(wordReport, html);
                }
                else
                {
                    // Only CRLF splits lines, so a lone LF stays inside a paragraph. Empty text
                    // yields one empty paragraph.
                    string[] lstLines = text.Split(new[] { "\r\n" }, StringSplitOptions.None);

                    foreach (string line in lstLines)
                    {
                        IParagraph para = tbl.GetCell(1, 0).AddParagraph(line);
                        para.SetLineSpacing(0);
                    }
                }

                wordReport.AddBodyTable(tbl);
                // The empty paragraph after the table keeps consecutive memo tables apart.
                wordReport.AddParagraph();
            }
        }

        /// <summary>
        /// AddMemoToTable
        /// </summary>
        /// <param name="wordReport"></param>
        /// <param name="tbl"></param>
        /// <param name="label"></param>
        /// <param name="text"></param>
        /// <param name="row"></param>
        /// <param name="force"></param>
        /// <returns></returns>
        private int AddMemoToTable(IReport wordReport, ITable tbl, string label, string text, int row, bool force = false)
        {

            // The label goes in row `row` and the content in row `row + 1`. Both rows span every
            // column when the table has more than one.
            if (text.Length > 0 | force)
            {
                tbl.GetCell(row, 0).SetText(label);
                if (tbl.ColCount > 1) tbl.GetRow(row).CellColSpan(0, tbl.ColCount);
                tbl.GetRow(row).Shading(shadeColor);

                if (tbl.ColCount > 1) tbl.GetRow(row + 1).CellColSpan(0, tbl.ColCount);

                ITableCell cell = tbl.GetCell(row + 1, 0);

                // handle HTML content
                if (text.ToUpper().StartsWith("<HTML"))
                {
                    string html = text.Replace("<div>", "<p>").Replace("</div>", "</p>");

                    cell.AppendHtml(wordReport, html);
                }
                else
                {
                    string[] lstLines = text.Split(new[] { "\r\n" }, StringSplitOptions.None);

                    foreach (string line in lstLines)
                    {
                        IParagraph para = cell.AddParagraph(line);
                        para.SetLineSpacing(0);
                    }
                }

                // Reports how many rows were used (2 when written, 0 when skipped) so the caller
                // can advance its row counter.
                return 2;
            }
            else
            {
                return 0;
            }
        }

        private void AddPageInfo(IRun run)
        {
            // The PAGE and NUMPAGES fields are evaluated by the document, giving text such as
            // "Page 3 of 10".
            run.AddText("Page ").AddSimpleField("PAGE").AddText(" of ").AddSimpleField("NUMPAGES");
        }

        // get the path of the test's subject folder
        string getTestFolder(Test oTest)
        {
            Mercury.TD.Client.Ota.QC9.TreeManager tm = (Mercury.TD.Client.Ota.QC9.TreeManager)_TRO.otaTDConn.TreeManager;
            // The TS_SUBJECT field holds the test's subject folder node, and its Path is returned
            // as the displayed test path.
            Mercury.TD.Client.Ota.QC9.SubjectNode parentNode = (Mercury.TD.Client.Ota.QC9.SubjectNode)oTest["TS_SUBJECT"];
            return parentNode.Path;
        }

        // return field value as a  string, convert null to empty string
        string getFieldValue(Test otaTest, string fieldName)
        {
            // Field values may be null or of any type; null becomes "" and anything else is
            // converted with ToString.
            dynamic tmp = otaTest[fieldName];
            if (tmp == null) tmp = "";
            return tmp.ToString();
        }

        // return field value as a  string, convert null to empty string
        string getFieldValue(DesignStep otaDesStep, string fieldName)
        {
            dynamic tmp = otaDesStep[fieldName];
            if (tmp == null) tmp = "";
            return tmp.ToString();
        }
    }
}
