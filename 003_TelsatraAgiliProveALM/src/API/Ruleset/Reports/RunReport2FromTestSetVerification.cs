using System;
using System.Reflection;
using log4net;

using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.Ruleset.Verifications;
using Telsatra.AgiliProve.Core.Ruleset;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Reports
{
    /// <summary>
    /// Verification to get Info for Report
    /// </summary>
    class RunReport2FromTestSetVerification : AbstractVerification
    {
        /// <summary>
        /// Short description
        /// </summary>
        public const string SHORT_DESC = "Run Report Info";

        /// <summary>
        /// Long description
        /// </summary>
        public const string LONG_DESC = "Ask user for Run Report Info";

        /// <summary>
        /// Verification param: Variable to determine which Requirements to include in report
        /// </summary>
        public const string PARAM_IncludeRequirementsVariable = "includeRequirementsVariable";

        /// <summary>
        /// Verification param: Variable to determine which Defects to include in report
        /// </summary>
        public const string PARAM_IncludeDefectsVariable = "includeDefectsVariable";

        /// <summary>
        /// Verification param: Variable to determine whether to use All Run results in report
        /// </summary>
        public const string PARAM_LastRunVariable = "lastRunVariable";

        /// <summary>
        /// Verification param: Variable to determine format of report
        /// </summary>
        public const string PARAM_ReportFormatVariable = "reportFormatVariable";

        /// <summary>
        /// Verification param: Variable to determine whether to create a single report file
        /// </summary>
        public const string PARAM_SingleFileVariable = "singleFileVariable";

        /// <summary>
        /// Verification param: UI Option to start specifying Report params
        /// </summary>
        public const string PARAM_UIInfo = "uiInfo";

        /// <summary>
        /// Determines if module is usable.
        /// </summary>
        /// <param name="system">system name</param>
        /// <param name="rulesetEntityType">entity type name</param>
        /// <returns>true if useable</returns>
        public static bool IsModuleEnabled(String system, String rulesetEntityType)
        {
            // The verification is offered only for the ALM system on TestSet entities, with
            // case-sensitive matching.
            if (system.Equals("ALM"))
            {
                if (rulesetEntityType.Equals("TestSet"))
                {
                    return true;
                }
            }

            return false;
        }

        private static ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);

        /// <summary>
        /// Constructor
        /// </summary>
        public RunReport2FromTestSetVerification()
            : base()
        {
            // All five variable names are required; ParamBlankAction.ErrorOnBlank rejects a blank
            // name.
            RegisterParam(PARAM_IncludeRequirementsVariable, "IncludeRequirements", "Include Requirements Variable", ParamEditorType.TEXTBOX, ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_IncludeDefectsVariable, "IncludeDefects", "Include Defects Variable", ParamEditorType.TEXTBOX, ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_LastRunVariable, "LastRun", "Last Run Variable", ParamEditorType.TEXTBOX, ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_ReportFormatVariable, "ReportFormat", "Report Format Variable", ParamEditorType.TEXTBOX, ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_SingleFileVariable, "SingleFile", "Single File Variable", ParamEditorType.TEXTBOX, ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_UIInfo, "", "UI Info", ParamEditorType.DIALOG, ParamBlankAction.ErrorOnBlank);
        }

        /// <summary>
        /// Short description.
        /// </summary>
        /// <returns>the short description</returns>
        public override string ToString()
        {
            return SHORT_DESC;
        }

        /// <summary>
        /// Throws UIActionResponseException to get ALM Agent to ask user about all report options, unless they were already answered
        /// </summary>
        public override void Verification()
        {
            // Each parameter holds the name of a ruleset variable, not the answer itself.
            var includeRequirementsVariable = GetParamValue(PARAM_IncludeRequirementsVariable);
            var includeDefectsVariable = GetParamValue(PARAM_IncludeDefectsVariable);
            var lastRunVariable = GetParamValue(PARAM_LastRunVariable);
            var reportFormatVariable = GetParamValue(PARAM_ReportFormatVariable);
            var singleFileVariable = GetParamValue(PARAM_SingleFileVariable);

            //Determine if UI response is necessary
            if (RulesetEntity.RulesetContext.VariableExists(includeRequirementsVariable, RulesetVarType.Transaction) &&
                RulesetEntity.RulesetContext.VariableExists(includeDefectsVariable, RulesetVarType.Transaction) &&
                RulesetEntity.RulesetContext.VariableExists(reportFormatVariable, RulesetVarType.Transaction))
            {
                //Changes the response variables to all be regular so we don't ask user twice
                RulesetEntity.RulesetContext.SetVariable(includeRequirementsVariable, RulesetEntity.RulesetContext.GetVariable(includeRequirementsVariable, RulesetVarType.Transaction), RulesetVarType.Global);
                // Moving the answers to Internal means the check above fails on the next pass, so
                // the user is asked again then.
                RulesetEntity.RulesetContext.SetVariable(includeDefectsVariable, RulesetEntity.RulesetContext.GetVariable(includeDefectsVariable, RulesetVarType.Transaction), RulesetVarType.Global);
                RulesetEntity.RulesetContext.SetVariable(lastRunVariable, RulesetEntity.RulesetContext.GetVariable(lastRunVariable, RulesetVarType.Transaction), RulesetVarType.Global);
                RulesetEntity.RulesetContext.SetVariable(reportFormatVariable, RulesetEntity.RulesetContext.GetVariable(reportFormatVariable, RulesetVarType.Transaction), RulesetVarType.Global);
                RulesetEntity.RulesetContext.SetVariable(singleFileVariable, RulesetEntity.RulesetContext.GetVariable(singleFileVariable, RulesetVarType.Transaction), RulesetVarType.Global);

                return;
            }

            //Changes the response variables to all be ALM variables so we ask user
            RulesetEntity.RulesetContext.SetVariable(includeRequirementsVariable, RulesetEntity.RulesetContext.GetVariable(includeRequirementsVariable, RulesetVarType.Global), RulesetVarType.Transaction);
            RulesetEntity.RulesetContext.SetVariable(includeDefectsVariable, RulesetEntity.RulesetContext.GetVariable(includeDefectsVariable, RulesetVarType.Global), RulesetVarType.Transaction);
            RulesetEntity.RulesetContext.SetVariable(lastRunVariable, RulesetEntity.RulesetContext.GetVariable(lastRunVariable, RulesetVarType.Global), RulesetVarType.Transaction);
            RulesetEntity.RulesetContext.SetVariable(singleFileVariable, RulesetEntity.RulesetContext.GetVariable(singleFileVariable, RulesetVarType.Global), RulesetVarType.Transaction);

            var reportFormat = RulesetEntity.RulesetContext.GetVariable(reportFormatVariable,RulesetVarType.Global);
            // Format defaults to "pdf" when no earlier answer exists, matching the fallback used
            // when the report is built.
            RulesetEntity.RulesetContext.SetVariable(reportFormatVariable, string.IsNullOrEmpty(reportFormat) ? "pdf" : reportFormat, RulesetVarType.Transaction);

            // Throwing is how the prompt is raised. Verification stops here and continues once the
            // user answers.
            throw UIActionResponseException.CreateNeedsInfoUI(GetParamValue(PARAM_UIInfo),"","");
        }

    }
}
