/*
 * Writes the header and footer of a test plan report. The constructor caches a heading format, the
 * test and design-step schemas, the RUN and STEP schemas, and the "Test" ruleset entity with its
 * first state machine. DoHeaderFooter turns each configured header and footer line into one
 * paragraph with left, center and right columns. It uses the cached ruleset entity to expand
 * tokens, so it needs a constructed instance.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Telsatra.CoreReporting.Interfaces;

using Telsatra.AgiliProve.Core.Ruleset;
using Telsatra.AgiliProve.Core.API.Factories;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;

using Telsatra.AgiliProve.ALM.API.Models;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Reports
{
    internal partial class TestPlanReport2Helper
    {
        private TestReport2Options _TRO = null;
        private IFormatInfo Format_Heading = null;

        private Color shadeColor = Color.LightGray;

        List<IALMSchemaField> _TestSortedSchema = null;
        List<IALMSchemaField> _DesStepSortedSchema = null;
        List<IALMSchemaField> _RunSchema = null;
        List<IALMSchemaField> _RunStepSchema = null;

        AbstractRulesetEntity _RulesetEntity = null;
        IStateMachine _StateMachine = null;


        public TestPlanReport2Helper(TestReport2Options tro, IReport report)
        {
            _TRO = tro;

            Format_Heading = report.CreateFormatInfo("Calibri", 11, false, Color.RoyalBlue, HighlightColorValues.Yellow);
            // The result is read by position: index 0 holds the test fields and index 1 the
            // design-step fields, so fewer than two lists throws.
            List<List<IALMSchemaField>> theSchemas = _TRO.almTestSystemEntitySupport.GetTestSchemas();
            _TestSortedSchema = theSchemas[0];
            _DesStepSortedSchema = theSchemas[1];

            ModelFactory<ALMSchemaField> theFactory = new ModelFactory<ALMSchemaField>();
            // Both schemas are fetched through the same helper and factory, with only the entity
            // name changing.
            _RunSchema = ((IALMSystemEntitySupport)_TRO.almTestSystemEntitySupport).ALMSystemSupport.AlmHelper.GetSortedSchema("RUN", theFactory, null);
            _RunStepSchema = ((IALMSystemEntitySupport)tro.almTestSystemEntitySupport).ALMSystemSupport.AlmHelper.GetSortedSchema("STEP", theFactory, null);

            // The direct cast throws if the returned entity is not an AbstractRulesetEntity. The
            // state machine taken is the first name in the list, so an empty name list throws.
            _RulesetEntity = (AbstractRulesetEntity)_TRO.almTestSystemEntitySupport.RulesetContext.GetRulesetEntity("Test");
            _StateMachine = _RulesetEntity.GetStateMachine(_RulesetEntity.GetStateMachineNames()[0]);
        }

        public void DoHeaderFooter(IReport wordReport)
        {
            List<CHeaderFooterLine> headerLines = new List<CHeaderFooterLine>();
            foreach (string theLine in _TRO.testReportConfig.HeaderLines)
            {
                // Each line must split into at least three parts. For example,
                // "Title~#PAGE_INFO#~Draft" gives left "Title", center the page marker and right
                // "Draft". "A~B" throws on index 2, and any parts after the third are ignored.
                string[] lineParts = theLine.Split("~".ToCharArray());
                headerLines.Add(new CHeaderFooterLine() { _sLeft = lineParts[0], _sCenter = lineParts[1], _sRight = lineParts[2] });
            }
            List<CHeaderFooterLine> footerLines = new List<CHeaderFooterLine>();
            foreach (string theLine in _TRO.testReportConfig.FooterLines)
            {
                string[] lineParts = theLine.Split("~".ToCharArray());
                footerLines.Add(new CHeaderFooterLine() { _sLeft = lineParts[0], _sCenter = lineParts[1], _sRight = lineParts[2] });
            }

            // The watermark option supplies both arguments to InitializeHeader.
            bool isLandscape = _TRO.watermark;
            wordReport.InitializeHeader(isLandscape, isLandscape);
            foreach (CHeaderFooterLine theLine in headerLines)
            {
                IParagraph paragraph = wordReport.AddHeaderParagraph();
                // The two tab stops, one center and one right-aligned, together with the two
                // AddTab calls below, lay the three parts out as left, center and right columns on
                // one line.
                paragraph.AddTabStop(3.25f, enumTabStopValues.Center);
                paragraph.AddTabStop(6.5f, enumTabStopValues.Right);

                // All three parts go into this one run. Only an exact, case-sensitive
                // "#PAGE_INFO#" becomes page information; any other text goes through the ruleset
                // entity's token parser first.
                IRun autoRun = paragraph.AddRun(null);
                if (theLine._sLeft.Equals("#PAGE_INFO#"))
                    AddPageInfo(autoRun);
                else
                    autoRun.AddText(_RulesetEntity.ParseTokens(theLine._sLeft), null);

                autoRun.AddTab();
                if (theLine._sCenter.Equals("#PAGE_INFO#"))
                    AddPageInfo(autoRun);
                else
                    autoRun.AddText(_RulesetEntity.ParseTokens(theLine._sCenter), null);

                autoRun.AddTab();
                if (theLine._sRight.Equals("#PAGE_INFO#"))
                    AddPageInfo(autoRun);
                else
                    autoRun.AddText(_RulesetEntity.ParseTokens(theLine._sRight), null);
            }

            // Footer lines get the same three-column tab layout and marker handling as the header
            // lines.
            wordReport.InitializeFooter();
            foreach (CHeaderFooterLine theLine in footerLines)
            {
                IParagraph paragraph = wordReport.AddFooterParagraph();
                paragraph.AddTabStop(3.25f, enumTabStopValues.Center);
                paragraph.AddTabStop(6.5f, enumTabStopValues.Right);

                IRun autoRun = paragraph.AddRun(null);
                if (theLine._sLeft.Equals("#PAGE_INFO#"))
                    AddPageInfo(autoRun);
                else
                    autoRun.AddText(_RulesetEntity.ParseTokens(theLine._sLeft), null);

                autoRun.AddTab();
                if (theLine._sCenter.Equals("#PAGE_INFO#"))
                    AddPageInfo(autoRun);
                else
                    autoRun.AddText(_RulesetEntity.ParseTokens(theLine._sCenter), null);

                autoRun.AddTab();
                if (theLine._sRight.Equals("#PAGE_INFO#"))
                    AddPageInfo(autoRun);
                else
                    autoRun.AddText(_RulesetEntity.ParseTokens(theLine._sRight), null);
            }
        }
    }
}
