/*
 * Carries what TestPlanReport2OtaExtension gathers into TestPlanReport2Helper: the OTA connection,
 * the test entity support, the ruleset entity, the watermark flag, the parsed JSON report config
 * and an attachment helper.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Models.Ruleset;
using Telsatra.AgiliProve.Core.Ruleset;
using Mercury.TD.Client.Ota.QC9;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Reports
{
    internal class TestReport2Options
    {
        public TDConnection otaTDConn;

        public ITestSystemEntitySupport almTestSystemEntitySupport;

        public AbstractRulesetEntity rulesetEntity = null;

        public bool watermark = false;

        public TestReportConfig testReportConfig;

        public AttachmentHelper attachmentHelper = null;
    }
}
