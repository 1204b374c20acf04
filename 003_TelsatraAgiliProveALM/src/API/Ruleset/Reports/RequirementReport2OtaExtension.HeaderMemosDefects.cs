/*
 * Builds parts of a Word requirement report: header and footer lines, labelled memo blocks, and a
 * section listing the defects linked to an ALM requirement. Header and footer config lines are
 * split on "~" into left, center and right text placed at tab stops, and the "#PAGE_INFO#" segment
 * becomes page-number fields. Memo text is written either as HTML or as one paragraph per CRLF
 * line, into its own two-row table or into two rows of an existing table. The defect section walks
 * the requirement's bug links, keeps those passing CheckReqBugLink unless all defects are asked
 * for, and writes either one table per defect with extra fields or one shared summary table.
 */
using log4net;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Models;
using Telsatra.AgiliProve.ALM.API.Ruleset.Reports;

using Telsatra.AgiliProve.Core.API.Factories;
using Telsatra.AgiliProve.Core.API.Models;
using Telsatra.AgiliProve.Core.API.Models.Ruleset;
using Telsatra.AgiliProve.Core.Ruleset;
using Telsatra.CoreReporting;
using Telsatra.CoreReporting.Interfaces;
using Mercury.TD.Client.Ota.QC9;
using Link = Mercury.TD.Client.Ota.QC9.Link;
using Microsoft.CSharp;

