/*
 * Custom dialog. Setup supplies a connection object, a ruleset context, a module name and
 * parameters, and ShowDialog returns a CustomDialogResult.
 */
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using System.Collections.Generic;

namespace Telsatra.AgiliProve.Core.API.Interfaces.UI
{
    public interface ICustomUI
    {
        void Setup(object otaTDConn, IRulesetContext rulesetContext, string almModule, Dictionary<string, string> parameters);

        CustomDialogResult ShowDialog();
    }
}
