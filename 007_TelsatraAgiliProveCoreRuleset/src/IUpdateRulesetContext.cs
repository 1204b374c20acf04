/*
 * Defines a callback that accepts a ruleset context for updating and exposes a title.
 */
namespace Telsatra.AgiliProve.Core.Ruleset {
    using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
    using System;
    using System.Diagnostics.CodeAnalysis;

    public interface IUpdateRulesetContext {
        void UpdateRulesetContext(IRulesetContext rulesetContext);
        String Title { get; }

    }
}
