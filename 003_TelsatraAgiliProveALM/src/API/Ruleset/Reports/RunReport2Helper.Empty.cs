namespace Telsatra.AgiliProve.ALM.API.Ruleset.Reports
{
    partial class RunReport2Helper
    {
    }
}
