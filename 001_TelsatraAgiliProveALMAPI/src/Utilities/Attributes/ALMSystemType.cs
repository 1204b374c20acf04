namespace Telsatra.AgiliProve.ALM.API.Utilities.Attributes
{
    /// <summary>
    /// Systems a rule module can be enabled for; the name is what IsModuleEnabled receives as "system".
    /// </summary>
    public enum ALMSystemType
    {
        ALM
    }

    /// <summary>
    /// Names of the project parameters (ruleset variables) that rules read by default.
    /// </summary>
    public static class AgiliProveParameters
    {
        public const string REQ_RISK_CONFIG = "REQ_RISK_CONFIG";
    }
}
