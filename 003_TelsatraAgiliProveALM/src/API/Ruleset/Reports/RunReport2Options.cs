/*
 * Carries the connection, run support, Run ruleset entity, watermark flag, deserialized
 * RunReportConfig and AttachmentHelper that RunMethod fills in and passes to RunReport2Helper.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.Ruleset;
using Mercury.TD.Client.Ota.QC9;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Reports
{
    class RunReport2Options
    {
        public TDConnection otaTDConn;
        public IRunSystemEntitySupport almRunSystemEntitySupport;
        public AbstractRulesetEntity rulesetEntity = null;
        public bool watermark = false ;
        public RunReportConfig runReportConfig = null;
        public AttachmentHelper attachmentHelper = null;
    }
}
