/*
 * Defines a ruleset condition for ALM test entities that passes only when every test called by the
 * current test has a chosen field equal to a chosen value. With the negation flag set, every
 * called test must instead differ from that value. The constructor registers four parameters:
 * field name, value, case-insensitivity and negation. CheckCondition maps the field name,
 * token-expands the value and compares each called test's field, stopping at the first test that
 * breaks the rule. The field-mapping listener methods keep the stored field name current when
 * fields are renamed or removed.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.Listeners;
using Telsatra.AgiliProve.Core.API.Interfaces.System;
using System;
using System.Collections.Generic;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Conditions {
    public class CheckCalledTestsFieldCondition : Core.Ruleset.Conditions.AbstractCondition, IFieldMappingsListener {
        public const string SHORT_DESC = "Check Called Tests Field";
        public const string LONG_DESC = "Passes if all called tests have the specified field value";

        public const string PARAM_FieldName = "fieldName";
        public const string PARAM_Value = "value";
        public const string PARAM_CaseInsensitive = "caseInsensitive";
        public const string PARAM_Not = "not";

        public static bool IsModuleEnabled(string system, string rulesetEntityType) {
            // Both the system and the entity type must match exactly, so only ALM "Test" entities
            // offer this condition.
            if (system.Equals("ALM")) {
                if (rulesetEntityType.Equals("Test")) {
                    return true;
                }
            }
            return false;
        }

        public CheckCalledTestsFieldCondition()
            : base() {
            RegisterParam(PARAM_FieldName, "", "Field Name:", Core.API.Enums.ParamEditorType.FIELDLIST, Core.API.Enums.ParamBlankAction.WarnOnBlank);
            RegisterParam(PARAM_Value, "", "Field Value:", Core.API.Enums.ParamEditorType.TEXTBOX);
            RegisterParam(PARAM_CaseInsensitive, false.ToString(), "Case Insensitive", Core.API.Enums.ParamEditorType.CHECKBOX, Core.API.Enums.ParamBlankAction.IgnoreBlank);
            RegisterParam(PARAM_Not, false.ToString(), "True if Not equal:", Core.API.Enums.ParamEditorType.CHECKBOX, Core.API.Enums.ParamBlankAction.IgnoreBlank);
        }

        public override string Name { get { return SHORT_DESC; } }
        public override string ToString() { return "Called Tests Field <" + GetParamValue(PARAM_FieldName) + "> Is" + (GetParamValueBool(PARAM_Not) ? " Not" : "") + " = '" + GetParamValue(PARAM_Value) + "'"; }

        public override bool CheckCondition() {
            // The stored field name goes through the entity's field-name mapping before the
            // lookup, and the expected value has its tokens expanded, so one rule can compare
            // against run-time values.
            string fldName = RulesetEntity.GetFieldName(GetParamValue(PARAM_FieldName));
            string prsdValue = RulesetEntity.ParseTokens(GetParamValue(PARAM_Value));

            IALMSystemSupport alm = (IALMSystemSupport)RulesetEntity.RulesetContext.SystemSupport;
            ITestSystemEntitySupport ml = (ITestSystemEntitySupport)RulesetEntity.SystemEntitySupport;
            bool IgnoreCase = GetParamValueBool(PARAM_CaseInsensitive);
            bool NotValue = GetParamValueBool(PARAM_Not);
            // The called-test ids come from the entity support of the test the rule is running on.
            List<int> testIds = ml.GetCalledTests();

            // With no called tests the loop never runs and the condition passes, whether or not
            // negation is set.
            if (testIds.Count > 0) {
                foreach (int testid in testIds) {                    
                    string value = ml.GetFieldValue(fldName, testid, null, null, null);
                    // InvariantCultureIgnoreCase is used only when the checkbox is set; otherwise
                    // the comparison is ordinal and case-sensitive.
                    bool result = IgnoreCase ? value.Equals(prsdValue, StringComparison.InvariantCultureIgnoreCase) : value.Equals(prsdValue);
                    // Without negation, any mismatch fails; with negation, any match fails.
                    // Example: value "Ready", negation off, called tests holding "Ready" then
                    // "Draft" returns false at the second test.
                    if ((NotValue & result) || (!NotValue && !result)) {
                        return false;
                    }
                }
            }
            return true;
        }

        #region IFieldMappingsListener methods
        public void FieldRename(string origName, string newName) { CheckFieldRenameParam(PARAM_FieldName, origName, newName); }
        /// <summary>
        /// A removed field that is the stored one leaves the parameter blank; other removals leave
        /// it unchanged.
        /// </summary>
        public void FieldRemove(string name) {
            string paramVal = GetParamValue(PARAM_FieldName);
            if (paramVal.Equals(name)) SetParamValue(PARAM_FieldName, "");
        }
        #endregion
    }
}
