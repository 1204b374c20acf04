/*
 * Holds IQcActionList entries for a ruleset entity and runs one by name through ExecuteAction.
 * ActionList has only a getter, so its reference cannot be replaced here.
 */
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using System.Collections.Generic;

namespace Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset
{
    public interface IQcActions : IPersist, IDiff
    {
        IRulesetEntity RulesetEntity { get; set; }
        List<IQcActionList> ActionList { get; }
        IExecutableSupport ExecutableSupport { get; }
        void ExecuteAction(string sActionName);
    }
}
