/*
 * Asks the user for four report options and keeps the answers between runs by moving them between
 * transaction-scoped and global-scoped ruleset variables. The constructor registers the names of
 * those variables as parameters, so each option lives in whatever variable the ruleset author
 * names. Verification has two modes. When all four transaction variables already exist, it copies
 * their values up to global scope. Otherwise it seeds the transaction variables from the global
 * ones and throws a needs-info UI exception that halts the step.
 */
using System;

using log4net;

using Telsatra.AgiliProve.Core.Ruleset.Verifications;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Reports
{
    /// <summary>
    /// Its only effects are on ruleset variables and the UI request. The parameter values it reads
    /// are variable names, not the option values themselves.
    /// </summary>
    class RequirementReport2Verification : AbstractVerification
    {
            #region Constants

            public const String SHORT_DESC = "Req Report Info";
            public const String LONG_DESC = "Ask user for Req Report Info";

            /// <summary>
            /// Each PARAM_ constant is the key used both to register a parameter and to read it
            /// back with GetParamValue.
            /// </summary>
            public const String PARAM_IncludeTestCoverageVariable = "includeTestCoverageVariable";
            public const String PARAM_IncludeMostRecentRunVariable = "includeMostRecentRunVariable";
            public const String PARAM_IncludeDefectsVariable = "includeDefectsVariable";
            public const String PARAM_ReportFormatVariable = "reportFormatVariable";
            public const String PARAM_UIInfo = "uiInfo";

            #endregion
        /// <summary>
        /// The matches are ordinal and case-sensitive, so only exactly "ALM" and "Req" return true
        /// and "alm" gives false. A null system or rulesetEntityType throws NullReferenceException
        /// instead of returning false.
        /// </summary>
        public static Boolean IsModuleEnabled(string system, string rulesetEntityType)
        {
            if (system.Equals("ALM"))
            {
                if (rulesetEntityType.Equals("Req"))
                {
                    return true;
                }
            }
            return false;
        }

        #region Public Interface

        #region Constructors

        /// <summary>
        /// The second argument of each RegisterParam is the starting value, so by default the
        /// options live in variables named IncludeTest, IncludeRun, IncludeDefects and
        /// ReportFormat. UI Info starts empty and is edited through a dialog.
        /// </summary>
        public RequirementReport2Verification()
            : base()
        {
            RegisterParam(PARAM_IncludeTestCoverageVariable, "IncludeTest", "Include Test Coverage Variable",
                        ParamEditorType.TEXTBOX,
                        ParamBlankAction.WarnOnBlank);
            RegisterParam(PARAM_IncludeMostRecentRunVariable, "IncludeRun", "    Include Last Run Variable",
                        ParamEditorType.TEXTBOX,
                        ParamBlankAction.WarnOnBlank);
            RegisterParam(PARAM_IncludeDefectsVariable, "IncludeDefects", "Include Defects Variable",
                        ParamEditorType.TEXTBOX,
                        ParamBlankAction.WarnOnBlank);
            RegisterParam(PARAM_ReportFormatVariable, "ReportFormat", "Report Format Variable",
                        ParamEditorType.TEXTBOX,
                        ParamBlankAction.WarnOnBlank);
            RegisterParam(PARAM_UIInfo, "", "UI Info",
                        ParamEditorType.DIALOG,
                        ParamBlankAction.WarnOnBlank);
        }

            #endregion

            #region Overrides

            public override String ToString()
        {
            return SHORT_DESC;
        }

            public override void Verification()
            {
                String sIncludeTestCoverageVariable = GetParamValue(PARAM_IncludeTestCoverageVariable);
                String sIncludeMostRecentRunVariable = GetParamValue(PARAM_IncludeMostRecentRunVariable);
                String sIncludeDefectsVariable = GetParamValue(PARAM_IncludeDefectsVariable);
                // The check needs all four transaction variables. If even one is missing, all four
                // are reseeded from global scope and the user is asked again, so partial answers
                // are never copied to global scope.
                String sReportFormatVariable = GetParamValue(PARAM_ReportFormatVariable);

                //Flag Check
                if (RulesetEntity.RulesetContext.VariableExists(sIncludeTestCoverageVariable, RulesetVarType.Transaction)
                    && RulesetEntity.RulesetContext.VariableExists(sIncludeMostRecentRunVariable, RulesetVarType.Transaction)
                    && RulesetEntity.RulesetContext.VariableExists(sIncludeDefectsVariable, RulesetVarType.Transaction)
                    && RulesetEntity.RulesetContext.VariableExists(sReportFormatVariable, RulesetVarType.Transaction))
                {
                    //IncludeTest
                    RulesetEntity.RulesetContext.SetVariable(
                        sIncludeTestCoverageVariable,
                        RulesetEntity.RulesetContext.GetVariable(sIncludeTestCoverageVariable, RulesetVarType.Transaction),
                        RulesetVarType.Global);

                    //IncludeRun
                    RulesetEntity.RulesetContext.SetVariable(
                        sIncludeMostRecentRunVariable,
                        RulesetEntity.RulesetContext.GetVariable(sIncludeMostRecentRunVariable, RulesetVarType.Transaction),
                        RulesetVarType.Global);

                    //IncludeDefects
                    RulesetEntity.RulesetContext.SetVariable(
                        sIncludeDefectsVariable,
                        RulesetEntity.RulesetContext.GetVariable(sIncludeDefectsVariable, RulesetVarType.Transaction),
                        RulesetVarType.Global);

                    //ReportFormat
                    RulesetEntity.RulesetContext.SetVariable(
                        sReportFormatVariable,
                        RulesetEntity.RulesetContext.GetVariable(sReportFormatVariable, RulesetVarType.Transaction),
                        RulesetVarType.Global);
                }
                else
                {
                    //IncludeTest
                    RulesetEntity.RulesetContext.SetVariable(sIncludeTestCoverageVariable, RulesetEntity.RulesetContext.GetVariable(sIncludeTestCoverageVariable, RulesetVarType.Global), RulesetVarType.Transaction);

                    //IncludeRun
                    RulesetEntity.RulesetContext.SetVariable(sIncludeMostRecentRunVariable, RulesetEntity.RulesetContext.GetVariable(sIncludeMostRecentRunVariable, RulesetVarType.Global), RulesetVarType.Transaction);

                    //IncludeDefects
                    RulesetEntity.RulesetContext.SetVariable(sIncludeDefectsVariable, RulesetEntity.RulesetContext.GetVariable(sIncludeDefectsVariable, RulesetVarType.Global), RulesetVarType.Transaction);

                    //ReportFormat
                    String strTemp = RulesetEntity.RulesetContext.GetVariable(sReportFormatVariable, RulesetVarType.Global);
                    // A null or empty global ReportFormat falls back to "pdf": a global "" gives a
                    // transaction "pdf", while a global "docx" passes through unchanged. The other
                    // three options get no default and copy the global value as it is.
                    strTemp = String.IsNullOrEmpty(strTemp) ? "pdf" : strTemp;
                    RulesetEntity.RulesetContext.SetVariable(sReportFormatVariable, strTemp, RulesetVarType.Transaction);

                    // Stops the step and asks the user for the values, using the UI Info text as
                    // the prompt. The transaction variables, where the dialog reads and writes its
                    // answers, were seeded just before, so the UI can show the last answers.
                    throw UIActionResponseException.CreateNeedsInfoUI(GetParamValue(PARAM_UIInfo), "", "");
                }
            }

            #endregion
            #endregion

            /// <summary>
            /// Class-wide log4net logger named after this type's full name, which reflection takes
            /// from the declaring type of the static initializer.
            /// </summary>
            static ILog _logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
    }
}
