/*
 * Editor control that is handed a condition list, the ruleset entity it belongs to, and a
 * diffEnabled flag.
 */
using Telsatra.AgiliProve.Core.API.Enums;
using System.Collections.Generic;

namespace Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.UIControl
{
    public interface ICtlConditionListParamEditor
    {
        void SetConditionList(List<ICondition> lst, IRulesetEntity rulesetEntity, bool diffEnabled);
    }
}
