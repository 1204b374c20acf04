/*
 * A named list of QC action names tied to a ruleset entity, with a pre-execute action type, a
 * membership check by name and Execute. It also implements IPersist and IDiff.
 */
using System.Collections.Generic;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;

namespace Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset
{
    public interface IQcActionList : IPersist, IDiff
    {
        IRulesetEntity RulesetEntity { get; set; }
        List<string> QCActionNames { get; }
        IExecutableSupport ExecutableSupport { get; }
        string Name { get; set; }
        PreExecuteActionType PreExecuteAction { get; set; }
        bool IsInList(string actionName);
        void Execute();
    }
}
