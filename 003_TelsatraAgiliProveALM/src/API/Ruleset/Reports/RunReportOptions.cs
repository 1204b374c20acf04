/*
 * Carries the settings RunReportHelper uses to write runs: connection, run support, ruleset
 * entity, header and footer lines, watermark, extra field names and attachment helper. It is
 * filled with an object initializer.
 */
using Mercury.TD.Client.Ota.QC9;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.Ruleset;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;

using Telsatra.CoreReporting.Interfaces;

using Telsatra.OpenXmlReporting;
using System.Collections.Generic;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Reports
{
    class RunReportOptions
    {
        public TDConnection otaTDConn;
        public IRunSystemEntitySupport almRunSystemEntitySupport;
        public AbstractRulesetEntity rulesetEntity = null;
        public List<CHeaderFooterLine> lstHeaderLines = null;
        public List<CHeaderFooterLine> lstFooterLines = null;
        public bool watermark = false;
        /// <summary>
        /// These lists start empty, not null, while header and footer lines default to null.
        /// </summary>
        public List<string> lstAddlRunFields = new List<string>();
        public List<string> lstAddlStepFields = new List<string>();

        public AttachmentHelper attachmentHelper = null;

        public RunReportOptions()
        {

        }
    }
}
