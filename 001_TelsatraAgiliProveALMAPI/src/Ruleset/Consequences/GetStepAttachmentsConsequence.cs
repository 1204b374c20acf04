/*
 * Stores the current entity's step attachment list in a ruleset variable during one chosen phase
 * of the PreCommit, Commit and PostCommit sequence. The constructor registers three parameters:
 * the variable name, the scope and the phase. Each phase override checks the phase parameter and
 * calls UpdateVariable only when it names that phase. UpdateVariable maps the scope text to a
 * RulesetVarType and writes the list through the ruleset context. PopulateControlValue gives the
 * two combo boxes their fixed choices.
 */
using System;
using System.Windows.Forms;
using Telsatra.AgiliProve.Core.API.Enums;
using log4net;
using System.Reflection;
using Telsatra.AgiliProve.Core.Ruleset.Consequences;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.Ruleset;
using Telsatra.AgiliProve.Core.API.Models.Ruleset;
using Newtonsoft.Json;
using System.Diagnostics.CodeAnalysis;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Consequences
{
    public class GetStepAttachmentsConsequence : AbstractConsequence
    {
        private static ILog _logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

        public const string SHORT_DESC = "Get Step Attachments";
        public const string LONG_DESC = "Will Get the Step's attachment and put them into a variable";

        public const string PARAM_VariableName = "variableName";
        public const string PARAM_Scope = "scope";
        public const string PARAM_Execute = "execute";

        public const string SCOPE_Global = "Global";
        public const string SCOPE_Local = "Local";
        public const string SCOPE_Transaction = "Transaction";

        public const string EXECUTE_PreCommit = "PreCommit";
        public const string EXECUTE_Commit = "Commit";
        public const string EXECUTE_PostCommit = "PostCommit";

        /// <summary>
        /// Offered for any system as long as the entity type is exactly "Run"; the match is
        /// case-sensitive. The system argument is never read.
        /// </summary>
        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            if (rulesetEntityType.Equals("Run"))
                return true;
            return false;
        }

        public GetStepAttachmentsConsequence()
        {
            // A blank variable name is accepted as it is (IgnoreBlank); no blank action is
            // checked when the parameter is saved.
            this.RegisterParam(PARAM_VariableName, "", "Variable Name", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
            // Scope defaults to Local. The combo box offers only the three SCOPE_ constants.
            this.RegisterParam(PARAM_Scope, SCOPE_Local, "Scope", ParamEditorType.COMBOBOX, ParamBlankAction.IgnoreBlank);
            // Defaults to PreCommit, so with no change the variable is written in the first phase.
            this.RegisterParam(PARAM_Execute, EXECUTE_PreCommit, "Execute Location", ParamEditorType.COMBOBOX, ParamBlankAction.IgnoreBlank);
        }

        public override string ToString()
        {
            // Example: with variable name "Att" this shows "Get Step Attachments <<Att>>".
            return "Get Step Attachments <<" + GetParamValue(PARAM_VariableName) + ">>";
        }
        
        /// <summary>
        /// Each of PreCommit, Commit and PostCommit compares the Execute value case-sensitively
        /// with its own constant. So at most one phase writes the variable, and a value that
        /// matches none of them means no phase does.
        /// </summary>
        public override void PreCommit()
        {
            if (GetParamValue(PARAM_Execute).Equals(EXECUTE_PreCommit))
            {
                UpdateVariable();
            }
        }

        /// <summary>
        /// Reads the parameters each time it runs, so it picks up their values at the moment the
        /// phase is called.
        /// </summary>
        private void UpdateVariable()
        {
            string varName = GetParamValue(PARAM_VariableName);
            string scope = GetParamValue(PARAM_Scope);

            // Throws InvalidCastException if the entity's support object does not implement
            // IALMSystemEntitySupport.
            IALMSystemEntitySupport sysSupport = (IALMSystemEntitySupport) this.RulesetEntity.SystemEntitySupport;

            // Local is the fallback. "Local", a blank value or any text other than exactly
            // "Global" or "Transaction" (for example "global") all end up as Local.
            RulesetVarType type = RulesetVarType.Local;
            switch (scope)
            {
                case SCOPE_Global:
                    type = RulesetVarType.Global;
                    break;
                case SCOPE_Transaction:
                    type = RulesetVarType.Transaction;
                    break;
            }

            // The variable name is passed as it is, even when blank, because the parameter was
            // registered with IgnoreBlank.
            RulesetEntity.RulesetContext.SetVariable(varName, sysSupport.GetAttachmentList("Step"), type);
        }

        public override void Commit()
        {
            if (GetParamValue(PARAM_Execute).Equals(EXECUTE_Commit))
            {
                UpdateVariable();
            }
        }

        public override void PostCommit()
        {
            if (GetParamValue(PARAM_Execute).Equals(EXECUTE_PostCommit))
            {
                UpdateVariable();
            }
        }

        /// <summary>
        /// For Scope and Execute, the items are cleared before they are added, so opening the
        /// editor again does not duplicate them. DropDownList stops free text, so only the listed
        /// constants can be picked, and Text preselects the stored value. Every other parameter
        /// goes to the base editor.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public override void PopulateControlValue(int paramIndex, Control ctrl)
        {
            string paramName = GetParamName(paramIndex);

            switch (paramName)
            {
                case PARAM_Scope:
                    ((ComboBox)ctrl).DropDownStyle = ComboBoxStyle.DropDownList;
                    ((ComboBox)ctrl).Items.Clear();
                    ((ComboBox)ctrl).Items.Add(SCOPE_Global);
                    ((ComboBox)ctrl).Items.Add(SCOPE_Local);
                    ((ComboBox)ctrl).Items.Add(SCOPE_Transaction);
                    ((ComboBox)ctrl).Text = GetParamValue(paramName);
                    break;
                case PARAM_Execute:
                    ((ComboBox)ctrl).DropDownStyle = ComboBoxStyle.DropDownList;
                    ((ComboBox)ctrl).Items.Clear();
                    ((ComboBox)ctrl).Items.Add(EXECUTE_PreCommit);
                    ((ComboBox)ctrl).Items.Add(EXECUTE_Commit);
                    ((ComboBox)ctrl).Items.Add(EXECUTE_PostCommit);
                    ((ComboBox)ctrl).Text = GetParamValue(paramName);
                    break;
                default:
                     base.PopulateControlValue(paramIndex, ctrl);
                    break;
            }
        }
    }
}
