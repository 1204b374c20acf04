using System;
using Telsatra.AgiliProve.Core.API.Interfaces.DAL;

namespace Telsatra.AgiliProve.Core.API.Interfaces.Ruleset
{
    /// <summary>
    /// A project parameter as the ruleset holds it: persisted and diffed with the ruleset.
    /// </summary>
    public interface IProjectParamRuleset : IProjectParam, IPersist, IDiff
    {
        String Comment { get; set; }
    }
}
