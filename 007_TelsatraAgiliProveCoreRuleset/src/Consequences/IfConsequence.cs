/*
 * Runs one of two child consequence lists depending on a list of rules. PreCommit evaluates the
 * rules, stores the outcome in isTrue, then pre-commits the chosen children and rolls them back on
 * failure. Commit, PostCommit and Rollback re-select the list from isTrue, so PreCommit must run
 * first for them to act on the same branch. The extended data for the rules and both consequence
 * settings must be a List<IRule> and List<IConsequence> respectively, or the casts throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.Ruleset.Consequences.UI;

namespace Telsatra.AgiliProve.Core.Ruleset.Consequences
{
    public class IfConsequence : AbstractConsequence
    {
        public const String SHORT_DESC = "If";
        public const String LONG_DESC = "If any specified Rule fires, run specified 'True' consequences, otherwise run specified 'False' consequences.";

        public const String PARAM_Name = "uiName";
        public const String PARAM_Rules = "rules";
        public const String PARAM_TrueConsequences = "trueCsqs";
        public const String PARAM_FalseConsequences = "falseCsqs";
        public const String PARAM_AbortOnFalse = "abortOnFalse";

        /// <summary>
        /// Branch choice shared across the lifecycle; it stays false until PreCommit finds a
        /// passing rule, so the False list is used by default.
        /// </summary>
        private bool isTrue = false;

        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            return true;
        }

        public IfConsequence()
            : base()
        {
            RegisterParam(PARAM_Name, "", "Name", Telsatra.AgiliProve.Core.API.Enums.ParamEditorType.TEXTBOX, Telsatra.AgiliProve.Core.API.Enums.ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_Rules, "", "Rules", Telsatra.AgiliProve.Core.API.Enums.ParamEditorType.RULELIST, Telsatra.AgiliProve.Core.API.Enums.ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_TrueConsequences, "", "True Consequences", Telsatra.AgiliProve.Core.API.Enums.ParamEditorType.CONSEQUENCELIST, Telsatra.AgiliProve.Core.API.Enums.ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_FalseConsequences, "", "False Consequences", Telsatra.AgiliProve.Core.API.Enums.ParamEditorType.CONSEQUENCELIST, Telsatra.AgiliProve.Core.API.Enums.ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_AbortOnFalse, false.ToString(), "Stop Rule proccessing on False", Telsatra.AgiliProve.Core.API.Enums.ParamEditorType.CHECKBOX, Telsatra.AgiliProve.Core.API.Enums.ParamBlankAction.ErrorOnBlank);
        }

        public override string ToString()
        {
            return "If " + GetParamValue(PARAM_Name);
        }

        public override void PreCommit()
        {
            List<IRule> rules = (List<IRule>)GetParamExtData(PARAM_Rules);

            // The first rule that passes decides the result through its Allow flag, and later
            // rules are not checked. A passing rule with Allow false therefore selects the False
            // branch, and an empty rule list does too.
            isTrue = false;
            foreach (IRule rule in rules)
            {
                if (rule.CheckPass())
                {
                    isTrue = rule.Allow;
                    break;
                }
            }

            List<IConsequence> csqs;
            if (isTrue)
            {
                csqs = (List<IConsequence>)GetParamExtData(PARAM_TrueConsequences);
            }
            else
            {
                csqs = (List<IConsequence>)GetParamExtData(PARAM_FalseConsequences);
            }

            for (int i = 0; i < csqs.Count; i++)
            {
                IConsequence csq = csqs[i];
                // If a child fails, the list and the failing index i go to RollbackCsqs and the
                // exception is rethrown unchanged.
                try
                {
                    csq.DoPreCommit();
                }
                catch (Exception)
                {
                    ConsequenceUtil.RollbackCsqs(csqs, i);
                    throw;
                }
            }

            // With abort-on-false set, the False children are still pre-committed first, then the
            // whole list is passed to RollbackCsqs and a silent failure is thrown to stop rule
            // processing.
            if (!isTrue && GetParamValueBool(PARAM_AbortOnFalse))
            {
                ConsequenceUtil.RollbackCsqs(csqs, csqs.Count);
                throw UIActionResponseException.CreateFailedSilent("IfConsequence Failed", "IfConsequence aborted on false rules.");
            }
        }

        /// <summary>
        /// Re-selects the list from the isTrue value stored by PreCommit instead of evaluating the
        /// rules again.
        /// </summary>
        public override void Commit()
        {
            List<IConsequence> csqs;
            if (isTrue)
            {
                csqs = (List<IConsequence>)GetParamExtData(PARAM_TrueConsequences);
            }
            else
            {
                csqs = (List<IConsequence>)GetParamExtData(PARAM_FalseConsequences);
            }

            for (int i = 0; i < csqs.Count; i++)
            {
                csqs[i].DoCommit();
            }
        }

        public override void PostCommit()
        {
            List<IConsequence> csqs;
            if (isTrue)
            {
                csqs = (List<IConsequence>)GetParamExtData(PARAM_TrueConsequences);
            }
            else
            {
                csqs = (List<IConsequence>)GetParamExtData(PARAM_FalseConsequences);
            }

            for (int i = 0; i < csqs.Count; i++)
            {
                csqs[i].DoPostCommit();
            }
        }

        /// <summary>
        /// Passes the full count, so rollback covers every child of the branch chosen in PreCommit.
        /// </summary>
        public override void Rollback()
        {
            List<IConsequence> csqs;
            if (isTrue)
            {
                csqs = (List<IConsequence>)GetParamExtData(PARAM_TrueConsequences);
            }
            else
            {
                csqs = (List<IConsequence>)GetParamExtData(PARAM_FalseConsequences);
            }

            ConsequenceUtil.RollbackCsqs(csqs, csqs.Count);
        }
    }
}
