/*
 * Entry point that hands callers a new Report behind the IReport interface.
 */
namespace Telsatra.CoreSpirePdfReporting
{
    using Telsatra.CoreReporting.Interfaces;

    public static class SpireReportingFactory
    {
        public static IReport CreateReport() => new Report();
    }
}
