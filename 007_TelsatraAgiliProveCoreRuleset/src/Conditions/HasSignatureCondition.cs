/*
 * Condition that passes when the current entity carries a signature from the configured signing
 * user, optionally counting only active signatures and ignoring a given meaning. The signing user
 * and meaning are token-expanded at check time and, with the active-only flag, handed to the
 * entity's UserHasSignature.
 */
using Telsatra.AgiliProve.Core.API.Enums;

namespace Telsatra.AgiliProve.Core.Ruleset.Conditions
{
    public class HasSignatureCondition : AbstractCondition
    {
        public const string SHORT_DESC = "Has Signature";
        public const string LONG_DESC = "Checks for signatures on the current entity.";
        public const string PARAM_ActiveSigsOnly = "activeSigsOnly";
        public const string PARAM_SigningUser = "signingUser";
        public const string PARAM_IgnoreMeaning = "ignoreMeaning";

        #region Condition
        /**********************************************************/
        //    Condition Specific Code
        /**********************************************************/

        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            // Hidden for entity type CONTEXT_RULESET_ENTITY and offered for any other; the
            // comparison is exact and case-sensitive.
            if (rulesetEntityType.Equals("CONTEXT_RULESET_ENTITY"))
            {
                return false;
            }
            return true;
        }

        public HasSignatureCondition()
            : base()
        {
            // All parameters MUST be registered in the constructor.

            this.RegisterParam(PARAM_ActiveSigsOnly, true.ToString(), "Active Sigs Only", ParamEditorType.CHECKBOX, ParamBlankAction.WarnOnBlank);
            // The signing user defaults to the text #UserName#, which CheckCondition passes
            // through ParseTokens.
            this.RegisterParam(PARAM_SigningUser, "#UserName#", "Signing User:", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
            this.RegisterParam(PARAM_IgnoreMeaning, "", "Ignore Meaning:", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
        }
        #endregion

        /**********************************************************/
        //    Required Methods
        /**********************************************************/

        #region AbstractCondition implementation
        public override string Name => SHORT_DESC;

        public override string ToString()
        {
            // A blank signing user with active-only set shows 'Any User Has Active Signature'; a
            // filled-in user with it cleared shows 'Specified User Has Signature'.
            return string.Format("{0} User Has {1}Signature", string.IsNullOrEmpty(GetParamValue(PARAM_SigningUser)) ? "Any" : "Specified", GetParamValueBool(PARAM_ActiveSigsOnly) ? "Active " : "");
        }

        public override bool CheckCondition()
        {
            // The checkbox value is kept as text, defaulting to true.ToString(), and read back as
            // a Boolean.
            var activeSigsOnly = GetParamValueBool(PARAM_ActiveSigsOnly);
            var parsedSignUser = RulesetEntity.ParseTokens(GetParamValue(PARAM_SigningUser));
            var parsedIgnoreMeaning = RulesetEntity.ParseTokens(GetParamValue(PARAM_IgnoreMeaning));
            return RulesetEntity.UserHasSignature(parsedSignUser, activeSigsOnly, parsedIgnoreMeaning);
        }
        #endregion

    }
}