using System;
using System.Collections.Generic;
using Telsatra.AgiliProve.ALM.API.Ruleset;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Reports
{
    internal partial class RequirementReport2OtaExtension : IDataExtension
    {



        /// <summary>
        /// Parses every config line before writing anything, then writes header paragraphs after
        /// InitializeHeader and footer paragraphs after InitializeFooter. Each line needs at least
        /// two "~" separators, or items[1] or items[2] throws IndexOutOfRangeException; extra
        /// segments are ignored. For example, "Title~#PAGE_INFO#~Rev" gives left "Title", center
        /// "Page X of Y" and right "Rev".
        /// </summary>
        void DoHeaderFooter(IReport wordReport, ReqReportConfig reqReportConfig)
        {
            List<CHeaderFooterLine> headerLines = new List<CHeaderFooterLine>();
            foreach (string line in reqReportConfig.HeaderLines)
            {
                string[] items = line.Split("~".ToCharArray());
                headerLines.Add(new CHeaderFooterLine() { _sLeft = items[0], _sCenter = items[1], _sRight = items[2] });
            }

            List<CHeaderFooterLine> footerLines = new List<CHeaderFooterLine>();
            foreach (string line in reqReportConfig.FooterLines)
            {
                string[] items = line.Split("~".ToCharArray());
                footerLines.Add(new CHeaderFooterLine() { _sLeft = items[0], _sCenter = items[1], _sRight = items[2] });
            }

            // The single "watermark" parameter value is passed as both arguments of
            // InitializeHeader.
            bool watermark = _ReportConsequence.GetParamValueBool("watermark");
            wordReport.InitializeHeader(watermark, watermark);
            foreach (CHeaderFooterLine headerItems in headerLines)
            {
                IParagraph headerPara = wordReport.AddHeaderParagraph();
                // All three segments go into one run, and the two AddTab calls below move the
                // second and third segments to these stops, centered at 3.25 and right-aligned at
                // 6.5.
                headerPara.AddTabStop(3.25f, enumTabStopValues.Center);
                headerPara.AddTabStop(6.5f, enumTabStopValues.Right);
                IRun run = headerPara.AddRun();
                // Only an exact, case-sensitive match of the whole segment becomes page fields;
                // any other text has its tokens expanded by ParseTokens.
                if (headerItems._sLeft.Equals("#PAGE_INFO#"))
                    AddPageInfo(run);
                else
                    run.AddText(_RulesetEntity.ParseTokens(headerItems._sLeft));
                run.AddTab();

                if (headerItems._sCenter.Equals("#PAGE_INFO#"))
                    AddPageInfo(run);
                else
                    run.AddText(_RulesetEntity.ParseTokens(headerItems._sCenter));
                run.AddTab();

                if (headerItems._sRight.Equals("#PAGE_INFO#"))
                    AddPageInfo(run);
                else
                    run.AddText(_RulesetEntity.ParseTokens(headerItems._sRight));
            }
            // Footer lines follow the same layout and "#PAGE_INFO#" rule as the header lines.
            wordReport.InitializeFooter();
            foreach (CHeaderFooterLine footerItems in footerLines)
            {
                IParagraph footerPara = wordReport.AddFooterParagraph();
                footerPara.AddTabStop(3.25f, enumTabStopValues.Center);
                footerPara.AddTabStop(6.5f, enumTabStopValues.Right);
                IRun run = footerPara.AddRun();
                if (footerItems._sLeft.Equals("#PAGE_INFO#"))
                    AddPageInfo(run);
                else
                    run.AddText(_RulesetEntity.ParseTokens(footerItems._sLeft));
                run.AddTab();

                if (footerItems._sCenter.Equals("#PAGE_INFO#"))
                    AddPageInfo(run);
                else
                    run.AddText(_RulesetEntity.ParseTokens(footerItems._sCenter));
                run.AddTab();

                if (footerItems._sRight.Equals("#PAGE_INFO#"))
                    AddPageInfo(run);
                else
                    run.AddText(_RulesetEntity.ParseTokens(footerItems._sRight));
            }
        }



        /// <summary>
        /// Writes nothing when the text is empty, unless force is set. Otherwise it builds a
        /// two-row, one-column table with the shaded label in row 0 and the content in row 1, then
        /// adds an empty paragraph after the table as a spacer. A null text throws on Length.
        /// </summary>
        void AddMemo(IReport wordReport, string label, string text, bool force = false, float widthInches = 6.5f)
        {
            if ((text.Length > 0) | (force == true))
            {
                ITable tbl = wordReport.CreateTable(2, 1,false, new List<float>() { widthInches });
                tbl.GetCell(0, 0).SetText(label);
                tbl.GetRow(0).Shading(shadeColor);
                // The HTML check ignores case because the text is upper-cased first, so "<html>"
                // and "<HTML>" both qualify; div tags are turned into p tags before AppendHtml, so
                // each div becomes a paragraph.
                if ((text.ToUpper()).StartsWith("<HTML"))
                {
                    string htmlText = text.Replace("<div>", "<p>").Replace("</div>", "</p>");
                    tbl.GetCell(1, 0).AppendHtml(wordReport, htmlText);
                }
                else
                {
                    // Only CRLF pairs split the text, so a lone "\n" stays inside one paragraph;
                    // each paragraph gets line spacing 0.
                    string[] memoLines = text.Split(new string[] { "\r\n" }, StringSplitOptions.None);     //break lines at carriage return
                    foreach (string line in memoLines)
                    {
                        IParagraph para = tbl.GetCell(1, 0).AddParagraph(line);
                        para.SetLineSpacing(0);
                    }
                }
                wordReport.AddBodyTable(tbl);
                wordReport.AddParagraph();
            }
        }
        /// <summary>
        /// Writes the label into row and the memo into row + 1 of the caller's table, and returns
        /// how many rows it used: 2 when written, 0 when skipped. This lets the caller add the
        /// result to its running row index.
        /// </summary>
        int AddMemoToTable(IReport wordReport, ITable tbl, string label, string passText, int row, bool force = false, string attachPath = "")
        {
            if ((passText.Length > 0) | (force == true))
            {
                string text = passText;

                // The image placeholder is replaced only when an attachment path is given;
                // otherwise the text keeps it unchanged.
                if (attachPath.Length > 0)
                {
                    text = text.Replace("[IMAGE_BASE_PATH_PLACEHOLDER]", attachPath);
                }

                tbl.GetCell(row, 0).SetText(label);
                // In a table with more than one column, both the label row and the content row
                // have cell 0 spanned across every column, so in a two-column defect table the
                // memo takes the full width.
                if (tbl.ColCount > 1)
                    tbl.GetRow(row).CellColSpan(0, tbl.ColCount);
                tbl.GetRow(row).Shading(shadeColor);
                if (tbl.ColCount > 1)
                    tbl.GetRow(row + 1).CellColSpan(0, tbl.ColCount);
                ITableCell memoCell = tbl.GetCell(row + 1, 0);
                if ((text.ToUpper()).StartsWith("<HTML"))
                {
                    string htmlText = text.Replace("<div>", "<p>").Replace("</div>", "</p>");
                    memoCell.AppendHtml(wordReport, htmlText);
                }
                else
                {
                    string[] memoLines = text.Split(new string[] { "\r\n" }, StringSplitOptions.None);     //break lines at carriage return
                    foreach (string line in memoLines)
                    {
                        IParagraph para = memoCell.AddParagraph(line);
                        para.SetLineSpacing(0);
                    }
                }
                return 2;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Chains "Page ", the PAGE field, " of " and the NUMPAGES field onto the same run, which
        /// renders as "Page 3 of 10".
        /// </summary>
        void AddPageInfo(IRun run)
        {
            run.AddText("Page ").AddSimpleField("PAGE").AddText(" of ").AddSimpleField("NUMPAGES");
        }

        /// <summary>
        /// Always writes the "Linked Defects" heading. When defect fields are configured, each
        /// defect gets its own detailed table; otherwise all matching defects share one summary
        /// table.
        /// </summary>
        public void DoLinkedDefects(IReport wordReport, ReqReportConfig reqReportConfig, Req otaReq, bool allDefects)
        {
            wordReport.AddParagraph("Linked Defects", Format_Heading);
            if (reqReportConfig.DefectAddlFields.Count > 0)
            {
                ModelFactory<ALMSchemaField> almSchemaFieldFactory = new ModelFactory<ALMSchemaField>();
                ILinkable linkable = (ILinkable)otaReq;
                // The OTA list is indexed from 1, so the loop runs from 1 up to and including
                // Count.
                List linkList = ((LinkFactory)linkable.BugLinkFactory).NewList("[force_refresh]");
                for (var idx = 1; idx <= linkList.Count; idx++)
                {
                    Link reqLink = (Link)linkList[idx];
                    // With allDefects set, CheckReqBugLink is skipped and every bug link is
                    // included.
                    if (allDefects || CheckReqBugLink(reqLink))
                    {
                        Bug otaDefect = (Bug)reqLink.TargetEntity;
                        int r = 0;
                        // The first row has two label paragraphs in the shaded left cell; the
                        // right cell holds "ID : Summary" and the link info, with a null link info
                        // written as an empty paragraph.
                        ITable tbl = wordReport.CreateTable(1, 2, false, new List<float>() { 2.0f, 3.5f });
                        tbl.GetCell(r, 0).SetText("Defect Id : Defect Summary");
                        tbl.GetCell(r, 0).AddParagraph("Link Info");
                        tbl.GetCell(r, 0).Shading(shadeColor);
                        tbl.GetCell(r, 1).AddParagraph(string.Format("{0} : {1}", otaDefect.ID.ToString(), otaDefect.Summary)).SetLineSpacing(0);
                        tbl.GetCell(r, 1).AddParagraph(GetLinkedByInfo(reqLink) ?? "").SetLineSpacing(0);
                        r++;
                        {//Start.AttachProcessingForOneSetOfAttachment
                            AttachmentFactory attFact = (AttachmentFactory)otaDefect.Attachments;
                            // The prefix "BUG_<id>_" is passed to GetAttachPath, and the result
                            // replaces the image placeholder in memo fields below.
                            dynamic attachPath = GetAttachPath(attFact, "BUG_" + otaDefect.ID.ToString() + "_");

                            foreach (string item in reqReportConfig.DefectAddlFields)
                            {
                                // Names are trimmed before lookup; a name not found in
                                // _DefectSchema still gets a row, showing "<< Unknown Field >>"
                                // instead of being dropped.
                                string almFieldName = item.Trim();
                                IALMSchemaField almSchemaField = GetSchemaField(_DefectSchema, almFieldName);
                                if (almSchemaField == null)
                                {
                                    tbl.GetCell(r, 0).SetText(almFieldName);
                                    tbl.GetCell(r, 0).Shading(shadeColor);
                                    string almFieldValue = "<< Unknown Field >>";
                                    tbl.GetCell(r, 1).SetText(almFieldValue);
                                    r++;
                                }
                                else
                                {
                                    string reportLabel = almSchemaField.ALMUserLabel;
                                    string RecordformatedValue = GetFieldValue(almSchemaField, otaDefect);

                                    // TDTYPE_MEMO fields go through the memo path with force set, so
                                    // they always take two rows even when empty.
                                    if (almSchemaField.ALMType == Constants.TDFIELD_TYPE.TDTYPE_MEMO)
                                    {
                                        r += AddMemoToTable(wordReport, tbl, reportLabel, RecordformatedValue, r, true, attachPath);
                                    }
                                    else
                                    {
                                        // Non-memo fields take one row each: the shaded user label
                                        // on the left and the formatted value on the right.
                                        tbl.GetCell(r, 0).SetText(reportLabel);
                                        tbl.GetCell(r, 0).Shading(shadeColor);
                                        tbl.GetCell(r, 1).SetText(RecordformatedValue);
                                        r++;
                                    }
                                }
                            }
                            // Each defect's table is added after all of its fields are written. In
                            // this layout, no matching links means only the heading appears, with
                            // no "<< None >>" line.
                            wordReport.AddBodyTable(tbl);
                            wordReport.AddParagraph();
                        }//End.AttachProcessingForOneSetOfAttachment
                    }
                }
            }
            else
            {
                // One table is shared by all matching defects, and r counts how many have been
                // written.
                ITable tbl = wordReport.CreateTable(1, 2, false, new List<float>() { 2.0f, 3.5f });
                int r = 0;

                ILinkable linkable = (ILinkable)otaReq;
                List linkList = ((LinkFactory)linkable.BugLinkFactory).NewList("[force_refresh]");
                for (var idx = 1; idx <= linkList.Count; idx++)
                {
                    Link reqLink = (Link)linkList[idx];

                    if (allDefects || CheckReqBugLink(reqLink))
                    {
                        Bug otaDefect = (Bug)reqLink.TargetEntity;
                        // The label paragraphs go only into row 0; later rows have a shaded but
                        // empty label cell. For example, with three matching defects, rows 0 to 2
                        // are filled and only row 0 has labels.
                        if (r == 0)
                        {
                            tbl.GetCell(r, 0).SetText("Defect Id : Defect Summary");
                            tbl.GetCell(r, 0).AddParagraph("Link Info");
                        }
                        tbl.GetCell(r, 0).Shading(shadeColor);
                        tbl.GetCell(r, 1).AddParagraph(string.Format("{0} : {1}", otaDefect.ID.ToString(), otaDefect.Summary)).SetLineSpacing(0);
                        tbl.GetCell(r, 1).AddParagraph(GetLinkedByInfo(reqLink) ?? "").SetLineSpacing(0);
                        r++;
                    }
                }
                // The table is added only when at least one defect matched; otherwise the
                // placeholder paragraph is written in its place.
                if (r != 0)
                {
                    wordReport.AddBodyTable(tbl);
                    wordReport.AddParagraph();
                }
                else
                {
                    wordReport.AddParagraph("  << None >>");
                }
            }
        }
    }//class RequirementReport2OtaExtension : IDataExtension
}
