/*
 * A configurable verification step that DoVerification runs. Its parameters are counted and named
 * by index and read by name. Each parameter is shown in and saved from a Windows Forms Control by
 * its index.
 */
using Telsatra.AgiliProve.Core.API.Enums;
using System.Windows.Forms;

namespace Telsatra.AgiliProve.Core.API.Interfaces.Ruleset
{
    public interface IVerification : IPersist, IDiff
    {
        IRulesetEntity RulesetEntity { get; set; }

        void DoVerification();
        int GetParamCount();
        string GetParamName(int paramIndex);
        string GetParamLabel(int paramIndex);
        string GetParamValue(string paramName);
        object GetParamExtData(string paramName);
        ParamEditorType GetParameterType(int paramIndex);
        /// <summary>
        /// Populate fills the given control from the parameter, and Save stores the control's value
        /// back; both use the same parameter index.
        /// </summary>
        void PopulateControlValue(int paramIndex, Control ctrl);
        void SaveControlValue(int paramIndex, Control ctrl);

    }
}
