using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.Data.Enums;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.Ruleset.Consequences;
using System;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Reports
{
    /// <summary>
    /// Rule action for the configurable requirement report. The report itself is built by
    /// RequirementReport2OtaExtension, which is found by name in Commit.
    /// </summary>
    class RequirementReport2Consequence : AbstractConsequence
    {
        public const String SHORT_DESC = "Requirement Report2";

        public const String LONG_DESC = "Create a Requirement Report2\r\n";

        static public bool IsModuleEnabled(String system, String rulesetEntityType)
        {
            return system.Equals("ALM") && rulesetEntityType.Equals("Req");
        }

        public const String PARAM_IncludeTestCoverageVariable = "includeTestCoverageVariable";
        public const String PARAM_IncludeMostRecentRunVariable = "includeMostRecentRunVariable";
        public const String PARAM_IncludeDefectsVariable = "includeDefectsVariable";
        public const String PARAM_REPORT_CONFIG = "reportConfig";
        public const String PARAM_REPORT_FORMAT = "reportFormat";

        public RequirementReport2Consequence()
        {
            RegisterParam(PARAM_IncludeTestCoverageVariable, "IncludeTest", "Include Test Coverage Variable", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
            RegisterParam(PARAM_IncludeMostRecentRunVariable, "IncludeRun", "Include Most Recent Run Variable", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
            RegisterParam(PARAM_IncludeDefectsVariable, "IncludeDefects", "Include Defects Variable", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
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

        public override void Commit()
        {
            switch (((IALMAgiliProveSupport)RulesetEntity.RulesetContext.SystemSupport).ClientType)
            {
                case ALMClientType.HPINTEGRATION:
                    string reqReportOutputFile = (string)((IALMSystemEntitySupport)RulesetEntity.SystemEntitySupport).RunDataExtension("Telsatra.AgiliProve.ALM.API.Ruleset.Reports.RequirementReport2OtaExtension", new object[] { this });

                    try
                    {
                        System.Diagnostics.Process.Start(reqReportOutputFile);
                    }
                    catch (System.Exception e)
                    {
                        throw new System.Exception("Couldn't start file '" + reqReportOutputFile + "'. \r\n\r\n" + e.Message);
                    }

                    break;
                case ALMClientType.AGILIPROVE:
                    break;
            }
        }
    }
}
