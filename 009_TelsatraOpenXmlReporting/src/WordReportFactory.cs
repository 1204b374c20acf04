namespace Telsatra.OpenXmlReporting
{
    using Telsatra.CoreReporting.Interfaces;

    public static class WordReportFactory
    {
        /// <summary>
        /// Entry point for callers outside this assembly; each call returns a new, independent
        /// Word report.
        /// </summary>
        public static IReport CreateWordReport() => new WordReport();
    }
}
