/*
 * Defines a ruleset consequence for ALM TestSet entities that builds a run report from a test set.
 * PreCommit validates the report configuration: it resolves the ruleset variable named by the
 * reportConfig parameter, rejects it when empty, and rejects it when it is not valid
 * RunReportConfig JSON, logging a warning each time before throwing. Commit acts only for the HP
 * integration client: it passes this instance to a test-set-specific data extension and launches
 * the file path that the extension returns.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;
using log4net;
using Telsatra.AgiliProve.ALM.API.Ruleset.Reports;
using Telsatra.AgiliProve.ALM.Data.Enums;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.Ruleset.Consequences;
using Newtonsoft.Json;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Reports {
    internal class RunReport2FromTestSetConsequence : AbstractConsequence {

        public const String SHORT_DESC = "Run Report2 From Test Set";
        public const String LONG_DESC = "Create a Run Report\r\n";

        public const string PARAM_Watermark = "watermark";
        public const string PARAM_LastRunOnly = "lastRunOnly";
        public const string PARAM_IncludeRequirementsVariable = "includeRequirementsVariable";
        public const string PARAM_IncludeDefectsVariable = "includeDefectsVariable";
        public const string PARAM_REPORT_CONFIG = "reportConfig";
        public const string PARAM_REPORT_FORMAT = "reportFormat";
        /// <summary>
        /// The logger takes its name from the declaring type's full name, found by reflection at
        /// type initialisation.
        /// </summary>
        private static ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);

        /// <summary>
        /// This is true for system "ALM" with entity type "TestSet", matched ordinally and
        /// case-sensitively. The folder variant of this consequence uses the same check.
        /// </summary>
        public static bool IsModuleEnabled(String system, String rulesetEntityType) {
            return (system.Equals("ALM") && (rulesetEntityType.Equals("TestSet")));
        }

        /// <summary>
        /// Defaults are registered per parameter. lastRunOnly defaults to "#LastRunOnly#", the same
        /// #-wrapped form that PreCommit unwraps for reportConfig, but this class does not read it.
        /// Only reportConfig is read here.
        /// </summary>
        public RunReport2FromTestSetConsequence() {
            RegisterParam(PARAM_Watermark, false.ToString(), "Do Watermark", ParamEditorType.CHECKBOX, ParamBlankAction.IgnoreBlank);
            RegisterParam(PARAM_LastRunOnly, "#LastRunOnly#", "Last Run Only", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
            RegisterParam(PARAM_IncludeRequirementsVariable, "IncludeRequirements", "Include Requirements Variable", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
            RegisterParam(PARAM_IncludeDefectsVariable, "IncludeDefects", "Include Defects Variable", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
            RegisterParam(PARAM_REPORT_CONFIG, "", "Report Config Param", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
            RegisterParam(PARAM_REPORT_FORMAT, "", "Report Format", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
        }

        public override String ToString() {
            return SHORT_DESC;
        }

        public override void PreCommit() {
            string reportConfigVar = GetParamValue(PARAM_REPORT_CONFIG);

            // When the parameter is #-wrapped, GetTextBetween reduces it before it is used as a
            // variable name. Otherwise the raw value is looked up.
            if (reportConfigVar.StartsWith("#") && reportConfigVar.EndsWith("#")) {
                reportConfigVar = reportConfigVar.GetTextBetween("#", "#");
            }


            String reportConfigValue = RulesetEntity.RulesetContext.GetVariable(reportConfigVar);
            // The empty check comes first, so the JSON step below never sees null or an empty
            // string.
            if (String.IsNullOrEmpty(reportConfigValue)) {
                var x = UIActionResponseException.CreateFailedShowMessage("Report Error", "Report appears to not be configured", "", "", null);
                _logger.Warn(x.Message, x);
                throw x;
            }

            // The parse result is not kept. A bare catch maps every deserialization exception to
            // the same "not configured correctly" message.
            try {
                JsonConvert.DeserializeObject<RunReportConfig>(reportConfigValue);
            } catch {
                var x = UIActionResponseException.CreateFailedShowMessage("Report Error", "Report appears to not be configured correctly", "", "", null);
                _logger.Warn(x.Message, x);
                throw x;
            }

        }

        public override void Commit() {
            // The switch has no default. Any client type other than HPINTEGRATION, including
            // AGILIPROVE, leaves Commit with no effect.
            switch (((Interfaces.IALMSystemSupport)RulesetEntity.RulesetContext.SystemSupport).ClientType) {
                case ALMClientType.HPINTEGRATION:
                    // The extension gets this consequence instance, so it can read every
                    // registered parameter, including lastRunOnly. The object it returns is cast
                    // to String, which throws if it is not a string.
                    String plainFilename = (String)((Interfaces.Ruleset.IALMSystemEntitySupport)RulesetEntity.SystemEntitySupport).RunDataExtension("Telsatra.AgiliProve.ALM.API.Ruleset.Reports.RunReport2FromTestSetOtaExtension", new object[] { this });
                    try {
                        // Process.Start opens the path with the shell's associated application.
                        Process.Start(plainFilename);
                    } catch (Exception e) {
                        throw new Exception("Couldn't start file '" + plainFilename + "'. \r\n\r\n" + e.Message);
                    }
                    break;
                case ALMClientType.AGILIPROVE:
                    break;

            }

        }
    }
}
