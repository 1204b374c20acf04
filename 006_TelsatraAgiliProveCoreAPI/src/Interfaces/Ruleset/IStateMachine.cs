/*
 * A named state machine inside a ruleset entity, driven by a status field. It holds a list of
 * transitions, each keyed by a from status. It also holds optional parallel pending and applied
 * fields, a title and message for when no transition applies, and executable supports run before
 * and after a transition.
 */
using System.Collections.Generic;

namespace Telsatra.AgiliProve.Core.API.Interfaces.Ruleset
{
    public interface IStateMachine : IPersist, IDiff
    {
        IRulesetEntity RulesetEntity { get; set; }
        string Name { get; set; }
        string StatusField { get; set; }

        bool SupportsParallel { get; set; }
        string ParallelPendingField { get; set; }
        string ParallelAppliedField { get; set; }
        string NoTransitionTitle { get; set; }
        string NoTransitionMessage { get; set; }

        IExecutableSupport PreTransition_ExecutableSupport { get; }
        IExecutableSupport PostTransition_ExecutableSupport { get; }

        List<ITransition> transitions { get; }

        /// <summary>
        /// All lookups take status strings; GetToState needs both the from status and the to
        /// status.
        /// </summary>
        List<string> GetAvailableTransitions(string currentStatus);
        IToState GetToState(string fromStatus, string toStatus);

        bool VerifyTransitionAllowed(string currentStatus, string newState);

        void RunStateMachine(string currentStatus, string selectedStatus);
    }
}
