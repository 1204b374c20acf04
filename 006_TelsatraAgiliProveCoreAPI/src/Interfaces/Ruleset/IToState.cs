/*
 * One target status of a transition. It links to its state machine and has display text and
 * comments. It reports whether moving to it is allowed, and its rules, verifications and
 * consequences live in ToStateExecutableSupport.
 */
using System.Collections.Generic;

namespace Telsatra.AgiliProve.Core.API.Interfaces.Ruleset
{
    public interface IToState : IPersist, IDiff
    {
        IRulesetEntity RulesetEntity { get; }
        string ToStatus { get; set; }
        string Display { get; set; }
        string Comments { get; set; }
        IStateMachine StateMachine { get; set; }

        bool IsToStatus(string toStatus);
        bool IsAllowed();
        List<string> GetNewStateList();

        IToStateExecutableSupport ToStateExecutableSupport { get; }

        void RunStateMachine(string selectedStatus);
    }
}
