/*
 * Compares the value of one entity field with a check value, either as whole strings or as lists
 * split on delimiter characters, and can invert the result. CheckCondition reads the field through
 * RulesetEntity.GetFieldValue and expands tokens in the check value with ParseTokens. It then
 * compares them using invariant-culture rules. The condition is turned off for context rulesets.
 * As a field mappings listener, it follows renames and removals of the field it refers to.
 */
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.Listeners;

namespace Telsatra.AgiliProve.Core.Ruleset.Conditions
{
    /// <summary>
    /// Check the value of a Field.
    /// 
    ///   Check Delimiter:  indicates Check Value is a delimited list of values to compare
    ///   Field Delimiter:  indicates Field Value is a delimited list of values to compare
    ///   Case Insensitive:  indicates a case insensitive compare is performed
    ///   Not:  inverts the result
    /// </summary>
    public class CheckFieldCondition : AbstractCondition, IFieldMappingsListener
    {
        /// <summary>
        /// Availability depends on the entity type alone: an exact match on CONTEXT_RULESET_ENTITY
        /// returns false, and every other type returns true.
        /// </summary>
        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            // do not allow this condition on context rulesets
            if (rulesetEntityType.Equals("CONTEXT_RULESET_ENTITY"))
                return false;

            return true;
        }

        #region CONSTANTS

        public const string SHORT_DESC = "Check Field";
        public const string LONG_DESC = "Check the value of a Field. " +
            "\r\n  Check Delimiter:  indicates Check Value is a delimited list of values to compare " +
            "\r\n  Field Delimiter:  indicates Field Value is a delimited list of values to compare " +
            "\r\n  Case Insensitive:  indicates a case insensitive compare is performed " +
            "\r\n  Not:  inverts the result";

        public const string PARAM_FieldName = "fieldName";
        public const string PARAM_Value = "values";
        public const string PARAM_Delim = "delim";
        public const string PARAM_CaseInsensitive = "caseInsensitive";
        public const string PARAM_Not = "not";
        public const string PARAM_FieldDelim = "fieldDelim";

        #endregion

        #region CONSTRUCTORS

        public CheckFieldCondition()
        {
            // register parameters
            RegisterParam(PARAM_FieldName, "", "Field Name:", ParamEditorType.FIELDLIST, ParamBlankAction.ErrorOnBlank);
            // The check delimiter defaults to a comma, so list matching is on unless the user
            // blanks it; each character of the delimiter string acts as a separate split
            // character.
            RegisterParam(PARAM_Delim, ",", "Check Delimiter:", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
            RegisterParam(PARAM_Value, "", "Check Value:", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
            RegisterParam(PARAM_CaseInsensitive, false.ToString(), "Case Insensitive", ParamEditorType.CHECKBOX, ParamBlankAction.IgnoreBlank);
            RegisterParam(PARAM_Not, false.ToString(), "True if Not equal:", ParamEditorType.CHECKBOX, ParamBlankAction.IgnoreBlank);
            RegisterParam(PARAM_FieldDelim, "", "Field Delimiter:", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
        }

        #endregion

        #region GETTERS-SETTERS

        public override string Name { get { return SHORT_DESC; } }

        #endregion

        #region METHODS

        public override string ToString()
        {
            // A non-empty check delimiter makes the text read "one of"; a non-empty field
            // delimiter switches "Is" to "Contains", and Not adds " Not".
            if (GetParamValue(PARAM_Delim).Length > 0)
                return "Field <" + GetParamValue(PARAM_FieldName) +
                       ((GetParamValue(PARAM_FieldDelim).Length <= 0) ? "> Is" : "> Contains") + 
                       (GetParamValueBool(PARAM_Not) ? " Not" : "") + " one of '" + GetParamValue(PARAM_Value) + "'";
            else
                return "Field <" + GetParamValue(PARAM_FieldName) + 
                       ((GetParamValue(PARAM_FieldDelim).Length <= 0) ? "> Is" : "> Contains") + 
                       (GetParamValueBool(PARAM_Not) ? " Not" : "") + " = '" + GetParamValue(PARAM_Value) + "'";
        }

        public override bool CheckCondition()
        {
            string paramFieldValue = RulesetEntity.GetFieldValue(GetParamValue(PARAM_FieldName));
            string paramValue = RulesetEntity.ParseTokens(GetParamValue(PARAM_Value));
            bool caseInsensitive = GetParamValueBool(PARAM_CaseInsensitive);
            string paramDelimiter = GetParamValue(PARAM_Delim);
            string paramFieldDelimiter = GetParamValue(PARAM_FieldDelim);
            bool resultNot = GetParamValueBool(PARAM_Not);

            // if a delimiter is present, then iterate through them
            if (paramDelimiter.Length > 0 || paramFieldDelimiter.Length > 0)
            {
                // Either delimiter switches to list mode; the side without a delimiter is treated
                // as a one-item list holding its whole value.
                string[] check;
                // Pieces are not trimmed, so "a, b" yields " b", which does not equal "b"; an
                // empty piece, as from "a,,b", matches an empty field value.
                if (paramDelimiter.Length > 0)
                    check = paramValue.Split(paramDelimiter.ToCharArray());
                else
                    check = new string[] { paramValue };

                string[] subject;
                if (paramFieldDelimiter.Length > 0)
                    subject = paramFieldValue.Split(paramFieldDelimiter.ToCharArray());
                else
                    subject = new string[] { paramFieldValue };

                // Example: check "a,b" with delimiter ",", field "x;B" with field delimiter ";",
                // case-insensitive: check is [a,b] and subject is [x,B]. Since b equals B,
                // contains is true, and Not would turn the result to false.
                bool contains = false;
                foreach (string t in check)
                {
                    foreach (string paramFieldVal in subject)
                    {
                        // Each check item is compared for whole-string equality with each field
                        // item; a match in any single pair is enough.
                        if (paramFieldVal.Equals(t, (caseInsensitive) ? System.StringComparison.InvariantCultureIgnoreCase : System.StringComparison.InvariantCulture))
                        {
                            contains = true;
                            // The break leaves only the inner loop; the outer loop keeps running,
                            // but contains cannot go back to false.
                            break;
                        }
                    }
                }

                // Not inverts the list result after all pairs are compared, so with Not set the
                // condition passes only when no pair matched.
                if (resultNot)
                    return !contains;
                else
                    return contains;
            }
            else
            {
                // else we're comparing the entity Value against target value
                if (resultNot)
                    return !paramFieldValue.Equals(paramValue, (caseInsensitive) ? System.StringComparison.InvariantCultureIgnoreCase : System.StringComparison.InvariantCulture);
                else
                    return paramFieldValue.Equals(paramValue, (caseInsensitive) ? System.StringComparison.InvariantCultureIgnoreCase : System.StringComparison.InvariantCulture);
            }
        }

        // INTERFACE SECTION - IMappingRename

        public void FieldRename(string origName, string newName)
        {
            // Rename handling for the field-name parameter is handed to the base class helper
            // CheckFieldRenameParam.
            CheckFieldRenameParam(PARAM_FieldName, origName, newName);
        }

        /// <summary>
        /// Clearing the field name on remove leaves a blank name. That name is registered with
        /// ParamBlankAction.ErrorOnBlank.
        /// </summary>
        public void FieldRemove(string name)
        {
            // Only an exact, case-sensitive match with the stored field name is cleared; a
            // different stored name is left as it is.
            if (GetParamValue(PARAM_FieldName).Equals(name))
                SetParamValue(PARAM_FieldName, "");
        }

        // END INTERFACE

        #endregion
    }
}
