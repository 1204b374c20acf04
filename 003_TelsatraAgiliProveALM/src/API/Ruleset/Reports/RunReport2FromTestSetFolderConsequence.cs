/*
 * Defines a ruleset consequence for ALM TestSet entities that builds run reports from a test set
 * folder. On top of the shared parameters, it registers single-file, maximum folder length and
 * maximum file length settings. PreCommit checks only the report configuration: the variable named
 * by reportConfig must be non-empty and must deserialize as RunReportConfig, or a user-facing
 * error is logged and thrown. Commit, on the HP integration client, passes this instance to a
 * folder-specific data extension and opens the file path it returns. The other settings are read
 * only through that extension.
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
    internal class RunReport2FromTestSetFolderConsequence : AbstractConsequence {

        public const String SHORT_DESC = "Run Report2 From Test Set Folder";
        public const String LONG_DESC = "Create a Run Report\r\n";

        public const string PARAM_Watermark = "watermark";
        public const string PARAM_LastRunOnly = "lastRunOnly";
        public const string PARAM_SingleFileVariable = "singleFileVariable";
        public const string PARAM_MaxFolderLength = "maxFolderLength";
        public const string PARAM_MaxFileLength = "maxFileLength";
        public const string PARAM_IncludeRequirementsVariable = "includeRequirementsVariable";
        public const string PARAM_IncludeDefectsVariable = "includeDefectsVariable";
        public const string PARAM_REPORT_CONFIG = "reportConfig";
        public const string PARAM_REPORT_FORMAT = "reportFormat";
        /// <summary>
        /// The logger is named from the declaring type's full name, obtained by reflection when the
        /// type is first initialised.
        /// </summary>
        private static ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);

        /// <summary>
        /// This check is identical to the test-set consequence's: it is true for system "ALM" and
        /// entity type "TestSet", compared ordinally and case-sensitively.
        /// </summary>
        public static bool IsModuleEnabled(String system, String rulesetEntityType) {
            return (system.Equals("ALM") && (rulesetEntityType.Equals("TestSet")));
        }

        /// <summary>
        /// maxFolderLength and maxFileLength default to empty strings, and singleFileVariable
        /// defaults to "SingleFile". This class does not parse or range-check any of them, so the
        /// extension receives them as stored.
        /// </summary>
        public RunReport2FromTestSetFolderConsequence() {
            RegisterParam(PARAM_Watermark, false.ToString(), "Do Watermark", ParamEditorType.CHECKBOX, ParamBlankAction.IgnoreBlank);
            RegisterParam(PARAM_LastRunOnly, "#LastRunOnly#", "Last Run Only", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
            RegisterParam(PARAM_IncludeRequirementsVariable, "IncludeRequirements", "Include Requirements Variable", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
            RegisterParam(PARAM_IncludeDefectsVariable, "IncludeDefects", "Include Defects Variable", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
            RegisterParam(PARAM_REPORT_CONFIG, "", "Report Config Param", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
            RegisterParam(PARAM_REPORT_FORMAT, "", "Report Format", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
            RegisterParam(PARAM_SingleFileVariable, "SingleFile", "Single File", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
            RegisterParam(PARAM_MaxFolderLength, "", "Max Folder Length", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
            RegisterParam(PARAM_MaxFileLength, "", "Max File Length", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
        }

        public override String ToString() {
            return SHORT_DESC;
        }

        public override void PreCommit() {
            string reportConfigVar = GetParamValue(PARAM_REPORT_CONFIG);

            // Both markers must be present. For example, "#Cfg#" is passed through GetTextBetween,
            // while "Cfg" or "#Cfg" is looked up unchanged.
            if (reportConfigVar.StartsWith("#") && reportConfigVar.EndsWith("#")) {
                reportConfigVar = reportConfigVar.GetTextBetween("#", "#");
            }


            // The lookup result, not the parameter itself, holds the JSON configuration.
            String reportConfigValue = RulesetEntity.RulesetContext.GetVariable(reportConfigVar);
            // A missing or empty variable fails here with its own message, separate from malformed
            // JSON.
            if (String.IsNullOrEmpty(reportConfigValue)) {
                var x = UIActionResponseException.CreateFailedShowMessage("Report Error", "Report appears to not be configured", "", "", null);
                _logger.Warn(x.Message, x);
                throw x;
            }

            // The parse exists only to detect invalid JSON. The object is not stored for Commit.
            try {
                JsonConvert.DeserializeObject<RunReportConfig>(reportConfigValue);
            } catch {
                var x = UIActionResponseException.CreateFailedShowMessage("Report Error", "Report appears to not be configured correctly", "", "", null);
                _logger.Warn(x.Message, x);
                throw x;
            }

        }

        public override void Commit() {
            // The system support is cast to the ALM interface to read the client type. Only
            // HPINTEGRATION produces a report.
            switch (((Interfaces.IALMSystemSupport)RulesetEntity.RulesetContext.SystemSupport).ClientType) {
                case ALMClientType.HPINTEGRATION:
                    // The extension's full type name is the key that selects the folder report
                    // logic. This instance is its only argument, and the returned object must be a
                    // String path.
                    String plainFilename = (String)((Interfaces.Ruleset.IALMSystemEntitySupport)RulesetEntity.SystemEntitySupport).RunDataExtension("Telsatra.AgiliProve.ALM.API.Ruleset.Reports.RunReport2FromTestSetFolderOtaExtension", new object[] { this });
                    try {
                        // A failure to open the file, for example a missing path or no associated
                        // application, is rethrown with the path in the message.
                        Process.Start(plainFilename);
                    } catch (Exception e) {
                        // Only the message text of the caught exception survives in the new
                        // exception.
                        throw new Exception("Couldn't start file '" + plainFilename + "'. \r\n\r\n" + e.Message);
                    }
                    break;
                case ALMClientType.AGILIPROVE:
                    break;

            }

        }
    }
}
