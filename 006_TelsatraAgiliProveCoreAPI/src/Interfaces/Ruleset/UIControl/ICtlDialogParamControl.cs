/*
 * Control whose dialog definition is set and read back as a JSON string.
 */
namespace Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.UIControl
{
    public interface ICtlDialogParamControl
    {
        void SetDialogJSON(string JSON);
        string GetDialogJSON();
        
    }
}
