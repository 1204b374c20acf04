/*
 * Editor control that is handed a list of rules and the ruleset entity they belong to.
 */
using Telsatra.AgiliProve.Core.API.Enums;
using System.Collections.Generic;

namespace Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.UIControl
{
    public interface ICtlRuleListEditor
    {
        void SetRuleList(List<IRule> rules, IRulesetEntity rulesetEntity);
    }
}
