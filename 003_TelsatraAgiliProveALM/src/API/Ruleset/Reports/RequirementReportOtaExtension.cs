/*
 * Builds a Word (.docx) report for one ALM requirement and all requirements below it, reading them
 * through the OTA client. RunMethod checks its input and stores the consequence, the requirement
 * factory, the requirement support and the "Req" ruleset entity in fields, so the private helpers
 * work only after it has set them. It then picks a free file name in the user's Documents folder,
 * writes the header and footer, and starts recursion at the root requirement. DoReqInfo and
 * AddRequirements call each other: each requirement gets a heading for its depth, memo blocks and
 * an optional field table, and then its children one level deeper.
 */
using System;
using System.Collections.Generic;
using Telsatra.AgiliProve.ALM.API.Ruleset;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.Data;
using Telsatra.AgiliProve.ALM.Data.COM;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.Ruleset;
using Telsatra.CoreReporting.Interfaces;
using Telsatra.OpenXmlReporting;
using Mercury.TD.Client.Ota.QC9;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Reports 
{
    class RequirementReportOtaExtension : IDataExtension
    {
        public const string SHORT_DESC = "!PlugIn: OtaRequriementReport";
        public const string LONG_DESC = "Requirement Report Ota functionality";

        /// <summary>
        /// Set on each RunMethod call; supplies the extra field list, the header and footer lines
        /// and the "watermark" parameter.
        /// </summary>
        RequirementReportConsequence _ReportConsequence = null;
        Telsatra.AgiliProve.Core.Ruleset.AbstractRulesetEntity _RulesetEntity = null;

        private IRequirementSystemEntitySupport _reqSES = null;

        //TDConnection and ReqFactory to invoke OTA methods
        private TDConnection otaTDConn = null;
        /// <summary>
        /// Taken from the connection on each RunMethod call; AddRequirements uses it to fetch the
        /// children of each requirement.
        /// </summary>
        private ReqFactory _otaReqFactory = null;
        private IALMSystemEntitySupport almSystemEntitySupport; 

        //IFormatInfo objects
        IFormatInfo Format_Heading = null;

        //Color objects
        System.Drawing.Color shadeColor = System.Drawing.Color.LightGray;

        /// <summary>
        /// Only stores the connection and support object; no OTA call is made until RunMethod.
        /// </summary>
        public RequirementReportOtaExtension(TDConnection otaTDConn, IALMSystemEntitySupport almSystemEntitySupport)
        {
            this.otaTDConn = otaTDConn; 
            this.almSystemEntitySupport = almSystemEntitySupport;
        }

        /// <summary>
        /// Expects exactly one parameter, which the cast requires to be a
        /// RequirementReportConsequence. Returns the full path of the .docx that was written.
        /// </summary>
        public Object RunMethod(Object[] parameters)
        {
            if (parameters.Length != 1)
            {
                throw new ArgumentException("Incorrect number of parameters");
            }
            // Reports run only for the HP integration client; any other client type stops here
            // before any field is set.
            if (((IALMAgiliProveSupport)this.almSystemEntitySupport.ALMSystemSupport).ClientType !=Data.Enums.ALMClientType.HPINTEGRATION) 
            {
                throw new InvalidOperationException("TestPlanReport is current not supported for non Integration Client");
            }

            _ReportConsequence = (RequirementReportConsequence)parameters[0];
            _otaReqFactory = otaTDConn.ReqFactory;

            _reqSES = (IRequirementSystemEntitySupport)almSystemEntitySupport;

            AlmReqData _almReqData = (AlmReqData)_reqSES.AlmReqData;

            var otaReq = _almReqData.GetOtaReq();

            _RulesetEntity = (AbstractRulesetEntity)_reqSES.RulesetContext.GetRulesetEntity("Req");

            // Uses the first state machine the ruleset entity names.
            IStateMachine stateMachine = _RulesetEntity.GetStateMachine(_RulesetEntity.GetStateMachineNames()[0]);

            string sDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            string sFileName = sDir+@"\"+@"Req_"+otaTDConn.DomainName.CleanFileName('-')+@"-"+otaTDConn.ProjectName.CleanFileName('-')+@"__"+_reqSES.Id+@"_"+_reqSES.Name.CleanFileName('-').Replace(' ', '_');

            string sFN = sFileName + ".docx";
            //now remove
            int iFile = 0;
            // File.Delete does not throw when the file is absent, so the first free or removable
            // name ends the loop. If the file is locked, an IOException moves to the next suffix:
            // "Req_…_Name.docx" becomes "…_Name_1.docx", then "_2", and so on. A path that is too
            // long is rethrown, because a longer suffixed name cannot succeed either.
            do
            {
                try
                {
                    System.IO.File.Delete(sFN);
                    break;
                }
                catch (System.IO.PathTooLongException)
                {
                    throw;
                }
                catch (System.IO.IOException ioEx)
                {
                    ++iFile;
                    sFN = sFileName + @"_" + iFile + ".docx";
                }
            } while (true);

            var ReportingProvider = OpenXmlReporting.WordReportFactory.CreateWordReport();
            Format_Heading = ReportingProvider.CreateFormatInfo("Calibri", 16, false, System.Drawing.Color.RoyalBlue, HighlightColorValues.Cyan);

                ReportingProvider.InitNewFile(sFN, true);

                // The header and footer are written before the page break and the body, so they
                // apply to the whole document.
                DoHeaderFooter(ReportingProvider);
                ReportingProvider.AddPageBreak();

                // The root requirement starts at level 1, so it uses style "Heading1".
                DoReqInfo(ReportingProvider, otaReq, stateMachine, 1);

            ReportingProvider.Close(false, "Password");

            return sFN;
        }

        /// <summary>
        /// The level picks the heading style by name: the root is "Heading1", its children
        /// "Heading2" and its grandchildren "Heading3". Each deeper level adds one to the number.
        /// </summary>
        private void DoReqInfo(IReport wordReport, Req otaReq, IStateMachine stateMachine, int iLevel)
        {
            string sReqType = otaReq.TypeId;
            wordReport.AddParagraphWithStyle($"{otaReq.ID} : {otaReq.Name} : {otaReq.TypeId}", "Heading"+iLevel);

            // A null OTA field becomes an empty string, so AddMemo skips that block instead of
            // adding an empty table.
            string sDescription = otaReq["RQ_REQ_COMMENT"]==null ? "" : otaReq["RQ_REQ_COMMENT"].ToString();
            string sRichText = otaReq["RQ_REQ_RICH_CONTENT"] == null ? "" : otaReq["RQ_REQ_RICH_CONTENT"].ToString();
            AddMemo(wordReport, "Description", sDescription, force: false, widthInches: 6.5f);
            AddMemo(wordReport, "Rich Text", sRichText, force: false, widthInches: 6.5f);

            // The field table is added only when extra fields are configured. Each field fills row
            // i, with a shaded label in column 0 and the value in column 1.
            if (_ReportConsequence._lstAddlReqFields.Count > 0)
            {
                var otaTable = wordReport.CreateTable(1, 2, false, new System.Collections.Generic.List<float> { 3f, 3f });
                int i = 0;
                foreach (var fieldName in _ReportConsequence._lstAddlReqFields)
                {
                    // Maps the ruleset's field name to the ALM field name that is used both for
                    // the schema lookup and for reading the OTA value.
                    string sFieldName = _RulesetEntity.GetFieldName(fieldName);

                    // Find returns null when the schema for this type has no field with that ALM
                    // name; the ALM field name is then used as the label.
                    string sLabel = _reqSES.GetSchema(sReqType).Find(m => m.ALMFldName.Equals(sFieldName))?.ALMUserLabel ?? sFieldName;
                    otaTable.GetCell(i, 0).SetText(sLabel);
                    otaTable.GetCell(i, 0).Shading(this.shadeColor);
                    // Missing values print as empty cells, so every configured field still gets
                    // its own row.
                    var otaFieldValue = otaReq[sFieldName] == null ? "" : otaReq[sFieldName].ToString();
                    otaTable.GetCell(i, 1).SetText(otaFieldValue);
                    ++i;
                }
                wordReport.AddBodyTable(otaTable);
                wordReport.AddParagraph(" ");
            }
            // Children are written after this requirement's own content, so the document follows a
            // depth-first order of the tree.
            AddRequirements(wordReport, otaReq, stateMachine, iLevel + 1);
        }


        private void AddRequirements(IReport wordReport, Req otaReqParent, IStateMachine stateMachine, int iLevel)
        {
            // The OTA list is 1-based, so the loop runs from 1 to Count inclusive.
            List lstChildren = _otaReqFactory.GetChildrenList(int.Parse(otaReqParent.ID.ToString()));
            for (int i = 1; i <= lstChildren.Count; i++)
            {
                Req otaReqChild = (Req)lstChildren[i];
                DoReqInfo(wordReport, otaReqChild, stateMachine, iLevel);
            }
        }



        private void DoHeaderFooter(IReport wordReport)
        {
            var lstHeaderLines = _ReportConsequence._lstHeaderLines;
            var lstFooterLines = _ReportConsequence._lstFooterLines;

            bool bWaterMark = _ReportConsequence.GetParamValueBool("watermark");

            // The single "watermark" boolean is passed as both arguments to InitializeHeader.
            wordReport.InitializeHeader(bWaterMark, bWaterMark);
            foreach (var headerLine in lstHeaderLines)
            {
                var oheaderParagraph = wordReport.AddHeaderParagraph();
                // The tab stops at 3.25 and 6.5 inches give a left, centered and right-aligned
                // column on a 6.5-inch text width. The two AddTab calls move between these
                // columns.
                oheaderParagraph.AddTabStop(3.25f, enumTabStopValues.Center);
                oheaderParagraph.AddTabStop(6.5f, enumTabStopValues.Right);
                var run = oheaderParagraph.AddRun();
                // A segment that is exactly "#PAGE_INFO#" becomes live page numbering. Any other
                // segment has its tokens replaced by the ruleset entity.
                if (headerLine._sLeft.Equals("#PAGE_INFO#")) AddPageInfo(run);
                else run.AddText(_RulesetEntity.ParseTokens(headerLine._sLeft));
                run.AddTab();
                if (headerLine._sCenter.Equals("#PAGE_INFO#")) AddPageInfo(run);
                else run.AddText(_RulesetEntity.ParseTokens(headerLine._sCenter));
                run.AddTab();
                if (headerLine._sRight.Equals("#PAGE_INFO#")) AddPageInfo(run);
                else run.AddText(_RulesetEntity.ParseTokens(headerLine._sRight));
            }

            // The footer uses the same three-column layout and "#PAGE_INFO#" rule as the header.
            wordReport.InitializeFooter();
            foreach (var footerLine in lstFooterLines)
            {
                var oheaderParagraph = wordReport.AddFooterParagraph();
                oheaderParagraph.AddTabStop(3.25f, enumTabStopValues.Center);
                oheaderParagraph.AddTabStop(6.5f, enumTabStopValues.Right);
                var run = oheaderParagraph.AddRun();
                if (footerLine._sLeft.Equals("#PAGE_INFO#")) AddPageInfo(run);
                else run.AddText(_RulesetEntity.ParseTokens(footerLine._sLeft));
                run.AddTab();
                if (footerLine._sCenter.Equals("#PAGE_INFO#")) AddPageInfo(run);
                else run.AddText(_RulesetEntity.ParseTokens(footerLine._sCenter));
                run.AddTab();
                if (footerLine._sRight.Equals("#PAGE_INFO#")) AddPageInfo(run);
                else run.AddText(_RulesetEntity.ParseTokens(footerLine._sRight));
            }
        }

        private void AddMemo(IReport wordReport, string label, string text, bool force = false, float widthInches = 6.5f)
        {

            // A memo is written when it has text or when force is set. With empty text and force
            // false, nothing is added to the document.
            if ((text.Length > 0) | force) 
            {  //some text or forced 
                var table = wordReport.CreateTable(2, 1, false, new System.Collections.Generic.List<float> { widthInches } );
                table.GetCell(0, 0).SetText(label);
                table.GetRow(0).Shading(this.shadeColor);

                // The HTML check ignores case, so "<html" and "<HTML" both match. Div tags are
                // changed to paragraph tags before the text is appended as HTML.
                if (text.ToUpper().StartsWith("<HTML"))
                {
                    //Add HTML text in a memo
                    string htmlText = text.Replace("<div>", "<p>").Replace("</div>", "</p>");
                    table.GetCell(1, 0).AppendHtml(wordReport, htmlText);
                }
                else
                {
                    // The text is split only on CRLF, so a bare LF stays inside one paragraph.
                    // Each piece becomes its own paragraph in the content cell.
                    string[] memoText = text.Split(new[] { "\r\n" }, System.StringSplitOptions.None);
                    foreach (var sText in memoText)
                    {
                        var para = table.GetCell(1, 0).AddParagraph(sText);
                        para.SetLineSpacing(0);
                    }
                }
                wordReport.AddBodyTable(table);
                // The empty paragraph separates this table from the next table or heading.
                wordReport.AddParagraph();
            }
        }

        // return no of rows consumed (2 or 0)
        private int AddMemoToTable(IReport wordReport, ITable tbl, string label, string text, int row, bool force = false)
        {

            // The memo uses two rows: a shaded label row at row, and the content at row + 1. The
            // caller advances its row index by the returned value.
            if ((text.Length > 0) | force)
            {  //some text or forced 

                tbl.GetCell(row, 0).SetText(label);
                // In a multi-column table, both memo rows are spanned across all columns so the
                // memo uses the full table width.
                if (tbl.ColCount > 1) tbl.GetRow(row).CellColSpan(0, tbl.ColCount);
                tbl.GetRow(row).Shading(this.shadeColor);

                if (tbl.ColCount > 1) tbl.GetRow(row + 1).CellColSpan(0, tbl.ColCount);

                ITableCell cell = tbl.GetCell(row + 1, 0);

                if (text.ToUpper().StartsWith("<HTML"))
                {
                    //Add HTML text in a memo
                    string htmlText = text.Replace("<div>", "<p>").Replace("</div>", "</p>");
                    cell.AppendHtml(wordReport, htmlText);
                }
                else
                {
                    string[] memoText = text.Split(new[] { "\r\n" }, System.StringSplitOptions.None);
                    foreach (var sText in memoText)
                    {
                        var para = cell.AddParagraph(sText);
                        para.SetLineSpacing(0);
                    }
                }
                return 2;
            } else
            {
                return 0;
            }
        }

        private void AddPageInfo(IRun run)
        {
            // PAGE and NUMPAGES are Word field codes, so the text renders as, for example, "Page 3
            // of 10" and updates in Word.
            run.AddText("Page ").AddSimpleField("PAGE").AddText(" of ").AddSimpleField("NUMPAGES");
        }
    }
}
