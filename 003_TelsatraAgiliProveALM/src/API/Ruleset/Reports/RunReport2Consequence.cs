/*
 * Defines a ruleset consequence for ALM Run entities that produces a run report. PreCommit checks
 * that the ruleset variable named by the reportConfig parameter holds JSON that deserializes as a
 * RunReportConfig, and otherwise throws a user-facing UIActionResponseException. Commit, on the HP
 * integration client only, hands this instance to a data extension looked up by type name, then
 * opens the file name it returns through the shell.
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
    internal class RunReport2Consequence : AbstractConsequence {

        public const String SHORT_DESC = "Run Report 2";
        public const String LONG_DESC = "Create a Run Report\r\n";

        public const string PARAM_Watermark = "watermark";
        public const string PARAM_IncludeRequirementsVariable = "includeRequirementsVariable";
        public const string PARAM_IncludeDefectsVariable = "includeDefectsVariable";
        public const string PARAM_REPORT_CONFIG = "reportConfig";
        public const string PARAM_REPORT_FORMAT = "reportFormat";
        /// <summary>
        /// The logger is named after the declaring type's full name, which is resolved by
        /// reflection when the type is initialised.
        /// </summary>
        private static ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);

        /// <summary>
        /// Both matches are ordinal and case-sensitive, so this is true only for system "ALM" with
        /// entity type "Run". A null system throws NullReferenceException.
        /// </summary>
        public static bool IsModuleEnabled(String system, String rulesetEntityType) {
            return (system.Equals("ALM") && (rulesetEntityType.Equals("Run")));
        }

        /// <summary>
        /// This class reads only reportConfig. The other parameters travel with the instance that
        /// Commit hands to the extension. Watermark defaults to the string "False".
        /// </summary>
        public RunReport2Consequence() {
            RegisterParam(PARAM_Watermark, false.ToString(), "Do Watermark", ParamEditorType.CHECKBOX, ParamBlankAction.IgnoreBlank);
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

            // A value wrapped in # on both ends is reduced with GetTextBetween before the variable
            // lookup. A lone "#" also passes both tests.
            if (reportConfigVar.StartsWith("#") && reportConfigVar.EndsWith("#")) {
                reportConfigVar = reportConfigVar.GetTextBetween("#", "#");
            }


            String reportConfigValue = RulesetEntity.RulesetContext.GetVariable(reportConfigVar);
            // Null and empty both count as an unconfigured report.
            if (String.IsNullOrEmpty(reportConfigValue)) {
                var x = UIActionResponseException.CreateFailedShowMessage("Report Error", "Report appears to not be configured", "", "", null);
                _logger.Warn(x.Message, x);
                throw x;
            }

            // Deserialization only validates here, and the resulting object is discarded. Any
            // exception it throws is replaced by a generic configuration error.
            try {
                JsonConvert.DeserializeObject<RunReportConfig>(reportConfigValue);
            } catch {
                var x = UIActionResponseException.CreateFailedShowMessage("Report Error", "Report appears to not be configured correctly", "", "", null);
                _logger.Warn(x.Message, x);
                throw x;
            }

        }

        public override void Commit() {
            // The cast assumes the context's system support is the ALM implementation. Client
            // types other than HPINTEGRATION do nothing.
            switch (((Interfaces.IALMSystemSupport)RulesetEntity.RulesetContext.SystemSupport).ClientType) {
                case ALMClientType.HPINTEGRATION:
                    // The extension is named by its full type name and receives this consequence
                    // as its only argument. Its result is cast to String and used as the file to
                    // open.
                    String plainFilename = (String)((Interfaces.Ruleset.IALMSystemEntitySupport)RulesetEntity.SystemEntitySupport).RunDataExtension("Telsatra.AgiliProve.ALM.API.Ruleset.Reports.RunReport2OtaExtension", new object[] { this });
                    try {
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
