/*
 * During Commit, finds the state machine named by the "@StateMachineName@" variable and writes the
 * token-expanded Pending Groups value into that machine's parallel pending field. When Clear
 * Applied is set, which is the default, it also empties the machine's parallel applied field.
 * PreCommit does nothing.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Telsatra.AgiliProve.Core.Ruleset.Consequences
{
    class SetApprovalPendingConsequence : AbstractConsequence
    {
        public const String SHORT_DESC = "Set Approval Pending";
        public const String LONG_DESC = "Set the group list for Approval Pending.";

        public const String PARAM_Value = "value";
        public const String PARAM_ClearApplied = "clearApplied";

        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            // Not offered for "CONTEXT_RULESET_ENTITY"; every other entity type returns true.
            if (rulesetEntityType.Equals("CONTEXT_RULESET_ENTITY"))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public SetApprovalPendingConsequence()
            : base()
        {
            // Default pending groups are "Business,Technical"; both settings may be blank.
            RegisterParam(PARAM_Value, "Business,Technical", "Pending Groups", API.Enums.ParamEditorType.TEXTBOX, API.Enums.ParamBlankAction.IgnoreBlank);
            RegisterParam(PARAM_ClearApplied, true.ToString(), "Clear Applied", API.Enums.ParamEditorType.CHECKBOX, API.Enums.ParamBlankAction.IgnoreBlank);
        }

        public override string ToString()
        {
            return SHORT_DESC;
        }

        public override void PreCommit()
        {

        }

        public override void Commit()
        {
            string stateMachineName = RulesetEntity.RulesetContext.GetVariable("@StateMachineName@");
            API.Interfaces.Ruleset.IStateMachine smc = RulesetEntity.GetStateMachine(stateMachineName);

            string appliedField = smc.ParallelAppliedField;
            string pendingField = smc.ParallelPendingField;

            // Tokens in the group list are expanded before the list is written to the pending
            // field.
            RulesetEntity.SetFieldValue(pendingField, RulesetEntity.ParseTokens(GetParamValue(PARAM_Value)));

            if (GetParamValueBool(PARAM_ClearApplied))
            {
                // Clearing writes an empty string after the pending field has been set.
                RulesetEntity.SetFieldValue(appliedField, "");
            }
        }
    }
}
