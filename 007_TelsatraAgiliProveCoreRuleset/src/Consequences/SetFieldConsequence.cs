/*
 * Sets one field of the ruleset entity from two registered parameters: a field name picked from a
 * field list and a value typed as text. PreCommit passes the field name to the system entity
 * support's pre-modify hook. Commit then expands tokens in the value and writes it to that field.
 * When the engine calls PreCommit before Commit, the hook sees the field name before the write
 * happens.
 */
using System;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;

namespace Telsatra.AgiliProve.Core.Ruleset.Consequences {
    public class SetFieldConsequence : AbstractConsequence {
        public const string SHORT_DESC = "Set Field Value";
        public const string LONG_DESC = "Set specified field value of selected entity.";

        public const string PARAM_FieldName = "fieldName";
        public const string PARAM_FieldValue = "fieldValue";

        /// <summary>
        /// Returns false only when the entity type is exactly "CONTEXT_RULESET_ENTITY". A null type
        /// throws, because Equals is called on it.
        /// </summary>
        public static bool IsModuleEnabled(string system, string rulesetEntityType) {
            if (rulesetEntityType.Equals("CONTEXT_RULESET_ENTITY"))
                return false;

            return true;
        }

        public SetFieldConsequence() {
            RegisterParam(PARAM_FieldName, @"", @"Field Name", ParamEditorType.FIELDLIST, ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_FieldValue, @"", @"Field Value", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
        }

        public override string ToString() {
            return SHORT_DESC + "<<" + GetParamValue(PARAM_FieldName) + ">>";
        }

        public override void PreCommit() {
            var fieldName = GetParamValue(PARAM_FieldName);

            RulesetEntity.SystemEntitySupport.PreFieldModifyHook(fieldName);
        }

        public override void Commit() {
            var fieldValue = GetParamValue(PARAM_FieldValue);
            fieldValue = RulesetEntity.ParseTokens(fieldValue);
            // The check runs after token expansion, so both a literal "#NULL#" and a token that
            // expands to it clear the field to an empty string.
            if (fieldValue == "#NULL#") 
                fieldValue = "";
            var fieldName = GetParamValue(PARAM_FieldName);

            RulesetEntity.SetFieldValue(fieldName, fieldValue);
        }
    }
}
