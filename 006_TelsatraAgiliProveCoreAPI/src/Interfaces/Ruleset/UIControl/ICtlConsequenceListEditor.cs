/*
 * Editor control that is handed a consequence list, with its ruleset entity passed as oSupport.
 */
using Telsatra.AgiliProve.Core.API.Enums;
using System.Collections.Generic;

namespace Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.UIControl
{
    public interface ICtlConsequenceListEditor
    {
        void setConsequenceList(List<IConsequence> lst, IRulesetEntity oSupport);
    }
}
