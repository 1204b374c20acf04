/*
 * Passes once the failed-signature counter held in a global ruleset variable has reached the
 * context's MaximumBadESigAttempts. The variable name is a parameter whose default is
 * FailedSigAttempts.
 */
using System;
using Telsatra.AgiliProve.Core.API.Enums;

namespace Telsatra.AgiliProve.Core.Ruleset.Conditions
{
    /// <summary>
    /// Checks whether the maximum number of failed sig attempts have occurred
    /// </summary>
    class CheckMaxFailedSigsCondition : AbstractCondition
    {
        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            return true; // global etc
        }

        #region CONSTANTS

        public const string SHORT_DESC = "Check Max Failed Sigs";
        public const string LONG_DESC = "Will pass if the failed signature attempts has reached the maximum attempts.";

        public const string PARAM_FailedSigVariable = "failedSigVariable";

        #endregion

        #region CONSTRUCTORS

        public CheckMaxFailedSigsCondition()
        {
            // register parameters
            RegisterParam(PARAM_FailedSigVariable, "FailedSigAttempts", "Failed Sig Variable", ParamEditorType.TEXTBOX, ParamBlankAction.ErrorOnBlank);
        }

        #endregion

        #region GETTERS-SETTERS

        public override string Name { get { return SHORT_DESC; } }

        #endregion

        #region METHODS

        public override string ToString()
        {
            return SHORT_DESC;
        }

        /// <summary>
        /// Check if the number of Failed Sig attempts, kept track in the &lt;failedSigVariable&gt;,
        /// has reached the maximum 
        /// </summary>
        /// <returns></returns>
        public override bool CheckCondition()
        {
            string paramFailedSigVariable = GetParamValue(PARAM_FailedSigVariable);

            // Only the Global scope is read, with "0" supplied as the default value.
            string varVal = RulesetEntity.RulesetContext.GetVariable(paramFailedSigVariable,
                                                                  RulesetVarType.Global, "0");
            int failedSigAttempt = 0;
            // A value that does not parse as an int leaves failedSigAttempt at 0, so a missing or
            // non-numeric counter behaves as no failures.
            Int32.TryParse(varVal, out failedSigAttempt);
            // The comparison is inclusive: with a maximum of 3, a counter of "3" returns true and
            // a counter of "2" returns false.
            return failedSigAttempt >= RulesetEntity.RulesetContext.MaximumBadESigAttempts;
        }

        #endregion

    }
}
