/*
 * Callback for objects that must follow a state being renamed or removed.
 */
namespace Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.Listeners
{
    public interface IStateNameListener
    {
        void stateRename(string origStateName, string newStateName);
        void stateRemove(string stateName);
    }
}
