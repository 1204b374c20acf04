/*
 * Groups the target states reachable from one FromStatus. It looks up a target by status, lists
 * the available targets, and runs the state machine for a chosen status.
 */
using Telsatra.AgiliProve.Core.API.Enums;
using System.Collections.Generic;

namespace Telsatra.AgiliProve.Core.API.Interfaces.Ruleset
{
    public interface ITransition : IPersist, IDiff
    {
        IRulesetEntity RulesetEntity { get; }
        string FromStatus { get; set; }
        List<IToState> ToStates { get; set; }
        string Comments { get; set; }

        List<string> GetAvailableTransitions();
        IToState GetToState(string toStatus);

        void RunStateMachine(string selectedStatus);
        IStateMachine StateMachine { get; set; }
    }
}
