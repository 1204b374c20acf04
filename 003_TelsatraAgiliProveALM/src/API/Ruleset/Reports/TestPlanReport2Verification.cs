/*
 * Gathers the report options for an ALM Test through a prompt that repeats until its answers
 * exist. Each parameter names a ruleset variable rather than holding an answer. Verification
 * checks transaction scope for four of the answers and copies all five to global scope when they
 * are present. Otherwise it seeds transaction scope from global scope and throws a needs-info
 * exception that points at the uiInfo dialog. Global scope is where TestPlanReport2OtaExtension
 * looks up its include variables.
 */
using log4net;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.Ruleset.Verifications;
using System.Reflection;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.UIControl;
using Telsatra.AgiliProve.Core.Ruleset;
using System.IO;
using Telsatra.AgiliProve.Core.API.Extensions;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Reports
{
    internal class TestPlanReport2Verification : AbstractVerification
    {
        public const string SHORT_DESC = "Test Report Info";
        public const string LONG_DESC = "Ask user for Test Report Info";

        /// <summary>
        /// These are parameter keys; the value stored under each key is the name of a ruleset
        /// variable, not the user's answer.
        /// </summary>
        public const string PARAM_IncludeMostRecentRunVariable = "includeMostRecentRunVariable";
        public const string PARAM_IncludeRequirementsVariable = "includeRequirementsVariable";
        public const string PARAM_IncludeDefectsVariable = "includeDefectsVariable";
        public const string PARAM_ReportFormatVariable = "reportFormatVariable";
        public const string PARAM_SingleFileVariable = "singleFileVariable";
        public const string PARAM_UIInfo = "uiInfo";

        /// <summary>
        /// Returns true only for the pair "ALM" and "Test"; both comparisons are exact and
        /// case-sensitive.
        /// </summary>
        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            if (system.Equals("ALM"))
            {
                if (rulesetEntityType.Equals("Test"))
                {
                    return (true);
                }
            }
            return (false);
        }

        private static ILog _logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

        public TestPlanReport2Verification() : base()
        {
            // The second argument is the default variable name, for example "IncludeRun". Every
            // parameter warns when left blank.
            RegisterParam(PARAM_IncludeMostRecentRunVariable, "IncludeRun", "Include Last Run Variable", ParamEditorType.TEXTBOX, ParamBlankAction.WarnOnBlank);
            RegisterParam(PARAM_IncludeRequirementsVariable, "IncludeRequirements", "Include Requirements Variable", ParamEditorType.TEXTBOX, ParamBlankAction.WarnOnBlank);
            RegisterParam(PARAM_IncludeDefectsVariable, "IncludeDefects", "Include Defects Variable", ParamEditorType.TEXTBOX, ParamBlankAction.WarnOnBlank);
            RegisterParam(PARAM_ReportFormatVariable, "ReportFormat", "Report Format Variable", ParamEditorType.TEXTBOX, ParamBlankAction.WarnOnBlank);
            RegisterParam(PARAM_SingleFileVariable, "SingleFile", "Single File Variable", ParamEditorType.TEXTBOX, ParamBlankAction.WarnOnBlank);
            // The uiInfo parameter uses a dialog editor and has no default; its value is what the
            // needs-info exception below passes on to describe the prompt.
            RegisterParam(PARAM_UIInfo, "", "UI Info", ParamEditorType.DIALOG, ParamBlankAction.WarnOnBlank);
        }

        public override string ToString()
        {
            return (SHORT_DESC);
        }

        /// <summary>
        /// The method returns normally only when all four checked answers are present in
        /// transaction scope; in every other case it ends by throwing.
        /// </summary>
        public override void Verification()
        {

            // exp: <!UserEnteredData_IncludeRun!>
            var st_IncludeRun = GetParamValue(PARAM_IncludeMostRecentRunVariable);
            // exp: <!UserEnteredData_IncludeRequirements!>
            var st_IncludeReq = GetParamValue(PARAM_IncludeRequirementsVariable);
            // exp: <!UserEnteredData_IncludeDefects!>
            var st_IncludeDef = GetParamValue(PARAM_IncludeDefectsVariable);
            // exp: <!UserEnteredData_ReportFormat!>
            var st_ReportFormat = GetParamValue(PARAM_ReportFormatVariable);
            // exp: <!UserEnteredData_SingleFile!>
            var st_SingleFile = GetParamValue(PARAM_SingleFileVariable);
            // The single-file variable is not part of this check, so a missing single-file answer
            // does not by itself cause a prompt.
            if (RulesetEntity.RulesetContext.VariableExists(st_IncludeRun, varType: RulesetVarType.Transaction) &&
                RulesetEntity.RulesetContext.VariableExists(st_IncludeReq, varType: RulesetVarType.Transaction) &&
                RulesetEntity.RulesetContext.VariableExists(st_IncludeDef, varType: RulesetVarType.Transaction) &&
                RulesetEntity.RulesetContext.VariableExists(st_ReportFormat, varType: RulesetVarType.Transaction)) {

                // When all answers exist (the dialog writes them to transaction scope), they are
                // copied into global scope, where the report reads them and the next prompt finds
                // them.
                RulesetEntity.RulesetContext.SetVariable(st_IncludeRun, RulesetEntity.RulesetContext.GetVariable(st_IncludeRun, varType: RulesetVarType.Transaction), varType : RulesetVarType.Global);
                RulesetEntity.RulesetContext.SetVariable(st_IncludeReq, RulesetEntity.RulesetContext.GetVariable(st_IncludeReq, varType: RulesetVarType.Transaction), varType: RulesetVarType.Global);
                RulesetEntity.RulesetContext.SetVariable(st_IncludeDef, RulesetEntity.RulesetContext.GetVariable(st_IncludeDef, varType: RulesetVarType.Transaction), varType: RulesetVarType.Global);
                RulesetEntity.RulesetContext.SetVariable(st_ReportFormat, RulesetEntity.RulesetContext.GetVariable(st_ReportFormat, varType: RulesetVarType.Transaction), varType: RulesetVarType.Global);
                RulesetEntity.RulesetContext.SetVariable(st_SingleFile, RulesetEntity.RulesetContext.GetVariable(st_SingleFile, varType: RulesetVarType.Transaction), varType: RulesetVarType.Global);

            }
            else {

                // Otherwise the global values are pushed to transaction scope to pre-fill the
                // prompt, and the exception asks the UI for the missing info.
                RulesetEntity.RulesetContext.SetVariable(st_IncludeRun, RulesetEntity.RulesetContext.GetVariable(st_IncludeRun, varType: RulesetVarType.Global), varType: RulesetVarType.Transaction);
                RulesetEntity.RulesetContext.SetVariable(st_IncludeReq, RulesetEntity.RulesetContext.GetVariable(st_IncludeReq, varType: RulesetVarType.Global), varType: RulesetVarType.Transaction);
                RulesetEntity.RulesetContext.SetVariable(st_IncludeDef, RulesetEntity.RulesetContext.GetVariable(st_IncludeDef, varType: RulesetVarType.Global), varType: RulesetVarType.Transaction);
                // Only the format gets a default: a null or empty global value pre-fills "pdf",
                // while a stored "docx" is passed through unchanged.
                var reportFormat = RulesetEntity.RulesetContext.GetVariable(st_ReportFormat, varType: RulesetVarType.Global);
                RulesetEntity.RulesetContext.SetVariable(st_ReportFormat, string.IsNullOrEmpty(reportFormat) ? "pdf" : reportFormat, varType: RulesetVarType.Transaction);
                RulesetEntity.RulesetContext.SetVariable(st_SingleFile, RulesetEntity.RulesetContext.GetVariable(st_SingleFile, varType: RulesetVarType.Global), varType: RulesetVarType.Transaction);

                // The dialog is identified by the uiInfo parameter value; the remaining two
                // arguments are empty strings.
                throw UIActionResponseException.CreateNeedsInfoUI(GetParamValue(PARAM_UIInfo), "", "");
            }
        }
    }
}
