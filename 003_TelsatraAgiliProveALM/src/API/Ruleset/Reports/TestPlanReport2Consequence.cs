/*
 * Defines a second test-plan report consequence. It registers a watermark checkbox plus text
 * params for three variable names, a report config and a report format. In the integration client,
 * Commit runs the extension named TestPlanReport2OtaExtension with this consequence as its
 * argument and opens the file path it returns. It has no delegate editors or extra XML.
 * TestReport2Options is a plain holder of the connection, entity support, ruleset entity,
 * watermark flag, report config and attachment helper.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.Data.Enums;
using Telsatra.AgiliProve.Core.API;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Models.Ruleset;
using Telsatra.AgiliProve.Core.Ruleset;
using Telsatra.AgiliProve.Core.Ruleset.Consequences;
using log4net;
using System;
using System.Reflection;
using Telsatra.AgiliProve.ALM.API;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Reports
{
    class TestPlanReport2Consequence : AbstractConsequence
    {
        public const String SHORT_DESC = "Test Plan Report2";

        public const String LONG_DESC = "Create a Test Plan Report2\r\n";




        /// <summary>
        /// Same exact, case-sensitive check as the folder report: true only for system "ALM" and
        /// entity type "Test".
        /// </summary>
        static public bool IsModuleEnabled(String system, String rulesetEntityType)
        {
            return system.Equals("ALM") && rulesetEntityType.Equals("Test");
        }

        private static ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);

        public const String PARAM_Watermark = "watermark";
        public const String PARAM_IncludeMostRecentRunVariable = "includeMostRecentRunVariable";
        public const String PARAM_IncludeRequirementsVariable = "includeRequirementsVariable";
        public const String PARAM_IncludeDefectsVariable = "includeDefectsVariable";
        public const String PARAM_REPORT_CONFIG = "reportConfig";
        public const String PARAM_REPORT_FORMAT = "reportFormat";


        public TestPlanReport2Consequence()
        {
            RegisterParam(PARAM_Watermark, false.ToString(), "Do Watermark", ParamEditorType.CHECKBOX, ParamBlankAction.IgnoreBlank);

            // These three params default to text names, "IncludeRun", "IncludeRequirements" and
            // "IncludeDefects", not to booleans, and are edited as free text.
            RegisterParam(PARAM_IncludeMostRecentRunVariable, "IncludeRun", "Include Most Recent Run Variable", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);

            RegisterParam(PARAM_IncludeRequirementsVariable, "IncludeRequirements", "Include Covered Requirements Variable", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);

            RegisterParam(PARAM_IncludeDefectsVariable, "IncludeDefects", "Include Defects Variable", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);

            // Config and format start empty, and blank values are ignored rather than rejected.
            RegisterParam(PARAM_REPORT_CONFIG, "", "Report Config Param", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);

            RegisterParam(PARAM_REPORT_FORMAT, "", "Report Format", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
        }

        public override string ToString()
        {
            return SHORT_DESC;
        }


        public override void PreCommit()
        {
        }

        /// <summary>
        /// Only the integration client runs the extension; other client types leave the switch
        /// without effect.
        /// </summary>
        public override void Commit()
        {

            switch (((IALMAgiliProveSupport)RulesetEntity.RulesetContext.SystemSupport).ClientType)
            {
                case ALMClientType.HPINTEGRATION:
                    // The extension is found by full type name and must return the output path as
                    // a string.
                    string testReportOutputFile = (string)((IALMSystemEntitySupport)RulesetEntity.SystemEntitySupport).RunDataExtension("Telsatra.AgiliProve.ALM.API.Ruleset.Reports.TestPlanReport2OtaExtension", new object[] { this });

                    try
                    {
                        System.Diagnostics.Process.Start(testReportOutputFile);
                    }
                    catch (System.Exception e)
                    {
                        // A failed launch is rethrown as a plain Exception naming the file and the
                        // inner message.
                        throw new System.Exception("Couldn't start file '" + testReportOutputFile + "'. \r\n\r\n" + e.Message);
                    }

                    break;
                case ALMClientType.AGILIPROVE:
                    //Already handled
                    break;

            }
        }


    }

    /// <summary>
    /// Fields default to null or false, so whoever builds it must set the connection and entity
    /// support before use.
    /// </summary>
    class TestReport2Options
    {
        public Mercury.TD.Client.Ota.QC9.TDConnection otaTDConn;
        public ITestSystemEntitySupport almTestSystemEntitySupport;
        public AbstractRulesetEntity rulesetEntity = null;
        public bool watermark = false;
        public TestReportConfig testReportConfig = null;
        public AttachmentHelper attachmentHelper = null;

    }
}
