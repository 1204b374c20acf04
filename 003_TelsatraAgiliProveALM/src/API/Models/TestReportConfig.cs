namespace Telsatra.AgiliProve.Core.API.Models.Ruleset
{
    /// <summary>
    /// The test plan report settings (JSON): the same header and footer lines and additional
    /// fields as the requirement report's.
    /// </summary>
    public class TestReportConfig : ReqReportConfig
    {
    }
}
