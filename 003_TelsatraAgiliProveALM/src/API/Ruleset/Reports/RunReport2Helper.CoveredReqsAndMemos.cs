/*
 * Builds the requirement-coverage and memo parts of a word-processing run report from ALM test and
 * requirement objects. DoCoveredReqs reads a test's coverage list. When extra requirement fields
 * are configured, it writes one two-column table per requirement, looks up each field in the
 * sorted schema for that requirement's type, and sends memo fields to AddMemoToTable. Otherwise it
 * writes one shared table that lists every requirement. AddMemo and AddMemoToTable render text the
 * same way, as HTML or as CRLF-separated paragraphs, and the table variant also fills in an image
 * path placeholder and reports how many rows it used.
 */
using Telsatra.AgiliProve.Core.API.Interfaces;
using System;
using System.Data.OleDb;
using System.IO;

using Telsatra.CoreReporting;
using Telsatra.CoreReporting.Interfaces;
using System.Collections.Generic;
using System.Net.Http;
using Mercury.TD.Client.Ota.QC9;
using Newtonsoft.Json;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Models;
using Telsatra.AgiliProve.Core.API.Factories;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Reports
{
    internal partial class RunReport2Helper
    {
        public void DoCoveredReqs(Telsatra.CoreReporting.Interfaces.IReport wordReport, Test otaTest)
        {
            // The OTA coverage list is indexed from 1, which is why both loops below run ii from 1
            // up to and including Count.
            List otaReqs = (List)otaTest.GetCoverList();
            if (otaReqs.Count > 0)
            {
                wordReport.AddParagraph("Requirement Coverage",this.Format_Heading);
                // With additional fields configured, each requirement gets its own table; without
                // them, every requirement shares a single table.
                if (_RRO.runReportConfig.ReqAddlFields.Count > 0)
                {
                    ModelFactory<ALMSchemaField> mfALMSchemaField = new ModelFactory<ALMSchemaField>();
                    for (int ii = 1; ii <= otaReqs.Count; ii++)
                    {
                        Req otaReq = (Req)otaReqs[ii];
                        // The plain attachment path is kept for rich content. Other memos get a
                        // requirement-specific prefix: for ID 42 the path becomes attachPath +
                        // "REQ_42_".
                        string otaAttachPath = GetAttachPath((AttachmentFactory)otaReq.Attachments, "");
                        string imageAttachPath = otaAttachPath + "REQ_" + otaReq.ID + "_";
                        // The schema is fetched inside the loop because each requirement's TypeId
                        // can select a different field set.
                        List<IALMSchemaField> otaSchemaFields = ((IALMSystemEntitySupport)_RRO.almRunSystemEntitySupport).ALMSystemSupport.AlmHelper.GetSortedSchemaReqType(otaReq.TypeId, mfALMSchemaField, null);
                        // nRow is the next row to write. A plain or unknown field takes one row,
                        // and a memo takes the count that AddMemoToTable returns (2 or 0).
                        int nRow = 0;
                        var tbl = wordReport.CreateTable(1, 2, false, new List<float> { 2.0f, 3.5f });
                        tbl.GetCell(nRow, 0).SetText("Req Info (ID : [Type] : Name)", null);
                        tbl.GetCell(nRow, 0).Shading(this.shadeColor);
                        tbl.GetCell(nRow, 1).SetText(string.Format("{0} : [{1}] : {2}", otaReq.ID.ToString(), otaReq.TypeId, otaReq.Name), null);
                        nRow += 1;
                        foreach (string fieldName in _RRO.runReportConfig.ReqAddlFields)
                        {
                            // Configured names are first mapped through the ruleset entity, and
                            // that mapped name is what the schema lookup and the rich-content
                            // check use.
                            string mlpsFieldName = _RRO.rulesetEntity.GetFieldName(fieldName);
                            IALMSchemaField foundField = GetSchemaField(otaSchemaFields, mlpsFieldName);
                            // An unmatched field still gets a row with a placeholder value, so a
                            // misconfigured name shows up in the report instead of vanishing.
                            if (foundField == null)
                            {
                                tbl.GetCell(nRow, 0).SetText(mlpsFieldName, null);
                                tbl.GetCell(nRow, 0).Shading(shadeColor);
                                string strUnknownField = "<< Unknown Field >>";
                                tbl.GetCell(nRow, 1).SetText(strUnknownField, null);
                                nRow += 1;
                            }
                            else
                            {
                                string strUserLabel = foundField.ALMUserLabel;
                                string strFieldVal = GetFieldValue(foundField, otaReq);
                                if (foundField.ALMType == Constants.TDFIELD_TYPE.TDTYPE_MEMO)
                                {
                                    // Only the rich-content field gets the bare attachment path;
                                    // every other memo gets the REQ-prefixed path built above.
                                    if (mlpsFieldName.Equals("RQ_REQ_RICH_CONTENT"))
                                        nRow += AddMemoToTable(wordReport, tbl, strUserLabel, strFieldVal, nRow, true, otaAttachPath);
                                    else
                                        nRow += AddMemoToTable(wordReport, tbl, strUserLabel, strFieldVal, nRow, true, imageAttachPath);
                                }
                                else
                                {
                                    tbl.GetCell(nRow, 0).SetText(strUserLabel, null);
                                    tbl.GetCell(nRow, 0).Shading(shadeColor);
                                    tbl.GetCell(nRow, 1).SetText(strFieldVal, null);
                                    nRow += 1;
                                }
                            }
                        }
                        wordReport.AddBodyTable(tbl);
                        wordReport.AddParagraph();
                    }
                }
                else
                {
                    // In this branch one table holds all requirements, one row each.
                    var tbl = wordReport.CreateTable(1, 2, false, new List<float> { 2.0f, 3.5f });
                    int nRow = 0;
                    string strBString = "Req Info (ID : [Type] : Name)";
                    for (int ii = 1; ii <= otaReqs.Count; ii++)
                    {
                        Req otaReq = (Req)otaReqs[ii];
                        tbl.GetCell(nRow, 0).SetText(strBString, null);
                        tbl.GetCell(nRow, 0).Shading(shadeColor);
                        tbl.GetCell(nRow, 1).SetText(string.Format("{0} : [{1}] : {2}", otaReq.ID.ToString(), otaReq.TypeId, otaReq.Name), null);
                        // Blanking the label after the first pass makes only the first row carry
                        // it. With three requirements, rows 2 and 3 have an empty left cell.
                        strBString = "";
                        nRow += 1;
                    }
                    wordReport.AddBodyTable(tbl);
                    wordReport.AddParagraph();
                }
            }
        }
        /// <summary>
        /// Turns null into an empty string and anything else into its ToString result.
        /// </summary>
        protected string getObjectText(object o)
        {
            if (o != null)
                return o.ToString();
            else
                return "";
        }
        /// <summary>
        /// Writes a standalone table with a shaded label row over a content row, followed by a
        /// paragraph. Empty text is skipped unless force is set.
        /// </summary>
        private void AddMemo(Telsatra.CoreReporting.Interfaces.IReport wordReport, string label, string text, bool force = false, float widthInches = 6.5f)
        {
            if ((text.Length > 0) || force)
            {
                var tbl = wordReport.CreateTable(2,1, false, new List<float> { widthInches });
                tbl.GetCell(0, 0).SetText(label, null);
                tbl.GetRow(0).Shading(shadeColor);
                // The check is case-insensitive, so any text beginning with "<html" in any casing
                // goes through the HTML path.
                if (text.ToUpper().StartsWith("<HTML"))
                {
                    // This is important, because memos have the prefix <Div>
                    // Divs are not currently handled by Telsatra.CoreOpenXmlReportingg, but
                    // a little paragraph replacement will do the trick.
                    string modHtml = text.Replace("<div>", "<p>").Replace("</div>", "</p>");
                    tbl.GetCell(1, 0).AppendHtml(wordReport, modHtml);
                }
                else
                {
                    // Splits only on CRLF and keeps empty pieces, so blank lines become empty
                    // paragraphs with zero line spacing.
                    string[] paras = text.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                    foreach (string para in paras)
                    {
                        IParagraph p = tbl.GetCell(1, 0).AddParagraph(para);
                        p.SetLineSpacing(0);
                    }
                }
                wordReport.AddBodyTable(tbl);
                wordReport.AddParagraph();
            }
        }
        /// <summary>
        /// Writes the label at row and the memo at row + 1 in an existing table, then returns 2 so
        /// the caller can advance its row counter, or 0 when nothing was written.
        /// </summary>
        private int AddMemoToTable(Telsatra.CoreReporting.Interfaces.IReport wordReport, Telsatra.CoreReporting.Interfaces.ITable tbl, string label, string passText, int row, bool force = false, string attachPath="")
        {
            string modText = passText;
            // The placeholder is replaced only when a path is given; otherwise the text is used as
            // it is.
            if (attachPath.Length > 0)
            {
                modText = modText.Replace("[IMAGE_BASE_PATH_PLACEHOLDER]", attachPath);
            }
            if ((modText.Length > 0) || force)
            {
                tbl.GetCell(row, 0).SetText(label, null);
                // In multi-column tables, both the label row and the content row span every
                // column, so the memo uses the full table width.
                if (tbl.ColCount > 1)
                    tbl.GetRow(row).CellColSpan(0, tbl.ColCount);
                tbl.GetRow(row).Shading(shadeColor);
                if (tbl.ColCount > 1)
                    tbl.GetRow(row + 1).CellColSpan(0, tbl.ColCount);
                Telsatra.CoreReporting.Interfaces.ITableCell cell = tbl.GetCell(row + 1, 0);
                if (modText.ToUpper().StartsWith("<HTML"))
                {
                    // This is important, because memos have the prefix <Div>
                    // Divs are not currently handled by Telsatra.CoreOpenXmlReportingg, but
                    // a little paragraph replacement will do the trick.
                    string modHtml = modText.Replace("<div>", "<p>").Replace("</div>", "</p>");
                    cell.AppendHtml(wordReport, modHtml);
                }
                else
                {
                    string[] paras = modText.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                    foreach (string para in paras)
                    {
                        IParagraph p = cell.AddParagraph(para);
                        p.SetLineSpacing(0);
                    }
                }
                return 2;
            }
            return 0;
        }
        /// <summary>
        /// Appends "Page N of M" using the PAGE and NUMPAGES field codes, which the word processor
        /// fills in when it lays out the document.
        /// </summary>
        private void AddPageInfo(IRun run)
        {
            run
                .AddText("Page ", null)
                .AddSimpleField("PAGE")
                .AddText(" of ", null)
                .AddSimpleField("NUMPAGES")
                ;
        }
        private string getTestFolder(Test oTest)
        {
            // Looks up the test's TS_SUBJECT value in the connection's subject tree and returns
            // the full path of that folder node.
            TreeManager tm = (TreeManager)_RRO.otaTDConn.TreeManager;
            SubjectNode tfNode = (SubjectNode)tm.get_NodeByPath(oTest["TS_SUBJECT"]);
            return tfNode.Path;
        }
    }
}
