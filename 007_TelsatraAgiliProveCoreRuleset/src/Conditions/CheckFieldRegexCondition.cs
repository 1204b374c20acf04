/*
 * Tests whether a regular expression, after token expansion, finds at least one match in an entity
 * field's value, with an option to invert the result. The pattern is compiled anew, with Multiline
 * set, on every CheckCondition call. Like the plain field check, it is disabled for context
 * rulesets and tracks renames and removals of its field.
 */
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.Listeners;
using System.Text.RegularExpressions;

namespace Telsatra.AgiliProve.Core.Ruleset.Conditions
{
    /// <summary>
    /// Check if field matches a regular expression.
    /// 
    ///   Not:  condition is true if regex find's no matches
    /// </summary>
    public class CheckFieldRegexCondition : AbstractCondition, IFieldMappingsListener
    {
        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            // do not allow this condition on context rulesets
            if (rulesetEntityType.Equals("CONTEXT_RULESET_ENTITY"))
                return false;

            return true;
        }

        #region CONSTANTS

        public const string SHORT_DESC = "Check Field Regex";
        public const string LONG_DESC = "Check if field matches a regular expression. " +
            "\r\n  Not:  condition is true if regex find's no matches";

        public const string PARAM_FieldName = "fieldName";
        public const string PARAM_RegEx = "regEx";
        public const string PARAM_Not = "not";

        #endregion

        #region CONSTRUCTORS

        public CheckFieldRegexCondition()
        {
            // register parameters
            RegisterParam(PARAM_FieldName, "", "Field Name:", ParamEditorType.FIELDLIST, ParamBlankAction.ErrorOnBlank);
            // The pattern defaults to a single comma, which matches any field value that contains
            // a comma.
            RegisterParam(PARAM_RegEx, ",", "Reg Ex:", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
            RegisterParam(PARAM_Not, false.ToString(), "True if doesn't contain:", ParamEditorType.CHECKBOX, ParamBlankAction.IgnoreBlank);
        }

        #endregion

        #region GETTERS-SETTERS

        public override string Name { get { return SHORT_DESC; } }

        #endregion

        #region METHODS

        public override string ToString()
        {
            return "Field Regex <" + GetParamValue(PARAM_FieldName) + "> " + 
                   ((GetParamValueBool(PARAM_Not)) ? "Not " : "") + 
                   "Expr <" + GetParamValue(PARAM_RegEx) + ">";
        }

        public override bool CheckCondition()
        {
            string paramFieldValue = RulesetEntity.GetFieldValue(GetParamValue(PARAM_FieldName));
            // Tokens are expanded before compiling, so any regex metacharacters in the substituted
            // values become part of the pattern; a pattern that fails to parse makes the Regex
            // constructor throw ArgumentException.
            string paramValue = RulesetEntity.ParseTokens(GetParamValue(PARAM_RegEx));
            bool resultNot = GetParamValueBool(PARAM_Not);

            // Multiline lets ^ and $ match at the start and end of each line within the field
            // value rather than only at its ends.
            Regex regEx = new Regex(paramValue, RegexOptions.Multiline);

            // A partial match anywhere counts; an anchored pattern is needed to require the whole
            // value to match.
            bool found = regEx.Matches(paramFieldValue).Count > 0;

            return (resultNot) ? !found : found;
        }

        // INTERFACE SECTION - IMappingRename

        public void FieldRename(string origName, string newName)
        {
            CheckFieldRenameParam(PARAM_FieldName, origName, newName);
        }

        public void FieldRemove(string name)
        {
            if (GetParamValue(PARAM_FieldName).Equals(name))
                SetParamValue(PARAM_FieldName, "");
        }

        // END INTERFACE

        #endregion
    }
}
