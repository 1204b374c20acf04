/*
 * Performs the same field UI update as UpdateFieldUiInformationConsequence for any ALM entity.
 * Here each of the four parameters is free text, possibly holding tokens, rather than a project
 * parameter name picked from a list. Commit expands each text with ParseTokens and passes the four
 * results to the entity support's UpdateFieldUiInformation. All four parameters must be filled in.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using System.Diagnostics.CodeAnalysis;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Consequences {
    public class UpdateFieldUiInformationConsequence2 : Core.Ruleset.Consequences.AbstractConsequence {
        public const string SHORT_DESC = "Update Field UI Information2";
        public const string LONG_DESC = "Will update the Field Ordering, Hiding, Lists based on given strings.  Tokens are supported.";

        public const string PARAM_OderingParameter = "oderingParameter";
        public const string PARAM_HidingParameter = "hidingParameter";
        public const string PARAM_ListParameter = "listParameter";
        public const string PARAM_ReqdParameter = "reqdParameter";

        public static bool IsModuleEnabled(string system, string rulesetEntityType) {
            if (system.Equals("ALM")) { return true; }
            return false;
        }

        public UpdateFieldUiInformationConsequence2()
            : base() {
            // Plain text boxes are used, so no control population override is needed.
            RegisterParam(PARAM_OderingParameter, "", "Ordering Parameter", Core.API.Enums.ParamEditorType.TEXTBOX, Core.API.Enums.ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_HidingParameter, "", "Hiding Parameter", Core.API.Enums.ParamEditorType.TEXTBOX, Core.API.Enums.ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_ListParameter, "", "List Parameter", Core.API.Enums.ParamEditorType.TEXTBOX, Core.API.Enums.ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_ReqdParameter, "", "Required Parameter", Core.API.Enums.ParamEditorType.TEXTBOX, Core.API.Enums.ParamBlankAction.ErrorOnBlank);
        }
        public override string ToString() { return SHORT_DESC; }
        public override void PreCommit() { }

        public override void Commit() {
            // No '#' is added here: the text is expanded as typed, so any token markers must be
            // written into the value itself. This differs from the first version, which wraps a
            // chosen name.
            string oderingParameter = RulesetEntity.ParseTokens(GetParamValue(PARAM_OderingParameter));
            string hidingParameter =  RulesetEntity.ParseTokens(GetParamValue(PARAM_HidingParameter));
            string listParameter =    RulesetEntity.ParseTokens(GetParamValue(PARAM_ListParameter));
            string reqdParameter =    RulesetEntity.ParseTokens(GetParamValue(PARAM_ReqdParameter));
            ((IALMSystemEntitySupport)RulesetEntity.SystemEntitySupport).UpdateFieldUiInformation(oderingParameter, hidingParameter, listParameter, reqdParameter);
        }
    }
}
