/*
 * Gives the ruleset engine a consequence whose checkboxes force failures in chosen phases, and
 * registers parameters with each of the TEXTBOX, CHECKBOX, FIELDLIST, GROUPLIST and RULELIST
 * editor types. Depending on two flags, PreCommit throws either a silent UIActionResponseException
 * or an ArgumentException. Commit throws an ArgumentException that names the concrete type.
 * Failure handling in both phases can therefore be driven purely from parameter values. The field
 * and group listener methods accept rename and remove notifications and change nothing.
 */
using System.Diagnostics.CodeAnalysis;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.Listeners;

// ***************************************************************
// This consequence is used for testing only
// it must not be used in production
// ***************************************************************

namespace Telsatra.AgiliProve.Core.Ruleset.Consequences {
    /// <summary>
    /// Implements IFieldMappingsListener, so it can be told about field and group renames and
    /// removals.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal class TestConsequence : AbstractConsequence, IFieldMappingsListener {
        public const string SHORT_DESC = "Test Consequence - Not for production use";
        public const string LONG_DESC = "Do not use in production";
        /// <summary>
        /// Keys under which the constructor registers parameters and under which PreCommit and
        /// Commit read their flags.
        /// </summary>
        private const string PARAM_FailPreCommit = "failPreCommit";
        private const string PARAM_ExceptionPreCommit = "exceptionPreCommit";
        private const string PARAM_ExceptionCommit = "exceptionCommit";
        private const string PARAM_RequiredValues = "requiredValues";
        private const string PARAM_ComboBox = "comboBox";
        private const string PARAM_CheckBox = "checkBox";
        private const string PARAM_FieldList = "fieldList";
        private const string PARAM_GroupList = "groupList";
        private const string PARAM_RuleList = "ruleList";
        private const string PARAM_Var1 = "var1";
        private const string PARAM_Var2 = "var2";
        private const string PARAM_Var3 = "var3";
        private const string PARAM_Var4 = "var4";
        private const string PARAM_Var5 = "var5";
        private const string PARAM_Var6 = "var6";
        private const string PARAM_Var7 = "var7";
        private const string PARAM_Var8 = "var8";
        private const string PARAM_Var9 = "var9";

        public static bool IsModuleEnabled(string system, string rulesetEntityType) {
            return true;
        }

        public TestConsequence() {
            // Boolean defaults are stored as text produced by bool.ToString(), that is "False" or
            // "True".
            RegisterParam(PARAM_FailPreCommit, false.ToString(), @"Fail PreCommit", ParamEditorType.CHECKBOX, ParamBlankAction.IgnoreBlank);
            RegisterParam(PARAM_ExceptionPreCommit, false.ToString(), @"Exception PreCommit", ParamEditorType.CHECKBOX, ParamBlankAction.IgnoreBlank);
            RegisterParam(PARAM_ExceptionCommit, false.ToString(), @"Exception Commit", ParamEditorType.CHECKBOX, ParamBlankAction.IgnoreBlank);
            RegisterParam(PARAM_RequiredValues, @"", @"Required Values", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
            RegisterParam(PARAM_CheckBox, true.ToString(), @"CheckBox", ParamEditorType.CHECKBOX, ParamBlankAction.IgnoreBlank);
            RegisterParam(PARAM_FieldList, @"", @"FieldList", ParamEditorType.FIELDLIST, ParamBlankAction.IgnoreBlank);
            RegisterParam(PARAM_GroupList, @"", @"GroupList", ParamEditorType.GROUPLIST, ParamBlankAction.IgnoreBlank);
            RegisterParam(PARAM_RuleList, @"", @"RuleList", ParamEditorType.RULELIST, ParamBlankAction.IgnoreBlank);
            // Nine free text boxes, all allowed to be blank, supply plain string parameters.
            RegisterParam(PARAM_Var1, @"", @"Var 1", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
            RegisterParam(PARAM_Var2, @"", @"Var 2", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
            RegisterParam(PARAM_Var3, @"", @"Var 3", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
            RegisterParam(PARAM_Var4, @"", @"Var 4", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
            RegisterParam(PARAM_Var5, @"", @"Var 5", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
            RegisterParam(PARAM_Var6, @"", @"Var 6", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
            RegisterParam(PARAM_Var7, @"", @"Var 7", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
            RegisterParam(PARAM_Var8, @"", @"Var 8", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
            RegisterParam(PARAM_Var9, @"", @"Var 9", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
        }

        public override string ToString() {
            return SHORT_DESC;
        }

        public override void PreCommit() {
            // The silent failure is checked first, so when both PreCommit flags are set the
            // ArgumentException is never thrown.
            if (GetParamValueBool(PARAM_FailPreCommit))
                throw UIActionResponseException.CreateFailedSilent();
            if (GetParamValueBool(PARAM_ExceptionPreCommit))
                throw new System.ArgumentException("PreCommitException");
        }

        public override void Commit() {
            if (GetParamValueBool(PARAM_ExceptionCommit))
                throw new System.ArgumentException(GetType().FullName + ":CommitException");
        }

        /// <summary>
        /// Empty handler, so renaming a field leaves the FieldList parameter value as it was.
        /// </summary>
        public void FieldRename(string origFieldName, string newFieldName) {
        }

        /// <summary>
        /// Empty, so removing a field clears no parameter here.
        /// </summary>
        public void FieldRemove(string fieldName) {
        }

        /// <summary>
        /// Group renames and removals are ignored in the same way, leaving the GroupList parameter
        /// unchanged.
        /// </summary>
        public void groupRename(string origGroupName, string newGroupName) {
        }

        public void groupRemove(string groupName) {
        }
    }
}
