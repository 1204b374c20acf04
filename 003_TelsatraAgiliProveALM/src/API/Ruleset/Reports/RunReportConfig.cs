/*
 * Holds the run report settings deserialized from the JSON in the variable named by the
 * reportConfig parameter; every list starts empty, so JSON that omits a property yields an empty
 * list rather than null.
 */
using System.Collections.Generic;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Reports
{
    /// <summary>
    /// Class to house Run Report Configuration settings
    /// </summary>
    class RunReportConfig
    {
        public List<string> HeaderLines { get; set; } = new List<string>();
        public List<string> FooterLines { get; set; } = new List<string>();
        public List<string> RunAddlFields { get; set; } = new List<string>();
        public List<string> StepAddlFields { get; set; } = new List<string>();
        public List<string> ReqAddlFields { get; set; } = new List<string>();
        public List<string> DefectAddlFields { get; set; } = new List<string>();
    }
}
