/*
 * Holds the ordered list of project parameters. New entries are created by variable name, entries
 * can be moved up or down, the list gives a JSON form for a dialog, and it persists and compares
 * through IPersist and IDiff.
 */
using Telsatra.AgiliProve.Core.API.Enums;
using System.Collections.Generic;

namespace Telsatra.AgiliProve.Core.API.Interfaces.Ruleset
{
    public interface IProjectParamList : IPersist, IDiff
    {

        List<IProjectParamRuleset> ParamList { get; }

        int ParamCount();
        bool InitializeEnvironemnt();
        IProjectParamRuleset createNewParam(string varName);
        string GetDialogJSON();
        void MoveUp(int index, int count);
        void MoveDown(int index, int count);
    }
}
