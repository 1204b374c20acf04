/*
 * Rule consequence that builds a test plan folder report and opens it. The constructor registers
 * the report parameters with their defaults and editors, and IsModuleEnabled limits the
 * consequence to ALM test entities. On the HP integration client, Commit runs the named OTA data
 * extension with this consequence as its only argument and opens the returned file through the
 * shell.
 */
using log4net;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Ruleset.Reports;
using Telsatra.AgiliProve.Core.API;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.Ruleset.Consequences;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.Reflection;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Reports
{
    internal class TestPlanFolderReport2Consequence : AbstractConsequence
    {
        static ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);

        public const string SHORT_DESC = "Test Plan Folder Report2";
        public const string LONG_DESC = "Create a Test Plan Folder Report\r\n";

        /// <summary>
        /// Parameter names as passed to RegisterParam; values are later looked up by these exact
        /// strings, as the run report reads "watermark".
        /// </summary>
        public const string PARAM_Watermark = "watermark";
        public const string PARAM_IncludeMostRecentRunVariable = "includeMostRecentRunVariable";
        public const string PARAM_IncludeRequirementsVariable = "includeRequirementsVariable";
        public const string PARAM_IncludeDefectsVariable = "includeDefectsVariable";
        public const string PARAM_REPORT_CONFIG = "reportConfig";
        public const string PARAM_SingleFileVariable = "singleFileVariable";
        public const string PARAM_MaxFolderLength = "maxFolderLength";
        public const string PARAM_MaxFileLength = "maxFileLength";
        public const string PARAM_REPORT_FORMAT = "reportFormat";

        /// <summary>
        /// True only for system "ALM" with entity type "Test"; both comparisons are exact and
        /// case-sensitive, and a null argument throws.
        /// </summary>
        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            return system.Equals("ALM") && (rulesetEntityType.Equals("Test"));
        }

        public TestPlanFolderReport2Consequence() : base()
        {

            // Each call supplies name, default, label and editor; watermark defaults to the string
            // "False", while the empty defaults leave report config, length limits and format
            // unset.
            RegisterParam(PARAM_Watermark, "False", "Do Watermark", ParamEditorType.CHECKBOX);
            RegisterParam(PARAM_IncludeMostRecentRunVariable, "IncludeRun", "Include Most Recent Run Variable", ParamEditorType.TEXTBOX);
            RegisterParam(PARAM_IncludeRequirementsVariable, "IncludeRequirements", "Include Covered Requirements Variable", ParamEditorType.TEXTBOX);
            RegisterParam(PARAM_IncludeDefectsVariable, "IncludeDefects", "Include Defects Variable", ParamEditorType.TEXTBOX);
            RegisterParam(PARAM_REPORT_CONFIG, "", "Report Config Param", ParamEditorType.TEXTBOX);
            RegisterParam(PARAM_SingleFileVariable, "SingleFile", "Single File", ParamEditorType.TEXTBOX);
            RegisterParam(PARAM_MaxFolderLength, "", "Max Folder Length", ParamEditorType.TEXTBOX);
            RegisterParam(PARAM_MaxFileLength, "", "Max File Length", ParamEditorType.TEXTBOX);
            RegisterParam(PARAM_REPORT_FORMAT, "", "Report Format", ParamEditorType.TEXTBOX);
        }

        public override string ToString()
        {
            return SHORT_DESC;
        }


        /// <summary>
        /// Nothing needs preparing before Commit.
        /// </summary>
        public override void PreCommit()
        {
        }


        public override void Commit()
        {
            // Client type comes from the ruleset context's system support; AGILIPROVE, like any
            // type without a case, produces no report.
            switch (((IALMSystemSupport)this.RulesetEntity.RulesetContext.SystemSupport).ClientType)
            {
                case Telsatra.AgiliProve.ALM.Data.Enums.ALMClientType.HPINTEGRATION:
                    {
                        string openFile;
                        // The extension is selected by its full type name and receives this
                        // consequence as its sole parameter; its result is cast to string, the
                        // path of the generated report.
                        openFile = (string)(((IALMSystemEntitySupport)RulesetEntity.SystemEntitySupport).RunDataExtension("Telsatra.AgiliProve.ALM.API.Ruleset.Reports.TestPlanFolderReport2OtaExtension", new Object[] { this }));
                        try
                        {
                            // Process.Start with a file path opens the file in the application
                            // associated with its extension.
                            Process.Start(openFile);
                        }
                        catch (Exception e)
                        {
                            // Rethrown as a plain Exception that carries the path and the original
                            // message; the original exception is not attached as the inner
                            // exception.
                            throw new Exception("Couldn't start file '" + openFile + "'. \r\n\r\n" + e.Message);
                        }
                        break;
                    }
                case Telsatra.AgiliProve.ALM.Data.Enums.ALMClientType.AGILIPROVE:
                    break;
            }
        }




    }
}
