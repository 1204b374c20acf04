/*
 * Editor control that is handed a verification list and the ruleset entity it belongs to.
 */
using Telsatra.AgiliProve.Core.API.Enums;
using System.Collections.Generic;

namespace Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.UIControl
{
    public interface ICtlVerificationListParamEditor
    {
        void SetVerificationList(List<IVerification> lst, IRulesetEntity rulesetEntity);
    }
}
