/*
 * Delegates to RulesetEntity.VerifySignature to check the entity's signature hash against its
 * data. It passes whether to check only the last signature, plus a text of meanings to exclude.
 * The condition is turned off for context rulesets.
 */
using Telsatra.AgiliProve.Core.API.Enums;

namespace Telsatra.AgiliProve.Core.Ruleset.Conditions
{
    /// <summary>
    /// Checks the sig hash of the current entity's active signature(s) against the entity data.
    /// </summary>
    public class CheckSigHashCondition : AbstractCondition
    {
        /// <summary>
        /// Same gate as the field conditions: only the exact entity type CONTEXT_RULESET_ENTITY is
        /// refused.
        /// </summary>
        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            // do not allow this condition on context rulesets
            if (rulesetEntityType.Equals("CONTEXT_RULESET_ENTITY"))
                return false;

            return true;
        }

        #region CONSTANTS

        public const string SHORT_DESC = "Check Sig Hash Condition";
        public const string LONG_DESC = "Checks the sig hash of the current entity's active signature(s) against the entity data.";

        public const string PARAM_LastSigOnly = "lastSigOnly";
        public const string PARAM_ExcludeMeanings = "excludeMeanings";

        #endregion

        #region CONSTRUCTORS

        public CheckSigHashCondition()
        {
            // Defaults to true, so only the last signature is checked unless the box is cleared;
            // ErrorOnBlank requires a value.
            RegisterParam(PARAM_LastSigOnly, true.ToString(), "Last Sig Only", ParamEditorType.CHECKBOX, ParamBlankAction.ErrorOnBlank);
            // Exclude Meanings is optional: blank, its default, excludes no meaning.
            RegisterParam(PARAM_ExcludeMeanings, "", "Exclude Meanings", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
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

        public override bool CheckCondition()
        {
            bool paramLastSigOnly = GetParamValueBool(PARAM_LastSigOnly);

            // The exclude-meanings text is passed through raw, with no token expansion or
            // splitting.
            return RulesetEntity.VerifySignature(paramLastSigOnly, GetParamValue(PARAM_ExcludeMeanings));
        }

        #endregion
    }
}
