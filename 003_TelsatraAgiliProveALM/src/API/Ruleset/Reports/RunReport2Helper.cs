/*
 * Builds the header and footer of a report for a test run, and writes a run's details followed by
 * its steps. The constructor keeps the options, creates a blue Calibri heading format and takes
 * the run and step field lists from the run schemas. DoHeaderFooter turns each configured header
 * and footer line into a paragraph with left, center and right slots. DoRunInfoWSteps calls
 * DoRunInfo and then AddSteps for the same run.
 */
using Mercury.TD.Client.Ota.QC9;
using System;
using Telsatra.CoreReporting.Interfaces;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Reports
{
    using Telsatra.AgiliProve.ALM.API.Interfaces;
    using System.Collections.Generic;
    using static Telsatra.CoreReporting.Interfaces.IReport;

    internal partial class RunReport2Helper
    {
        #region DATA
        private RunReport2Options _RRO = null;
        //fonts and such

        private IFormatInfo Format_Heading = null;
        private System.Drawing.Color shadeColor = System.Drawing.Color.LightGray;

        private List<IALMSchemaField> _RunSortedSchema = null;
        private List<IALMSchemaField> _StepSortedSchema = null;
        #endregion

        #region CTOR
        public RunReport2Helper(RunReport2Options rro, IReport report)
        {
            _RRO = rro;
            Format_Heading = report.CreateFormatInfo("Calibri", 11, false, System.Drawing.Color.RoyalBlue, HighlightColorValues.White);

            // The first list holds the run fields and the second the step fields, so fewer than
            // two lists makes the indexing below throw.
            List<List<IALMSchemaField>> lists = _RRO.almRunSystemEntitySupport.GetRunSchemas();
            _RunSortedSchema = lists[0];
            _StepSortedSchema = lists[1];

        }
        #endregion

        #region Header and Footer
        public void DoHeaderFooter(IReport wordReport)
        {
            //break the config out into the key values
            //header = [Left] ~ [Center] ~ [Right] || [Left] ~ [Center] ~ [Right]
            //footer = [Left] ~ [Center] ~ [Right] || [Left] ~ [Center] ~ [Right]
            //that is we can have multiple lines in the header and footer....
            List<CHeaderFooterLine> listHeaderLines = new List<CHeaderFooterLine>();
            foreach (string sLine in _RRO.runReportConfig.HeaderLines)
            {
                // Each line needs at least three tilde-separated parts: "A~B~C" gives left A,
                // center B and right C, while "A~B" has no index 2 and throws
                // IndexOutOfRangeException; any parts past the third are ignored.
                string[] sVals = sLine.Split("~".ToCharArray());
                listHeaderLines.Add(new CHeaderFooterLine() { _sLeft = sVals[0], _sCenter = sVals[1], _sRight = sVals[2] });
            }

            List<CHeaderFooterLine> listFooterLines = new List<CHeaderFooterLine>();

            foreach (string sLine in _RRO.runReportConfig.FooterLines)
            {
                string[] sVals = sLine.Split("~".ToCharArray());
                listFooterLines.Add(new CHeaderFooterLine() { _sLeft = sVals[0], _sCenter = sVals[1], _sRight = sVals[2] });
            }

            // The header is initialized before any header paragraph is added, and the footer
            // likewise further down.
            wordReport.InitializeHeader(_RRO.watermark, _RRO.watermark);
            foreach (CHeaderFooterLine cLine in listHeaderLines)
            {
                IParagraph par = wordReport.AddHeaderParagraph();
                // The two tab stops give the center and right slots fixed positions on every
                // header line.
                par.AddTabStop(3.25f, enumTabStopValues.Center);    //center
                par.AddTabStop(6.5f, enumTabStopValues.Right); //right
                // A single run carries all three slots, and the two AddTab calls move the
                // following text to the center stop and then to the right stop.
                IRun run = par.AddRun(null);
                // Only an exact, case-sensitive "#PAGE_INFO#" inserts page information, so "
                // #PAGE_INFO#" with a space is passed to ParseTokens as ordinary text.
                if (cLine._sLeft.Equals("#PAGE_INFO#")) AddPageInfo(run);
                else run.AddText(_RRO.rulesetEntity.ParseTokens(cLine._sLeft), null);
                run.AddTab();
                if (cLine._sCenter.Equals("#PAGE_INFO#")) AddPageInfo(run);
                else run.AddText(_RRO.rulesetEntity.ParseTokens(cLine._sCenter), null);
                run.AddTab();
                if (cLine._sRight.Equals("#PAGE_INFO#")) AddPageInfo(run);
                else run.AddText(_RRO.rulesetEntity.ParseTokens(cLine._sRight), null);
            }
            wordReport.InitializeFooter();
            // Footer lines use the same three-slot layout and tab stops as the header lines.
            foreach (CHeaderFooterLine cLine in listFooterLines)
            {
                IParagraph par = wordReport.AddFooterParagraph();
                par.AddTabStop(3.25f, enumTabStopValues.Center);    //center
                par.AddTabStop(6.5f, enumTabStopValues.Right); //right
                IRun run = par.AddRun( null);
                if (cLine._sLeft.Equals("#PAGE_INFO#")) AddPageInfo(run);
                else run.AddText(_RRO.rulesetEntity.ParseTokens(cLine._sLeft), null);
                run.AddTab();
                if (cLine._sCenter.Equals("#PAGE_INFO#")) AddPageInfo(run);
                else run.AddText(_RRO.rulesetEntity.ParseTokens(cLine._sCenter), null);
                run.AddTab();
                if (cLine._sRight.Equals("#PAGE_INFO#")) AddPageInfo(run);
                else run.AddText(_RRO.rulesetEntity.ParseTokens(cLine._sRight), null);
            }
        }
        #endregion

        public void DoRunInfoWSteps(IReport wordReport, Run otaRun, TestSet otaTestSet, Test otaTest, int headingLevel)
        {
            // Run details are written before the steps, so the steps appear after them in the
            // document.
            DoRunInfo(wordReport, otaRun, otaTestSet, otaTest, headingLevel);
            AddSteps(wordReport, otaRun);
        }
    }
}
