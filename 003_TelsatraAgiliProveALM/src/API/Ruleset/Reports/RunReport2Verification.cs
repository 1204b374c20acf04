using log4net;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.Ruleset;
using Telsatra.AgiliProve.Core.Ruleset.Consequences;
using Telsatra.AgiliProve.Core.Ruleset.Verifications;
using System;
using System.Data.SqlTypes;
using System.Windows.Forms;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Reports
{
    /// <summary>
    /// Ask the user for the information needed to run a Run Report
    /// </summary>
    class RunReport2Verification : AbstractVerification
    {
        static ILog _logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

        // ITM_ for code - no defaults initialized here
        // Parameter Names
        public const string SHORT_DESC                          = "Run Report Info";
        public const string LONG_DESC                           = "Ask user for Run Report Info";

        /// <summary>
        /// The three PARAM_*Variable values hold variable names, not answers; the answers are read
        /// from and written to ruleset variables of those names.
        /// </summary>
        public const string PARAM_IncludeRequirementsVariable   = "includeRequirementsVariable";
        public const string PARAM_IncludeDefectsVariable        = "includeDefectsVariable";
        public const string PARAM_ReportFormatVariable          = "reportFormatVariable";

        public const string PARAM_UIInfo                        = "uiInfo";

        /// <summary>
        /// Enabled only for the ALM system on a Run entity; both comparisons are case-sensitive.
        /// </summary>
        public static bool IsModuleEnabled(String system, String rulesetEntityType)
        {
            if (system.Equals("ALM"))
            {
                if (rulesetEntityType.Equals("Run"))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Defaults name the variables IncludeRequirements, IncludeDefects and ReportFormat;
        /// IgnoreBlank leaves a blank edited value blank instead of restoring the default.
        /// </summary>
        public RunReport2Verification() : base()
        {
            // IParametrizable and IConfigurable basic data elements - customers can edit the RS Definition for these Param/Config items
            RegisterParam(PARAM_IncludeRequirementsVariable, "IncludeRequirements", "Include Requirements Variable", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
            RegisterParam(PARAM_IncludeDefectsVariable, "IncludeDefects", "Include Defects Variable", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
            RegisterParam(PARAM_ReportFormatVariable, "ReportFormat", "Report Format Variable", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);

            // The blank default means the UI element description comes entirely from the ruleset
            // definition.
            RegisterParam(PARAM_UIInfo, "",     "UI Info", ParamEditorType.DIALOG, ParamBlankAction.IgnoreBlank);

        }

        public override string ToString()
        {
            return SHORT_DESC;
        }

        /// <summary>
        /// Two-pass step: the first call seeds Transaction values and throws to ask the user; the
        /// call after the user answers copies the answers into User variables.
        /// </summary>
        public override void Verification()
        {
            // Read once at the start so both branches use the same variable names.
            String sIncludeRequirements     = GetParamValue(PARAM_IncludeRequirementsVariable);
            String sIncludeDefects          = GetParamValue(PARAM_IncludeDefectsVariable);
            String sReportFormat            = GetParamValue(PARAM_ReportFormatVariable);

            // See if we have context variables for return values, 
            if (RulesetEntity.RulesetContext.VariableExists(sIncludeRequirements, RulesetVarType.Transaction) &&
                RulesetEntity.RulesetContext.VariableExists(sIncludeDefects, RulesetVarType.Transaction) &&
                RulesetEntity.RulesetContext.VariableExists(sReportFormat, RulesetVarType.Transaction))
            {
                // We believe the user has responded - store values in user variables. Will verify return values later
                RulesetEntity.RulesetContext.SetVariable(sIncludeRequirements, RulesetEntity.RulesetContext.GetVariable(sIncludeRequirements, RulesetVarType.Transaction), RulesetVarType.Global);
                // All three Transaction variables must exist; if any one is missing, the else
                // branch reseeds all three and asks again.
                RulesetEntity.RulesetContext.SetVariable(sIncludeDefects, RulesetEntity.RulesetContext.GetVariable(sIncludeDefects, RulesetVarType.Transaction), RulesetVarType.Global);
                RulesetEntity.RulesetContext.SetVariable(sReportFormat, RulesetEntity.RulesetContext.GetVariable(sReportFormat, RulesetVarType.Transaction), RulesetVarType.Global);
            }

            else
            {
                // Seeds the dialog with the current User values, so a second prompt shows the last
                // answers.
                RulesetEntity.RulesetContext.SetVariable(sIncludeRequirements, RulesetEntity.RulesetContext.GetVariable(sIncludeRequirements, RulesetVarType.Global), RulesetVarType.Transaction);
                RulesetEntity.RulesetContext.SetVariable(sIncludeDefects, RulesetEntity.RulesetContext.GetVariable(sIncludeDefects, RulesetVarType.Global), RulesetVarType.Transaction);
                // An empty or missing report format is shown as "pdf" in the dialog; the User
                // variable itself is left unchanged until the user responds.
                string currentReportFormat = RulesetEntity.RulesetContext.GetVariable(sReportFormat, RulesetVarType.Global);
                RulesetEntity.RulesetContext.SetVariable(sReportFormat, string.IsNullOrEmpty(currentReportFormat) ? "pdf" : currentReportFormat, RulesetVarType.Transaction);

                // Read only on this branch because only the prompt needs it.
                String sUIInfo  = GetParamValue(PARAM_UIInfo);

                // Tell user we have no info, and we will ask
                throw UIActionResponseException.CreateNeedsInfoUI(sUIInfo, "", "");
            }
        }
    }
}
