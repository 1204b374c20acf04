/*
 * Runs a named project parameter when its stored text is a script, and reports the output after
 * the rule finishes. Verification first reads the parameter's raw text without running it. Only
 * when that text starts with the "~~SCRIPT~~" marker does it read the variable again through
 * GetVariable and queue any non-empty result as a post-processing message. It never throws itself,
 * so it passes unless one of those calls throws. PopulateControlValue fills the editor's combo box
 * with project parameter names.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Telsatra.AgiliProve.ALM.API.Utilities.Attributes;
using Telsatra.AgiliProve.ALM.Data.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Interfaces.Models;
using Telsatra.AgiliProve.Core.API.Models;
using Telsatra.AgiliProve.Core.Ruleset.Verifications;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications
{
    /// <summary>
    /// Run Script Parameter Verification class.
    /// Implements the <see cref="AbstractVerification" />
    /// </summary>
    /// <seealso cref="AbstractVerification" />
    public class RunScriptParamVerification : AbstractVerification
    {
        public const string SHORT_DESC = "Run a Script Parameter";
        public const string LONG_DESC = "Will execute the given script";

        public const string PARAM_ScriptParameter = "scriptParameter";

        /// <summary>
        /// Offered for every entity type on the ALM system.
        /// </summary>
        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            return system.Equals(ALMSystemType.ALM.ToString());
        }

        /// <summary>
        /// default constructor, registers inputs
        /// </summary>
        public RunScriptParamVerification() : base()
        {
            base.RegisterParam(PARAM_ScriptParameter, "", "Script Parameter", Core.API.Enums.ParamEditorType.COMBOBOX, Core.API.Enums.ParamBlankAction.WarnOnBlank);
        }

        public override string ToString()
        {
            return "Run a Script Parameter - " + GetParamValue(PARAM_ScriptParameter);
        }

        /// <summary>
        /// If criteria not met, throws verification exception.
        /// </summary>
        public override void Verification()
        {
            string prmName = GetParamValue(PARAM_ScriptParameter);
            // GetVariableNoScriptRun returns the stored text, so the marker check sees it
            // unchanged; a value without the marker leads to no further call.
            string scriptText = RulesetEntity.RulesetContext.GetVariableNoScriptRun(prmName);

            if (scriptText.StartsWith("~~SCRIPT~~"))
            {
                string result = RulesetEntity.RulesetContext.GetVariable(prmName);

                // Empty or null output adds no message.
                if (!string.IsNullOrEmpty(result))
                {
                    // The output becomes the message text, and the other two message fields are
                    // left empty.
                    RulesetEntity.RulesetContext.AddPostProcessingMessage(new PostProcessMessage(result, "", ""));
                }
            }
        }

        [ExcludeFromCodeCoverage]
        public override void PopulateControlValue(int paramIndex, Control ctrl)
        {
            string paramName = GetParamName(paramIndex);
            switch (paramName)
            {
                case PARAM_ScriptParameter:
                    ComboBox cbx = (ComboBox) ctrl;
                    // DropDownList limits the choice to listed names, so free text cannot be
                    // typed.
                    cbx.DropDownStyle = ComboBoxStyle.DropDownList;
                    cbx.Items.Clear();
                    // Names are sorted case-insensitively by comparing upper-cased copies. The
                    // list is cleared first, so populating again does not duplicate entries.
                    foreach (var pp in RulesetEntity.RulesetContext.projectParamList.ParamList.OrderBy(o => o.VarName.ToUpper()))
                    {
                        cbx.Items.Add(pp.VarName);
                    }
                    // Restores the saved parameter value as the displayed choice.
                    cbx.Text = GetParamValue(paramName);
                    break;
                default:
                    // Any other parameter falls back to the base editor behaviour.
                    base.PopulateControlValue(paramIndex, ctrl);
                    break;
            }
        }
    }
}
