/*
 * Declares LogDelegate, a void callback type taking one string.
 */
namespace Telsatra.AgiliProve.ALM.API.ScriptParams
{
    public delegate void LogDelegate(string s);

}
