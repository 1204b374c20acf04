/*
 * Defines an ALM consequence that updates field ordering, hiding, pick lists and required flags
 * from four project parameters. Each parameter stores the name of a project parameter. Commit
 * wraps each name as a #name# token, expands it with ParseTokens and passes the four results to
 * the entity support's UpdateFieldUiInformation. PopulateControlValue fills each parameter's combo
 * box with the project parameter names, sorted, so a name can only be chosen from that list.
 * PreCommit does nothing.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Consequences {
    public class UpdateFieldUiInformationConsequence : Core.Ruleset.Consequences.AbstractConsequence {
        public const string SHORT_DESC = "Update Field UI Information";
        public const string LONG_DESC = "Will update the Field Ordering, Hiding, Lists based on Project Parameters";

        public const string PARAM_OderingParameter = "oderingParameter";
        public const string PARAM_HidingParameter = "hidingParameter";
        public const string PARAM_ListParameter = "listParameter";
        public const string PARAM_ReqdParameter = "reqdParameter";

        /// <summary>
        /// Enabled for every ALM entity type; the entity type argument is not checked.
        /// </summary>
        public static bool IsModuleEnabled(string system, string rulesetEntityType) {
            if (system.Equals("ALM")) { return true; }
            return false;
        }

        public UpdateFieldUiInformationConsequence()
            : base() {
            // All four parameters are ErrorOnBlank, so each must name a project parameter; their
            // combo boxes are filled by PopulateControlValue.
            RegisterParam(PARAM_OderingParameter, "", "Ordering Parameter", Core.API.Enums.ParamEditorType.COMBOBOX, Core.API.Enums.ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_HidingParameter, "", "Hiding Parameter", Core.API.Enums.ParamEditorType.COMBOBOX, Core.API.Enums.ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_ListParameter, "", "List Parameter", Core.API.Enums.ParamEditorType.COMBOBOX, Core.API.Enums.ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_ReqdParameter, "", "Required Parameter", Core.API.Enums.ParamEditorType.COMBOBOX, Core.API.Enums.ParamBlankAction.ErrorOnBlank);
        }
        public override string ToString() { return SHORT_DESC; }
        public override void PreCommit() { }

        public override void Commit() {
            // The stored value is a bare parameter name, so '#' is added on both sides before
            // ParseTokens. Example: a stored "FieldOrder" is passed as "#FieldOrder#", and the
            // expanded text is used.
            string oderingParameter = RulesetEntity.ParseTokens("#" + GetParamValue(PARAM_OderingParameter) + "#");
            string hidingParameter = RulesetEntity.ParseTokens("#" + GetParamValue(PARAM_HidingParameter) + "#");
            string listParameter = RulesetEntity.ParseTokens("#" + GetParamValue(PARAM_ListParameter) + "#");
            string reqdParameter = RulesetEntity.ParseTokens("#" + GetParamValue(PARAM_ReqdParameter) + "#");
            ((IALMSystemEntitySupport)RulesetEntity.SystemEntitySupport).UpdateFieldUiInformation(oderingParameter, hidingParameter, listParameter, reqdParameter);
        }

        [ExcludeFromCodeCoverage]
        public override void PopulateControlValue(int paramIndex, System.Windows.Forms.Control ctrl) {
            // The control is chosen by parameter name rather than index, so the four cases stay
            // correct if registration order changes.
            string paramName = GetParamName(paramIndex);
            switch (paramName) {
                // The four cases do the same thing for their own parameter. Each sets a
                // drop-down-list style so free text cannot be typed and clears old items. It adds
                // every project parameter name, then shows the stored value.
                case PARAM_OderingParameter: {
                        (ctrl as System.Windows.Forms.ComboBox).DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
                        (ctrl as System.Windows.Forms.ComboBox).Items.Clear();
                        // Names are ordered by their upper-case form, so the list is
                        // case-insensitive: "alpha" comes before "Beta".
                        var items = RulesetEntity.RulesetContext.projectParamList.ParamList.OrderBy(o => o.VarName.ToUpper());
                        foreach (IProjectParamRuleset item in items) {
                            (ctrl as System.Windows.Forms.ComboBox).Items.Add(item.VarName);
                        }
                        (ctrl as System.Windows.Forms.ComboBox).Text = GetParamValue(paramName); break;
                    }
                case PARAM_HidingParameter: {
                        (ctrl as System.Windows.Forms.ComboBox).DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
                        (ctrl as System.Windows.Forms.ComboBox).Items.Clear();
                        var items = RulesetEntity.RulesetContext.projectParamList.ParamList.OrderBy(o => o.VarName.ToUpper());
                        foreach (IProjectParamRuleset item in items) {
                            (ctrl as System.Windows.Forms.ComboBox).Items.Add(item.VarName);
                        }
                        (ctrl as System.Windows.Forms.ComboBox).Text = GetParamValue(paramName); break;
                    }
                case PARAM_ListParameter: {
                        (ctrl as System.Windows.Forms.ComboBox).DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
                        (ctrl as System.Windows.Forms.ComboBox).Items.Clear();
                        var items = RulesetEntity.RulesetContext.projectParamList.ParamList.OrderBy(o => o.VarName.ToUpper());
                        foreach (IProjectParamRuleset item in items) {
                            (ctrl as System.Windows.Forms.ComboBox).Items.Add(item.VarName);
                        }
                        (ctrl as System.Windows.Forms.ComboBox).Text = GetParamValue(paramName); break;
                    }
                case PARAM_ReqdParameter: {
                        (ctrl as System.Windows.Forms.ComboBox).DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
                        (ctrl as System.Windows.Forms.ComboBox).Items.Clear();
                        var items = RulesetEntity.RulesetContext.projectParamList.ParamList.OrderBy(o => o.VarName.ToUpper());
                        foreach (IProjectParamRuleset item in items) {
                            (ctrl as System.Windows.Forms.ComboBox).Items.Add(item.VarName);
                        }
                        (ctrl as System.Windows.Forms.ComboBox).Text = GetParamValue(paramName); break;
                    }
                // Any other parameter falls back to the base editor population.
                default: base.PopulateControlValue(paramIndex, ctrl); break;
            }
        }
    }
}
