/*
 * Defines the test-set form of the called-tests field check. It runs on ALM TestSet entities and
 * checks the tests called by the test that the test set's TC_TEST_ID field names. CheckCondition
 * gets the TestSet and Test entity supports from the ALM system support. It stashes the Test
 * support's state and points that support at the chosen test. It then applies the same match or
 * negated-match loop as CheckCalledTestsFieldCondition. The stash is recovered on both return
 * paths, so the Test support is left as it was for other rules. Renames and removals of the field
 * are tracked the same way.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.Listeners;
using Telsatra.AgiliProve.Core.API.Interfaces.System;
using System;
using System.Collections.Generic;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Conditions {
    public class CheckCalledTestsFieldFromTestSetCondition : Core.Ruleset.Conditions.AbstractCondition, IFieldMappingsListener {
        public const string SHORT_DESC = "Check Called Tests Field From TestSet";
        public const string LONG_DESC = "Passes if all called tests have the specified field value";

        public const string PARAM_FieldName = "fieldName";
        public const string PARAM_Value = "value";
        public const string PARAM_CaseInsensitive = "caseInsensitive";
        public const string PARAM_Not = "not";

        public static bool IsModuleEnabled(string system, string rulesetEntityType) {
            if (system.Equals("ALM")) {
                // Only ALM "TestSet" entities offer this form; the plain form covers "Test".
                if (rulesetEntityType.Equals("TestSet")) {
                    return true;
                }
            }
            return false;
        }

        public CheckCalledTestsFieldFromTestSetCondition()
            : base() {
            RegisterParam(PARAM_FieldName, "", "Field Name:", Core.API.Enums.ParamEditorType.FIELDLIST, Core.API.Enums.ParamBlankAction.WarnOnBlank);
            RegisterParam(PARAM_Value, "", "Field Value:", Core.API.Enums.ParamEditorType.TEXTBOX);
            RegisterParam(PARAM_CaseInsensitive, false.ToString(), "Case Insensitive", Core.API.Enums.ParamEditorType.CHECKBOX, Core.API.Enums.ParamBlankAction.IgnoreBlank);
            RegisterParam(PARAM_Not, false.ToString(), "True if Not equal:", Core.API.Enums.ParamEditorType.CHECKBOX, Core.API.Enums.ParamBlankAction.IgnoreBlank);
        }

        public override string Name { get { return SHORT_DESC; } }
        public override string ToString() { return "Called Tests Field <" + GetParamValue(PARAM_FieldName) + "> Is" + (GetParamValueBool(PARAM_Not) ? " Not" : "") + " = '" + GetParamValue(PARAM_Value) + "'"; }

        public override bool CheckCondition() {
            string fldName = RulesetEntity.GetFieldName(GetParamValue(PARAM_FieldName));
            string prsdValue = RulesetEntity.ParseTokens(GetParamValue(PARAM_Value));
            bool IgnoreCase = GetParamValueBool(PARAM_CaseInsensitive);
            bool NotValue = GetParamValueBool(PARAM_Not);

            IALMSystemSupport alm = (IALMSystemSupport)RulesetEntity.RulesetContext.SystemSupport;
            // Both supports are fetched by type name from the system support, not from the rule's
            // own entity, because the Test support must be repointed.
            TestSetSystemEntitySupport ds = (TestSetSystemEntitySupport)alm.GetSystemEntitySupport("TestSet");
            TestSystemEntitySupport ml = (TestSystemEntitySupport)alm.GetSystemEntitySupport("Test");

            // The Test support's state is saved before AlmOtaSetup changes which test it works on;
            // RecoverStash below restores it.
            ml.StashState();
            // The test id is read from the test set's TC_TEST_ID field, so GetCalledTests lists
            // the calls of that test.
            ml.AlmOtaSetup(ds.GetFieldValue("TC_TEST_ID"), true);

            List<int> testIds = ml.GetCalledTests();

            if (testIds.Count > 0) {
                foreach (int testid in testIds) {
                    string value = ml.GetFieldValue(fldName, testid, null, null, null);
                    bool result = IgnoreCase ? value.Equals(prsdValue, StringComparison.InvariantCultureIgnoreCase) : value.Equals(prsdValue);
                    // Same rule as the plain form: a mismatch fails without negation, a match
                    // fails with it.
                    if ((NotValue & result) || (!NotValue && !result)) {
                        // The stash is restored before the early false, as well as before the
                        // final true.
                        ml.RecoverStash();
                        return false;
                    }
                }
            }
            ml.RecoverStash();
            return true;
        }

        #region IFieldMappingsListener methods
        public void FieldRename(string origName, string newName) { CheckFieldRenameParam(PARAM_FieldName, origName, newName); }
        public void FieldRemove(string name) {
            string paramVal = GetParamValue(PARAM_FieldName);
            if (paramVal.Equals(name)) SetParamValue(PARAM_FieldName, "");
        }
        #endregion
    }
}
