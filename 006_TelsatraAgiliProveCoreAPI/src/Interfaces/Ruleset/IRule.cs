/*
 * A rule belongs to a ruleset entity and carries a list of conditions and an Allow flag. CheckPass
 * gives its boolean outcome, and the rule is also persistable, diffable and searchable.
 */
using Telsatra.AgiliProve.Core.API.Enums;
using System.Collections.Generic;

namespace Telsatra.AgiliProve.Core.API.Interfaces.Ruleset
{
    public interface IRule : IPersist, IDiff, ISearchable
    {

        IRulesetEntity RulesetEntity { get; set; }

        string Name { get; set; }
        bool Allow { get; set; }
        string Comments { get; set; }
        List<ICondition> Conditions { get; set; }

        bool CheckPass();
    }
}
